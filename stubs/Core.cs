// Stand-in for the Unity engine: values, time, randomness, input, logging, application, resources and audio.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t));
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) =>
            new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white => new Color { r = 1f, g = 1f, b = 1f, a = 1f };
        public static Color black => new Color { a = 1f };
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

        public static float SmoothStep(float from, float to, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return Lerp(from, to, t * t * (3f - 2f * t));
        }

        public static float Sin(float f) => MathF.Sin(f);
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        /// <summary>Never returns maxExclusive.</summary>
        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);

        /// <summary>
        /// Gives values from 0 up to, but never, 1, unlike Unity, whose value can also be exactly
        /// 1.
        /// </summary>
        public static float value => System.Random.Shared.NextSingle();
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Set by the host from its build file, as Unity's player settings do.</summary>
        public static string version { get; set; }

        public static event Action quitting;

        /// <summary>
        /// Only raises quitting and does not end the program, unlike a Unity player, which closes
        /// after the event.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    /// <summary>
    /// A key or click that the host feeds holds for the one step after it.
    /// </summary>
    public static class Input
    {
        private static int keyFrame = -1, clickFrame = -1;

        public static void PressKey() => keyFrame = Time.frameCount + 1;
        public static void Click() => clickFrame = Time.frameCount + 1;

        public static bool anyKeyDown => keyFrame == Time.frameCount;
        public static bool GetMouseButtonDown(int button) => button == 0 && clickFrame == Time.frameCount;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/path.* beside the program; null when there is none.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, path + ".*").FirstOrDefault() : null;
            // Every file loads as a TextAsset, so asking for any other type gives null, unlike
            // Unity, which loads assets of the requested type.
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = path } as T;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class Sprite : Object { }

    public class Texture : Object { }

    public class AudioClip : Object { }

    public class Camera : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>
    /// A clip that Play or PlayOneShot starts plays until Stop.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => Begin(clip);
        public void PlayOneShot(AudioClip oneShot) => Begin(oneShot);
        public void Stop() => isPlaying = false;

        private void Begin(AudioClip started)
        {
            if (started == null) return;
            isPlaying = true;
            Console.WriteLine($"♪ [{name}] {started.name}");
        }
    }
}
