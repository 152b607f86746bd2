/*
 * Multiplayer level-select menu whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class MenuLevelSelectMP : Menu 
{	
	void Start()
	{

	}

	void Update()
	{

	}
}
