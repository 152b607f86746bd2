/*
 * The prize crate. Open draws a head or body with PrefabFactory.RandomHeadOrBodyId (parts not yet
 * owned are far likelier), marks it owned under its id in PlayerPrefs and shows it with its name.
 */
using UnityEngine;
using UnityEngine.UI;

public class LootBoxMenuController : MonoBehaviour
{
	[SerializeField]
	private Transform prizeParent;
	[SerializeField]
	private Text prizeText;

	public void Open()
	{
		foreach (Transform child in prizeParent)
		{
			if (child != prizeParent)
			{
				Destroy(child.gameObject);
			}
		}

		string id;
		bool isHead = PrefabFactory.Instance().RandomHeadOrBodyId(out id);
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		bool owned = PlayerPrefs.GetInt(id, 0) == 1;
		PlayerPrefs.SetInt(id, 1);
		PlayerPrefs.Save();

		BodyPart prize = isHead ? (BodyPart)Head.Create(id) : Body.Create(id);
		if (prize != null)
		{
			prize.transform.SetParent(prizeParent);
			prize.transform.localPosition = Vector3.zero;
			prize.transform.localRotation = Quaternion.identity;
			prize.transform.localScale = Vector3.one;
			Util.SetLayerRecursively(prize.gameObject, LayerMask.NameToLayer("UI"));
		}
		prizeText.text = (owned ? "Again: " : "New: ") + id;
	}
}
