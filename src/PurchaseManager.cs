/*
 * Sells consumable coin bundles through Unity IAP and settles each purchase with the game server.
 * Initialize registers every bundle id as a consumable product. OnInitialized keeps the store
 * controller and copies localized prices onto the server's bundle list. Purchase gets an order id
 * from the server and stores it in currentPurchaseData before it opens the store dialog;
 * ProcessPurchase then adds the receipt to that same object and sends it for validation. On iPhone
 * the order is saved in PlayerPrefs under "LostOrder" until validation ends, and a saved order
 * blocks new purchases until HandleLostOrder retries it.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using SmartLocalization;
using LitJson;


public class PurchaseManager : MonoBehaviour, IStoreListener
{
    private static PurchaseManager instance = null;
    /// <summary>
    /// Found by searching the loaded scene on first access and cached; stays null if no
    /// PurchaseManager exists.
    /// </summary>
    public static PurchaseManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<PurchaseManager>();
            }
            return instance;
        }
    }

    private IStoreController storeController;
    private IExtensionProvider storeExtensionProvider;
    private IAppleExtensions appleExtensions;
    /// <summary>
    /// Initialize sets this at once on every platform except iPhone. On iPhone it only becomes true
    /// in OnInitialized, so Purchase does nothing there until the store has answered.
    /// </summary>
    [SerializeField]
    private bool isInited;
    public bool IsInited
    {
        get { return isInited; }
    }

    /// <summary>
    /// Shared by Purchase and ProcessPurchase. Purchase creates it with the product id and type,
    /// then adds the server order id; ProcessPurchase adds the receipt and price when the store
    /// reports the purchase.
    /// </summary>
    private PurchaseData currentPurchaseData;

    /// <summary>
    /// Returns at once if initialization has already been recorded.
    /// </summary>
    public void Initialize(List<CoinBundleModel> items)
    {
        if (isInited)
        {
            return;
        }

        StandardPurchasingModule module = StandardPurchasingModule.Instance();
        module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
        foreach (CoinBundleModel each in items)
        {
            builder.AddProduct(each.id, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            isInited = true;
        }
    }

    /// <summary>
    /// A stored lost order takes priority: the player is asked to let it be checked, and the
    /// requested product is not bought in this call. Otherwise nothing happens unless the store is
    /// initialized and the product exists and can be bought.
    /// </summary>
    public void Purchase(string id)
    {
        string lost_order_str = PlayerPrefs.GetString("LostOrder", string.Empty);
        if (false == string.IsNullOrEmpty(lost_order_str))
        {
            Debug.Log("Handle Lost Order!");
            PurchaseData _lostPurchaseData = JsonMapper.ToObject<PurchaseData>(lost_order_str);
            UIManager.Instance.ShowAlertLocalized("UI.Message.buy_fail_check", () =>
            {
                HandleLostOrder(_lostPurchaseData);
            }, null);
            return;
        }

        Debug.Log("PurchaseManger.Purchase: " + id);
        if (isInited)
        {
            Product product = storeController.products.WithID(id);
            if (null != product && product.availableToPurchase)
            {
                currentPurchaseData = new PurchaseData();
                currentPurchaseData.productID = id;
                currentPurchaseData.type = (int)PurchaseType.CASH;


                UIManager.Instance.ShowCanvas("Loading Canvas");
                // The store dialog opens only after the server issues an order id. An empty id or
                // an error hides the loading canvas and ends the attempt.
                WebRequestManager.Instance.RequestServerOrderID(currentPurchaseData, (orderID) =>
                {
                    // purchase server check
                    if (string.IsNullOrEmpty(orderID))
                    {
                        UIManager.Instance.HideCanvas("Loading Canvas");
                        return;
                    }

                    // start purchasing
                    currentPurchaseData.orderID = orderID;
                    Debug.Log(string.Format("PurchaseManager.Purchase: '{0}'", product.definition.id));
                    SoundManager.Instance.StopBGM();
                    storeController.InitiatePurchase(product);
                },
                (error) =>
                {
                    UIManager.Instance.HideCanvas("Loading Canvas");
                    UIManager.Instance.ShowAlert(error);
                });
            }
            else
            {
                Debug.LogWarning("PurchaseManager.Purchase: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("PurchaseManager.OnInitialized");
        isInited = true;
        storeController = controller;
        storeExtensionProvider = extensions;
        appleExtensions = storeExtensionProvider.GetExtension<IAppleExtensions>();
        appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
        // Each store product is matched to its bundle by id. First throws if a product has no
        // entry in CoinBundleList, so every registered id must exist there.
        Product[] products = controller.products.all;
        foreach (Product product in products)
        {
            CoinBundleModel each = ServerNetworkManager.Instance.CoinBundleList.First(n => n.id == product.definition.id);
            each.priceInRealMoney = product.metadata.localizedPriceString;
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        UIManager.Instance.ShowAlert("Error. In app purchase initialization failed!\n" + error);
        Debug.Log("PurchaseManager.OnInitializeFailed: " + error);
    }

    private void OnDeferred(Product item)
    {
        Debug.Log("Purchase deferred: " + item.definition.id);
    }

    /// <summary>
    /// Sends a saved order to the server's iOS validation again. On success it clears the saved
    /// order and reloads the inventory so the main view refreshes. On failure it shows the order id
    /// with the error and clears the saved order once the alert is closed.
    /// </summary>
    private void HandleLostOrder(PurchaseData _purchaseData)
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.ValidateiOSPurchase(
            _purchaseData,
            (result) =>
            {
                UIManager.Instance.HideCanvas("Loading Canvas");

                UIManager.Instance.ShowAlertLocalized("UI.Message.buy_fail_check_success");
                DeleteLostOrder();
                ServerNetworkManager.Instance.GetInventory(() =>
                    {
                        FindObjectOfType<UIViewOutgameMain>().Refresh();
                    });
            },
            (error) =>
            {
                UIManager.Instance.HideCanvas("Loading Canvas");
                string errorString = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.buy_fail_check_fail"), _purchaseData.orderID) + "\n" + error;
                UIManager.Instance.ShowAlert(errorString, () =>
                    {
                        DeleteLostOrder();
                    });
            });

    }

    private void DeleteLostOrder()
    {
        PlayerPrefs.DeleteKey("LostOrder");
    }

    /// <summary>
    /// Purchases reported outside the Outgame scene are returned as Pending, which leaves the
    /// transaction unconfirmed instead of handling it in another scene.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (SceneManager.GetActiveScene().name != "Outgame")
        {
            Debug.Log("PurchaseManager.PurchaseProcessingResult: Not Outgame");
            return PurchaseProcessingResult.Pending;
        }

        Debug.Log("PurchaseManager.PurchaseProcessingResult:");
        Debug.Log("      >>>>>> " + args.purchasedProduct.receipt);

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // The store receipt is JSON; only its Payload field is forwarded to the server as the
            // receipt.
            JsonData receipt = JsonMapper.ToObject(args.purchasedProduct.receipt);
            string receipt1 = receipt["Payload"].ToString();
            currentPurchaseData.receipt = receipt1;
            currentPurchaseData.isoCurrencyCode = args.purchasedProduct.metadata.isoCurrencyCode;
            // The cast drops the fraction, so a price of 1.99 is stored as 1.
            currentPurchaseData.localizedPrice = (int)args.purchasedProduct.metadata.localizedPrice;
            // Saved before the network call. If the app stops before validation ends, the next
            // Purchase call finds this order and offers to check it.
            PlayerPrefs.SetString("LostOrder", JsonMapper.ToJson(currentPurchaseData));

            SoundManager.Instance.RecoverFromPause();

            ServerNetworkManager.Instance.ValidateiOSPurchase(
                currentPurchaseData,
                (result) =>
                {
                    ServerNetworkManager.Instance.ChangePlayerCoins(result);

                    UIManager.Instance.HideCanvas("Loading Canvas");

                    CoinBundleModel bundleModel = ServerNetworkManager.Instance.CoinBundleList.Find(c => c.id == currentPurchaseData.productID);
                    FindObjectOfType<OutgameController>().OnPurchseItem(true, bundleModel.givingAmount);

                    // The pending purchase is confirmed on both success and error. Only success
                    // grants coins and removes the saved order.
                    storeController.ConfirmPendingPurchase(args.purchasedProduct);

                    DeleteLostOrder();

                },
                (error) =>
                {
                    UIManager.Instance.HideCanvas("Loading Canvas");
                    string errorString = LanguageManager.Instance.GetTextValue("UI.Message.buy_fail") + "\n" + error;
                    UIManager.Instance.ShowAlert(errorString);

                    storeController.ConfirmPendingPurchase(args.purchasedProduct);
                });
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
        }


        // Complete is returned at once; the iOS validation goes on in its callbacks afterwards.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Ignored outside Outgame, as ProcessPurchase is. Otherwise it shows the store-specific id and
    /// the failure reason through a localized format.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if (SceneManager.GetActiveScene().name != "Outgame")
        {
            Debug.Log("PurchaseManager.PurchaseProcessingResult: Not Outgame");
            return;
        }

        UIManager.Instance.HideCanvas("Loading Canvas");
        UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.purchase_failed_reason"), product.definition.storeSpecificId, failureReason));
    }
}
