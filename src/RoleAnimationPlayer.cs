/*
 * Plays role animations through a per-role PlayableGraph whose output drives the role's Animator
 * via a 100-input layer mixer. Play and GetAnimDuration load a clip on demand into the next free
 * mixer port, and Play then gives only that port weight. StopRoleAnimation marks an entry expired,
 * and CheckUnloadRoleAnimation destroys the playables of expired entries. infoDic tracks ports and
 * flags per name, and clipDic caches clips, including missing ones as null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;
using GamePlugins;

public class RoleAnimationPlayer
{
    private SkillEditorRole role;
    private PlayableGraph playableGraph;
    private Animator animator;
    private AnimationPlayableOutput animationPlayableOutput;
    private AnimationLayerMixerPlayable animationLayerMixerPlayable;

    private Dictionary<string, RoleAnimInfo> infoDic = new Dictionary<string, RoleAnimInfo>();
    private Dictionary<string, AnimationClip> clipDic = new Dictionary<string, AnimationClip>();

    public RoleAnimationPlayer(SkillEditorRole role)
    {
        this.role = role;
        LoadSkin();
    }

    /// <summary>
    /// Restarts animName from time 0 and makes it the only weighted input. The weight loop covers
    /// ports 0 to infoDic.Count - 1, which are all the ports ever assigned, since entries are only
    /// cleared in LoadSkin.
    /// </summary>
    public void Play(string animName)
    {
        if (!infoDic.TryGetValue(animName, out RoleAnimInfo info) || !info.IsLoad)
        {
            LoadRoleAnimation(animName);
            info = infoDic[animName];
        }
        playableGraph.Play();

        Playable currentPlayable = animationLayerMixerPlayable.GetInput(info.Index);
        currentPlayable.SetTime(0);
        currentPlayable.SetTime(0);
        currentPlayable.Play();
        int count = infoDic.Count;
        for (int i = 0; i < count; i++)
        {
            animationLayerMixerPlayable.SetInputWeight(i, i == info.Index ? 1 : 0);
        }
    }

    /// <summary>
    /// Loads the clip first if needed so its length can be read. Returns the clip length in
    /// seconds, or 0 when the resource does not exist.
    /// </summary>
    public float GetAnimDuration(string animName)
    {
        if (!infoDic.TryGetValue(animName, out RoleAnimInfo info) || !info.IsLoad)
        {
            LoadRoleAnimation(animName);
        }
        return clipDic.TryGetValue(animName,out var clip)&&clip!=null?clip.length:0f;
    }

    private void LoadSkin()
    {
        animator = role.GameObject.GetComponentInChildren<Animator>();

        if (playableGraph.IsValid())
            playableGraph.Destroy();
        playableGraph = PlayableGraph.Create("PlayableGraph_" + role.Name + "_" + role.GameObject.name);

        animationPlayableOutput = AnimationPlayableOutput.Create(playableGraph, "output", animator);
        CreateMixerPlayable();
        LoadInitRoleAnimations();
    }
    private void CreateMixerPlayable()
    {
        animationLayerMixerPlayable = AnimationLayerMixerPlayable.Create(playableGraph, 100);
        animationPlayableOutput.SetSourcePlayable(animationLayerMixerPlayable);
    }
    private void LoadInitRoleAnimations()
    {
        infoDic.Clear();
    }

    /// <summary>
    /// Expired entries keep their port index and dictionary entry. Clearing IsLoad makes the next
    /// Play or GetAnimDuration create and connect a fresh playable at that same port.
    /// </summary>
    public void CheckUnloadRoleAnimation()
    {
        foreach (var item in infoDic.Values)
        {
            if (item.IsExpire)
            {
                if (item.IsLoad)
                {
                    item.IsLoad = false;
                    item.CurrPlayable.Destroy();
                }
            }
        }
    }

    private void LoadRoleAnimation(string animName)
    {
        int index = infoDic.Count;
        if (!clipDic.TryGetValue(animName, out AnimationClip animClip))
        {
            // For example, a player role with Tid 1001 and animName "Idle" loads
            // "RoleAnim/1001/B1001_Idle"; a non-player role uses the Z prefix instead.
            var prefix = role.IsPlayer ? "B" : "Z";
            animClip = Resources.Load("RoleAnim/" + role.Tid + "/" + prefix + role.Tid + "_" + animName, typeof(AnimationClip)) as AnimationClip;

            if (animClip == null)
            {
                Debug.LogError("不存在动画：" + "RoleAnim/" + role.Tid + "/" + prefix + role.Tid + "_" + animName);
            }
            clipDic[animName] = animClip;
        }

        AnimationClipPlayable currPlayable = AnimationClipPlayable.Create(playableGraph, animClip);

        // A reload after unloading reuses the entry's port and replaces its destroyed playable
        // with the new one.
        if (infoDic.TryGetValue(animName, out RoleAnimInfo info))
        {
            index = info.Index;
            info.CurrPlayable = currPlayable;
            info.IsExpire = false;
            info.IsLoad = true;
        }
        else
        {
            infoDic.Add(animName, new RoleAnimInfo
            {
                Index = infoDic.Count,
                CurrPlayable = currPlayable,
                IsLoad = true,
                IsExpire = false,
            });
        }
        playableGraph.Connect(currPlayable, 0, animationLayerMixerPlayable, index);
        animationLayerMixerPlayable.SetInputWeight(index, 0);
    }

    private void StopRoleAnimation(string animName)
    {
        if (infoDic.TryGetValue(animName, out RoleAnimInfo info))
        {
            // The playable stays connected until CheckUnloadRoleAnimation destroys it; until then
            // the entry still counts as loaded.
            info.IsExpire = true;
            animationLayerMixerPlayable.SetInputWeight(info.Index, 0);
        }
    }

}
