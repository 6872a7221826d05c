// Stand-in for UnityEngine.Application, Screen, SystemInfo, Input, QualitySettings and Network: a fixed Android phone, folders under Engine.DataFolder,
// the mouse and the keys the host presses.
using System.IO;

namespace UnityEngine
{
    public static partial class Engine
    {
        // The folder holding the device's files (persistentDataPath, temporaryCachePath, PlayerPrefs); the host and each test set their own.
        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "game-standin-data");
        // Set by Application.Quit; the host stops its loop when it reads true.
        public static bool QuitRequested { get; set; }

        internal static string DataSubfolder(string name)
        {
            string path = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Application
    {
        public static string persistentDataPath { get { return Engine.DataSubfolder("persistent"); } }
        public static string temporaryCachePath { get { return Engine.DataSubfolder("cache"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string bundleIdentifier { get { return "com.standin.puzzlerpg"; } }
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void Quit() { Engine.QuitRequested = true; }

        public static void LoadLevel(int index) { Engine.LoadScene(Engine.SceneNameAt(index)); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadSceneAsync(name); }
    }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public static class Screen
    {
        public static int width { get { return 640; } }
        public static int height { get { return 1136; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "StandIn Phone"; } }
        public static string deviceName { get { return "standin"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string operatingSystem { get { return "Android OS 8.0.0 / API-26"; } }
        // One id per device folder, kept there.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = System.IO.Path.Combine(Engine.DataSubfolder(""), "device-id");
                if (!System.IO.File.Exists(file)) System.IO.File.WriteAllText(file, System.Guid.NewGuid().ToString("N"));
                return System.IO.File.ReadAllText(file);
            }
        }
    }

    public enum DeviceType { Handheld = 1 }

    // No touches; the mouse's left button is down while the host holds it (Held) at mousePosition, a key for the frame the host presses it (Pressed).
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static bool Held { get; set; }
        public static KeyCode? Pressed { get; set; }
        public static int touchCount { get { return 0; } }
        public static bool GetMouseButton(int button) { return button == 0 && Held; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetKeyDown(KeyCode key) { return Pressed == key; }
    }

    public enum KeyCode { Escape = 27, KeypadEnter = 271 }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }

    public struct NetworkPlayer
    {
        public string ipAddress { get { return "127.0.0.1"; } }
    }
}
