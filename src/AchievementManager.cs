/*
 * Keeps a serialized list of achievements and a save record of unlocked achievement keys. Init
 * sets the initialized flag on the first call only, and CheckAllAchievements runs the login check
 * before the in-game check.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// アチーブメント管理クラス
/// </summary>
public class AchievementManager : SettingsObject<AchievementManager>, IInitializable
{
    [SerializeField]
    List<AchievementBase> achievements = new List<AchievementBase>();

    /// <summary>
    /// セーブデータ
    /// </summary>
    AchievementData data;
    const string AchievementDataKey = "AchievementDataKey";

    public void Init()
    {
        // Repeat calls return here, so initialization happens once per instance.
        if (IsInitialized) return;

        IsInitialized = true;
    }
    /// <summary>
    /// 実績の進捗を確認する（全ての進捗↓）
    /// </summary>
    public void CheckAllAchievements()
    {
        CheckLoginAchievements();
        CheckGameAchievement();
    }

    /// <summary>
    /// ログイン系の実績を進捗を確認する
    /// </summary>
    public void CheckLoginAchievements()
    {


    }

    /// <summary>
    /// ゲーム内の実績を進捗を確認する
    /// </summary>
    public void CheckGameAchievement()
    {


    }
    [System.Serializable]
    class AchievementData
    {
        /// <summary>
        /// Unlocked achievements are recorded by key string; the Serializable attribute lets Unity
        /// serialize this list.
        /// </summary>
        public List<string> UnlockedAchievementKeys = new List<string>();
    }
    delegate void AchievementEventHandler(List<Achievement> unlocked);

}
