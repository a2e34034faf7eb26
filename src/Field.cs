/*
 * Runs one playable stage: it lazily gathers spawn points and, in Init, records each breakable
 * part with its starting local position. Reset restores every part, stops its tweens and
 * coroutines, and spreads the play time evenly over the parts. Each frame the manager calls one of
 * two update methods. One shrinks the stage in X and Z. The other breaks parts one at a time, each
 * flashing twice before dropping away.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Field : MonoBehaviour
{
    [SerializeField] Transform SpawnPointParent;
    [SerializeField] Transform BreakablePartParent;
    float timer;
    float currentIndex;
    float breakPerTime;
    #region list
    List<Transform> BreakableParts = new List<Transform>();
    List<Transform> BreakablePos = new List<Transform>();
    Dictionary<string, Vector3> Breakable_Pos = new Dictionary<string, Vector3>();
    Coroutine[] coroutines;
    Transform[] spawnPoints;
    #endregion

    #region Property
    public Transform[] SpawnPoints
    {
        get
        {
            // Spawn points are read from SpawnPointParent's children on first access and cached;
            // later child changes are not picked up.
            if (spawnPoints == null)
            {
                var num = this.SpawnPointParent.childCount;
                spawnPoints = new Transform[num];
                for (int i = 0; i < num; i++)
                {
                    spawnPoints[i] = this.SpawnPointParent.GetChild(i);
                }
            }
            return spawnPoints;
        }
    }
    #endregion
    public void Init()
    {
        // Walks children from the last down to index 1, so BreakableParts lists them in reverse
        // child order.
        for (int i = BreakablePartParent.childCount - 1; i > 0; i--) //壊れる部分の座標
        {
            BreakableParts.Add(BreakablePartParent.GetChild(i));
            // Dictionary.Add throws on a repeated key, so child names must be unique and Init must
            // run only once per field.
            Breakable_Pos.Add(BreakablePartParent.GetChild(i).name, BreakablePartParent.GetChild(i).localPosition);
        }

        // One coroutine slot per child, indexed the same way as BreakableParts.
        coroutines = new Coroutine[BreakablePartParent.childCount];
    }
    Vector3 GetBreakablePos(string trans) //壊れる部分の初期座標を取得する
    {
        Vector3 pos = new Vector3();
        // A name missing from the map leaves pos at the zero vector.
        Breakable_Pos.TryGetValue(trans, out pos);
        return pos;
    }

    public void Reset()
    {
        foreach (var part in this.BreakableParts)
        {
            // Tweens are killed before restoring positions, so a running drop tween cannot move
            // the part again after the reset.
            part.DOKill();
            part.localPosition = GetBreakablePos(part.name);

            var renderer = part.GetComponent<MeshRenderer>();
            foreach (var material in renderer.materials)
            {
                material.DOKill();
                material.color = Color.white;
            }
        }

        timer = 0;

        // Gives each part an equal slice of one play, e.g. 60 s over 12 parts means one break
        // every 5 s. With no parts, the float division gives infinity and no part ever breaks.
        breakPerTime = FieldManager.Instance.TimeOfOnePlay / this.BreakableParts.Count;

        for (int i = 0; i < coroutines.Length; i++)
        {
            if (coroutines[i] != null)
            {
                StopCoroutine(coroutines[i]);
                coroutines[i] = null;
            }
        }

        currentIndex = 0;
    }

    public void UpdateStatus()
    {
        // Shrinking stops once X scale is below 0.25.
        if (transform.localScale.x < 0.25f) return;

        // X and Z lose one unit of scale per TimeOfOnePlay seconds; with 60 s and a starting scale
        // of 1, they drop by 1/60 per second and reach 0.25 after 45 s.
        transform.localScale -= new Vector3(1, 0, 1) / FieldManager.Instance.TimeOfOnePlay * Time.deltaTime;
    }
    public void UpdateStatusForBreak()
    {
        timer += Time.deltaTime;

        // With breakPerTime 5 and timer 12, idx is 2. Since currentIndex was 1, part 1 starts
        // breaking; idx equal to the part count still starts the last part.
        int idx = Mathf.FloorToInt(timer / this.breakPerTime);
        if (idx > this.BreakableParts.Count) return;

        if (idx > currentIndex)
        {
            this.coroutines[idx - 1] = StartCoroutine(BreakPart(idx - 1));

        }

        currentIndex = idx;
    }
    /// <summary>
    /// Each part needs at least two materials. Both flash toward red plus gray and back twice over
    /// 2.4 s, then the part falls 40 units in world Y over 0.5 s and frees its coroutine slot.
    /// </summary>
    IEnumerator BreakPart(int idx)
    {
        var part = this.BreakableParts[idx].GetComponent<MeshRenderer>();

        part.materials[0].DOColor(Color.red + Color.gray, 0.6f);
        part.materials[1].DOColor(Color.red + Color.gray, 0.6f);
        yield return new WaitForSeconds(0.6f);
        part.materials[0].DOColor(Color.white, 0.6f);
        part.materials[1].DOColor(Color.white, 0.6f);
        yield return new WaitForSeconds(0.6f);

        part.materials[0].DOColor(Color.red + Color.gray, 0.6f);
        part.materials[1].DOColor(Color.red + Color.gray, 0.6f);
        yield return new WaitForSeconds(0.6f);
        part.materials[0].DOColor(Color.white, 0.6f);
        part.materials[1].DOColor(Color.white, 0.6f);
        yield return new WaitForSeconds(0.6f);

        this.BreakableParts[idx].DOMoveY(-40, 0.5f).SetEase(Ease.InQuad);

        coroutines[idx] = null;
    }

}
