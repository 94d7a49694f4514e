using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Interpolates linearly between the nearest data points below and above x.
/// </summary>
public class PiecewiseLinearFunction {
    public Dictionary<float, float> DataPoints;

    public float Evaluate(float x) {
        // Relies on the dictionary's enumeration order matching ascending x. Below the first key and
        // past the last one, the value stays at that point's.
        KeyValuePair<float, float> maxBelow = DataPoints.Reverse().FirstOr(dp => dp.Key <= x,
            () => new KeyValuePair<float, float>(x, DataPoints.First().Value));
        KeyValuePair<float, float> minAbove =
            DataPoints.FirstOr(dp => dp.Key > x,
                () => new KeyValuePair<float, float>(float.MaxValue, DataPoints.Last().Value));

        return maxBelow.Value + (x - maxBelow.Key) / (minAbove.Key - maxBelow.Key) * (minAbove.Value - maxBelow.Value);
    }

    public static PiecewiseLinearFunction FromJSONArray(JSONObject json) {
        List<KeyValuePair<float, float>> dataPointValues = json.list.Select(FromJSON)
                                                                   .ToList();

        // At least one point is required so Evaluate has a value to return.
        if(dataPointValues.Count() == 0) {
            throw new System.SystemException("No values found");
        }

        PiecewiseLinearFunction piecewiseLinearFunction = new PiecewiseLinearFunction();
        // Points with repeated x values make ToDictionary throw.
        piecewiseLinearFunction.DataPoints = dataPointValues.ToDictionary(kv => kv.Key, kv => kv.Value);

        return piecewiseLinearFunction;
    }

    public static KeyValuePair<float, float> FromJSON(JSONObject json) {
        return new KeyValuePair<float, float>(
            JSONExtracting.asFloat(json, "x", JSONExtracting.toError<float>(json, string.Empty)),
            JSONExtracting.asFloat(json, "y", JSONExtracting.toError<float>(json, string.Empty)));
    }
}
