/*
 * Switches the camera between a fixed title pose and a game pose, and turns the follow rig on or
 * off as game states start. From the countdown the rig follows the player, and Success or
 * LosePlayer stop it. At Result, in kill-cam mode, it follows the player's last thrower until that
 * character dies.
 */
using UniRx;
using UnityEngine;

public class CameraState : MonoBehaviour
{
    [SerializeField]
    private BallHolderController Player;

    [SerializeField]
    private new Camera camera;

    [SerializeField]
    private CameraRig cameraRig;

    [SerializeField]
    private CameraSetting InTitleSetting;

    [SerializeField]
    private CameraSetting InGameSetting;

    [System.Serializable]
    private class CameraSetting
    {
        public Vector3 position;
        public Vector3 rotation;
        public float FieldOfView;
    }

    /// <summary>
    /// The value is -1 before any pose is applied, 1 for the game pose and 2 for the title pose;
    /// the Change methods do nothing when that pose is already set.
    /// </summary>
    private int index = -1;

    private bool isKillCamMode
    {
        // Kill-cam needs the setting enabled and a PlayerOrder of 2 or more.
        get
        {
            return SettingManager.Instance.EnableKillCameraResult
                && 2 <= ScoreManager.Instance.PlayerOrder;
        }
    }

    private void Awake()
    {
        this.ChangeTitleState();
    }

    private void Start()
    {
        this.cameraRig.enabled = false;

        StateManager.Title.OnStart.Subscribe(_ =>
        {
            this.cameraRig.enabled = false;
            this.ChangeTitleState();
        });

        StateManager.CountDown.OnStart.Subscribe(_ =>
        {
            this.cameraRig.enabled = true;
            this.cameraRig.ChangeTarget(this.Player.transform);
            this.ChangeGameState();
        });

        StateManager.Success.OnStart.Subscribe(_ =>
        {
            this.cameraRig.enabled = false;
        });

        StateManager.LosePlayer.OnStart.Subscribe(_ =>
        {
            this.cameraRig.enabled = false;
        });

        StateManager.Result.OnStart.Subscribe(_ =>
        {
            BallHolderController otherPlayer = this.Player.LastBlowPlayer;
            if (this.isKillCamMode && otherPlayer != null)
            {
                // A thrower who is already dead is not followed.
                if (otherPlayer.isDead)
                {
                    return;
                }

                this.cameraRig.enabled = true;
                this.cameraRig.ChangeTarget(otherPlayer.transform);

                // Following stops once the followed character dies.
                otherPlayer.OnDead += () =>
                {
                    this.cameraRig.enabled = false;
                };
            }
        });
    }

    public void ChangeGameState()
    {
        if (this.index == 1)
        {
            return;
        }

        this.index = 1;
        this.ChangeState(this.InGameSetting);
    }

    public void ChangeTitleState()
    {
        if (this.index == 2)
        {
            return;
        }

        this.index = 2;
        // Unlike ChangeGameState, this also turns off the follow rig.
        this.cameraRig.enabled = false;
        this.ChangeState(this.InTitleSetting);
    }

    private void ChangeState(CameraSetting setting)
    {
        this.camera.transform.position = setting.position;
        this.camera.transform.rotation = Quaternion.Euler(setting.rotation);
        this.camera.fieldOfView = setting.FieldOfView;
    }
}
