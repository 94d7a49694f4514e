using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityModule {
    public static class Debuggable {
        public static void debug(object source, string message) {
            Debug.Log(source.GetType().Name + ": " + message);
        }
    }

    public static class Observables {
        /// <summary>
        /// The aggregate of every source's latest value, once each has emitted; with no sources, nothing.
        /// </summary>
        public static IObservable<T> CombineLatest<T>(this IEnumerable<IObservable<T>> sources, Func<T, T, T> aggregate) {
            return System.Reactive.Linq.Observable.CombineLatest(sources).Select(latest => latest.Aggregate(aggregate));
        }
    }
}
