// Stand-in for the UniWebView plug-in (the in-app browser): no browser behind it. Load/Show/Hide print the
// URL; stand-in-only members let the host see the page (Url, IsShown), deliver a page message
// (ReceiveMessage) and press close/back (InternalOnShouldClose, as the plug-in's own close button does).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);

    public delegate bool ShouldCloseDelegate(UniWebView webView);

    public event MessageReceivedDelegate OnMessageReceived;

    public event ShouldCloseDelegate OnShouldClose;

    readonly List<string> history = new List<string>();
    readonly HashSet<string> schemes = new HashSet<string> { "uniwebview" };

    // Stand-in only: the page shown now and whether the view is on screen.
    public string Url => history.Count > 0 ? history[history.Count - 1] : null;

    public bool IsShown { get; private set; }

    public RectTransform ReferenceRectTransform { get; set; }

    public bool CanGoBack => history.Count > 1;

    // No page loads in the background, so no spinner is ever shown.
    public void SetShowSpinnerWhileLoading(bool flag) { }

    public void AddUrlScheme(string scheme) => schemes.Add(scheme);

    public void Load(string url)
    {
        history.Add(url);
        Debug.Log("UniWebView Load: " + url);
    }

    public bool Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None,
        float duration = 0.4f, Action completionHandler = null)
    {
        IsShown = true;
        Debug.Log("UniWebView Show: " + Url);
        completionHandler?.Invoke();
        return true;
    }

    public bool Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None,
        float duration = 0.4f, Action completionHandler = null)
    {
        IsShown = false;
        Debug.Log("UniWebView Hide: " + Url);
        completionHandler?.Invoke();
        return true;
    }

    public void GoBack()
    {
        if (!CanGoBack) return;
        history.RemoveAt(history.Count - 1);
        Debug.Log("UniWebView GoBack: " + Url);
    }

    // Pages load at once: nothing is in flight to stop, nothing is cached, no cookies are kept.
    public void Stop() { }

    public void CleanCache() { }

    public static void ClearCookies() { }

    // Stand-in only: the page navigates to `raw`. A URL with a registered scheme (e.g.
    // u3dscheme://path?k=v&k2=v2) raises OnMessageReceived instead of loading.
    public void ReceiveMessage(string raw)
    {
        var message = new UniWebViewMessage(raw);
        if (schemes.Contains(message.Scheme)) OnMessageReceived?.Invoke(this, message);
        else Load(raw);
    }

    // The close/back button: the view closes (is destroyed) unless a handler answers false.
    public void InternalOnShouldClose()
    {
        bool close = true;
        if (OnShouldClose != null) close = OnShouldClose(this);
        if (close)
        {
            IsShown = false;
            Destroy(this);
        }
    }
}

public struct UniWebViewMessage
{
    public string RawMessage { get; }
    public string Scheme { get; }
    public string Path { get; }
    public Dictionary<string, string> Args { get; }

    // Parses scheme://path?key=value&key2=value2 (keys and values URL-decoded).
    public UniWebViewMessage(string rawMessage)
    {
        RawMessage = rawMessage;
        Args = new Dictionary<string, string>();
        int sep = rawMessage.IndexOf("://", StringComparison.Ordinal);
        Scheme = sep < 0 ? "" : rawMessage.Substring(0, sep);
        string rest = sep < 0 ? rawMessage : rawMessage.Substring(sep + 3);
        int query = rest.IndexOf('?');
        Path = System.Net.WebUtility.UrlDecode((query < 0 ? rest : rest.Substring(0, query)).TrimEnd('/'));
        if (query < 0) return;
        foreach (string pair in rest.Substring(query + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = System.Net.WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            Args[key] = eq < 0 ? "" : System.Net.WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
    }
}
