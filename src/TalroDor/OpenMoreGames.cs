/*
 * Opens a fixed web address in the system browser when OnClicked is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalroDor
{
	public class OpenMoreGames : MonoBehaviour
	{	
        public void OnClicked() {
			Application.OpenURL("http://moregames.example/");
		}
	}
}
