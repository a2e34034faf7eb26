/*
 * Holds a direction whose setter scales any vector longer than 1 to unit length, e.g. (3,0,4)
 * becomes (0.6,0,0.8); shorter vectors are kept as given.
 */
using UnityEngine;

public class ISnowBallInput : MonoBehaviour
{
    Vector3 direction;

    public Vector3 Direction { 
        set {
            direction = value;
            if(direction.magnitude > 1) direction = direction.normalized;
        } 
        get { return this.direction; }    
        }
}
