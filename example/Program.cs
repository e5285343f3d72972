// The start: plays the Unity player's part for the game's scene, then makes the calls that the
// game's screens make. Its output is the manager's and the stand-ins' log.
using FyberPlugin;
using UnityEngine;

new GameObject("Analytics").AddComponent<OBMENO_Analytics>();
var allDialogs = new GameObject("Dialogs").AddComponent<AllDialogs>();
allDialogs.dialogs = new[] { new GameObject("LifeFull") };
allDialogs.dialogs[(int)DialogType.LifeFull].SetActive(false);
var ads = new GameObject("AdsManager").AddComponent<OBMENOAdsManager>();
Player.Run(11);

ads.Show_FS();
Fyber.CloseAd("CLOSE_FINISHED");

allDialogs.dialogs[(int)DialogType.LifeFull].SetActive(true);
ads.Show_RW();
Fyber.CloseAd("CLOSE_FINISHED");

ads.Show_OW();
Fyber.CloseAd("CLOSE_FINISHED");

Player.Pause(true);
Player.Pause(false);
