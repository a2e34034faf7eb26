/// <summary>
/// Holds the character still every frame, skipping the base timer, steering and edge checks.
/// </summary>
public class AIControllerStay : AIControllerRandomWalk
{
    public override void Update()
    {
        this.input.Direction = UnityEngine.Vector2.zero;
    }
}
