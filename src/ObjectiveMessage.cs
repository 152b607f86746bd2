/*
 * Shows a message for three seconds: SetText fills the text, and every time the object is enabled,
 * a timer starts that deactivates it again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ObjectiveMessage : MonoBehaviour {

    [SerializeField]
    private Text text;

    public void SetText(string msg){
        text.text = msg;
    }

    void OnEnable(){
        // Deactivating the object stops this coroutine, so each new enable gets the full three
        // seconds.
        StartCoroutine (WaitThenDisable ());
    }

    private IEnumerator WaitThenDisable(){
        yield return new WaitForSeconds (3f);//change time here
        gameObject.SetActive (false);
    }
}
