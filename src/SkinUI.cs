/*
 * Singleton skin-selection UI that declares its serialized references, a current index and a list
 * of per-skin entries; Start only logs a message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx;
using UnityEngine.EventSystems;

public class SkinUI : SingletonMonoBehaviour<SkinUI>

{
    public bool HasUnusedSkin { get; private set; }

    [SerializeField] private Transform wrap;
    [SerializeField] private Transform SkinSelectorBase;
    [SerializeField] private Transform SkinSelectButtonPrefab;
    [SerializeField] private Button SelectSkinButton;

    private Color selectedColor;

    private int currentIndex = 0;

    private List<SkinUIData> skinDataList = new List<SkinUIData>();

    /// <summary>
    /// Groups, for one skin, its UI model instance, skin, data and new-skin icon.
    /// </summary>
    public class SkinUIData {
        public Model skinUiInstance;
        public Skin skin;
        public SkinData skinData;
        public GameObject newSkinIcon;
    }

    void Start() {
        Debug.Log("SkinUi");
    }
}
