/*
 * Each request helper builds a JsonData body and hands it to Post, which adds the auth key, picks
 * the login or API base URL and starts the Send coroutine. Send waits one frame and then posts
 * synchronously with a shared HttpClient. Because the coroutine runs on the main thread, that
 * frame waits until the answer arrives or the ten-second timeout passes.
 */
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using LitJson;
using UnityEngine;

/// <summary>
/// Posts JSON requests with the auth key to the game server. Each answer arrives on a later frame:
/// the body goes to onSuccess, the server's message or the transport's error to onError.
/// </summary>
public class WebRequestManager : MonoBehaviour
{
    private static WebRequestManager instance;
    public static WebRequestManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<WebRequestManager>();
            }
            return instance;
        }
    }

    public static string apiUrl = "https://api.citywatch.example:9981/";
    public static string loginUrl = "https://login.citywatch.example:9981/";

    /// <summary>
    /// One HttpClient serves every request. Its 10-second Timeout turns a slow answer into an
    /// exception, and Send catches it and passes the exception's message to onError.
    /// </summary>
    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    public void RequestServerOrderID(PurchaseData purchaseData, Action<string> onSuccess, Action<string> onError)
    {
        Post("order", new JsonData { ["productID"] = purchaseData.productID, ["type"] = purchaseData.type }, onSuccess, onError);
    }

    public void RequestForceUpdateURL(string channel, Action<string> onSuccess, Action<string> onError)
    {
        Post("forceUpdateUrl", new JsonData { ["channel"] = channel }, onSuccess, onError);
    }

    public void ReportTutorialStep(int step)
    {
        Post("tutorialStep", new JsonData { ["step"] = step }, null, null);
    }

    public void RequestSpecificMail(int id, Action<string> onSuccess, Action<string> onError)
    {
        Post("mail", new JsonData { ["id"] = id }, onSuccess, onError);
    }

    public void Post(string request, JsonData body, Action<string> onSuccess, Action<string> onError)
    {
        // Every request, login included, carries authKey, and an empty string is sent while there
        // is no key yet. The key is written into the caller's JsonData object itself.
        body["authKey"] = ServerNetworkManager.Instance.AuthKey ?? string.Empty;
        // Only the request named exactly "login" goes to loginUrl. For example, "order" becomes
        // apiUrl + "order".
        string url = ("login" == request ? loginUrl : apiUrl) + request;
        StartCoroutine(Send(url, JsonMapper.ToJson(body), onSuccess, onError));
    }

    private IEnumerator Send(string url, string json, Action<string> onSuccess, Action<string> onError)
    {
        // Yielding first makes the callback run on a later frame, never inside Post.
        yield return null;

        string text;
        bool ok;
        try
        {
            HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
            // .Result blocks until the body is read. A non-success status still reads the body, so
            // onError gets that text rather than the status code.
            text = response.Content.ReadAsStringAsync().Result;
            ok = response.IsSuccessStatusCode;
        }
        catch (Exception e)
        {
            text = e.Message;
            ok = false;
        }

        if (!ok)
        {
            Debug.LogWarning("WebRequestManager: " + url + " failed: " + text);
        }
        Action<string> callback = ok ? onSuccess : onError;
        if (null != callback)
        {
            callback(text);
        }
    }
}
