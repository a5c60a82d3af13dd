// Stand-in for the audio asset's controller: no sound is made; it keeps which ids play and whether they are paused.
using System.Collections.Generic;

public class AudioObject
{
    public float clipLength;
}

public static class AudioController
{
    static Dictionary<string, float> clips = new Dictionary<string, float>();

    /// <summary>Ids playing now.</summary>
    public static HashSet<string> Playing = new HashSet<string>();
    public static bool IsMusicPaused { get; private set; }
    public static bool IsAllPaused { get; private set; }

    /// <summary>Stand-in only: an audio id the scene holds, with its clip length.</summary>
    public static void Register(string id, float length) { clips[id] = length; }

    public static void Reset()
    {
        clips.Clear();
        Playing.Clear();
        IsMusicPaused = IsAllPaused = false;
    }

    public static AudioObject Play(string id)
    {
        float length;
        if (!clips.TryGetValue(id, out length)) { return null; }
        Playing.Add(id);
        return new AudioObject { clipLength = length };
    }

    public static void Stop(string id, float fade) { Playing.Remove(id); }
    public static void PauseMusic(float fade) { IsMusicPaused = true; }
    public static void UnpauseMusic(float fade) { IsMusicPaused = false; }
    public static void PauseAll(float fade) { IsAllPaused = true; }
    public static void UnpauseAll(float fade) { IsAllPaused = false; }
}
