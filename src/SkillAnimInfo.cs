/*
 * Per-skill bookkeeping held by EditorSkill: the mixer port index, the clip playable, and loaded,
 * playing and expired flags.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

public class SkillAnimInfo
{
    public int Index;
    public AnimationClipPlayable CurrPlayable;
    public bool IsLoad;
    public bool IsPlaying;

    public bool IsExpire;

    public void Reset()
    {
        Index = 0;
        CurrPlayable = new AnimationClipPlayable();
        IsLoad = false;
        IsPlaying = false;
    }

}
