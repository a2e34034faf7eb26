/*
 * Static Init reaches the singleton instance and calls SetAchievement on it, so the instance must
 * be available when Init is called.
 */
using UniRx;
using UnityEngine;

public class SnowBallAchievement : SingletonMonoBehaviour<SnowBallAchievement>
{   
    public static void Init(){
        Instance.SetAchievement();
    }

    void SetAchievement(){

    }

    private void Awake()
    {
    }
}
