using UnityEngine;

/// <summary>
/// Holds the game's dialog objects, one per DialogType, and gives the rewards of a finished
/// rewarded video.
/// </summary>
public class AllDialogs : MonoBehaviour
{
    public static AllDialogs instance;

    public GameObject[] dialogs;

    const int fullLives = 5;
    const int freeCoins = 10;

    private void Awake()
    {
        instance = this;
    }

    #region Rewards

    void ClickWatchVideo()
    {
        PlayerPrefs.SetInt("lives", fullLives);
        dialogs[(int)DialogType.LifeFull].SetActive(false);
    }
    void ClickFree()
    {
        PlayerPrefs.SetInt("coins", PlayerPrefs.GetInt("coins") + freeCoins);
    }
    #endregion
}
