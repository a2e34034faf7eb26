using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UniRx;
public class ScoreManager : SingletonMonoBehaviour<ScoreManager> {

    /// <summary>
    /// スコア計算
    /// </summary>
    #region static method & entity
    static readonly int[] expByOrder = {
        100, 100, 50, 30, 20, 10, 5, 3
    };

    static readonly int[] requireExp = {
        10,50,100,200,300,400,500,600,700,800,900,1000,1200,1400,1600,1800,2000,2500,3000,4000,8000,9999999
    };
    public static int[] totalRequireExp;

    static readonly string[] rankNames = {
        "a","b","c","d","e","f","g","h"
    };
    #endregion


    #region local methods
    ReactiveProperty<int> RPKillPerOneGame = new ReactiveProperty<int>();
    ReactiveProperty<int> RPTotalKillCount = new ReactiveProperty<int>();
    ReactiveProperty<float> RPMaxSnowballSizeRate = new ReactiveProperty<float>();
    ReactiveProperty<int> RPExp = new ReactiveProperty<int>();
    ReactiveProperty<int> RPRank = new ReactiveProperty<int>();
    ReactiveProperty<int> RPTopCount = new ReactiveProperty<int>();

    public event Action<BallHolderController> OnAddPlayerName;
    

    public int Exp {
        get { return RPExp.Value; }
    }

    public int Rank { get { return RPRank.Value; } }

    public int prevRank { get; private set; }

    public int KillPerOneGame {
        get { return RPKillPerOneGame.Value; }
    }

    public float MaxSnowballSizeRate
    {
        get { return RPMaxSnowballSizeRate.Value; }
    }

    public int PlayerOrder { get; private set; } //何位だったのか

    public int BestOrder { get; private set; }
    public int TopCount { get { return RPTopCount.Value; } }

    public int TotalKillCount { get { return RPTotalKillCount.Value; } }

    public int currentExp { get; private set; }

    List<BallHolderController> ranking = new List<BallHolderController>(); //残ってるプレイヤーの順位
    public IEnumerable<BallHolderController> OrderOfName { get { return ranking; } }


    /// <summary>
    /// マネージャー外で変更可能なreadonlyな変数
    /// </summary>
    #region ReactiveProperties
    public IObservable<int> OnUpdateKillPerOneGame { get { return RPKillPerOneGame; } }
    public IObservable<int> OnUpdateTotalKill { get { return RPTotalKillCount; } }
    public IObservable<float> OnUpdateMaxSnowballSizeRate { get { return RPMaxSnowballSizeRate; } }
    public IObservable<int> OnUpdateExp { get { return RPExp; } }
    public IObservable<int> OnUpdateRank { get { return RPRank; } }
    public IObservable<int> OnUpdateTopCount { get { return RPTopCount; } }
    #endregion

    /// <summary>
    /// 保存関連
    /// </summary>
    #region store-key
    static class keys
    {
        public static string exp = "Exp";
        public static string rank = "Rank";
        public static string bestOrder = "BestOrder";
        public static string topCount = "orderCount";
        public static string totalKill = "totalKillCount";
        public static string ballSizeRate = "ballSizeRate";
    }

    #endregion
    KeyValueStore store;
    #endregion


    /// <summary>
    /// contents
    /// </summary>
    #region contents
    void Awake()
    {
        store = KeyValueStore.Get("DefaultKVS");

        RPExp.Value = store.GetInt(keys.exp, 0);
        RPRank.Value = store.GetInt(keys.rank, 0);
        BestOrder = store.GetInt(keys.bestOrder, 0);
        RPTopCount.Value = store.GetInt(keys.topCount, 0);
        RPTotalKillCount.Value = store.GetInt(keys.totalKill, 0);
        RPMaxSnowballSizeRate.Value = store.GetFloat(keys.ballSizeRate, 0);
        //全部足す
        totalRequireExp = new int[requireExp.Length];
        int sum = 0;
        for(int i=0;i< requireExp.Length; i++)
        {
            sum += requireExp[i];
            totalRequireExp[i] = sum;
        }
    }

