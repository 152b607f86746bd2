using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace CompleteProject
{
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        private static IStoreController m_StoreController;          // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        public static string kProductIDNoAds = "torrinex_gunsio_noads"; 
        public static string kProductIDCoins1 = "torrinex_gunsio_coinpack1";
        public static string kProductIDCoins2 = "torrinex_gunsio_coinpack_nonconsumable";
        public static string kProductIDCoins3 = "torrinex_gunsio_coinpack2";
        public Text[] coinUIs;
        public Text coinPack1Text;
        public Text coinPack2Text;
        public Image[] coinPack2Images;
        [SerializeField] private GameObject canvas;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void ShowCanvas()
        {
            SoundManager.PlayMenuSoundStatic(true);
            canvas.SetActive(true);
        }

        void Start()
        {
            // If we haven't set up the Unity Purchasing reference
            if (m_StoreController == null)
            {
                // Begin to configure our connection to Purchasing
                InitializePurchasing();
            }

            coinPack2Images[0].gameObject.SetActive(AdController.noAds == 0);
            coinPack2Images[1].gameObject.SetActive(AdController.noAds == 1);
        }

        public void InitializePurchasing()
        {
            // If we have already connected to Purchasing ...
            if (IsInitialized())
            {
                // ... we are done here.
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Add products
            builder.AddProduct(kProductIDCoins1, ProductType.Consumable);
            builder.AddProduct(kProductIDCoins2, ProductType.NonConsumable);
            builder.AddProduct(kProductIDCoins3, ProductType.Consumable);
            builder.AddProduct(kProductIDNoAds, ProductType.NonConsumable);


            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.           

            UnityPurchasing.Initialize(this, builder);
        }


        private bool IsInitialized()
        {
            // Only say we are initialized if both the Purchasing references are set.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        public void BuyConsumable()
        {

        }

        public void BuyCoinPack1()
        {
            BuyProductID(kProductIDCoins1);
        }

        public void BuyCoinPack2()
        {
            if(AdController.noAds == 1) { BuyProductID(kProductIDCoins3); }
            else { BuyProductID(kProductIDCoins2); }
        }

        public void BuyNoAds()
        {
            BuyProductID(kProductIDNoAds);
        }

        public void BuySubscription()
        {

        }

        void BuyProductID(string productId)
        {
                // If Purchasing has been initialized ...
                if (IsInitialized())
                {
                    // ... look up the Product reference with the general product identifier and the Purchasing 
                    // system's products collection.
                    Product product = m_StoreController.products.WithID(productId);

                    // If the look up found a product for this device's store and that product is ready to be sold ... 
                    if (product != null && product.availableToPurchase)
                    {
                        Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                        // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                        // asynchronously.
                        m_StoreController.InitiatePurchase(product);
                    }
                    // Otherwise ...
                    else
                    {
                        // ... report the product look-up failure situation  
                        Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    }
                }
                // Otherwise ...
                else
                {
                    // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                    // retrying initiailization.
                    Debug.Log("BuyProductID FAIL. Not initialized.");
                }
        }


        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
        // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
        public void RestorePurchases()
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized())
            {
                // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // ... begin restoring purchases
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) => {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            // Otherwise ...
            else
            {
                // We are not running on an Apple device. No work is necessary to restore purchases.
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        //  
        // --- IStoreListener
        //

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.
            Debug.Log("OnInitialized: PASS");

            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;

            coinPack1Text.text = controller.products.WithID(kProductIDCoins1).metadata.localizedPriceString;
            coinPack2Text.text = controller.products.WithID(AdController.noAds == 1 ? kProductIDCoins3 : kProductIDCoins2).metadata.localizedPriceString;
        }


        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);

            coinPack1Text.text = coinPack2Text.text = "---";
        }


        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            if (String.Equals(args.purchasedProduct.definition.id, kProductIDCoins1, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                GameController.GetCoins(500);
                GameController.Save();
                UpdateUIs();
                SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1.0f);

                transform.GetChild(0).gameObject.SetActive(false);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDCoins3, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                GameController.GetCoins(1500);
                GameController.Save();
                UpdateUIs();
                SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1.0f);

                transform.GetChild(0).gameObject.SetActive(false);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDCoins2, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                if (AdController.noAds == 0) {
                    GameController.GetCoins(1500);
                    GameController.Save();
                }
                UpdateUIs();
                SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1.0f);

                AdController.Instance().NoAdsPurchased();

                transform.GetChild(0).gameObject.SetActive(false);
                coinPack2Images[0].gameObject.SetActive(false);
                coinPack2Images[1].gameObject.SetActive(true);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNoAds, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

                AdController.Instance().NoAdsPurchased();

                // Swap out coin options for noad images
                coinPack2Images[0].gameObject.SetActive(false);
                coinPack2Images[1].gameObject.SetActive(true);
            }
            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
            // saving purchased products to the cloud, and when that save is delayed.
            return PurchaseProcessingResult.Complete;
        }

        void UpdateUIs()
        {
            foreach(Text t in coinUIs)
            {
                t.text = GameController.numCoins.ToString();
            }
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
            // this reason with the user to guide their troubleshooting actions.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }
    }
}
