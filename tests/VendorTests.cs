// The jobs that run through outside code: the player name with its bad-word filter, the store,
// the rewarded video button and the leaderboard.
using CompleteProject;
using TalroDor.social;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test sets the static state it reads, such as the coin count and ad flags, before it
    /// builds anything.
    /// </summary>
    public class VendorTests : TestEngine
    {
        private static PlayerNameSetter NameSetter(out InputField field)
        {
            PlayerNameSetter setter = null;
            InputField input = null;
            Engine.Build(() =>
            {
                input = new GameObject("NameInput").AddComponent<InputField>();
                // The 16 character limit is the upper bound that the too-long-name test checks
                // against.
                input.characterLimit = 16;
                setter = new GameObject("PlayerNameSetter").AddComponent<PlayerNameSetter>().Set("inputField", input);
            });
            field = input;
            return setter;
        }

        [Fact]
        public void PlayerNameStarsBadWordsAndAnEmptyNameBecomesARandomOne()
        {
            InputField field;
            PlayerNameSetter setter = NameSetter(out field);

            // Building the setter alone already stores a non-empty name and shows it in the input
            // field.
            Assert.NotEqual("", PlayerPrefs.GetString("playerName"));
            Assert.Equal(PlayerPrefs.GetString("playerName"), field.text);

            setter.OnValueEntered("ShitKid");
            // "Shit" becomes four stars, one per letter, and the rest of the name is kept.
            Assert.Equal("****Kid", PlayerPrefs.GetString("playerName"));

            // A name of only spaces counts as empty and is replaced by a random one.
            setter.OnValueEntered("   ");
            Assert.NotEqual("", PlayerPrefs.GetString("playerName").Trim());
        }

        [Fact]
        public void PlayerNameLosesRichTextTagsAndATooLongSavedNameIsReplaced()
        {
            InputField field;
            PlayerNameSetter setter = NameSetter(out field);

            setter.OnValueEntered("<color=red><b>Al</b></color>");
            // The expected result keeps the angle brackets and "=red" but drops the words color
            // and b and the slashes.
            Assert.Equal("<=red><>Al<><>", PlayerPrefs.GetString("playerName"));

            PlayerPrefs.SetString("playerName", "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            // Turning the object off and on makes the setter check the saved name again. The 26
            // letter name is over the 16 limit and is replaced by one of 3 to 16 characters.
            setter.gameObject.SetActive(false);
            setter.gameObject.SetActive(true);
            Assert.InRange(PlayerPrefs.GetString("playerName").Length, 3, 16);
        }

        // A store that has every product for sale and completes each purchase at once.
        private sealed class PaidStore : IPurchasingStore, IStoreController, IExtensionProvider
        {
            /// <summary>
            /// The listener is kept from Initialize, so each purchase reports back to the same
            /// listener.
            /// </summary>
            private IStoreListener listener;

            public ProductCollection products { get; private set; }

            public void Initialize(IStoreListener storeListener, ConfigurationBuilder builder)
            {
                listener = storeListener;
                // Every configured product gets the price text "0.99", which the shop later shows
                // in coinPack1Text.
                products = new ProductCollection(builder.products.ConvertAll(d => new Product(d, new ProductMetadata("0.99"), true)));
                listener.OnInitialized(this, this);
            }

            public void InitiatePurchase(Product product)
            {
                // The purchase completes within the call, because ProcessPurchase runs before
                // InitiatePurchase returns.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                // No store extensions are offered, so every request gets the default, null.
                return default(T);
            }
        }

        [Fact]
        public void StoreGrantsNoCoinsUnpaidAndCoinsOncePaid()
        {
            // Passing typeof(Purchaser) makes Set write static fields. This clears any store
            // controller left from an earlier test, so the shop starts with no store.
            typeof(Purchaser).Set("m_StoreController", null).Set("m_StoreExtensionProvider", null);
            GameController.numCoins = 0;
            AdController.noAds = 0;
            TestObjects.Sounds();
            Purchaser shop = null;
            Text coins = null;
            Engine.Build(() =>
            {
                coins = new GameObject("Coins").AddComponent<Text>();
                shop = new GameObject("Purchaser").AddComponent<Purchaser>();
                shop.coinUIs = new[] { coins };
                shop.coinPack2Images = new[] { new GameObject("a").AddComponent<Image>(), new GameObject("b").AddComponent<Image>() };
            });
            Frames(1);

            // Before any store is initialized, buying grants no coins and the pack label shows
            // "---".
            shop.BuyCoinPack1();
            Assert.Equal(0, GameController.numCoins);
            Assert.Equal("---", shop.coinPack1Text.text);

            // The store setting is saved and put back in finally, and the static fields are
            // cleared again, so a failed purchase cannot leave PaidStore in place for other tests.
            IPurchasingStore noStore = UnityPurchasing.Store;
            try
            {
                UnityPurchasing.Store = new PaidStore();
                shop.InitializePurchasing();
                shop.BuyCoinPack1();
            }
            finally
            {
                UnityPurchasing.Store = noStore;
                typeof(Purchaser).Set("m_StoreController", null).Set("m_StoreExtensionProvider", null);
            }
            // Pack 1 grants 500 coins, written both to numCoins and to each Text in coinUIs.
            Assert.Equal(500, GameController.numCoins);
            Assert.Equal("500", coins.text);
            Assert.Equal("0.99", shop.coinPack1Text.text);
        }

        [Fact]
        public void RewardedVideoButtonStaysHiddenWithNoAd()
        {
            AdController.inAd = false;
            MenuCharacter menu = null;
            Engine.Build(() =>
            {
                new GameObject("AdController").AddComponent<AdController>();
                menu = new GameObject("MenuCharacter").AddComponent<MenuCharacter>();
            });
            Frames(1);

            // With no ad available, the watch button stays hidden and pressing it leaves inAd
            // false.
            menu.OpenMenu();
            menu.PressedWatchAd();

            Assert.False(((GameObject)menu.Get("vidButton")).activeSelf);
            Assert.False(AdController.inAd);
            // A video that the network then fails to show leaves the game out of the ad.
            AdController.inAd = true;
            Heyzap.HZIncentivizedAd.Show();
            Assert.False(AdController.inAd);
        }

        [Fact]
        public void LeaderboardReportsNothingWhenNotSignedIn()
        {
            // The sign-in flag is cleared so the leaderboard starts signed out, and the log
            // history is emptied so the checks below see only this test's lines.
            LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED = false;
            Debug.History.Clear();
            Button post = null;
            Engine.Build(() =>
            {
                new GameObject("GameController").AddComponent<GameController>();
                post = new GameObject("PostScore").AddComponent<Button>();
                post.gameObject.AddComponent<PostScore>();
            });
            Frames(1);

            post.onClick.Invoke();
            new GameObject("Leaderboards").AddComponent<LeaderboardsButton>().OnClick();

            // The expected log shows a failed sign-in, no reported score, and a note that the
            // leaderboard cannot be opened.
            Assert.Contains("Leaderboard sign-in failed", Debug.History);
            Assert.DoesNotContain(Debug.History, line => line.StartsWith("Leaderboard score"));
            Assert.Contains(Debug.History, line => line.Contains("cannot open the leaderboard"));
        }
    }
}
