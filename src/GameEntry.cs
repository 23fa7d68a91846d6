using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 技能编辑器预览场景的入口，进入播放模式后启动技能编辑器的预览
/// </summary>
public class GameEntry : MonoBehaviour
{
    public static GameEntry Instance { get; private set; }

    public GameObject PlayerGameObject;
    public List<GameObject> EnemyGameObjects = new List<GameObject>();
    public GameObject OriginLand;
    public GameObject EnvRoot;
    public GameObject SkillPrefab;
    public Transform SkillRoot;

    public Action OnAttack;
    public Action<EditorSkillView, string> OnSkillEvent;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        SkillEditor.Instance.OnEnterPlayMode();
    }
}
