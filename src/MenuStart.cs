/*
 * Runs the title menu. On open it plays the title animation unless returning from the character
 * menu, restores sound from PlayerPrefs, and shows best scores only once a trophy is unlocked.
 * Buttons toggle sound and online mode with slide animations.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuStart : Menu 
{
	public Animation onlineToggleAnim;
	public Animation soundToggleAnim;
	[SerializeField]
	private GameObject bestScoresUI;
	[SerializeField]
	private Text coinsText;
	[SerializeField]
	private Animator titleAnim;
	[SerializeField]
	private Animation crossPromoAnim;

	private bool soundOn = true;

	void Start () 
	{
		string adURL = "http://www.studio.example/bbhaw/version_and.txt";


	}

	public override void OpenMenu()
	{
		base.OpenMenu();
		if(MenusManager.lastMenu != MenuType.CHARACTER)
		{
			titleAnim.SetTrigger("TitleLoad");
		}
		// Sound stays on unless the "sound" key exists and equals 0, so a fresh install starts
		// with sound on.
		if(PlayerPrefs.HasKey("sound") && PlayerPrefs.GetInt("sound") == 0)
		{
			soundOn = false;
			AudioListener.volume = 0;
		}else{
			soundOn = true;
			AudioListener.volume = 1;
		}
		if(TrophiesManager.trophyUnlocked == -1)
		{
			bestScoresUI.SetActive(false);
		}else{
			bestScoresUI.SetActive(true);
		}
		coinsText.text = GameController.numCoins.ToString();
	}

	public void DoStartStuff()
	{
		// The cross-promo plays only while ads are enabled; otherwise it is destroyed, and this
		// null check then skips it on later calls.
		if(crossPromoAnim != null)
		{
			if(AdController.noAds==0)
			{
				crossPromoAnim.Play();
			}else{
				Destroy(crossPromoAnim.gameObject);
			}
		}
	}

	public override void CloseMenu()
	{
		base.CloseMenu();
	}

	public void ToggleSound()
	{
		// The choice is saved to PlayerPrefs so the next OpenMenu restores it.
		if(soundOn)
		{
			AudioListener.volume = 0;
			PlayerPrefs.SetInt("sound", 0);
			soundToggleAnim.Play("toggleSlideOff");
			soundOn = false;
		}else
		{
			AudioListener.volume = 1;
			PlayerPrefs.SetInt("sound", 1);
			soundToggleAnim.Play("toggleSlideOn");
			soundOn = true;
		}
	}

	public void ToggleOnline()
	{
		// Decides from the network manager's current mode rather than a stored flag, so the switch
		// follows the real state.
		if(NetworkManagerTorrinex.IsInOfflineMode())
		{
			onlineToggleAnim.Play("toggleSlideOn");
			SoundManager.PlaySound2D(GameSound.Menu_Forward, 1);
			NetworkManagerTorrinex.Instance().ExitOfflineMode();
		}else //Currently online
		{
			onlineToggleAnim.Play("toggleSlideOff");
			SoundManager.PlaySound2D(GameSound.Menu_Back, 1);
			NetworkManagerTorrinex.Instance().EnterOfflineMode(false);
		}
	}

	public void ShowStartCharacter()
	{
	
	}

	public void PlayWhoosh()
	{
		SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1);
	}
	
	public void PlayChing()
	{
	
	}

	public void PlayMusic()
	{
		SoundManager.PlayMenuMusic();
	}
}
