/*
 * Drives the end-of-match screen. Populate scores the run, keeps the high score, reports it to the
 * leaderboard and checks for a trophy unlock. OpenMenu then either shows the unlocked trophy
 * character or goes straight to DoResultsMenu. DoResultsMenu pays out the coins collected this
 * match and chooses at most one offer button (free coins, rewarded video, no-ads or loot box) from
 * a run counter, an ad timer and coin totals. Populate must run before OpenMenu, because the
 * newTrophy flag it sets decides which branch is taken.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MenuMatchOverMP : Menu 
{
	[SerializeField]
	private Button[] playAgainButtons;
	[SerializeField]
	private Animator pictureButton;
	[SerializeField]
	private Animator dmAnimator;
	[SerializeField]
	private GameObject continueButtons;
	[SerializeField]
	private GameObject rewardedAdButton;
	[SerializeField]
	private GameObject RateUsButton;
	public GameObject noAdsButton;
	[SerializeField]
	private GameObject freeCoinsButton;
	[SerializeField]
	private GameObject lootBoxButton;

	[SerializeField]
	private GameObject[] trophies;
	[SerializeField]
	private GameObject[] trophyTitles;

	[SerializeField]
	private Text trophyKills;
	[SerializeField]
	private	LootBoxMenuController lootBox;
	[SerializeField]
	private Text coinsText;
	[SerializeField]
	private Text getCoinsText;
	[SerializeField]
	private Text killCountValueText;
	[SerializeField]
	private Text levelCountValueText;
	[SerializeField]
	private Text coinsCollectedText;
	[SerializeField]
	private Text scoreValueText;

	[SerializeField]
	private RectTransform coinDingerOrigin;
	[SerializeField]
	private RectTransform coinDingerTarget;
	[SerializeField]
	private CoinDinger coinDingerObj;
	[SerializeField]
	private RectTransform rewardedCoinsOrigin;

	[SerializeField]
	private Transform trophyBodyParent;

	/// <summary>
	/// Score weights: a kill is worth 10 and a level 5. pointsPerKill also sets the step by which
	/// free-coin prizes shrink.
	/// </summary>
	private const int pointsPerKill = 10;
	private const int pointsPerLevel = 5;
	private const int pointsPerCoin = 1;

	/// <summary>
	/// Coins picked up during the match; Populate adds them to the score and DoResultsMenu pays
	/// them out.
	/// </summary>
	public static int coinsCollected = 0;

	private static MenuMatchOverMP menu;

	/// <summary>
	/// Set by Populate when a trophy unlocks; OpenMenu acts on it and clears it.
	/// </summary>
	private bool newTrophy;

	/// <summary>
	/// Number of results screens shown since this component woke; it drives the every-3rd, 4th and
	/// 7th run rules.
	/// </summary>
	private int numRuns;
	/// <summary>
	/// Time.time after which a rewarded-video offer may appear whatever the run count. It starts
	/// 120 s after Awake and is pushed forward after each ad.
	/// </summary>
	private float adTime;
	/// <summary>
	/// Set when a rewarded-video offer is shown, which forces an interstitial on the next results
	/// screen unless the video is watched.
	/// </summary>
	private bool doInterstitial;

	public void GiveCollectedCoins()
	{
		StartCoroutine(giveCoins(coinsCollected, coinDingerOrigin));
	}

	public void GiveRewardedCoins(int amount)
	{
		StartCoroutine(giveCoins(amount, rewardedCoinsOrigin));
	}

	/// <summary>
	/// totalCoins is taken before anything is credited. Once the payout finishes, the loot-box
	/// button appears if balance plus amount reached 100, unless the free-coins offer is showing.
	/// </summary>
	IEnumerator giveCoins(int amount, Transform source)
	{
		Canvas canvas = gameObject.GetComponentInChildren<Canvas>();

		int totalCoins = GameController.numCoins + amount;
		int coinsShown = amount;
		if(coinsShown > 40)
		{
			coinsShown = 40;
		}
		int coinsGiven = 0;

		yield return new WaitForSeconds(.5f);

		for(int i = 0; i < coinsShown; i++)
		{
			// Coins fly from the given source, so collected and rewarded payouts start at
			// different spots.
			CoinDinger cd = ObjectPoolManager.CreatePooled(coinDingerObj.gameObject, source.position, Quaternion.identity).GetComponent<CoinDinger>();
			cd.transform.SetParent(coinDingerObj.transform.parent);
			cd.transform.localScale = coinDingerObj.transform.localScale;
			cd.transform.position = source.position;
			cd.gameObject.SetActive(true);
			cd.Go(source.position, coinDingerTarget.position, delegate(){
				GameController.GetCoins(1);
				coinsText.text = GameController.numCoins.ToString();
			});
			coinsGiven++;
			yield return new WaitForSeconds(0.05f);
		}
		if(coinsGiven < amount)
		{
			GameController.GetCoins(amount - coinsGiven);
			coinsText.text = GameController.numCoins.ToString();
		}

		if(totalCoins >= 100 && !freeCoinsButton.activeSelf)
		{
			lootBoxButton.SetActive(true);
		}
	}

	/// <summary>
	/// Each Awake counts one play session in PlayerPrefs and opens the 120 s ad window.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		menu = this;
		adTime = Time.time + 120;
		PlayerPrefs.SetInt("numPlaySessions", PlayerPrefs.GetInt("numPlaySessions", 0) + 1);
	}

	public static MenuMatchOverMP Instance()
	{
		return menu;
	}

	/// <summary>
	/// The score is kills×10 + level×5 + coins. For example, 3 kills, level 4 and 7 coins give
	/// 30+20+7 = 57. The stored high score only ever rises, and it is the high score, not this
	/// run's score, that is reported.
	/// </summary>
	public void Populate(int xp, int level, int kills, string bodyId, string headId, Dictionary<PerkType, int> perks)
	{
		int killScore = kills * pointsPerKill;
		int levelScore = level * pointsPerLevel;
		int coinScore = coinsCollected;
		int score = killScore + levelScore + coinScore;
		int highScore = Mathf.Max(score, PlayerPrefs.GetInt("highScore", 0));
		PlayerPrefs.SetInt("highScore", highScore);

		TalroDor.social.LeaderboardManager.ReportScore(highScore);

		coinsText.text = GameController.numCoins.ToString();

		killCountValueText.text = string.Format("{0} x {1}", kills, pointsPerKill);
		levelCountValueText.text = string.Format("{0} x {1}", level, pointsPerLevel);
		coinsCollectedText.text = string.Format("Coins Collected:     {0} x {1}", coinsCollected, pointsPerCoin);
		scoreValueText.text = score.ToString();
		trophyKills.text = TrophiesManager.Instance().GetCurrentTargetKills().ToString();
		// On an unlock, the label switches to the unlocked trophy's target and only that trophy
		// and its title stay visible. trophyTitles needs at least as many entries as trophies.
		if(TrophiesManager.Instance().SubmitKills(kills))
		{
			trophyKills.text = TrophiesManager.Instance().GetTargetKills(TrophiesManager.trophyUnlocked).ToString();
			newTrophy = true;
			for(int i = 0; i < trophies.Length; i++)
			{
				trophies[i].SetActive(i == TrophiesManager.trophyUnlocked);
				trophyTitles[i].SetActive(i == TrophiesManager.trophyUnlocked);
			}
		}
	}

	public override void OpenMenu()
	{
		base.OpenMenu();
		// Unassigned play-again slots are skipped.
		foreach(Button b in playAgainButtons)
		{
			if(b != null)
			{
				b.enabled = true;
			}
		}
		// Destroys trophy models left from an earlier showing.
		foreach(Transform t in trophyBodyParent)
		{
			if(t != trophyBodyParent)
			{
				Destroy(t.gameObject);
			}
		}

		pictureButton.gameObject.SetActive(false);

		PrefabFactory.Instance().UnlockTrophyCharacters(TrophiesManager.trophyUnlocked);

		if(newTrophy)
		{
			// The trophy character is placed only if both body and head are created. If either is
			// missing, the parent stays empty, but the trophy trigger and sound still play.
			Body body = PrefabFactory.Instance().CreateTrophyBody(TrophiesManager.trophyUnlocked);
			if(body != null)
			{
				Head head = PrefabFactory.Instance().CreateTrophyHead(TrophiesManager.trophyUnlocked);
				if(head != null)
				{
					body.transform.SetParent(trophyBodyParent);
					body.transform.localPosition = Vector3.zero;
					body.transform.localRotation = Quaternion.identity;
					body.transform.localScale = Vector3.one * 0.9f;
					body.GetComponent<Animator>().enabled = false;
					Material mat = null;
					// The first skin part is coloured with the head's skin tone, and every later
					// part, inactive ones included, shares the material it returns.
					foreach(SkinPart sp in body.GetComponentsInChildren<SkinPart>(true))
					{
						if(mat == null)
						{
							mat = sp.Colorize(head.skinColor);
							continue;
						}
						sp.ShareMaterial(mat);
					}
					foreach(BraTech bt in body.GetComponentsInChildren<BraTech>())
					{
						// Bra parts show only for female heads, and are recoloured only when
						// BodyPanel.currentBraTech is set.
						bt.gameObject.SetActive(head.isFemale);
						if(BodyPanel.currentBraTech)
						{
							bt.Colorize(body.braTechColor);
						}
					}
					// Guns are removed, perks hidden and shadows turned off so the body renders as
					// a static UI display.
					foreach(Gun g in body.GetComponentsInChildren<Gun>())
					{
						Destroy(g.gameObject);
					}
					foreach(PerkPart pp in body.GetComponentsInChildren<PerkPart>())
					{
						pp.Hide();
					}
					foreach(MeshRenderer r in body.GetComponentsInChildren<MeshRenderer>())
					{
						r.receiveShadows = false;
						r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					}
					Util.SetLayerRecursively(body.gameObject, LayerMask.NameToLayer("UI"));

					head.transform.SetParent(trophyBodyParent);
					// The head sits 1.26 units above the body origin, and both use 0.9 scale.
					head.transform.localPosition = Vector3.up * 1.26f;
					head.transform.localRotation = Quaternion.identity;
					head.transform.localScale = Vector3.one * 0.9f;

					foreach(Crown c in head.GetComponentsInChildren<Crown>())
					{
						c.Hide();
					}
					foreach(PerkPart pp in head.GetComponentsInChildren<PerkPart>())
					{
						pp.HideGoggles();
					}
					foreach(MeshRenderer r in head.GetComponentsInChildren<MeshRenderer>())
					{
						r.receiveShadows = false;
						r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					}
					head.skipNormalStart = true;
					head.ShowShootingHead();
					Util.SetLayerRecursively(head.gameObject, LayerMask.NameToLayer("UI"));
				}
			}
			// Unlike the no-trophy branch, DoResultsMenu is not called here, so the coin payout
			// waits for another caller.
			dmAnimator.SetTrigger("GetTrophy");
			SoundManager.PlaySound2D(GameSound.Menu_TrophyAward, 1);
			newTrophy = false;
		}else
		{
			dmAnimator.SetTrigger("NoTrophy");
			DoResultsMenu();
		}
	}

	public void DoResultsMenu()
	{
		// Balance plus this match's coins, taken before the payout coroutine credits anything.
		int totalCoins = GameController.numCoins + coinsCollected;
		GiveCollectedCoins();

		numRuns ++;

		//firstGame
		if(PlayerPrefs.GetInt("numPlaySessions", 0) <= 1 && numRuns == 1 || numRuns%7==0)
		{
			// Reached on the first run of the first session (&& binds before ||) or on every 7th
			// run; only the free-coins offer shows.
			noAdsButton.SetActive(false);
			rewardedAdButton.SetActive(false);
			freeCoinsButton.SetActive(true);
			lootBoxButton.SetActive(false);
		}else
		{
			// Nothing from an earlier run stays shown; the branches below show what this run offers.
			noAdsButton.SetActive(false);
			rewardedAdButton.SetActive(false);
			freeCoinsButton.SetActive(false);
			lootBoxButton.SetActive(false);
			// The interstitial plays when ads aren't disabled and either a video offer was shown
			// last time or this is a 4th run. Run 28 is caught first by the 7th-run branch.
			if(AdController.noAds == 0 && (doInterstitial || numRuns % 4 == 0))
			{
				AdController.Instance().ShowInterstitialAd();
				adTime = Time.time + 4f;
				doInterstitial = false;
				noAdsButton.SetActive(totalCoins < 100);
				rewardedAdButton.SetActive(false);
				freeCoinsButton.SetActive(false);
				lootBoxButton.SetActive(totalCoins >= 100);
			}else
			{
				// With no interstitial, 100+ coins offer the loot box. Otherwise a ready rewarded
				// video is offered only if adTime has passed or the run is a multiple of 3; if
				// not, no button shows.
				if(totalCoins >= 100)
				{
					noAdsButton.SetActive(false);
					rewardedAdButton.SetActive(false);
					freeCoinsButton.SetActive(false);
					lootBoxButton.SetActive(true);
				}else if(AdController.Instance().IsRewardedVideoAvailable())
				{
					if(adTime < Time.time || numRuns % 3 == 0)
					{
						// Showing the video offer arms an interstitial for the next results
						// screen, and FinishedRewardedVideo disarms it.
						doInterstitial = true;
						noAdsButton.SetActive(false);
						rewardedAdButton.SetActive(true);
						freeCoinsButton.SetActive(false);
						lootBoxButton.SetActive(false);
					}
				}
			}
		}
	}

	public void FinishedRewardedVideo()
	{
		// Restarts the ad timer 3 s ahead and pays 20 coins from the rewarded origin.
		adTime = Time.time + 3;
		rewardedAdButton.SetActive(false);
		doInterstitial = false;
		GiveRewardedCoins(20);
		getCoinsText.text = "+" + 20;
		dmAnimator.SetTrigger("GetCoins");
	}

	public void ShowPictureButton()
	{
		pictureButton.gameObject.SetActive(true);
		pictureButton.Play("pictureButton_appear");
	}

	public void PlayAgain()
	{
		// Cleans up the match before joining a random game.
		dmAnimator.SetTrigger("static");
		MatchManager.Instance().CleanUp();
		SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1);
		NetworkManagerTorrinex.Instance().JoinRandomGame(false);
	}

	public void OpenPrizeCrate()
	{
		if(GameController.numCoins < 100)
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
			return;
		}
		
		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1);
		GameController.GetCoins(-100);
		GameController.Save();
		// The loot-box button is hidden only when another crate can't be afforded.
		if(GameController.numCoins < 100)
		{
			lootBoxButton.SetActive(false);
		}
		coinsText.text = GameController.numCoins.ToString();
		
		lootBox.gameObject.SetActive(true);
		lootBox.Open();
		dmAnimator.SetTrigger("static");
	}

	public void FreeCoinsPressed()
	{
		freeCoinsButton.SetActive(false);
		int prizesGiven = PlayerPrefs.GetInt("numPrizesGiven", 0);
		// The prize shrinks by 10 per earlier prize down to a floor: 60, 50, 40, 30, then 20 from
		// the fifth prize on.
		int coins = 60 - pointsPerKill * Mathf.Min(4, prizesGiven);
		GiveRewardedCoins(coins);
		getCoinsText.text = "+" + coins;
		PlayerPrefs.SetInt("numPrizesGiven", prizesGiven+1);
		dmAnimator.SetTrigger("GetCoins");
	}
}
