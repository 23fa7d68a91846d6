using UnityEngine;

/// <summary>
/// 技能特效预制体上的脚本，接收技能动画的事件帧
/// </summary>
public class EditorSkillView : MonoBehaviour
{
    public void OnEvent(string param)
    {
        GameEntry.Instance.OnSkillEvent(this, param);
    }
}
