/*
 * Shows the selected body and head as a persistent menu model, reachable through Instance(). Each
 * enable rebuilds the model under bodyParent, and Update swings rot back and forth about its
 * vertical axis.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoldierStand : MonoBehaviour 
{
	[SerializeField] private Transform bodyParent;
	[SerializeField] private Transform rot;
	
	/// <summary>
	/// Set by whichever instance ran Awake last; Instance() returns it.
	/// </summary>
	private static SoldierStand _instance;

	public static SoldierStand Instance()
	{
		return _instance;
	}

	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnEnable()
	{
		Repopulate();
	}

	public void Repopulate()
	{
		// Destroy is deferred to the end of the frame, so the old models still exist while the new
		// one is built.
		foreach (Transform child in bodyParent)
			if (child != bodyParent)
				Destroy(child.gameObject);

		Body body = Body.Create(Body.SelectedBodyId());
		body.GetComponentInChildren<Animator>().SetTrigger("Menu");
		// The body is parented first and then given an identity local transform, so it sits
		// exactly at bodyParent wherever Create placed it.
		body.transform.SetParent(bodyParent);
		body.transform.localScale = Vector3.one;
		body.transform.localPosition = Vector3.zero;
		body.transform.localRotation = Quaternion.identity;
		body.RigHead(Head.SelectedHeadId());
		body.RigPerks();
	
		// The panel's static state is read from the head that RigHead just attached, so RigHead
		// must run before these two reads.
		BodyPanel.currentSkinTechColor = body.GetComponentInChildren<Head>().skinColor;
		BodyPanel.currentBraTech = body.GetComponentInChildren<Head>().isFemale;
		StartCoroutine(WaitThenChangeLayer(body));
	}

	IEnumerator WaitThenApplyPerk(Body body, PerkType perkType, int perkLevel)
	{
		yield return new WaitForEndOfFrame();
		body.ApplyPerk(perkType,perkLevel);
	}

	IEnumerator WaitThenChangeLayer(Body b)
	{
		yield return new WaitForEndOfFrame();
		Util.SetLayerRecursively(b.gameObject, LayerMask.NameToLayer("UI_World"));
	}

	void Update()
	{
		// The sine is mapped to 0..1. At time 0, sin is 0 and t is 0.5, which gives 0 degrees. The
		// swing covers -45 to 45 degrees with a period of about 6.28 seconds.
		float t = Mathf.InverseLerp(-1f,1f,Mathf.Sin(Time.time));
		rot.localRotation = Quaternion.Euler(0,Mathf.Lerp(-45f,45f,t),0) ;
	}
}
