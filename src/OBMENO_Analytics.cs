/*
 * Exposes one shared instance through Instance, which stays null until a component's Awake runs
 * and then holds whichever component woke last. Each ad-event method sends a Unity Analytics
 * custom event with no parameters, named after that event.
 */
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// The game's analytics owner: reports each ad event under its own name.
/// </summary>
public class OBMENO_Analytics : MonoBehaviour
{
    #region Singleton

    private static OBMENO_Analytics instance = null;

    public static OBMENO_Analytics Instance
    {
        get
        {
            return instance;
        }
    }
    #endregion
    private void Awake()
    {
        instance = this;
    }

    #region Ad Events

    public void Banner_Clicked()
    {
        Analytics.CustomEvent("Banner_Clicked");
    }
    public void Interstitial_Impression()
    {
        Analytics.CustomEvent("Interstitial_Impression");
    }
    public void Reward_Impression()
    {
        Analytics.CustomEvent("Reward_Impression");
    }
    #endregion
}
