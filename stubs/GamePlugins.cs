// Stand-in for the inspector plug-in (GamePlugins.*): its attributes as plain data, the menu editor
// window with its tree of asset pages, editor icons and the small helpers the tools call.
using System;
using System.Collections.Generic;
using GamePlugins.Utilities.Editor.OdinEditor.OdinMenuEditor;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace GamePlugins.InspectorEnhance
{
    public class FolderPathAttribute : Attribute
    {
    }

    public class ReadOnlyAttribute : Attribute
    {
    }

    public class HideLabelAttribute : Attribute
    {
    }

    public class ShowInInspectorAttribute : Attribute
    {
    }

    public class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text) => Text = text;
        public string Text { get; }
    }

    public class PreviewFieldAttribute : Attribute
    {
        public PreviewFieldAttribute(float height)
        {
        }
    }

    public class MinMaxSliderAttribute : Attribute
    {
        public MinMaxSliderAttribute(float minValue, float maxValue, bool showFields)
        {
        }
    }

    public class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string valuesGetter) => ValuesGetter = valuesGetter;
        public string ValuesGetter { get; }
    }

    public class OnValueChangedAttribute : Attribute
    {
        public OnValueChangedAttribute(string action) => Action = action;
        public string Action { get; }
        public bool InvokeOnInitialize { get; set; }
    }

    public class OnCollectionChangedAttribute : Attribute
    {
        public OnCollectionChangedAttribute(string after) => After = after;
        public string After { get; }
    }

    public class EnableIfAttribute : Attribute
    {
        public EnableIfAttribute(string condition) => Condition = condition;
        public string Condition { get; }
    }

    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition) => Condition = condition;
        public string Condition { get; }
    }

    public enum ButtonStyle
    {
        Box = 2,
    }

    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string name) => Name = name;
        public string Name { get; }
        public bool DisplayParameters { get; set; }
        public ButtonStyle Style { get; set; }
        public bool Expanded { get; set; }
    }
}

namespace GamePlugins.InspectorEnhance.Editor
{
    public abstract class InspectorEnhanceMenuEditorWindow : EditorWindow
    {
        public InspectorEnhanceMenuTree MenuTree { get; private set; }

        protected abstract InspectorEnhanceMenuTree BuildMenuTree();

        protected void CreateGUI()
        {
            MenuTree = BuildMenuTree();
            foreach (InspectorEnhanceMenuItem item in MenuTree.MenuItems)
            {
                rootVisualElement.Add(new Label { name = item.Name, text = AssetDatabase.GetAssetPath(item.Value) });
            }
        }
    }
}

namespace GamePlugins.Utilities.Editor.OdinEditor.OdinMenuEditor
{
    public class InspectorEnhanceMenuTree
    {
        public InspectorEnhanceMenuTree(bool supportsMultiSelect)
        {
        }

        public List<InspectorEnhanceMenuItem> MenuItems { get; } = new List<InspectorEnhanceMenuItem>();

        public IEnumerable<InspectorEnhanceMenuItem> AddAssetAtPath(string menuPath, string assetPath)
        {
            assetPath = assetPath.StartsWith("Assets/") ? assetPath : "Assets/" + assetPath;
            InspectorEnhanceMenuItem item = new InspectorEnhanceMenuItem { Name = menuPath, Value = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(assetPath) };
            MenuItems.Add(item);
            return new[] { item };
        }
    }

    public class InspectorEnhanceMenuItem
    {
        public string Name { get; set; }
        public UnityEngine.Object Value { get; set; }
        public string Icon { get; set; }
    }

    public static class InspectorEnhanceMenuItemExtensions
    {
        public static IEnumerable<InspectorEnhanceMenuItem> AddIcon(this IEnumerable<InspectorEnhanceMenuItem> items, string icon)
        {
            foreach (InspectorEnhanceMenuItem item in items)
            {
                item.Icon = icon;
            }
            return items;
        }
    }
}

namespace GamePlugins.Utilities.Editor
{
    public static class EditorIcons
    {
        public static string Airplane => nameof(Airplane);
        public static string AlertCircle => nameof(AlertCircle);
    }

    public static class GUIHelper
    {
        public static Rect GetEditorWindowRect() => new Rect(0, 0, 1920, 1080);
    }
}

namespace GamePlugins.Utilities
{
    public static class Extensions
    {
        public static Rect AlignCenter(this Rect rect, float width, float height)
        {
            return new Rect(rect.x + (rect.width - width) / 2, rect.y + (rect.height - height) / 2, width, height);
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            set.UnionWith(items);
        }
    }
}
