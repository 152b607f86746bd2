using UnityEngine;

public class MenuLoot : Menu {

	[SerializeField]
	private LootBox lootbox;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public override void OpenMenu()
	{
		base.OpenMenu();
		lootbox.StartLootBox();
	}
}
