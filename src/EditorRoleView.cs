using UnityEngine;

/// <summary>
/// 角色动画物体上的脚本，接收攻击动画的OnAttack事件帧
/// </summary>
public class EditorRoleView : MonoBehaviour
{
    public void OnAttack()
    {
        GameEntry.Instance.OnAttack();
    }
}