    [SerializeField]
    BallHolderController player;
    float GameStartTime;
    int LifeSaverCount;
    void Start()
    {
        StateManager.CountDown
            .OnStart
            .Subscribe(_ => {
                ResetScoreOnStartGame();
            });
        
        StateManager.Game
            .OnStart
            .Subscribe(_ =>
            {
            });
        #region UpdateScore
        StateManager.Game
            .OnUpdate
            .Subscribe(_ => {
                UpdateScore();
            });
        #endregion

        #region LosePlayer
        StateManager.LosePlayer
            .OnStart
            .Subscribe(_ => {
            });
        #endregion

        #region Success
        StateManager.Success
            .OnStart
            .Subscribe(_ => {
                PlayerOrder = 1;
            });
        #endregion

        #region Result
        StateManager.Result
            .OnStart
            .Subscribe(_ => {
                prevRank = Rank;
                currentExp = CalcExp(KillPerOneGame, PlayerOrder);
                AddExp(currentExp);
                SaveScore();
            });
        #endregion

        #region Back
        StateManager.Back
            .OnStart
            .Subscribe(_ => {
                SaveScore();
            });
        #endregion

        #region GameRule
        GameRuleController.Instance.OnDeadPlayer += player => {
            if(player == this.player)
            {
                PlayerOrder = GameRuleController.Instance.PlayerNum - ranking.Count; //負けたときの順位を決める．
#if UNITY_EDITOR
                Debug.Log(PlayerOrder);
#endif
            }
            AddPlayerToOrder(player);
        };

        GameRuleController.Instance.OnWonPlayer += enemy => {
            AddPlayerToOrder(enemy);
        };
        #endregion
        #region KillPlayer
        player.OnKillPlayer += _ => {
            RPKillPerOneGame.Value++;
            RPTotalKillCount.Value++;
        };
        #endregion
    }

    public void AddPlayerToOrder(BallHolderController player)
    {
        if (ranking.Contains(player))
        {
            return;
        }
        ranking.Add(player);
        if (OnAddPlayerName != null) OnAddPlayerName(player);
    }


    public int AddExtExp(float mul)
    {
        mul -= 1;
        if(mul < 0)
        {
            return 0;
        }
        return (int)(currentExp*mul);
    }
    public static int ExpByOrder(int order)
    { 
        if (order >= expByOrder.Length)
        {
            return 1;
        }
        return expByOrder[order];
    }

    void ResetScoreOnStartGame()
    {
        RPKillPerOneGame.Value = 0;
        RPMaxSnowballSizeRate.Value = 0f;
        ranking.Clear();
        PlayerOrder = 0 ;
    }
    void UpdateScore()
    {
        SnowBall ball = player.heldBall;
        float curSize =  (ball == null ? 0:ball.Size) / player.transform.localScale.y;
        if (curSize > RPMaxSnowballSizeRate.Value)
        {
            RPMaxSnowballSizeRate.Value = curSize;
        }
    }

    public static int CalcExp(int killCount, int order)
    {
        return 10 + killCount * 10 + ExpByOrder(order);
    }

    void AddExp(int exp)
    {
#if UNITY_EDITOR
        Debug.Log("add exp: "+Exp+"-("+exp+")>"+(Exp+exp));
#endif
        RPExp.Value += exp;
        int next = Rank;
        for (; Exp >= totalRequireExp[next]; next++)
        {
        }
        RPRank.Value = next;
        if (PlayerOrder == 1)
        {
            RPTopCount.Value++;
        }
    }
    void SaveScore()
    {
        store.Set<int>(keys.exp, Exp);
        store.Set<int>(keys.rank, Rank);
        // 0 is the default of a fresh install, before any game has been placed.
        if (BestOrder == 0 || BestOrder > PlayerOrder)
        {
            BestOrder = PlayerOrder;
            store.Set<int>(keys.bestOrder, PlayerOrder);
        }
        store.Set<int>(keys.topCount, TopCount);
        store.Set<int>(keys.totalKill, TotalKillCount);
        if (MaxSnowballSizeRate > store.GetFloat(keys.ballSizeRate, 0))
        {
            store.Set<float>(keys.ballSizeRate, MaxSnowballSizeRate);
        }
    }

    #endregion
}
