/*
 * Loads the vibration and render-quality settings from the "SnowBallSetting" key-value store into
 * reactive properties that views can observe and change, and exposes a few fixed feature switches
 * as read-only properties.
 */
using System;

using UnityEngine;
using UniRx;
using DG.Tweening;
public class SettingManager : SingletonMonoBehaviour<SettingManager> {

    #region store-key
    static class keys
    {
        public static string vibration = "Exp";
        public static string renderQuality = "Rank";
    }
    #endregion
    /// <summary>
    /// qualityをProperty化して，viewはそれを検知し，更にviewがReactivePropertyの変更を要求するようにする
    /// </summary>
    #region ReactiveProperties
    public ReactiveProperty<bool> RPEnableVibration = new ReactiveProperty<bool>(true);
    public ReactiveProperty<int> RPRenderQuality = new ReactiveProperty<int>();
    #endregion
    /// <summary>
    /// wrapper for constants
    /// </summary>
    #region constants
    bool enableSnowballBounce = true;
    bool enableBreakField = true;
    bool enablePrevLifeSaverReward = true;
    bool enableCollectName = true;
    bool enableMatchingUI = true;
    bool enableKillCameraResult = true;
    int interstitialSec = 30;

    /// <summary>
    /// These switches keep their initial values, because nothing in this class writes the backing
    /// fields after construction.
    /// </summary>
    public bool EnableSnowballBounce { get { return enableSnowballBounce; } }
    public bool EnableBreakField { get { return enableBreakField; } }
    public bool EnableMatchingUI { get { return enableMatchingUI; } }
    public bool EnableKillCameraResult { get { return enableKillCameraResult; } }
    #endregion

    KeyValueStore store;
    bool isFetchedRemoteConfigFirst;
    void Awake()
    {
        store = KeyValueStore.Get("SnowBallSetting");
        // A missing key leaves vibration on by default, so only a stored value can turn it off.
        RPEnableVibration.Value = !store.HasKey(keys.vibration)?true:store.GetBool(keys.vibration, false);
        // Render quality falls back to 0 when the key is missing and also through GetInt's
        // default.
        RPRenderQuality.Value = !store.HasKey(keys.renderQuality)?0:store.GetInt(keys.renderQuality, 0);
        RPRenderQuality
            .Subscribe(_ => {

            });
    }
}
