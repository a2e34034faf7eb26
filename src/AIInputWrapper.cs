/*
 * Chooses and runs an AI controller for one character. Start finds the character and the
 * field-collider mask and then picks a random behaviour. Update hands every frame to that
 * controller.
 */
using UnityEngine;

/// <summary>
/// AI入力を他のスクリプトとinterfaceで噛み合わせるためのラッパー
/// </summary>
public class AIInputWrapper : ISnowBallInput
{
    private AIControllerRandomWalk ai;
    private BallHolderController character;
    private int layerMask;

    public enum AiType
    {
        Random,
        Stay,
        RandomWalk,
        AttackPlayer,
        TargetToComeNear,
    }

    void Start()
    {
        character = GetComponent<BallHolderController>();
        layerMask = LayerMask.GetMask("FieldCollider");
        ChangeAI(AiType.Random);
    }

    void Update()
    {
        ai.Update();
    }

    public void ChangeAI(AiType type = AiType.Random)
    {
        if(type == AiType.Random)
        {
            // Random.Range with ints excludes its upper bound, so this gives 2 (RandomWalk) or 3
            // (AttackPlayer); Stay and TargetToComeNear are never drawn.
            type = (AiType)Random.Range(2, 4);
        }


        switch (type)
        {
            case AiType.Stay:
                this.ai = new AIControllerStay();
                break;

            case AiType.RandomWalk:
                this.ai = new AIControllerRandomWalk();
                break;

            case AiType.AttackPlayer:
            case AiType.TargetToComeNear:
                this.ai = new AIControllerAttackPlayer();
                break;
        }

        // Init must follow construction, because the controllers read the input and the character
        // from it.
        ai.Init(this, this.character, layerMask);
    }
}
