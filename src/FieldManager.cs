/*
 * Holds the stages and picks one per match. Start initializes every stage and hides it. Each
 * Matching start then hides the previous field, activates a random one and resets it. Updates in
 * the Game, Result and LosePlayer states advance the current field by breaking or shrinking, as
 * the break-field setting selects.
 */
using UnityEngine;
using UniRx;

public class FieldManager : SingletonMonoBehaviour<FieldManager>
{
    [SerializeField] Field[] stages;
    [SerializeField] float timeOfOnePlay = 60f;
    public Field currentField { get; private set; }

    public float TimeOfOnePlay
    {
        get { return timeOfOnePlay; }
    }
    void Start()
    {
        foreach (var field in this.stages)
        {
            field.Init();
            field.gameObject.SetActive(false);
        }

        StateManager.Matching.OnStart.Subscribe(_ =>
        {
            if (currentField != null) currentField.gameObject.SetActive(false);

            // The int overload excludes the upper bound, so only stages[0] or stages[1] can be
            // chosen.
            var idx = Random.Range(0, 2);
            currentField = stages[idx];
            currentField.gameObject.SetActive(true);
            currentField.Reset();
        });

        StateManager.Game.OnUpdate.Subscribe(_ =>
        {
            UpdateStatus();
        });

        StateManager.Result.OnUpdate.Subscribe(_ =>
        {
            UpdateStatus();
        });
        StateManager.LosePlayer.OnUpdate.Subscribe(_ => {
            UpdateStatus();
        });
    }

    void UpdateStatus()
    {
        // currentField is assigned on Matching start; this relies on that state starting before
        // any of the update states.
        if (SettingManager.Instance.EnableBreakField) this.currentField.UpdateStatusForBreak();
        else this.currentField.UpdateStatus();

    }
}
