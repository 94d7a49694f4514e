// Stand-in for the Unity engine: only the members this project calls, doing their plain work outside an engine.
using System;
using System.IO;

namespace UnityEngine {
    public class GameObject {
    }

    public static class Mathf {
        public const float Epsilon = float.Epsilon;

        public static float Log10(float f) {
            return (float) Math.Log10(f);
        }

        public static float Pow(float f, float p) {
            return (float) Math.Pow(f, p);
        }
    }

    public static class Time {
        // Seconds since the last frame; the frame pump, UniRx.MainThreadDispatcher.Update, sets it.
        public static float deltaTime;
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    public class TextAsset {
        public string text;
    }

    public static class Resources {
        // Reads Resources/<path>.json from the program's folder.
        public static T Load<T>(string path) where T : TextAsset {
            return (T) new TextAsset {
                text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json"))
            };
        }

        public static void UnloadUnusedAssets() {
            Debug.Log("Unloaded unused assets");
        }
    }
}
