/*
 * FirstOr gives the first item the predicate accepts, calling orElse only if none does. asFloat
 * reads a numeric JSON field, calling its fallback only when the field is absent, and toError
 * makes a fallback that throws SystemException.
 */
using System;
using System.Collections.Generic;

public static class EnumerableExtensions {
    public static T FirstOr<T>(this IEnumerable<T> source, Func<T, bool> predicate, Func<T> orElse) {
        foreach(T item in source) {
            if(predicate(item)) {
                return item;
            }
        }
        return orElse();
    }
}

public static class JSONExtracting {
    public static float asFloat(this JSONObject json, string name, Func<float> orDefault) {
        JSONObject field = json.GetField(name);
        return field == null ? orDefault() : field.n;
    }

    public static Func<T> toError<T>(this JSONObject json, string message) {
        return () => throw new SystemException(message);
    }
}
