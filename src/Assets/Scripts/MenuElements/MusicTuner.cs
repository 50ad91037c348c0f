/*
 * Lists audio clip names and plays the one chosen. OnPush builds the list: every clip under the
 * SFX or Music resources when sfx or playAll is set, else the music entries of the stored unlocks.
 * UpdateMenu plays any pending selection, then redraws the list with the highlighted entry
 * coloured. Back disables the menu and, at the end of the frame, pops it, unpauses the scene and
 * destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//The music (<musicPlayer>) and sound (<sfxPlayer>) players
public class MusicTuner : Menu
{
    public bool playAll;
    public bool sfx;

    public RagePixelText textObject;
    public Color highlightColor = new Color(1f, 1f, 0f, 1f);

    private List<string> tracks;

    public override void Awake()
    {
        // -1 marks no pending selection, since UpdateMenu plays only an index inside the list.
        selectedIndex = -1;
        base.Awake();
    }

    protected override int InputFlags()
    {
        return base.InputFlags() | (int)InputFlag.BACK | (int)InputFlag.BACK_NO_KB;
    }

    public override void OnPush()
    {
        tracks = new List<string>();
        if (sfx || playAll)
        {
            foreach (AudioClip clip in Resources.LoadAll<AudioClip>(sfx ? "Audio/SFX" : "Audio/Music"))
                tracks.Add(clip.name);
        }
        else
        {
            // The unlocks are comma-separated, and only entries prefixed "music_" count, with the
            // prefix dropped: "music_Theme" gives "Theme".
            foreach (string unlock in Memory.GetString("musicUnlocks").Split(','))
            {
                if (unlock.StartsWith("music_"))
                    tracks.Add(unlock.Substring("music_".Length));
            }
        }

        maxIndex = tracks.Count;
        highlightedIndex = 0;
        selectedIndex = -1;
        UpdateMenu();

        base.OnPush();
    }

    public override void UpdateMenu()
    {
        if (tracks == null)
            return;

        if (selectedIndex >= 0 && selectedIndex < tracks.Count)
        {
            if (sfx)
                AudioManager.Instance.PlaySound(tracks[selectedIndex]);
            else
                AudioManager.Instance.playMusic(tracks[selectedIndex], 1, 1, false, false, true, true);
            // Resetting makes a selection play once rather than on every redraw.
            selectedIndex = -1;
        }

        string list = string.Empty;
        for (int i = 0; i < tracks.Count; i++)
        {
            if (i == highlightedIndex)
                list += "<color=" + (int)(highlightColor.r * 255) + "," + (int)(highlightColor.g * 255) + "," + (int)(highlightColor.b * 255) + "," + (int)(highlightColor.a * 255) + ">" + tracks[i] + "</color>";
            else
                list += tracks[i];

            if (i != tracks.Count - 1)
                list += "\n";
        }
        textObject.SetText(list);
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if (!Enabled)
            return;

        if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB))
        {
            // Disabling at once makes HandleInput ignore further input while the close waits for
            // the frame's end.
            Enabled = false;
            StartCoroutine(CloseNextFrame());
            return;
        }

        base.HandleInput(inputEvent);
    }

    IEnumerator CloseNextFrame()
    {
        yield return new WaitForEndOfFrame();
        MenuManager.PopMenuIf(this);
        SceneManager.Instance.Paused = false;
        Destroy(gameObject);
    }
}
