using System;
using System.Collections.Generic;
using GamePlugins.InspectorEnhance;
using UnityEditor;
using UnityEngine;

/// <summary>
/// 锚点编辑器编辑的图片列表
/// </summary>
public class SpriteList : ScriptableObject
{
    public static SpriteList Instance => AssetDatabase.LoadAssetAtPath<SpriteList>("Assets/EditorAssets/SpriteList.asset");

    [LabelText("图片"), OnCollectionChanged(nameof(RaiseOnChanged))]
    public List<Sprite> Sprites = new List<Sprite>();

    public Action OnChanged;

    private void RaiseOnChanged()
    {
        OnChanged?.Invoke();
    }
}
