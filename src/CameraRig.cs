/*
 * Keeps the camera at a fixed direction from a target and scales the distance with the target's X
 * scale.
 */
using UnityEngine;

public class CameraRig : MonoBehaviour
{
    [SerializeField]
    private Transform Target;

    [SerializeField]
    private float ratioBySize;

    private Vector3 defaultDir;

    private float defaultDistance;

    private float currentDistance;

    private void Start()
    {
        this.defaultDir = this.transform.position - this.Target.position;
        this.defaultDistance = this.defaultDir.magnitude * (1 - this.ratioBySize);
        this.defaultDir = this.defaultDir.normalized;

        this.currentDistance = this.defaultDistance;
    }

    private void Update()
    {
        // With a 10-unit starting offset and ratioBySize of 0.5, the base distance is 5, giving
        // 3.5 at scale 1 and 6 at scale 2.
        this.currentDistance = this.defaultDistance * (0.2f + this.ratioBySize * this.Target.localScale.x);

        this.transform.position = this.Target.position + this.defaultDir * this.currentDistance;
    }

    public void ChangeTarget(Transform newTarget)
    {
        this.Target = newTarget;
    }
}
