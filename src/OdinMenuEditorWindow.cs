/*
 * Declares a plain class with no base type and no members.
 */
using GamePlugins.InspectorEnhance.Editor;
using GamePlugins.Utilities;
using GamePlugins.Utilities.Editor;
using UnityEditor;
using UnityEngine;
using Odin = GamePlugins.InspectorEnhance;
using UnityEngine.UIElements;

public class OdinMenuEditorWindow
{
    
}
