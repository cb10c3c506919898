using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds a fresh room as the start does and plays it through the engine stand-in.
/// </summary>
static class Play
{
    public static void Start(int seed = 1)
    {
        EngineHost.Unload();
        EngineHost.Print = _ => { };
        Random.InitState(seed);
        Room.Build();
        EngineHost.Frame(EngineHost.FrameTime);
    }

    // Play, then the short start delay.
    public static void Started(int seed = 1)
    {
        Start(seed);
        Click("PlayButton");
        Wait(0.3f);
    }

    public static void Click(string name) => Assert.True(EngineHost.Click(name), name);
    public static void Point(string name) => Assert.True(EngineHost.Point(name), name);
    public static void Wait(float seconds) => EngineHost.Run(seconds);

    // Runs frames until the condition holds, and returns the seconds that took.
    public static float Until(System.Func<bool> condition, float limit = 60f)
    {
        float elapsed = 0f;
        for (; !condition(); elapsed += EngineHost.FrameTime)
        {
            Assert.True(elapsed < limit, "timed out");
            EngineHost.Frame(EngineHost.FrameTime);
        }
        return elapsed;
    }

    public static GameObject Get(string name) => EngineHost.Find(name, false);
    public static T Get<T>(string name) => Get(name).GetComponent<T>();
    public static bool Shown(string name) => Get(name).activeInHierarchy;
    public static string Text(string name) => Get<TextMeshProUGUI>(name).text;

    // The chat's bubbles, oldest first.
    public static string[] Bubbles()
    {
        Transform content = Get("Content").transform;
        return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i))
            .Select(row => row.GetComponent<ChatBubbleUI>().messageText.text).ToArray();
    }

    // Whether a sound was played since the last call, which forgets it.
    public static bool Heard(string sound)
    {
        bool heard = EngineHost.Played.Contains(sound);
        EngineHost.Played.Clear();
        return heard;
    }
}
