// A plain stand-in for the engine, written from the scripts' calls: input, camera, physics,
// sound, sprites, cursor, logging and the inspector attributes. Renderer parts keep their values
// for EngineHost.Screen and draw nothing.
using System;

namespace UnityEngine
{
    public enum KeyCode { None, Escape }

    public enum CursorMode { Auto }

    public static class Input
    {
        internal static bool mouseDown;
        internal static KeyCode keyDown;

        public static Vector3 mousePosition { get; internal set; }

        // True only in the frame of the press.
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && keyDown == key;
    }

    public class Camera : Component
    {
        /// <summary>
        /// Any Camera found is returned, while Unity returns the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => EngineHost.FindComponent<Camera>();

        // Screen and world are mapped one to one.
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Collider2D : Component
    {
        internal virtual bool Contains(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; }

        /// <summary>
        /// Neither the transform's scale nor an offset is applied, while in Unity the box grows
        /// with the transform's scale.
        /// </summary>
        internal override bool Contains(Vector2 point)
        {
            Vector3 center = transform.position;
            return Math.Abs(point.x - center.x) * 2f <= size.x && Math.Abs(point.y - center.y) * 2f <= size.y;
        }
    }

    public static class Physics2D
    {
        // The topmost active collider containing the point.
        public static Collider2D OverlapPoint(Vector2 point)
        {
            Collider2D hit = null;
            foreach (GameObject go in EngineHost.All())
                if (go.activeInHierarchy && go.GetComponent<Collider2D>() is Collider2D collider && collider.Contains(point))
                    hit = collider;
            return hit;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        // A silent clip.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Component
    {
        private bool playing;
        private double startedAt;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        // Sound runs on real time: until the clip's length has passed, or until Stop when looping.
        public bool isPlaying => playing && clip != null && (loop || EngineHost.unscaledTime - startedAt < clip.length);

        public void Play()
        {
            playing = true;
            startedAt = EngineHost.unscaledTime;
            EngineHost.Sound(clip, volume);
        }

        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale) => EngineHost.Sound(clip, volume * volumeScale);
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class Sprite : Object { }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Animator : Component
    {
        public float speed { get; set; } = 1f;

        /// <summary>
        /// Does nothing, while Unity switches the animator to the state with that hash.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) { }
    }

    public class Canvas : Component
    {
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public static class Cursor
    {
        /// <summary>
        /// The hotspot and mode are dropped, while Unity uses the hotspot as the click point.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            EngineHost.CursorTexture = texture;
        }
    }

    public static class Application
    {
        // Ends the run: whoever runs the engine stops at the end of the frame.
        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Print("[log] " + message);
        public static void LogWarning(object message) => EngineHost.Print("[warning] " + message);
        public static void LogError(object message) => EngineHost.Print("[error] " + message);
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class SerializeField : Attribute { }
}
