/*
 * Plays a random clip from a numbered category and avoids an immediate repeat when the category
 * has at least three clips. Init must run first: it seeds the generator and parses each Categories
 * string into an array of clips. PlayNextClip then looks up the category by index, stops the
 * source and starts the chosen clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IObjectAudioControl : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance, so all controllers seeded from it draw the same sequence unless it
    /// is changed before Init.
    /// </summary>
    public static int seed = 0;

    public AudioSource Source;
    [Header("Audio Clip Library")]
    public AudioClip[] Clips;
    [Header("Clip Categories. Format : 0,1,2,3,...")]
    public string[] Categories;

    Dictionary<int, AudioClip[]> modeBoundClips;
    Dictionary<int, int> modeBoundLastClipUsed;
    System.Random rand;

    AudioClip[] categoryClips;
    int clipIndex;
    int lastClipIndex;

    public void Init()
    {
        rand = new System.Random(seed);

        modeBoundClips = new Dictionary<int, AudioClip[]>();
        modeBoundLastClipUsed = new Dictionary<int, int>();

        for (int i = 0; i < Categories.Length; i++)
        {
            modeBoundClips.Add(i, GetModeBoundClips(i));
            modeBoundLastClipUsed.Add(i, -1);
        }
    }

    public void PlayNextClip(int mode)
    {
        categoryClips = modeBoundClips[mode];
        lastClipIndex = modeBoundLastClipUsed[mode];
        Source.Stop();

        // With 3 or more clips the draw repeats until the index differs from the last one; for
        // example, with 3 clips and last 1, only 0 or 2 can play.
        if (categoryClips.Length >= 3)
        {
            do
            {
                clipIndex = rand.Next(0, categoryClips.Length);
            } while (lastClipIndex == clipIndex);
            lastClipIndex = clipIndex;
        }
        else
        {
            clipIndex = UnityEngine.Random.Range(0, categoryClips.Length);
        }

        modeBoundLastClipUsed[mode] = lastClipIndex;
        Source.clip = categoryClips[clipIndex];
        Source.Play();
        return;
    }

    AudioClip[] GetModeBoundClips(int mode)
    {
        List<AudioClip> clips = new List<AudioClip>();

        // An entry that fails to parse, or that indexes past Clips, is logged and skipped; for
        // example, "0,2,9" with 5 clips keeps 0 and 2.
        string[] indexes = Categories[mode].Split(',');
        foreach (string index in indexes)
        {
            try
            {
                clips.Add(Clips[int.Parse(index)]);
            }
            catch
            {
                Debug.LogError("Parse Error / Value Out Of Bounds. Check Audio Controller Modes");
            }
            
        }

        return clips.ToArray();
    }

}
