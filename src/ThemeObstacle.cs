/*
 * Shows only the child objects tagged with the chosen theme.
 */
using UnityEngine;

public class ThemeObstacle : MonoBehaviour 
{
	public enum ThemeType
	{
		DESERT,JUNGLE,AIRPORT,COUNT
	}

	[System.Serializable]
	public class ThemeObject
	{
		public GameObject gameObject;
		public ThemeType themeType;
	}

	[SerializeField] private ThemeObject[] themeObjects;

	/// <summary>
	/// Each entry is switched on when its theme matches tt and off otherwise, so after the call
	/// only the matching entries are active.
	/// </summary>
	public void SwitchTheme(ThemeType tt)
	{
		foreach (ThemeObject t in themeObjects)
		{
			if (t.themeType == tt)
				t.gameObject.SetActive(true);
			else
				t.gameObject.SetActive(false);
		}
	}


}
