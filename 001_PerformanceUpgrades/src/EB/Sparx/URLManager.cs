/*
 * Sorts a link into one of three outcomes. An absolute http or https address goes to
 * Application.OpenURL, a screen name (bare or after a scheme) opens on the screen layer, and
 * anything else is logged and ignored. IsValid and HandleUrl use the same two checks, so IsValid
 * is true exactly when HandleUrl would act.
 */
using System;
using UnityEngine;

namespace EB.Sparx
{
    /// <summary>
    /// Links in messages and news: a web address opens in the browser; any other link names the
    /// screen to open, alone or after a scheme ("game://Garage_Screen").
    /// </summary>
    public class URLManager : SubSystem
    {
        public override void Connect()
        {
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        public bool IsValid(string url)
        {
            return IsWeb(url) || !string.IsNullOrEmpty(ScreenName(url));
        }

        public void HandleUrl(string url)
        {
            if (IsWeb(url))
            {
                Application.OpenURL(url);
            }
            else if (IsValid(url))
            {
                WindowManager.Instance.Open(FastWindowLayer.Screen, ScreenName(url));
            }
            else
            {
                EB.Debug.LogWarning("URLManager: not a link: '" + url + "'");
            }
        }

        static bool IsWeb(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        static string ScreenName(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            string name = scheme >= 0 ? url.Substring(scheme + 3).TrimEnd('/') : url;
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                {
                    return null;
                }
            }
            return name.Length > 0 ? name : null;
        }
    }
}
