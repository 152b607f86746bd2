/*
 * The persistent overlay of connection prompts: at most one of connectivity, loading, connecting
 * and join-failed is shown at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionOverlay : MonoBehaviour
{
	/// <summary>
	/// Set by the most recent Awake; null until an overlay has woken.
	/// </summary>
	private static ConnectionOverlay instance;

	[SerializeField]
	private GameObject connectivityPrompt;
	[SerializeField]
	private GameObject loadingPrompt;
	[SerializeField]
	private GameObject connectingPrompt;
	[SerializeField]
	private GameObject joinFailPrompt;
	[SerializeField]
	private Text joinFailCode;

	void Awake()
	{
		// Survives scene loads, so prompts can show while another scene loads.
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	public static ConnectionOverlay Instance()
	{
		return instance;
	}

	public void HideAll()
	{
		// Null equals none of the four prompts, so each is switched off.
		Show(null);
	}

	public void ShowConnectivityPrompt()
	{
		Show(connectivityPrompt);
	}

	public void ShowLoadingPrompt()
	{
		Show(loadingPrompt);
	}

	public void ShowConnectingPrompt()
	{
		Show(connectingPrompt);
	}

	public void ShowJoinFailPrompt(int code)
	{
		// The code text is filled in before its prompt appears.
		joinFailCode.text = code.ToString();
		Show(joinFailPrompt);
	}

	private void Show(GameObject prompt)
	{
		// Sets all four on every call, so whichever prompt was up before is hidden; each field
		// must be assigned.
		connectivityPrompt.SetActive(prompt == connectivityPrompt);
		loadingPrompt.SetActive(prompt == loadingPrompt);
		connectingPrompt.SetActive(prompt == connectingPrompt);
		joinFailPrompt.SetActive(prompt == joinFailPrompt);
	}
}
