// Stand-in for the OneSDK payment SDK's Unity bridge (a billing service): Pay answers unpaid on a
// later frame, unless a test's own call has switched it to paid.
using System.Collections;
using UnityEngine;

public class OneSDKManager : MonoBehaviour
{
    public static OneSDKManager instance;

    // Only a test's own call sets it.
    public static bool paid;

    [SerializeField]
    private string sdkChannel = string.Empty;
    [SerializeField]
    private string customParam = string.Empty;

    private void Awake()
    {
        if (null == instance)
        {
            instance = this;
        }
    }

    public string GetSdkChannel()
    {
        return sdkChannel;
    }

    public string GetCustomParam()
    {
        return customParam;
    }

    public void Pay(string price, AndroidJavaObject productionInfo, AndroidJavaObject roleInfo)
    {
        Debug.Log("OneSDKManager.Pay: " + price + " for " + productionInfo.Call<string>("get", "productName"));
        StartCoroutine(Answer(productionInfo.Call<string>("get", "orderNo")));
    }

    private IEnumerator Answer(string orderNo)
    {
        yield return null;
        if (paid)
        {
            OneSDKDataUtils.getInstance().PurchaseEnd(true, 0, string.Empty);
        }
        else
        {
            OneSDKDataUtils.getInstance().PurchaseEnd(false, 1, "Order " + orderNo + " was not paid");
        }
    }
}
