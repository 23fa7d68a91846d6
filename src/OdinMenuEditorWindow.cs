using GamePlugins.InspectorEnhance.Description;
using GamePlugins.InspectorEnhance.Drawer;
using GamePlugins.InspectorEnhance.Editor;
using GamePlugins.Utilities;
using GamePlugins.Utilities.Editor;
using GamePlugins.Utilities.Editor.LayoutDrawer;
using UnityEditor;
using UnityEngine;
using Odin = GamePlugins.InspectorEnhance;
using UnityEngine.UIElements;

public class OdinMenuEditorWindow
{
    
}
