// Stand-in for UniRx: what System.Reactive lacks, with UniRx's behaviour. MainThreadDispatcher.Update stands for
// Unity's frame loop: the host calls it once a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx {
    public class ReactiveProperty<T> : IObservable<T> {
        readonly Subject<T> changes = new Subject<T>();
        T value;
        bool hasValue;

        public ReactiveProperty() : this(default(T)) {
        }

        public ReactiveProperty(T initialValue) {
            value = initialValue;
            hasValue = true;
        }

        // Holds no value and emits nothing until the source emits.
        public ReactiveProperty(IObservable<T> source) {
            source.Subscribe(v => Value = v);
        }

        public T Value {
            get { return value; }
            set {
                if(hasValue && EqualityComparer<T>.Default.Equals(this.value, value)) {
                    return;
                }
                this.value = value;
                hasValue = true;
                changes.OnNext(value);
            }
        }

        // A new subscriber first gets the current value.
        public IDisposable Subscribe(IObserver<T> observer) {
            if(hasValue) {
                observer.OnNext(value);
            }
            return changes.Subscribe(observer);
        }
    }

    public class ReadOnlyReactiveProperty<T> : ReactiveProperty<T> {
        public ReadOnlyReactiveProperty(IObservable<T> source) : base(source) {
        }
    }

    public class BoolReactiveProperty : ReactiveProperty<bool> {
        public BoolReactiveProperty(bool initialValue) : base(initialValue) {
        }
    }

    public class LongReactiveProperty : ReactiveProperty<long> {
    }

    public class ReactiveDictionary<TKey, TValue> : Dictionary<TKey, TValue> {
        readonly Subject<KeyValuePair<TKey, TValue>> replaced = new Subject<KeyValuePair<TKey, TValue>>();

        /// <summary>
        /// Replacing an existing key publishes only the key and the new value, where UniRx's
        /// replace event also carries the old value. Adding a new key publishes nothing here, while
        /// UniRx offers ObserveAdd for that.
        /// </summary>
        public new TValue this[TKey key] {
            get { return base[key]; }
            set {
                bool replacing = ContainsKey(key);
                base[key] = value;
                if(replacing) {
                    replaced.OnNext(new KeyValuePair<TKey, TValue>(key, value));
                }
            }
        }

        public IObservable<KeyValuePair<TKey, TValue>> ObserveReplace() {
            return replaced;
        }
    }

    public static class Observable {
        public static IObservable<T> Never<T>() {
            return System.Reactive.Linq.Observable.Never<T>();
        }

        // Emits the frame number on every frame.
        public static IObservable<long> EveryUpdate() {
            return MainThreadDispatcher.updates;
        }

        public static IObservable<long> TimerFrame(int frames) {
            return EveryUpdate().Skip(frames - 1).Take(1);
        }

        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source) {
            return new ReactiveProperty<T>(source);
        }

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source) {
            return new ReadOnlyReactiveProperty<T>(source);
        }

        // Outside an engine the scene root is never destroyed, so the subscription lives on.
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable {
            return disposable;
        }
    }

    public static class MainThreadDispatcher {
        internal static readonly Subject<long> updates = new Subject<long>();
        static long frame;

        public static void Update(float deltaTime) {
            Time.deltaTime = deltaTime;
            updates.OnNext(frame++);
        }
    }
}
