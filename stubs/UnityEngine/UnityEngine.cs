// Stand-in for the Unity engine (UnityEngine): only the types and members the game mod and the
// game stand-in use, doing the engine's plain work on their own state.
using System;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        LeftControl = 306,
        LeftAlt = 308
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform =>
            Environment.OSVersion.Platform == PlatformID.MacOSX ? RuntimePlatform.OSXPlayer
            : Environment.OSVersion.Platform == PlatformID.Unix ? RuntimePlatform.LinuxPlayer
            : RuntimePlatform.WindowsPlayer;

        // The player's data folder sits beside the executable.
        public static string dataPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
    }
}
