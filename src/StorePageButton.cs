/*
 * On click, builds an app store page link from a fixed app id and opens it.
 */
using UnityEngine;

public class StorePageButton : MonoBehaviour 
{
	public void OnClick()
	{
		string bundleId = "com.garsarel.bbhaw"; 
		string url = "https://play.google.com/store/apps/details?id=" + bundleId;
		Application.OpenURL(url);
	}
}
