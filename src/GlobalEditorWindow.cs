/*
 * Adds an editor menu command that opens a tree-menu window. It centres the window at 700 by 700
 * once an active display is found, then builds the menu from two ScriptableObject assets under
 * EditorAssets: the skill editor and the atlas editor, each shown with an icon.
 */
using System.Collections.Generic;
using GamePlugins.InspectorEnhance.Editor;
using GamePlugins.Utilities;
using GamePlugins.Utilities.Editor;
using GamePlugins.Utilities.Editor.OdinEditor.OdinMenuEditor;
using UnityEditor;
using UnityEngine;


public class GlobalEditorWindow : GamePlugins.InspectorEnhance.Editor.InspectorEnhanceMenuEditorWindow
{
    [MenuItem("大侠立志传/总编辑器面板")]
    public static GlobalEditorWindow OpenGlobalEditor()
    {
        var window = GetWindow<GlobalEditorWindow>();
        // The window is repositioned only if some display is active. Otherwise it keeps the
        // position GetWindow gave it.
        foreach (var display in Display.displays)
        {
            if (display.active)
            {
                window.position =
                    GUIHelper.GetEditorWindowRect().AlignCenter(700, 700);
                break;
            }
        }

        return window;
    }

    protected override InspectorEnhanceMenuTree BuildMenuTree()
    {
        InspectorEnhanceMenuTree tree = new InspectorEnhanceMenuTree(true);
        
        AddAsset(tree, "技能编辑器", "EditorAssets/SkillEditor.asset").AddIcon(EditorIcons.Airplane);
        AddAsset(tree, "图集编辑器", "EditorAssets/AtlasEditor.asset").AddIcon(EditorIcons.AlertCircle);

        return tree;
    }

    /// <summary>
    /// Returns the menu items that AddAssetAtPath created, so callers can chain AddIcon onto them.
    /// </summary>
    IEnumerable<InspectorEnhanceMenuItem> AddAsset(InspectorEnhanceMenuTree tree, string tabPath, string assetPath)
    {
        return tree.AddAssetAtPath(tabPath, assetPath);
    }
}
