/*
 * Handles a button that opens a chosen menu, or starts a quick match for the join type. When
 * leaveMatch is set, it hides the in-match UI, tears down the match, loads the empty scene and
 * opens the menu later.
 */
using UnityEngine;
using System.Collections;

public class MenuSwitchButton : MonoBehaviour
{
	[SerializeField]
	private MenuType menuType;
	[SerializeField]
	private bool leaveMatch;

	public void OnClick()
	{
		//If it's a quick-match connect. (Play button).
		if (menuType == MenuType.MP_JOIN)
		{
			SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1);
			NetworkManagerTorrinex.Instance().JoinRandomGame(false);
			return;
		}

		if (leaveMatch)
		{
			UIManager.Instance().gameObject.SetActive(false);
			MatchManager mm = MatchManager.Instance();

			if (mm != null)
			{
				mm.CleanUp();
			}else
			{
				//Destroy Network Players
				NetworkedPlayer[] netPlayers = FindObjectsOfType<NetworkedPlayer>();
				// With no match manager, leftover networked players are destroyed directly.
				foreach (NetworkedPlayer np in netPlayers)
				{
					Destroy(np.gameObject);
				}
			}

			//Restore original scenestate scene.
			Application.LoadLevel ("Empty");
			// Returning to the start menu takes the high-score snapshot first.
			if (menuType == MenuType.START)
			{
				HighScoreSnapshot.Instance().MakeHighestSnapshot();
			}
			StartCoroutine(WaitThenOpenMenu(menuType));
		}
		else
		{
            SoundManager.PlaySound2D(GameSound.Menu_Switch, 1);
            MenusManager.Instance().OpenMenu(menuType);
		}
	}

	private IEnumerator WaitThenOpenMenu(MenuType menuType)
	{
		// The menu opens at the end of the frame rather than in the same call as the level load.
		yield return new WaitForEndOfFrame();
		MenusManager.Instance().OpenMenu(menuType);
	}

}
