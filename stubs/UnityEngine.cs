// Stand-in for the Unity engine: only what Separate Floating and the stand-in game use of it.
// Time is set by the host's frame loop (example/), not by an engine.
using System;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Only null is false here; Unity also gives false for a destroyed object.
        /// </summary>
        public static implicit operator bool(Object exists) => exists is not null;
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Time
    {
        /// <summary>Seconds the last frame took, whether or not the game is paused.</summary>
        public static float unscaledDeltaTime { get; set; }

        /// <summary>Seconds since the game started.</summary>
        public static double timeAsDouble { get; set; }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine($"[Error: Unity] {message}");
    }
}
