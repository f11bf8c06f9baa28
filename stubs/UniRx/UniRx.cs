// Stand-in for UniRx: CompositeDisposable, Observable.EveryUpdate (the frame count, once per frame, from the
// frame loop) and Observable.FromCoroutine (the coroutine runs on the dispatcher object; disposing the
// subscription cancels its token), Subscribe with an OnNext action, ReactiveProperty (a subscriber gets the
// current value, then each change) and ReactiveDictionary. IObservable/IObserver are the System ones.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// CompositeDisposable here has only Add and Clear; the real UniRx one is also an IDisposable
    /// and a collection, so Dispose and the collection members cannot be called on it.
    /// </summary>
    public sealed class CompositeDisposable
    {
        readonly List<IDisposable> m_Items = new List<IDisposable>();

        public void Add(IDisposable item)
        {
            if (item == null) throw new ArgumentNullException("item");
            m_Items.Add(item);
        }

        /// <summary>Disposes every item and forgets them; the collection can be used again.</summary>
        public void Clear()
        {
            IDisposable[] items = m_Items.ToArray();
            m_Items.Clear();
            foreach (IDisposable item in items) item.Dispose();
        }
    }

    public struct CancellationToken
    {
        readonly Subscription m_Source;

        internal CancellationToken(Subscription source) { m_Source = source; }

        public bool IsCancellationRequested { get { return m_Source != null && m_Source.IsDisposed; } }
    }

    internal sealed class Subscription : IDisposable
    {
        readonly Action m_OnDispose;

        internal Subscription(Action onDispose) { m_OnDispose = onDispose; }

        internal bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            if (m_OnDispose != null) m_OnDispose();
        }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> m_Subscribe;

        internal AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { m_Subscribe = subscribe; }

        public IDisposable Subscribe(IObserver<T> observer) { return m_Subscribe(observer); }
    }

    internal sealed class ActionObserver<T> : IObserver<T>
    {
        readonly Action<T> m_OnNext;

        internal ActionObserver(Action<T> onNext) { m_OnNext = onNext; }

        public void OnNext(T value) { m_OnNext(value); }
        public void OnError(Exception error) { throw error; }
        public void OnCompleted() { }
    }

    /// <summary>The object that runs UniRx's coroutines, made when first needed (and again after a scene reset).</summary>
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher s_Instance;

        internal static MainThreadDispatcher Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    GameObject go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<MainThreadDispatcher>();
                }
                return s_Instance;
            }
        }
    }

    public static class Observable
    {
        static readonly List<Action> s_EveryUpdate = new List<Action>();

        static Observable()
        {
            Engine.FrameTicked += dt =>
            {
                foreach (Action tick in s_EveryUpdate.ToArray()) tick();
            };
        }

        /// <summary>Emits 0, 1, 2, ... once per frame, from the frame after the subscription.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return new AnonymousObservable<long>(observer =>
            {
                long count = 0;
                int subscribedFrame = Time.frameCount;
                Action tick = null;
                Subscription subscription = new Subscription(() => s_EveryUpdate.Remove(tick));
                tick = () =>
                {
                    if (subscription.IsDisposed || Time.frameCount == subscribedFrame) return;
                    try
                    {
                        observer.OnNext(count++);
                    }
                    catch (Exception e)
                    {
                        subscription.Dispose();
                        Debug.LogException(e);
                    }
                };
                s_EveryUpdate.Add(tick);
                return subscription;
            });
        }

        /// <summary>Runs the coroutine for each subscriber; it reports through the observer.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine)
        {
            return new AnonymousObservable<T>(observer =>
            {
                Subscription subscription = new Subscription(null);
                MainThreadDispatcher.Instance.StartCoroutine(coroutine(observer, new CancellationToken(subscription)));
                return subscription;
            });
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new ActionObserver<T>(onNext));
        }
    }

    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly List<IObserver<T>> m_Observers = new List<IObserver<T>>();
        T m_Value;

        public ReactiveProperty(T initialValue) { m_Value = initialValue; }

        /// <summary>Setting a different value sends it to the subscribers.</summary>
        public T Value
        {
            get { return m_Value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value)) return;
                m_Value = value;
                foreach (IObserver<T> o in m_Observers.ToArray()) o.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            m_Observers.Add(observer);
            observer.OnNext(m_Value);
            return new Subscription(() => m_Observers.Remove(observer));
        }
    }

    /// <summary>
    /// Only a plain dictionary. UniRx's ReactiveDictionary lets subscribers observe adds,
    /// replacements, removals and resets; nothing here notifies anyone of a change.
    /// </summary>
    public class ReactiveDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> m_Inner = new Dictionary<TKey, TValue>();

        public TValue this[TKey key] { get { return m_Inner[key]; } set { m_Inner[key] = value; } }
        public Dictionary<TKey, TValue>.ValueCollection Values { get { return m_Inner.Values; } }
        public bool TryGetValue(TKey key, out TValue value) { return m_Inner.TryGetValue(key, out value); }
        public void Clear() { m_Inner.Clear(); }
    }
}
