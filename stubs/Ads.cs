// Stand-in for the ad services: no network and no ads; it keeps which ads are shown and how often an interstitial was.
using System.Collections.Generic;
using UnityEngine;

public class AdManager : MonoBehaviour
{
    public static AdManager Instance { get { return FindObjectOfType<AdManager>(); } }

    /// <summary>Names of the banners and rectangles shown now.</summary>
    public HashSet<string> Shown = new HashSet<string>();

    public void Init() { Shown.Clear(); }
    public void BannerShow(string name) { Shown.Add(name); }
    public void BannerHide() { Shown.RemoveWhere(name => name.Contains("バナー")); }
    public void BannerHide(string name) { Shown.Remove(name); }
    public void RectangleShow(string name) { Shown.Add(name); }
}

namespace AdExtension
{
    public class AdInterstitial : MonoBehaviour
    {
        public static AdInterstitial Instance { get { return FindObjectOfType<AdInterstitial>(); } }

        /// <summary>Set to skip the next interstitial.</summary>
        public static bool IsExclusion;

        public int ShowCount { get; private set; }

        public void InterstitialShow() { ShowCount++; }
    }
}
