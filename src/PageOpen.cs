/*
 * Opens store, review and video pages through Application.OpenURL. The URLs come from the
 * Inspector, except the Android store page, which OpenAndroid builds from the app identifier.
 */
using SmartLocalization;
using UnityEngine;

public class PageOpen : MonoBehaviour
{
	[SerializeField]
	private string requestYoutube = "https://www.youtube.com/feed/subscriptions";

	[SerializeField]
	private string requestiOS = "https://itunes.apple.com/cn/app/id0000000000";

	[SerializeField]
	private string pageiOS = "https://itunes.apple.com/cn/app/id0000000000";

	[SerializeField]
	private string pageAndroid = "market://details?id=com.example.citywatch";

	public void OpenYoutube()
	{
		Application.OpenURL(requestYoutube);
	}

	public void OpenMarketPage()
	{
		// On Android the store page comes from the server's force-update URL rather than a fixed
		// field; on other platforms nothing happens.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			OpeniOS();
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			OpenAndroidForceUpdateURL();
		}
	}

	public void OpeniOS()
	{
		Application.OpenURL(pageiOS);
	}

	public void OpeniOSReview()
	{
		Application.OpenURL(requestiOS);
	}

	/// <summary>
	/// Overwrites the serialized pageAndroid field with a URL built from the app identifier on
	/// every call.
	/// </summary>
	public void OpenAndroid()
	{
		pageAndroid = string.Format("market://details?id={0}", OneSDKDataUtils.getInstance().GetAppID());
		Application.OpenURL(pageAndroid);
	}

	private void OpenAndroidForceUpdateURL()
	{
		UIManager.Instance.ShowCanvas("Loading Canvas");
		// Success opens the returned URL and quits the app. Failure shows a below-minimum-version
		// alert whose callback calls OpenMarketPage again, which repeats the request.
		WebRequestManager.Instance.RequestForceUpdateURL(OneSDKDataUtils.getInstance().GetAppChannel(), delegate(string url)
		{
			OutLog.LogNormal("====>>ForceUpdateURL:" + url);
			UIManager.Instance.HideCanvas("Loading Canvas");
			Application.OpenURL(url);
			Application.Quit();
		}, delegate
		{
			UIManager.Instance.HideCanvas("Loading Canvas");
			UIManager.Instance.ShowAlert(LanguageManager.Instance.GetTextValue("UI.Message.below_min_version"), delegate
			{
				UnityEngine.Object.FindObjectOfType<PageOpen>().OpenMarketPage();
			}, null, true);
		});
	}
}
