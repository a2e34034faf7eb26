/*
 * Builds player models by instantiating a skin prefab and tinting it with one of the configured
 * colors, and dresses the player in the first prefab and color at start.
 */
using System;

using UnityEngine;
using UniRx;
public class SkinManager : SingletonMonoBehaviour<SkinManager> {
    [SerializeField]
    private PlayerStateController PlayerState;
    [SerializeField]
    private Transform TitleSkinViewer;
    [SerializeField]
    private Model[] SkinPrefabs;
    [SerializeField]
    private Color[] colors;
    void Start () {
        PlayerState.ChangeSkin(GetSkin(0, 0));
    }

    void SetColor(Color color)
    {
    }

    void GetColor()
    {

    }


    public Model GetSkin(int skinIndex,int colorIndex)
    {
        var skin = UnityEngine.Object.Instantiate(SkinPrefabs[skinIndex]);
        skin.SetColor(colors[colorIndex]);
        return skin;
    }

    public Model GetRandomSkin()
    {
        // Integer Random.Range excludes its upper bound, so every prefab and color index can be
        // picked.
        return GetSkin(UnityEngine.Random.Range(0, SkinPrefabs.Length), UnityEngine.Random.Range(0, colors.Length));
    }

}
