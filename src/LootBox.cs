using UnityEngine;

// The loot menu's crate: it opens the prize crate of LootBoxMenuController.
public class LootBox : MonoBehaviour
{
	[SerializeField]
	private LootBoxMenuController controller;

	public void StartLootBox()
	{
		if (controller == null)
		{
			controller = GetComponentInChildren<LootBoxMenuController>(true);
		}
		controller.gameObject.SetActive(true);
		controller.Open();
	}
}
