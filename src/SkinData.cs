/*
 * A Unity asset, created from the editor's Create menu, that holds a skin's Model reference and a
 * flag for whether its color can change.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SkinData",
    menuName = "SnowBall/Create SkinData")]
public class SkinData : ScriptableObject
{
    public Model skinPrefab;
    public bool CanChangeColor;
}
