/*
 * Draws two immediate-mode labels giving control instructions on each GUI pass.
 */
using UnityEngine;

public class GameGUI : MonoBehaviour {
	void OnGUI () {
    GUILayout.Label("Use W,A,S and D to control your sphere");    
    GUILayout.Label("Warning: can go through walls");
  }
}
