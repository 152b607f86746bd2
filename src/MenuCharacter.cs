/*
 * Runs the character menu and keeps a static handle to the latest instance for callers. It shows
 * the coin balance, grants rewarded coins as pooled flying coins that each credit one coin on
 * arrival, and lets the player spend 100 coins to open the loot box.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MenuCharacter : Menu 
{
	[SerializeField]
	private HeadPanel headPanel;
	[SerializeField]
	private BodyPanel bodyPanel;
	[SerializeField]
	private LootBoxMenuController lootBox;
	[SerializeField]
	private Text coinsText;

	[SerializeField]
	private GameObject vidButton;

	[SerializeField]
	private RectTransform coinDingerOrigin;
	[SerializeField]
	private RectTransform coinDingerTarget;
	[SerializeField]
	private CoinDinger coinDingerObj;

	private static MenuCharacter menuCharacter;

	void Awake()
	{
		base.Awake();
		menuCharacter = this;
	}

	public static MenuCharacter Instance()
	{
		return menuCharacter;
	}

	public void GiveRewardedCoins(int amount)
	{
		StartCoroutine(giveCoins(amount));
	}

	/// <summary>
	/// Animates at most 40 coins, and each coin's callback credits one coin and refreshes the
	/// label. Any rest is credited in one lump right after the last coin is launched, without
	/// waiting for flights to land. For example, an amount of 100 gives 40 flying coins and then 60
	/// at once.
	/// </summary>
	IEnumerator giveCoins(int amount)
	{
		Canvas canvas = gameObject.GetComponentInChildren<Canvas>();

		int coinsShown = amount;
		if(coinsShown > 40)
		{
			coinsShown = 40;
		}
		int coinsGiven = 0;

		yield return new WaitForSeconds(.5f);

		for(int i = 0; i < coinsShown; i++)
		{
			CoinDinger cd = ObjectPoolManager.CreatePooled(coinDingerObj.gameObject, coinDingerOrigin.position, Quaternion.identity).GetComponent<CoinDinger>();
			// Pooled coins copy the template's parent and scale so they sit in the same UI space
			// as the template.
			cd.transform.SetParent(coinDingerObj.transform.parent);
			cd.transform.localScale = coinDingerObj.transform.localScale;
			cd.transform.position = coinDingerOrigin.position;
			cd.gameObject.SetActive(true);
			cd.Go(coinDingerOrigin.position, coinDingerTarget.position, delegate{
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
	}

	public override void OpenMenu()
	{
		base.OpenMenu();
		coinsText.text = GameController.numCoins.ToString();
		vidButton.SetActive(AdController.Instance().IsRewardedVideoAvailable());
	}

	public override void CloseMenu()
	{
		base.CloseMenu();
		headPanel.Depopulate();
		bodyPanel.Depopulate();
	}

	public void DepopulateBodyPanel()
	{
		bodyPanel.Depopulate();
	}

	public void OpenPrizeCrate()
	{
		// A crate costs 100 coins; with fewer, only the error sound plays and nothing is spent.
		if(GameController.numCoins < 100)
		{
			SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
			return;
		}
		SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1);
		GameController.GetCoins(-100);
		// The deduction is saved before the crate opens.
		GameController.Save();
		coinsText.text = GameController.numCoins.ToString();

		lootBox.gameObject.SetActive(true);
		lootBox.Open();
	}

	public void PressedWatchAd()
	{
		AdController.Instance().ShowRewardedVideoAd();
	}

	public void FinishedRewardedVideo()
	{
		// Pays 20 coins and hides the video button until OpenMenu checks availability again.
		GiveRewardedCoins(20);
		vidButton.SetActive(false);
	}
}
