/*
 * Starts the Heyzap SDK, keeps static flags for whether a rewarded or interstitial ad is on
 * screen, and mutes the game while a rewarded video plays. Listeners registered in Start restore
 * volume from the saved "sound" setting when a video ends or fails, pass rewards to whichever menu
 * is open, and fetch the next video. Interstitials are skipped for buyers and limited to one every
 * 30 seconds, and the noAds flag is kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;

public class AdController : MonoBehaviour 
{
	public static bool inAd;
	public static bool inInterstitialAd;
	/// <summary>
	/// Becomes 1 after the no-ads purchase; loaded from PlayerPrefs in Start.
	/// </summary>
	public static int noAds;
	
	/// <summary>
	/// Starts at -60 so the first interstitial is allowed at once, since Time.time minus -60
	/// exceeds 30.
	/// </summary>
	private float lastAdTime = -60f;
	
	static AdController instance = null;
	
	void Awake()
	{
		// The last Awake sets the instance; Instance returns null until an Awake has run.
		instance = this;
		
		Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);
	}
	
	public static AdController Instance()
	{
		return instance;
	}
	
	void Start()
	{
		noAds = PlayerPrefs.GetInt("noAds", 0);
	    //Setup the rewarded video ad listener.
	    Heyzap.HZIncentivizedAd.AdDisplayListener listener = delegate (string adState, string adTag) 
	    {
	        if (adState.Equals("show"))
	        {
				inAd = true;
				Debug.Log("WIZZZZ: inAd = true");
				
				AudioListener.volume = 0.0f;
	            // Rewarded video displayed. 
	        }
	        if (adState.Equals("hide"))
	        {
				//the ad has been hidden, tell the ad system to prep another ad
				Heyzap.HZIncentivizedAd.Fetch();
				
				inAd = false;
				Debug.Log("WIZZZZ: inAd = false");
				// Saved sound 1 turns volume on, any other saved value mutes, and no saved value
				// turns it on.
				if(PlayerPrefs.HasKey("sound"))
				{
					if(PlayerPrefs.GetInt("sound") == 1)
						AudioListener.volume = 1f;
					else
						AudioListener.volume = 0f;
				}
				else
					AudioListener.volume = 1f;
	            // Rewarded video closed. 
	        }
	        if (adState.Equals("click"))
	        {
	            // Rewarded video clicked. 
	        }
	        if (adState.Equals("failed"))
	        {
				inAd = false;
				Debug.Log("WIZZZZ: inAd = false");
				if(PlayerPrefs.HasKey("sound"))
				{
					if(PlayerPrefs.GetInt("sound") == 1)
						AudioListener.volume = 1f;
					else
						AudioListener.volume = 0f;
				}
				else
					AudioListener.volume = 1f;
	            // Rewarded video show failed. 
	        }
	        if (adState.Equals("available"))
	        {
	            // Rewarded video has been fetched. 
	        }
	        if (adState.Equals("fetch_failed"))
	        {
	            // Rewarded video failed to fetch.
	        }
	        if (adState.Equals("incentivized_result_complete"))
	        {
	            // Incentivized result to give.
	            Debug.Log("\nRewarded video completed. Give reward.\n");

				// The reward goes only to the match-over or character menu; if another menu is
				// open when the video completes, no reward is given.
				if(MenusManager.Instance().GetCurMenuType() == MenuType.MP_MATCH_OVER)
				{
					MenuMatchOverMP.Instance().FinishedRewardedVideo();
				}
				else if(MenusManager.Instance().GetCurMenuType() == MenuType.CHARACTER)
				{
					MenuCharacter.Instance().FinishedRewardedVideo();
				}
				//THEN the ad has been hidden, tell the ad system to prep another ad
	            Heyzap.HZIncentivizedAd.Fetch();

				// This result also clears inAd and restores volume itself, without waiting for a
				// hide event.
				inAd = false;
				Debug.Log("WIZZZZ: inAd = false");
				if(PlayerPrefs.HasKey("sound"))
				{
					if(PlayerPrefs.GetInt("sound") == 1)
						AudioListener.volume = 1f;
					else
						AudioListener.volume = 0f;
				}
				else
					AudioListener.volume = 1f;
	        }
	        if (adState.Equals("incentivized_result_incomplete"))
	        {
	            // Incentivized result to NOT give.
				inAd = false;
				Debug.Log("WIZZZZ: inAd = false");
				if(PlayerPrefs.HasKey("sound"))
				{
					if(PlayerPrefs.GetInt("sound") == 1)
						AudioListener.volume = 1f;
					else
						AudioListener.volume = 0f;
				}
				else
					AudioListener.volume = 1f;
	        }
	    };

	    //Set the listener to handle everything related to rewarded videos.
	    Heyzap.HZIncentivizedAd.SetDisplayListener(listener);
		
	    //Setup the interstitial ad listener.
	    Heyzap.HZInterstitialAd.AdDisplayListener interstitialListener = delegate (string adState, string adTag) 
	    {
	        // Any end of an interstitial clears the flag; the 3-second coroutine started in
	        // ShowInterstitialAd clears it too if no such event arrives.
	        if (adState.Equals("hide"))
	        {
				inInterstitialAd = false;
			}
	        if (adState.Equals("click"))
	        {
				inInterstitialAd = false;
	        }
	        if (adState.Equals("failed"))
	        {
				inInterstitialAd = false;
	        }
	    };

	    //Set the listener to handle everything related to interstitials.
	    Heyzap.HZInterstitialAd.SetDisplayListener(interstitialListener);
		
		Heyzap.HZIncentivizedAd.Fetch();
	}
	
	public void ShowInterstitialAd()
	{
		// Players with a saved purchase never see interstitials. With calls at 10 s and 25 s, the
		// first shows because 10 minus -60 is 70, and the second is skipped because only 15 s have
		// passed.
		if(PlayerPrefs.HasKey("hasMadePurchase") && PlayerPrefs.GetInt("hasMadePurchase") == 1)
			return;
		
		if(Time.time - lastAdTime > 30f)
		{
			Debug.Log("\nWIZZZ: Showing Interstitial ad\n");
			inInterstitialAd = true;		
			StartCoroutine(WaitThenNoInsterstitial(3f));
			Heyzap.HZInterstitialAd.Show();
			lastAdTime = Time.time;
		}
	}
	
	IEnumerator WaitThenNoInsterstitial(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		inInterstitialAd = false;
	}
	
	public bool IsRewardedVideoAvailable()
	{
		return Heyzap.HZIncentivizedAd.IsAvailable();
	}
	
	//called by menus if video ad available
	public void ShowRewardedVideoAd()
	{
		// inAd is set before Show, so the game counts as being in an ad before the "show" event
		// arrives.
		if(Heyzap.HZIncentivizedAd.IsAvailable())
		{
			inAd = true;
			Debug.Log("WIZZZZ: inAd = true");
			Heyzap.HZIncentivizedAd.Show();
		}
	}
	
	/// <summary>
	/// PlayerPrefs.Save writes the flag at once. The no-ads button on the match-over menu is also
	/// hidden.
	/// </summary>
	public void NoAdsPurchased()
	{
		noAds = 1;
		
		PlayerPrefs.SetInt("noAds", 1);
		PlayerPrefs.Save();
		
		MenuMatchOverMP.Instance().noAdsButton.SetActive(false);
		
		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing);
	}
}
