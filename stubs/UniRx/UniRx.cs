// Stand-in for UniRx (no registry serves it): Subject, ReactiveProperty, Observable, triggers, ObjectPool, AddTo.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace UniRx
{
    public struct Unit { public static readonly Unit Default = new Unit(); }

    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    sealed class Disposable : IDisposable
    {
        Action action;
        public Disposable(Action action) { this.action = action; }
        public void Dispose() { var a = action; action = null; a?.Invoke(); }
    }

    sealed class Observer<T> : IObserver<T>
    {
        readonly Action<T> next; readonly Action<Exception> error; readonly Action completed;
        public Observer(Action<T> next, Action<Exception> error = null, Action completed = null)
        {
            this.next = next;
            this.error = error ?? (e => ExceptionDispatchInfo.Capture(e).Throw());
            this.completed = completed ?? (() => { });
        }
        public void OnNext(T value) => next(value);
        public void OnError(Exception e) => error(e);
        public void OnCompleted() => completed();
    }

    sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        IObserver<T>[] observers = new IObserver<T>[0];
        bool stopped; Exception error;

        public void OnNext(T value)
        {
            if (stopped) return;
            foreach (var o in observers) o.OnNext(value);
        }

        public void OnError(Exception e) { Stop(e); }
        public void OnCompleted() { Stop(null); }

        void Stop(Exception e)
        {
            if (stopped) return;
            stopped = true; error = e;
            var os = observers; observers = new IObserver<T>[0];
            foreach (var o in os) { if (e != null) o.OnError(e); else o.OnCompleted(); }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (stopped)
            {
                if (error != null) observer.OnError(error); else observer.OnCompleted();
                return new Disposable(null);
            }
            var list = new List<IObserver<T>>(observers) { observer };
            observers = list.ToArray();
            return new Disposable(() =>
            {
                var rest = new List<IObserver<T>>(observers);
                rest.Remove(observer);
                observers = rest.ToArray();
            });
        }
    }

    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly Subject<T> changed = new Subject<T>();
        T value;

        public ReactiveProperty() { }
        public ReactiveProperty(T initial) { value = initial; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                changed.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return changed.Subscribe(observer);
        }
    }

    // Hidden driver: runs each callback in its Update once the engine's frame count or game clock reaches it.
    sealed class MainThreadTicker : MonoBehaviour
    {
        sealed class Item { public bool byFrame; public double due; public Action action; }

        static MainThreadTicker instance;
        static List<Item> items = new List<Item>();

        // Due on the engine's own frame count and game clock, whichever behaviour schedules it.
        public static void AfterFrames(int n, Action action) => Add(new Item { byFrame = true, due = Core.frame + n, action = action });
        public static void AfterSeconds(double s, Action action) => Add(new Item { due = Core.time + s, action = action });

        static void Add(Item item)
        {
            if (instance == null) instance = new GameObject("UniRx").AddComponent<MainThreadTicker>();
            items.Add(item);
        }

        void Update()
        {
            if (this != instance) return;
            long frame = Core.frame;
            double clock = Core.time;
            var now = new List<Item>();
            var later = new List<Item>();
            foreach (var i in items) (i.due <= (i.byFrame ? frame : clock + 1e-6) ? now : later).Add(i);
            items = later;
            foreach (var i in now)
            {
                try { i.action(); }
                catch (Exception e) { Debug.LogError(e); }
            }
        }
    }

    public static class Observable
    {
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => new AnonymousObservable<T>(o =>
        {
            int left = sources.Length;
            var subs = new List<IDisposable>();
            var inner = new Observer<T>(o.OnNext, o.OnError, () => { if (--left == 0) o.OnCompleted(); });
            foreach (var s in sources) subs.Add(s.Subscribe(inner));
            if (sources.Length == 0) o.OnCompleted();
            return new Disposable(() => subs.ForEach(d => d.Dispose()));
        });

        public static IObservable<long> TimerFrame(int dueFrameCount) => new AnonymousObservable<long>(o =>
        {
            bool cancelled = false;
            MainThreadTicker.AfterFrames(dueFrameCount, () => { if (!cancelled) { o.OnNext(0L); o.OnCompleted(); } });
            return new Disposable(() => cancelled = true);
        });

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) =>
            Later(source, run => MainThreadTicker.AfterSeconds(dueTime.TotalSeconds, run));

        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update) =>
            Later(source, run => MainThreadTicker.AfterFrames(frameCount, run));

        // Re-emits values and completion through schedule; errors pass at once.
        static IObservable<T> Later<T>(IObservable<T> source, Action<Action> schedule) => new AnonymousObservable<T>(o =>
        {
            bool cancelled = false;
            var sub = source.Subscribe(new Observer<T>(
                v => schedule(() => { if (!cancelled) o.OnNext(v); }),
                o.OnError,
                () => schedule(() => { if (!cancelled) o.OnCompleted(); })));
            return new Disposable(() => { cancelled = true; sub.Dispose(); });
        });
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(new Observer<T>(_ => { }));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new Observer<T>(onNext));
    }

    public static class DisposableExtensions
    {
        /// Disposes the subscription when the component's object is destroyed.
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            Triggers.ObservableTriggerExtensions.OnDestroyAsObservable(component.gameObject).Subscribe(_ => disposable.Dispose());
            return disposable;
        }
    }
}

namespace UniRx.Triggers
{
    sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        public readonly Subject<Unit> destroyed = new Subject<Unit>();
        void OnDestroy() { destroyed.OnNext(Unit.Default); destroyed.OnCompleted(); }
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> OnDestroyAsObservable(this GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            return trigger.destroyed;
        }
    }
}

namespace UniRx.Toolkit
{
    public abstract class ObjectPool<T> where T : Component
    {
        readonly Queue<T> pool = new Queue<T>();

        protected abstract T CreateInstance();

        public T Rent()
        {
            var instance = pool.Count > 0 ? pool.Dequeue() : CreateInstance();
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Return(T instance)
        {
            instance.gameObject.SetActive(false);
            if (!pool.Contains(instance)) pool.Enqueue(instance);
        }

        // Creates `threshold` instances per Update frame (first batch at once) until preloadCount are pooled.
        public IObservable<Unit> PreloadAsync(int preloadCount, int threshold) => new AnonymousObservable<Unit>(o =>
        {
            bool cancelled = false;
            Action step = null;
            step = () =>
            {
                if (cancelled) return;
                if (pool.Count >= preloadCount) { o.OnNext(Unit.Default); o.OnCompleted(); return; }
                for (int n = Math.Min(preloadCount - pool.Count, Math.Max(1, threshold)); n > 0; n--) Return(CreateInstance());
                MainThreadTicker.AfterFrames(1, step);
            };
            step();
            return new Disposable(() => cancelled = true);
        });
    }
}
