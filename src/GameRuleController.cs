/*
 * Runs match rules around one player and a set of spawned enemies. On Matching start, enemies are
 * created inactive with shuffled names and ranks near the player's. On CountDown start they are
 * placed at shuffled spawn points and given gravity; on Title start they are destroyed. Their
 * physics steps are driven from the fixed updates of the Game, LosePlayer and Result states. Each
 * death goes through LosePlayer, which counts survivors, fires events, switches enemy AI as the
 * field thins and moves to Success when the player outlasts all enemies.
 */
using System;
using System.Collections.Generic;
using UniRx;
using System.Linq;
using UnityEngine;

public class GameRuleController : SingletonMonoBehaviour<GameRuleController>
{
    public BallHolderController Player { get { return player; }}
    [SerializeField] BallHolderController player;
    [SerializeField] int enemyNum = 8;
    public List<BallHolderController> ActiveEnemies { get; } = new List<BallHolderController>();

    [SerializeField] BallHolderController EnemyPrefab;
    static string[] nameList = {"DG_Jone","开心的记忆","Alston","童色安年","Beck","流年碎","Blake","Christ","夏末初心","Devin"
    ,"Edison","局外人","Frank","圣诞树@","Angelia","Cherry","sky_雪人","雪狼*","Jonas","梦之队","Albert","传奇剑仙","Bear_小熊",
    "Tiger_S","Steven.Jd","Ombama","L.James","Tony.唐","Roses","Wolf@","$Monogo","_Panada","_Clock"};


    /// <summary>
    /// Enemies plus the one player, e.g. 8 + 1 = 9; PoolManager sizes its pools from this value.
    /// </summary>
    public int PlayerNum => this.enemyNum + 1;

    /// <summary>
    /// Survivors in the current match: reset to PlayerNum in InitGame and decremented in
    /// LosePlayer.
    /// </summary>
    int nowPlayerCount;

    public event System.Action<BallHolderController> OnDeadPlayer;
    public event System.Action<BallHolderController> OnWonPlayer;
    // Start is called before the first frame update
    void Start()
    {

        StateManager.Title.OnStart.Subscribe(_ =>
        {
            this.DeletePlayer();
        });
        StateManager.Matching.OnStart.Subscribe(_ =>
        {
            this.InitGame();
        });
        StateManager.CountDown.OnStart.Subscribe(_ =>
        {
            this.InitEnemiesTransform();
        });


        // With enemies still alive, the player's death shifts to the LosePlayer state and sets
        // every enemy to random walking.
        player.OnDead += () =>
        {
            if (ActiveEnemies.Count == 0)
            {
                return;
            }

            StateManager.Instance.ShiftTo(StateManager.LosePlayer);
            ChangeAllEnemiesAI(AIInputWrapper.AiType.RandomWalk);
        };

        StateManager.Title.OnStart.Subscribe(_ =>
        {
            foreach (var enemy in this.ActiveEnemies)
            {
                enemy.Destroy();
            }
        });

        Observable.Merge(
            StateManager.Game.OnFixedUpdate,
            StateManager.LosePlayer.OnFixedUpdate,
            StateManager.Result.OnFixedUpdate)
            .Subscribe(_ =>
            {
                foreach (var enemy in this.ActiveEnemies)
                {
                    enemy._FixedUpdate();

                }
            });

        // This second handler also runs when the player dies, after the one above, and counts the
        // loss.
        player.OnDead += () =>
        {
            LosePlayer(player);
            Debug.Log(nowPlayerCount + "         this.nowplayer count  +   player");
            Debug.Log(ActiveEnemies.Count + "                this.activeEnemiesCount   +   player");
        };



    }
    void InitGame()
    {
        setEnemies(enemyNum);
        this.nowPlayerCount = this.PlayerNum;
    }


    void setEnemies(int enemyNum)
    {
        // The static name array is reshuffled with random Guid keys each match. Enemies take names
        // by index, so enemyNum must not exceed the 33 names.
        nameList = nameList.OrderBy(i => Guid.NewGuid()).ToArray(); // C# で配列をシャッフルする - Qiita
        for (int i = 0; i < enemyNum; i++)
        {
            CreateEnemy(i);
        }
    }




