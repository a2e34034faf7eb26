/*
 * Places a screen-space marker that points toward an off-screen player, labelled with an arrow and
 * the player's name in the given colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class DirectionGuide : MonoBehaviour
{
    public Camera camera;

    [SerializeField]
    private Text nameText;

    //Playerの場所を知る
    private BallHolderController target;

    public void Init(BallHolderController player, Color color)
    {
        this.target = player;
        this.nameText.text = string.Format("▲" + "\n" + "{0}", player.PlayerName);
        this.nameText.color = color;
    }

    public void UpdatePosition()
    {
        // ターゲットが存在しない場合は画面外に置く。
        if (this.target == null || this.target.isDead)
        {
            this.transform.position = Vector3.one *  -10000f;
            return;
        }

        Vector2 pos = RectTransformUtility.WorldToScreenPoint(this.camera, this.target.transform.position);
        // This is the angle from the screen centre in radians, with zero pointing up. A target off
        // the right edge at mid-height gives -90 degrees after conversion, which turns the arrow
        // clockwise to face right.
        float angle = Mathf.Atan2(-pos.x + Screen.width * 0.5f, pos.y - Screen.height * 0.5f);

        if ( 0 < pos.x && pos.x < Screen.width  && 0 < pos.y && pos.y < Screen.height)
        {
            // A visible target needs no guide, so the marker is moved off screen.
            pos.x = -1000;
            pos.y = -1000;
        }
        else
        {
            pos.x = Mathf.Clamp(pos.x, 25f, Screen.width - 25f);
            pos.y = Mathf.Clamp(pos.y, 25f, Screen.height - 25f);
        }

        this.transform.position = pos;
        this.transform.rotation = Quaternion.Euler(0f, 0f, angle * 57.295f);
    }
}
