/*
 * Drives the title screen. It loads the saved player name into the player and the input field, and
 * toggles the title objects and the home banner as the Title, Matching and CountDown states start.
 * The buttons shift state, and edits to the name field are written back to the store.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx;
using System;

public class TitleUI : SingletonMonoBehaviour<TitleUI>
{
    [SerializeField] private BallHolderController Player;
    [SerializeField] private InputField PlayerNameField;
    [SerializeField] private Image Blind;
    [SerializeField] private GameObject TitleScene;
    [SerializeField] private GameObject hasNewSkinIcon;
    [SerializeField] private Button OpenSettingButton, PreviousRewardButton;
    [SerializeField] private GameObject ExtendLifeViewer;

    private KeyValueStore dataStore;

    void Start()
    {
        TitleScene.SetActive(true);
        // dataStore must be set here before OnChangedName can persist edits.
        dataStore = KeyValueStore.Get("DefaultKVS");

        Player.PlayerName = dataStore.Get<string>("PlayerName");
        PlayerNameField.text = Player.PlayerName;

        StateManager.Title.OnStart.Subscribe(_ => {
            TitleScene.SetActive(true);
            gameObject.SetActive(true);
            NativeClass.ShowBanner(BannerLocation.HomeBanner);
        });

        StateManager.Matching.OnStart.Subscribe(_ => {
            // Matching hides this object but leaves TitleScene active until CountDown starts.
            gameObject.SetActive(false);
        });

        StateManager.CountDown.OnStart.Subscribe(_ => {
            TitleScene.SetActive(false);
            NativeClass.HideBanner(BannerLocation.HomeBanner);
        });
    }

    public void OnClickStartButton() {
        StateManager.Instance.ShiftTo(StateManager.Matching);
    }

    public void OnChangedName() {
        Player.PlayerName = PlayerNameField.text;
        // Saved under the same "PlayerName" key that Start reads, so the name survives the next
        // launch.
        dataStore.Set<string>("PlayerName", Player.PlayerName);
    }

    public void OnClickSkinButton() {
        StateManager.Instance.ShiftTo(StateManager.SkinUI);
    }
}
