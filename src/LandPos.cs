/*
 * Represents one board cell around a scene Transform, with links to its four neighbours, the role
 * standing on it and a grid index; attacks on the cell are handed to that role.
 */
using GamePlugins;
using UnityEngine;

public class LandPos
{
    private SpriteRenderer Icon;
    /// <summary>
    /// 列
    /// </summary>
    public int x { get; set; }
    /// <summary>
    /// 行
    /// </summary>
    public int y { get; set; }
    public Transform transform { get; set; }

    public LandPos left { get; set; }//坐标方向左
    public LandPos right { get; set; }//坐标方向右
    public LandPos up { get; set; }//坐标方向上
    public LandPos down { get; set; }//坐标方向下

    public GameObject obj { get; set; }

    public int index { get; set; }

    public SkillEditorRole LandObject { get; set; }


    public LandPos(Transform transform)
    {
        this.transform = transform;
        Icon = transform.GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Starts the occupant's MiddleEffect coroutine with the battle parameters; an empty cell does
    /// nothing.
    /// </summary>
    public void OnAtckOfObject(SkillEditorBattleParams battleParams)
    {
        if (LandObject != null)
        {
            Debug.Log("技能攻击地块");

            LandObject.MiddleEffect(battleParams).Coroutine();
        }
    }
}
