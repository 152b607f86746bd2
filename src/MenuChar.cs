/*
 * Keeps a preview character under this object that matches the selected body. SetupMenuCharacter
 * runs at Start and can be called again; it rebuilds the body only when the selected id changed,
 * keeping the old facing and turning the first body 90 degrees.
 */
using UnityEngine;

public class MenuChar : MonoBehaviour 
{
	Body body;
	string lastBodyid;
	static MenuChar menuChar;

	public static MenuChar Instance()
	{
		return menuChar;
	}

	void Awake()
	{
		menuChar = this;
	}

	// Use this for initialization
	void Start () 
	{
		SetupMenuCharacter();
	}

	public void SetupMenuCharacter()
	{
		bool firstSpawn = body == null;

		string bodyId = Body.SelectedBodyId();
		string headId = Head.SelectedHeadId();

		if (lastBodyid == bodyId && body != null)
		{
			return;
		}

		// Read before the old body is destroyed, so the new body keeps the old facing.
		Vector3 facing = body != null ? body.transform.forward : Vector3.forward;
		if (body != null)
		{
			Destroy(body.gameObject);
		}

		body = Body.Create(bodyId);
		body.transform.position = transform.position;
		body.transform.parent = gameObject.transform;
		body.transform.forward = facing;
		body.transform.localScale = new Vector3(1, 1, 1);
		if (firstSpawn)
		{
			body.transform.Rotate(body.transform.up, 90);
		}
		lastBodyid = bodyId;
	}

	public void SetSwatchColors()
	{
	}


	public void BodySwatchPressed(int i)
	{
	}

	public void HeadSwatchPressed(int i)
	{}

	public void SkinSwatchPressed(int i)
	{}

}
