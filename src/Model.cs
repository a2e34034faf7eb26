/*
 * A skin model bound to one BallHolderController. SetColor tints the body and rents one pooled
 * trail per anchor. Jumping or dying casts the current trails off and rents a fresh set, landing
 * sets each current trail's time to 4, and each kill rescales the trail widths to the controller's
 * size. RegisterController hooks these reactions to the controller's events, and every handler is
 * removed when the model is destroyed.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using System.Collections.Generic;

public class Model : MonoBehaviour
{
    [SerializeField] List<Transform> trailAnchors;
    [SerializeField] int bodyMaterialIndex;
    [SerializeField] float traillWidth = 0.1f;

    List<TrailForPool> trails = new List<TrailForPool>();

    BallHolderController controller;
    public void SetColor(Color color)
    {
        // Tints the body material, then rents one trail per anchor; calling this again adds more
        // trails without returning the old ones.
        GetComponent<Renderer>().materials[bodyMaterialIndex].color = color;
        foreach (var an in trailAnchors)
        {
            var trail = PoolManager.Instance.wheelTrailPool.Rent();
            trail.transform.position = an.position;

            trail.startWidth = traillWidth;
            trail.Init(0.0f, an, PoolManager.Instance.wheelTrailPool);
            this.trails.Add(trail);
        }
    }

    public Color GetColor(){
        return GetComponent<Renderer>().materials[bodyMaterialIndex].color;
    }
    public void RegisterController(BallHolderController controller)
    {
        this.controller = controller;
        // Parenting with worldPositionStays false keeps the local transform; the next line then
        // moves the model onto the controller's position.
        this.transform.SetParent(controller.transform, false);
        transform.position = controller.transform.position;

        controller.OnJumping += this.CastOffTrail;
        controller.OnLanding += this.ReactivateTrail;
        // The death handler is held in a variable so the same delegate instance can be removed
        // later.
        System.Action onDead = () => this.CastOffTrail(Vector3.zero);
        controller.OnDead += onDead;

        // Unhooks the jump, landing and death handlers when the model is destroyed, so a
        // controller that outlives its skin does not call into it.
        this.gameObject.OnDestroyAsObservable().Subscribe(_ =>
        {
            controller.OnJumping -= this.CastOffTrail;
            controller.OnLanding -= this.ReactivateTrail;
            controller.OnDead -= onDead;
        });

        System.Action<int> onKillPlayer = _ => {
            foreach( var trail in this.trails){
                // Width follows the controller's X scale, e.g. 0.1 at scale 1.5 becomes 0.15; the
                // int argument is not read.
                trail.startWidth = traillWidth * controller.transform.localScale.x;
            }
        };
        controller.OnKillPlayer += onKillPlayer;
        this.gameObject.OnDestroyAsObservable().Subscribe(_ => controller.OnKillPlayer -= onKillPlayer);
    }

    void CastOffTrail(Vector3 blowDir)
    {
        foreach (var trail in this.trails)
        {
            // Old trails are cast off with a value of 6 and dropped from the list before a new set
            // is rented per anchor.
            trail.CastOffTrail(6.0f);
        }

        trails.Clear();

        foreach (var an in trailAnchors)
        {
            var trail = PoolManager.Instance.wheelTrailPool.Rent();
            trail.transform.position = an.position;
            
            trail.Init(0.0f, an, PoolManager.Instance.wheelTrailPool);
            // Without a registered controller, new trails get width 1.
            trail.startWidth = controller != null ? traillWidth * controller.transform.localScale.x : 1f;
            trails.Add(trail);

        }

    }

    void ReactivateTrail(){
        foreach(var trail in this.trails){
            trail.time = 4f;
        }
    }
}
