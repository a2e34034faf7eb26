/*
 * Turns mouse drags into a movement direction on the ground plane by adding each frame's pointer
 * movement to Direction, and clears the direction on release.
 */
using UnityEngine;
public class SwipeController : ISnowBallInput
{
    [SerializeField] float seneitivity = 0.01f;
    Vector3 prevPos, currentPos;

    void Update()
    {
        UpdateMousePosition();
        UpdateController();
    }

    void UpdateMousePosition()
    {
        var startClick = Input.GetMouseButtonDown(0);
        var duringClick = Input.GetMouseButton(0);
        var endClick = Input.GetMouseButtonUp(0);

        //ボタン後に押されるギミック
        if (startClick)
        {
            currentPos = Input.mousePosition;
            // Equal positions on press keep the first frame's delta at zero, so it does not jump
            // from the last release point.
            prevPos = currentPos;
        }
        if (duringClick)
        {
            prevPos = currentPos;
            currentPos = Input.mousePosition;
            
        }
        if (endClick)
        {
            prevPos = currentPos;
            Direction = Vector3.zero;
        }
    }

    void UpdateController()
    {
        var swipeVel = currentPos - prevPos;
        // Screen y maps to world z and the height stays 0; with sensitivity 0.01, dragging 50
        // pixels up adds 0.5 to Direction.z.
        swipeVel.z = swipeVel.y;
        swipeVel.y = 0;
        Direction += swipeVel * seneitivity;
    }
}
