/*
 * Runs the game's screen flow as a fixed graph of named states with one static current state.
 * Awake registers the allowed transitions, and ShiftTo moves along them, firing the old state's
 * OnEnd and then the new state's OnStart. Every Update and FixedUpdate is passed to the current
 * state's subjects, so other components react by subscribing to a state's events. Start drives the
 * automatic steps: Title two frames after start, Result one second after LosePlayer begins, and
 * Title again as soon as Back begins.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UniRx;
using System;
using System.Linq;
public class StateManager : SingletonMonoBehaviour<StateManager>
{
    public class State
    {
        private Subject<Unit> StartSubject = new Subject<Unit>();
        private Subject<Unit> EndSubject = new Subject<Unit>();
        private Subject<Unit> UpdateSubject = new Subject<Unit>();
        private Subject<Unit> FixedUpdateSubject = new Subject<Unit>();

        HashSet<State> nextStates = new HashSet<State>();

        public State(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IObservable<Unit> OnStart
        {
            get { return StartSubject; }
        }

        public IObservable<Unit> OnEnd
        {
            get { return EndSubject; }
        }

        public IObservable<Unit> OnUpdate
        {
            get { return UpdateSubject; }
        }

        public IObservable<Unit> OnFixedUpdate
        {
            get { return FixedUpdateSubject; }
        }

        /// <summary>
        /// 超そくせんで>関数を作りたかった．
        /// </summary>
        public static bool operator >(State current, State next)
        {
            // Registers an edge from current to next and returns true only if that edge already
            // existed; the result comes from this side effect, not from a comparison.
            return !current.nextStates.Add(next);
        }
        public static bool operator <(State next, State prev)
        {
            // The direction is reversed: Title < SkinUI adds the edge from SkinUI back to Title.
            return prev > next;
        }

        public bool CanShiftTo(State next)
        {
            return nextStates.Contains(next);
        }

        public void ShiftTo(State next)
        {
            // Checks the edges of the state it is called on but moves the shared current state;
            // StateManager.ShiftTo calls it on current, so a request such as Title to Game is
            // ignored silently.
            if (!CanShiftTo(next)) return;

            // OnEnd fires before current changes and OnStart after, so start handlers already see
            // the new state and can shift again at once, as Back does.
            current.EndSubject.OnNext(Unit.Default);
            current = next;
            next.StartSubject.OnNext(Unit.Default);
        }



        public void Update()
        {
            UpdateSubject.OnNext(Unit.Default);
        }

        public void FixedUpdate()
        {
            FixedUpdateSubject.OnNext(Unit.Default);
        }
    }

    private static State current;
    #region state-objs
    public static readonly State Init = new State("Init");
    public static readonly State Title = new State("Title");
    public static readonly State SkinUI = new State("Skin");
    public static readonly State SettingUI = new State("Setting");
    public static readonly State Matching = new State("Matching");
    public static readonly State CountDown = new State("CountDown");
    public static readonly State Game = new State("Game");
    public static readonly State LosePlayer = new State("Lose");
    public static readonly State Success = new State("Success");
    public static readonly State Result = new State("Result");
    public static readonly State RouletteUI = new State("Roulette");
    public static readonly State Back = new State("Back");
    #endregion

    void Awake()
    {
        var init = false;
        {
            Application.targetFrameRate = 60;

            current = Init;

            // The non-short-circuiting | evaluates every operand, so every edge is registered;
            // init ends true only if some edge was listed twice.
            init = init | Init > Title
                        | Title > SkinUI
                        | Title < SkinUI
                        | Title > SettingUI
                        | Title < SettingUI
                        | Title > Matching
                        | Matching > CountDown
                        | CountDown > Game
                        | Game > LosePlayer
                        | Game > Success
                        | LosePlayer > Result
                        | Success > Result
                        | Result > RouletteUI
                        | Result > Back
                        | RouletteUI > Back
                        | Back > Title;
        }
    }

    // Use this for initialization
    void Start()
    {
        #region Init
        Observable.TimerFrame(2).Subscribe(_ => ShiftTo(Title));
        #endregion

        LosePlayer.OnStart.Delay(TimeSpan.FromSeconds(1)).Subscribe(_ => {
            ShiftTo(Result);
        });

        #region Back
        Back.OnStart.Subscribe(_ => ShiftTo(Title));
        #endregion
    }

    // Update is called once per frame
    void Update()
    {
        // Only the current state's OnUpdate fires, which is why Game.OnUpdate handlers run only
        // during play.
        current.Update();

        // Escape exits the game in any state.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("GameExit");
            NativeClass.GameExit();
        }
    }

    void FixedUpdate()
    {
        current.FixedUpdate();
    }

    IEnumerator Timer(float sec)
    {
        yield return new WaitForSeconds(sec);
        ShiftTo(Title);
    }


    public void ShiftTo(State next)
    {
        current.ShiftTo(next);
    }

    public bool NowStateIs(State dest)
    {
        return current == dest;
    }

}
