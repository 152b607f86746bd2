/*
 * Starts the tutorial when the press asks for it; otherwise marks it done.
 */
using UnityEngine;

public class TutBut : MonoBehaviour 
{
	public void OnPressed(bool doTutorial)
	{
		if (doTutorial)
			NetworkManagerTorrinex.Instance().DoTutorial(false);
		else
			GameController.SetDoneTutorial();
	}
}
