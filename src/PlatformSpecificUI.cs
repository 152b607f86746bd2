using UnityEngine;

public class PlatformSpecificUI : MonoBehaviour {

	public enum Platform {
		ANDROID,
		AMAZON,
		IPHONE
	}
	
	[SerializeField]
	Platform[] supportedPlatforms;
	
	void Start () {
		var myPlatform = Platform.IPHONE;

		#if UNITY_ANDROID
		myPlatform = Platform.ANDROID;
		#endif
		#if UNITY_IOS
		myPlatform = Platform.IPHONE;
		#endif

		foreach(Platform p in supportedPlatforms) {
			if(p == myPlatform) {
				return;
			}
		}
		Destroy(gameObject);
	}
}
