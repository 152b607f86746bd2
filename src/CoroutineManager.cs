/*
 * Gives global access to one CoroutineManager. On first read it is found in the scene, or a new
 * GameObject is created to carry it, and the result is cached in a static field.
 */
using UnityEngine;


//Static based system
//put this script on an object in your scene (anywhere)
public class CoroutineManager : MonoBehaviour
{

     private static CoroutineManager _instance = null;


	//make sure this class cannot be instantiated and is globally accessible (unless used in an extended manner)
	public static CoroutineManager instance {
		get {
			// Unity's object truth test treats a destroyed component as missing, so a destroyed
			// instance is looked up or replaced again.
			if (!_instance) {
				//find version of self - if one exists
				_instance = FindObjectOfType (typeof(CoroutineManager)) as CoroutineManager;
				
				if (!_instance) {
					_instance = new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
				}
			}
			return _instance;
		}
	}



    void OnApplicationQuit()
    {
        _instance = null;
    }

}
