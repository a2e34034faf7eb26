/*
 * Moves a finger icon along a figure-eight: x follows a signed square of sin t and y follows sin
 * 2t, so y completes two cycles per x cycle.
 */
using UnityEngine;

public class FingerMovement : MonoBehaviour
{
    [SerializeField] private RectTransform Finger;
    [SerializeField] float animationSpeed = 0.01f;
    [SerializeField] float width = 100f;
    [SerializeField] float height = 50f;
    float t;

    void Update()
    {
        // t advances a fixed step per frame, so the speed depends on the frame rate; wrapping at
        // 6.25 keeps it within about one sine period.
        t += animationSpeed;
        if (t > 6.25f) t -= 6.25f;

        float x = Mathf.Sin(t);
        x *= Mathf.Abs(x);

        Finger.localPosition = new Vector3(x * width, Mathf.Sin(2 * t) * height - 50f, 0f);
    }
}
