/*
 * Keeps a UI name tag above one player on screen. On each fixed update of the countdown, game,
 * lose and result states, it projects the target to screen space and offsets it. When no player is
 * set or the player is dead, it parks the tag far off screen. SetPlayer supplies the target, name
 * text and rank icon.
 */
using UnityEngine.UI;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class NameAnchor : MonoBehaviour
{
    // プレイヤーNameタグ表示用クラス
    [SerializeField] Text text;
    [SerializeField] Image rankIcon;

    public Camera Camera;

    BallHolderController Player;

    Transform Target;//表示したいオブジェクトのTransform

    // Start is called before the first frame update
    void Start()
    {
        Observable.Merge(
            StateManager.CountDown.OnFixedUpdate,
            StateManager.Game.OnFixedUpdate,
            StateManager.LosePlayer.OnFixedUpdate,
            StateManager.Result.OnFixedUpdate)
            .Subscribe(_ =>
            {
                if(Player == null || Player.isDead){
                    // The tag is moved, not disabled, so the subscription keeps running; it
                    // returns only while the player is set and alive.
                    transform.position = Vector3.one * -10000f;
                    return;
                }

                var pos = transform.position;
                // The screen point comes back as a Vector2 with z 0. It is shifted 120 px up and
                // 50 px left, e.g. (400,300) becomes (350,420).
                pos = RectTransformUtility.WorldToScreenPoint(Camera, Target.position);
                pos += Vector3.up * 120;
                pos.x -= 50;
                transform.position =   pos;//オブジェクト追従
            }).AddTo(this);

    }

    public void SetPlayer(BallHolderController player){
        this.Player = player;
        this.Target = player.transform;
        text.text = Player.PlayerName;
        rankIcon.sprite = RankIcons.Instance.GetImageFromIdx(player.Rank);
    }
}
