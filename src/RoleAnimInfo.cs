/*
 * Bookkeeping for one role animation clip: its mixer port, the clip playable connected there, and
 * whether it is loaded, playing or marked expired.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

public class RoleAnimInfo
{
    public int Index;
    public AnimationClipPlayable CurrPlayable;
    public bool IsLoad;
    public bool IsPlaying;

    /// <summary>
    /// 是否长期无用
    /// </summary>
    public bool IsExpire;

    public void Reset()
    {
        Index = 0;
        CurrPlayable = new AnimationClipPlayable();
        IsLoad = false;
        IsPlaying = false;
    }

}
