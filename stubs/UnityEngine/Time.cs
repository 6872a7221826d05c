// Stand-in for UnityEngine.Time and Debug: time read from the frame loop's fixed steps; the log goes to standard error.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return Engine.time; } }
        public static float deltaTime { get { return Engine.FrameTime * Engine.timeScale; } }
        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        /// <summary>
        /// Unlike Unity, where fixedDeltaTime is a separate, settable physics step, this stub
        /// returns the scaled frame time and ignores any assignment.
        /// </summary>
        public static float fixedDeltaTime { get { return deltaTime; } set { } }
        public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
        public static float realtimeSinceStartup { get { return Engine.realTime; } }
        public static float timeSinceLevelLoad { get { return Engine.time - Engine.levelLoadTime; } }
        public static int frameCount { get { return Engine.frameCount; } }
    }

    public static partial class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("warning: ", message); }
        public static void LogError(object message) { Engine.Errors.Add(Convert.ToString(message)); Write("error: ", message); }
        public static void LogException(Exception e) { Engine.Errors.Add(e.ToString()); Write("exception: ", e); }

        static void Write(string level, object message) { Console.Error.WriteLine(level + message); }
    }
}