    void CreateEnemy(int idx)
    {

        // The int Range gives an offset from -10 to 9, and the clamp keeps the rank a valid index,
        // e.g. player rank 3 with offset -7 gives -4, clamped to 0.
        var rank = ScoreManager.Instance.Rank + UnityEngine.Random.Range(-10, 10);
        rank = Mathf.Clamp(rank, 0, ScoreManager.totalRequireExp.Length - 1);

        var enemy = Instantiate(EnemyPrefab, transform);

        // The enemy stays inactive and without gravity until InitEnemiesTransform places it at
        // CountDown start.
        enemy.gameObject.SetActive(false);
        enemy.PlayerName = nameList[idx];

        // Each enemy's death is routed through LosePlayer with that enemy.
        enemy.OnDead += () => LosePlayer(enemy);

        enemy.Rank = rank;

        enemy.GetComponent<Rigidbody>().useGravity = false;

        SkinManager.Instance.GetRandomSkin().RegisterController(enemy);
        // The enemyNum field, not a parameter, decides the AI: a lone enemy attacks the player,
        // otherwise enemies use TargetToComeNear.
        enemy.GetComponent<AIInputWrapper>().ChangeAI(enemyNum == 1 ? AIInputWrapper.AiType.AttackPlayer : AIInputWrapper.AiType.TargetToComeNear);

        this.ActiveEnemies.Add(enemy);
    }

    void InitEnemiesTransform()
    {

        var points = FieldManager.Instance.currentField.SpawnPoints;
        points = points.OrderBy(_ => Guid.NewGuid()).ToArray(); // C# で配列をシャッフルする - Qiita

        int counter = 0;
        foreach (var enemy in this.ActiveEnemies)
        {
            var rand = UnityEngine.Random.insideUnitCircle * 4;
            // Points are reused in turn when enemies outnumber them, e.g. 8 enemies on 5 points
            // puts enemies 5 to 7 on the first three. Each gets a random offset within radius 4,
            // and a height of 11 from which gravity drops it.
            var pos = points[counter++ % points.Length].position + new Vector3(rand.x, 0, rand.y);
            pos.y = 11;

            enemy.gameObject.SetActive(true);
            enemy.transform.SetParent(transform);
            enemy.initAttitude();
            enemy.transform.position = pos;
            enemy.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.value * 360, 0);
            enemy.GetComponent<Rigidbody>().useGravity = true;

            enemy.SetSnowBall();
        }

    }
    float RandomFieldPos()
    {
        // The int overload returns -13 to 12.
        return UnityEngine.Random.Range(-13, 13);
    }
    void DeletePlayer()
    {
        foreach (var enemy in this.ActiveEnemies)
        {
            enemy.Destroy();
        }
        this.ActiveEnemies.Clear();
    }

    void LosePlayer(BallHolderController machine)
    {
        // Once only one survivor is counted, further deaths change nothing.
        if (this.nowPlayerCount <= 1) return;



        nowPlayerCount--;

        // Dead enemies leave the list at once and are destroyed after 2 s; the player stays in
        // place.
        if (Player != machine)
        {
            this.ActiveEnemies.Remove(machine);
            Destroy(machine.gameObject, 2f);
        }

        OnDeadPlayer?.Invoke(machine);

        // The following checks apply only while the player is alive. Zero enemies shifts to
        // Success and then, below, raises OnWonPlayer with the player. Two enemies switch to
        // attacking the player. One enemy switches to Stay and raises OnWonPlayer with that enemy.
        if (!player.isDead && ActiveEnemies.Count <= 0)  // player win
        {
            Debug.Log("                               success");
            StateManager.Instance.ShiftTo(StateManager.Success);
        }

        if (!player.isDead && ActiveEnemies.Count == 2)
        {
            ChangeAllEnemiesAI(AIInputWrapper.AiType.AttackPlayer);
        }


        if (!player.isDead && ActiveEnemies.Count == 1)
        {
            ChangeAllEnemiesAI(AIInputWrapper.AiType.Stay);
            OnWonPlayer?.Invoke(ActiveEnemies.First());
        }


        if (!player.isDead && ActiveEnemies.Count == 0)
        {
            OnWonPlayer?.Invoke(player);
        }




    }

    public void ChangeAllEnemiesAI(AIInputWrapper.AiType type)
    {
        foreach (var enemy in this.ActiveEnemies)
        {
            // Each enemy must carry an AIInputWrapper component.
            enemy.GetComponent<AIInputWrapper>().ChangeAI(type);
        }
    }


}
