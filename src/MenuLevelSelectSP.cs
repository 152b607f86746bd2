/*
 * Single-player level-select menu whose Start and Update hooks do nothing.
 */
using UnityEngine;

public class MenuLevelSelectSP : Menu 
{
	void Start()
	{

	}

	void Update()
	{
	
	}
}
