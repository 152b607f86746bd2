/*
 * Grants the collected coins each time this object is enabled under a match-over menu.
 */
using UnityEngine;

public class AfterMatchCoins : MonoBehaviour 
{
	void OnEnable()
	{
		MenuMatchOverMP menuMP = GetComponentInParent<MenuMatchOverMP>();

		if(menuMP != null)
		{
			menuMP.GiveCollectedCoins();
		}
	}
}
