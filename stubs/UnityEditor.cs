// Stand-in for the Unity Editor's scripting API (windows, menu items, dialogs, inspectors and
// animation editing): only the members the editor tools call.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public class MenuItem : Attribute
    {
        public MenuItem(string itemName) => menuItem = itemName;
        public string menuItem { get; }
    }

    public class EditorWindow : ScriptableObject
    {
        internal static readonly List<EditorWindow> Windows = new List<EditorWindow>();

        public EditorWindow()
        {
            rootVisualElement = new VisualElement { name = "rootVisualElement", window = this };
        }

        public Rect position { get; set; } = new Rect(0, 0, 800, 600);
        public VisualElement rootVisualElement { get; }

        public static T GetWindow<T>() where T : EditorWindow
        {
            T window = Windows.OfType<T>().FirstOrDefault();
            if (window == null)
            {
                window = (T)Activator.CreateInstance(typeof(T), true);
                window.name = typeof(T).Name;
                Windows.Add(window);
                EditorLoop.Call(window, "CreateGUI");
            }
            return window;
        }
    }

    public static class EditorUtility
    {
        public static bool DisplayDialog(string title, string message, string ok)
        {
            Console.WriteLine("dialog: " + title + " | " + message.TrimEnd('\n').Replace("\n", " "));
            return true;
        }

        public static void SetDirty(UnityEngine.Object target)
        {
            AssetDatabase.Dirty.Add(target);
        }
    }

    public class Editor : ScriptableObject
    {
        /// <summary>
        /// Always returns a plain Editor whatever the target, unlike Unity, which creates the
        /// custom inspector registered for the target's type.
        /// </summary>
        public static Editor CreateEditor(UnityEngine.Object targetObject) => new Editor();

        public virtual void OnInspectorGUI()
        {
        }
    }

    public class SerializedObject
    {
        public SerializedObject(UnityEngine.Object obj) => targetObject = obj;
        public UnityEngine.Object targetObject { get; }
    }

    public class DefaultAsset : UnityEngine.Object
    {
    }

    public enum SpriteImportMode
    {
        Single = 1,
        Multiple = 2,
    }

    public enum TextureImporterCompression
    {
        Uncompressed = 0,
        Compressed = 1,
        CompressedHQ = 2,
    }

    public enum TextureImporterFormat
    {
        BC7 = 25,
    }

    public struct SpriteMetaData
    {
        public string name;
        public Rect rect;
        public int alignment;
        public Vector2 pivot;
    }

    public class TextureImporterPlatformSettings
    {
        public string name { get; set; }
        public bool overridden { get; set; }
        public TextureImporterFormat format { get; set; }
        public int compressionQuality { get; set; }
    }

    public struct EditorCurveBinding
    {
        public Type type;
        public string path;
        public string propertyName;
    }

    public struct ObjectReferenceKeyframe
    {
        public float time;
        public UnityEngine.Object value;
    }

    public class AnimationClipSettings
    {
        public bool loopTime;
    }

    public static class AnimationUtility
    {
        public static AnimationClipSettings GetAnimationClipSettings(AnimationClip clip) => new AnimationClipSettings { loopTime = clip.loop };

        public static void SetAnimationClipSettings(AnimationClip clip, AnimationClipSettings settings) => clip.loop = settings.loopTime;

        public static AnimationEvent[] GetAnimationEvents(AnimationClip clip) => clip.events.ToArray();

        public static void SetAnimationEvents(AnimationClip clip, AnimationEvent[] events) => clip.events = events.ToList();

        public static EditorCurveBinding[] GetObjectReferenceCurveBindings(AnimationClip clip) => clip.bindings.ToArray();

        /// <summary>
        /// Ignores the binding and returns the clip's one key list, and SetObjectReferenceCurve
        /// below replaces every binding with the given one; Unity keeps a separate curve for each
        /// binding.
        /// </summary>
        public static ObjectReferenceKeyframe[] GetObjectReferenceCurve(AnimationClip clip, EditorCurveBinding binding) => clip.keys.ToArray();

        public static void SetObjectReferenceCurve(AnimationClip clip, EditorCurveBinding binding, ObjectReferenceKeyframe[] keyframes)
        {
            clip.bindings = new[] { binding };
            clip.keys = keyframes.ToArray();
        }
    }
}
