/*
 * Plays one skill animation at a time on the editor view. The constructor builds a PlayableGraph
 * whose output drives the view's Animator through a 100-input layer mixer. Play loads the editor's
 * current skill clip when needed, connects it to a mixer port, and gives that port full weight
 * while silencing the others. infoDic maps skill names to ports and flags, and clipDic caches
 * loaded clips by name. Land must be assigned before Play, because Play reads its position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;
using GamePlugins;
using System;
using System.IO;

public class EditorSkill
{
    public EditorSkillView View;
    public LandPos Land;

    private RoleAnimationPlayer AnimationPlayer;

    private PlayableGraph playableGraph;
    private Animator animator;
    private AnimationPlayableOutput animationPlayableOutput;
    private AnimationLayerMixerPlayable animationLayerMixerPlayable;

    private Dictionary<string, SkillAnimInfo> infoDic = new Dictionary<string, SkillAnimInfo>();
    private Dictionary<string, AnimationClip> clipDic = new Dictionary<string, AnimationClip>();

    public EditorSkill(EditorSkillView view)
    {
        View = view;
        LoadSkin();
    }

    /// <summary>
    /// Moves the view onto Land, raised 0.4 on y for chest skills, then makes the current skill's
    /// port the only weighted one. For example, with ports 0, 1 and 2 loaded and the skill at port
    /// 1, the weights become 0, 1, 0.
    /// </summary>
    public void Play()
    {
        if (SkillEditor.Instance.EmSkillPosition == EmSkillPosition.Chest)
        {
            View.transform.position = new Vector3(Land.transform.position.x, Land.transform.position.y + .4f, Land.transform.position.z);
        }
        else
        {
            View.transform.position = Land.transform.position;
        }
        // A name is loaded when it has no entry yet or its entry is marked unloaded, so the
        // dictionary lookup below always finds it.
        if (!infoDic.TryGetValue(SkillEditor.Instance.SkillName, out SkillAnimInfo info) || !info.IsLoad)
        {
            LoadAnimation(SkillEditor.Instance.SkillName);
            info = infoDic[SkillEditor.Instance.SkillName];
        }
        playableGraph.Play();

        Playable currentPlayable = animationLayerMixerPlayable.GetInput(info.Index);
        currentPlayable.SetTime(0);
        currentPlayable.SetTime(0);
        // Speed comes as text from the editor's per-skill settings, and float.Parse throws if it
        // is not a number.
        currentPlayable.SetSpeed(float.Parse(SkillEditor.Instance.SkillPosDic[SkillEditor.Instance.SkillName].Speed));

        currentPlayable.Play();
        int count = infoDic.Count;
        for (int i = 0; i < count; i++)
        {
            animationLayerMixerPlayable.SetInputWeight(i, i == info.Index ? 1 : 0);
        }
    }


    private void LoadSkin()
    {
        animator = View.gameObject.GetComponentInChildren<Animator>();

        // playableGraph is a struct that is invalid before the first call, so Destroy only runs
        // when an earlier graph exists. infoDic is cleared by LoadInitAnimations, but clipDic
        // keeps its cached clips.
        if (playableGraph.IsValid())
            playableGraph.Destroy();
        playableGraph = PlayableGraph.Create("PlayableGraph_" + View.gameObject.name);

        animationPlayableOutput = AnimationPlayableOutput.Create(playableGraph, "output", animator);
        CreateMixerPlayable();
        LoadInitAnimations();
    }
    private void CreateMixerPlayable()
    {
        animationLayerMixerPlayable = AnimationLayerMixerPlayable.Create(playableGraph, 100);
        animationPlayableOutput.SetSourcePlayable(animationLayerMixerPlayable);
    }
    private void LoadInitAnimations()
    {
        infoDic.Clear();
    }

    private void LoadAnimation(string animName)
    {
        // A new name takes the next free mixer port, which is the current entry count, so ports
        // fill as 0, 1, 2 in load order.
        int index = infoDic.Count;
        if (!clipDic.TryGetValue(animName, out AnimationClip animClip))
        {
            // A missing resource loads as null, and that null is cached too, so the same path is
            // not tried again.
            animClip = Resources.Load("SkillAnim/" + animName, typeof(AnimationClip)) as AnimationClip;
            clipDic[animName] = animClip;
        }

        AnimationClipPlayable currPlayable = AnimationClipPlayable.Create(playableGraph, animClip);

        if (infoDic.TryGetValue(animName, out SkillAnimInfo info))
        {
            index = info.Index;
            info.IsExpire = false;
            info.IsLoad = true;
        }
        else
        {
            infoDic.Add(animName, new SkillAnimInfo
            {
                Index = infoDic.Count,
                CurrPlayable = currPlayable,
                IsLoad = true,
                IsExpire = false,
            });
        }
        // The port starts at weight 0, so a newly connected clip stays silent until Play sets the
        // weights.
        playableGraph.Connect(currPlayable, 0, animationLayerMixerPlayable, index);
        animationLayerMixerPlayable.SetInputWeight(index, 0);
    }

}
