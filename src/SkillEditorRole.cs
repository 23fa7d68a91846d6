/*
 * Wraps one character object in the skill preview. It places the character on a ground slot and
 * turns a battle result into popup text and animations. SetRole must run before any animation
 * call, because it creates the animation player that PlayAnim and the duration lookups use.
 * MiddleEffect checks the damage flags in a fixed order: critical, dodge, serious-injury block,
 * then a normal hit with optional death. Each early return skips all later cases. AfterEffect only
 * adds the follow-up critical popup, and every popup goes through SetText.
 */
using System.Collections.Generic;
using ET;
using UnityEngine;

public class SkillEditorRole
{
    public GameObject GameObject { get; private set; }
    public TextMesh Text { get; private set; }

    private RoleAnimationPlayer AnimationPlayer;
    public string Name { get; private set; }
    public string Tid { get; private set; }
    
    public bool IsPlayer => this == SkillEditor.Instance.Player;
    
    public LandPos Land { get; private set; }
    public int PosIndex { get; private set; }
    
    public SkillEditorRole(GameObject gameObject)
    {
        GameObject = gameObject;
        // The object must have a child named "txt" carrying a TextMesh, or this line throws a null
        // reference.
        Text = gameObject.transform.Find("txt").GetComponent<TextMesh>();
    }

    public void SetRole(string name)
    {
        Name = name;
        Tid = SkillEditor.Instance.GetIdByDirectoryName(name);
        AnimationPlayer = new RoleAnimationPlayer(this);
    }

    public async ETTask MiddleEffect(SkillEditorBattleParams battleParams)
    {
        // 暴击处理
        if ((battleParams.DamageCondition & DamageCondition.Critical) == DamageCondition.Critical)
        {
            string damage = battleParams.DamageValue.ToString();
            string damageText = string.Empty;
            // The critical popup is built from the editor's glyph table: one marker entry, then
            // one entry per decimal digit. A DamageValue of 352 looks up the marker and then '3',
            // '5' and '2'.
            damageText += SkillEditor.Instance.BaoJiDic['暴'];
            for (int i = 0; i < damage.Length; i++)
            {
                damageText += SkillEditor.Instance.BaoJiDic[damage[i]];
            }
            
            SetText(damageText);
            return;
        }
        
        // 闪避处理
        if ((battleParams.DamageCondition & DamageCondition.Dodge) == DamageCondition.Dodge && Random.Range(0, 100) < 25)
        {
            SetText("闪避");
            return;
        }
        
        // 重伤处理
        if ((battleParams.DamageCondition & DamageCondition.SeriousInjury) == DamageCondition.SeriousInjury)
        {
            // 75%概率是正常受击，25%概率是格挡
            if (Random.Range(0, 100) < 25)
            {
                SetText("格挡");
                // Coroutine starts the sequence without awaiting it, so this method returns at
                // once while parry and then stand2 play.
                PlaySequenceAnims(new List<string>(){"parry", "stand2"}).Coroutine();
                return;
            }
            
        }
        
        // 正常伤害处理
        SetText(battleParams.DamageValue.ToString());
        PlaySequenceAnims(new List<string>(){"hit", "stand2"}).Coroutine();
        
        // 死亡处理
        await TimerComponent.Instance.WaitSecondsAsync(AnimationPlayer.GetAnimDuration("hit"));
        if ((battleParams.DamageCondition & DamageCondition.Die) == DamageCondition.Die)
        {
            // 25%概率播放死亡，之后复活
            if (Random.Range(0, 100) < 25)
            {
                SetText("死亡");
                PlayAnim("die");
                await TimerComponent.Instance.WaitSecondsAsync(AnimationPlayer.GetAnimDuration("die"));
                // Moving the object up 1000 units hides it for two seconds. Moving it down by the
                // same amount returns it to its slot, which shows the revival.
                GameObject.transform.Translate(0, 1000f, 0);
                await TimerComponent.Instance.WaitSecondsAsync(2f);
                GameObject.transform.Translate(0, -1000f, 0);
                PlayAnim("stand2");
                return;
            }
            
        }
        
        // This is reached when the death roll failed or Die was not set. A serious injury then
        // ends on the die pose and stays there.
        if ((battleParams.DamageCondition & DamageCondition.SeriousInjury) == DamageCondition.SeriousInjury)
        {
            PlayAnim("die");
            
            return;
        }
    }

    public void SetPos(int landIndex)
    {
        // landIndex must be a valid index into Lands. The slot also records this role as its
        // occupant, so the slot and the role refer to each other.
        Land = SkillEditor.Instance.Lands[landIndex];
        PosIndex = landIndex;
        GameObject.transform.position = SkillEditor.Instance.Lands[landIndex].transform.position;
        SkillEditor.Instance.Lands[landIndex].LandObject = this;
    }

    public void PlayAnim(string animName)
    {
        AnimationPlayer.Play(animName);
    }

    public async ETTask PlaySequenceAnims(IEnumerable<string> animNames)
    {
        foreach (string animName in animNames)
        {
            PlayAnim(animName);
            // Each clip is awaited for its full length before the next one starts, so the clips
            // play back to back.
            await TimerComponent.Instance.WaitSecondsAsync(AnimationPlayer.GetAnimDuration(animName)); 
        }
    }

    public void AfterEffect(SkillEditorBattleParams battleParams)
    {
        // 暴击处理
        if ((battleParams.DamageCondition & DamageCondition.Critical) == DamageCondition.Critical)
        {
            SetText("暴击");
            return;
        }
    }

    private void SetText(string text)
    {
        if (!SkillEditor.Instance.NeedPopText)
        {
            return;
        }
        
        // Disabling and re-enabling the text object makes whatever runs on activation fire again,
        // even when the new text equals the old.
        Text.gameObject.SetActive(false);
        Text.text = text;
        Text.gameObject.SetActive(true);
    }
}
