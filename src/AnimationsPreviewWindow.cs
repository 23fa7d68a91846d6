/*
 * An editor window that loads each .anim clip in a role's folder under Resources/RoleAnim, bakes
 * every sprite keyframe into a 180x180 transparent texture, and plays the clips as looping
 * thumbnails. CreateGUI has to run before Refresh, because Refresh uses ContentVisualElement and
 * ScaleSlider without checking them. Refresh rebuilds the infos list and the items dictionary
 * under matching indices. Update picks each valid clip's current frame from wall-clock time
 * elapsed since startTime. Baked textures are destroyed on the next Refresh and when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GamePlugins.Utilities;
using GamePlugins.Utilities.Editor;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

public class AnimationsPreviewWindow : EditorWindow
{
    public static void Open(string roleId)
    {
        var window = GetWindow<AnimationsPreviewWindow>();
        window.position = GUIHelper. GetEditorWindowRect().AlignCenter(700, 700);
        // An empty roleId leaves the window open with nothing loaded and the clock not reset.
        if (string.IsNullOrEmpty(roleId)) return;
        startTime = DateTime.Now;
        window.Refresh(roleId);
    }

    public VisualElement ContentVisualElement;

    public void CreateGUI()
    {
        var root = rootVisualElement;
        AssetDatabase.LoadAssetAtPath<VisualTreeAsset>("Assets/EditorAssets/Editor/AnimationsPreviewWindow.uxml").CloneTree(root);
        ContentVisualElement = root.Q<VisualElement>("Content");
        ScaleSlider = root.Q<Slider>("ScaleSlider");
        // Each item is a 180 px square scaled by the slider, plus 20 px of height; a value of 1.5
        // gives 270x290.
        ScaleSlider.RegisterValueChangedCallback(value =>
        {
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                item.Root.style.width = 180f * ScaleSlider.value;
                item.Root.style.height = 180f * ScaleSlider.value + 20;
            }
        });
    }

    public void Refresh(string roleId)
    {
        if (string.IsNullOrEmpty(roleId))
            return;
        // Baked frames come from new Texture2D rather than from assets, so they are destroyed here
        // before their lists are cleared.
        infos.ForEach(info => info.TempTextures.ForEach(DestroyImmediate));
        infos.Clear();
        items.Clear();
        ContentVisualElement?.Clear();
        // A fully transparent buffer that wipes each new frame texture before the sprite is copied
        // in.
        Color[] cs = new Color[180 * 180];
        for (int i = 0; i < cs.Length; i++)
        {
            cs[i] = new Color(0, 0, 0, 0);
        }

        // Holds one copy per source texture, built from its raw data, so frames that share a
        // texture reuse the same copy; the copies are destroyed after the loop.
        var textureCopies = new Dictionary<Texture2D, Texture2D>();
        var paths = Directory.GetFiles($"Assets/Resources/RoleAnim/{roleId}", "*.anim");
        foreach (var path in paths)
        {
            var info = new AnimationPreviewInfo();
            infos.Add(info);
            info.Clip = AssetDatabase.LoadAssetAtPath<AnimationClip>(path);
            // Only the first object-reference binding is sampled; a clip without one, or with no
            // keys on it, is marked invalid.
            if (AnimationUtility.GetObjectReferenceCurveBindings(info.Clip).Length == 0
                || AnimationUtility.GetObjectReferenceCurve(info.Clip, AnimationUtility.GetObjectReferenceCurveBindings(info.Clip)[0]).Length == 0)
            {
                info.IsValid = false;
                continue;
            }
            foreach (var frame in AnimationUtility.GetObjectReferenceCurve(info.Clip, AnimationUtility.GetObjectReferenceCurveBindings(info.Clip)[0]))
            {
                // A non-sprite key invalidates the whole clip and drops its sprites, but textures
                // already baked stay in TempTextures until the next cleanup.
                if (frame.value != null && frame.value is Sprite sp)
                {
                    info.Sprites.Add(sp);
                    if (!textureCopies.TryGetValue(sp.texture, out var tex))
                    {
                        tex = new Texture2D(sp.texture.width, sp.texture.height, sp.texture.format, false);
                        tex.LoadRawTextureData(sp.texture.GetRawTextureData());
                        tex.Apply();
                        textureCopies[sp.texture] = tex;
                    }
                    var frameTexture = new Texture2D(180, 180, tex.format, false);
                    info.TempTextures.Add(frameTexture);
                    // Places the pivot at (91,91): a pivot of (40,10) gives a target of (51,81). A
                    // pivot.x of 120 gives targetX -29, so x becomes 0 and the copy starts 29 px
                    // into the sprite rect.
                    var targetX = 90 - (int)sp.pivot.x + 1;
                    var x = Mathf.Max(0, targetX);
                    var targetY = 90 - (int)sp.pivot.y + 1;
                    var y = Mathf.Max(0, targetY);
                    // Width is limited both by what remains of the sprite after the left trim and
                    // by the space left in the 180 px frame.
                    var resultWidth = Mathf.Min((int)sp.rect.width - (targetX >= 0 ? 0 : -targetX), 180 - x);
                    var resultHeight = Mathf.Min((int)sp.rect.height - (targetY >= 0 ? 0 : -targetY), 180 - y);
                    frameTexture.SetPixels(0, 0, 180, 180, cs);
                    frameTexture.SetPixels(x, y, resultWidth, resultHeight, tex.GetPixels((int)sp.rect.min.x + (targetX >= 0 ? 0 : -targetX), (int)sp.rect.min.y + (targetY >= 0 ? 0 : -targetY), resultWidth,
                        resultHeight));
                    frameTexture.Apply();
                }
                else
                {
                    info.IsValid = false;
                    info.Sprites.Clear();
                    break;
                }
            }

            info.IsValid = info.Sprites.Count > 0;
        }

        foreach (var tex in textureCopies.Values)
        {
            DestroyImmediate(tex);
        }

        for (var i = 0; i < infos.Count; i++)
        {
            var info = infos[i];
            var item = new Item_AnimationPreview();
            // Uses the same index as infos, which Update relies on; items are also built for
            // invalid clips so their names still show.
            items[i] = item;
            item.Root = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>("Assets/EditorAssets/Editor/AnimationPreviewItem.uxml").CloneTree().contentContainer;
            ContentVisualElement.Add(item.Root);
            item.Root.style.width = 180f * ScaleSlider.value;
            item.Root.style.height = 180f * ScaleSlider.value + 20;
            item.NameText = item.Root.Q<Label>("AnimName");
            item.Image = item.Root.Q<VisualElement>("Image");
            item.Ground = item.Root.Q<VisualElement>("Ground");
            item.NameText.text = info.Clip.name;
            if (info.Clip.isLooping)
                item.NameText.text += "[循环]";
            if (!info.IsValid)
                item.NameText.text += "[失效]";
        }
    }

    private void OnDestroy()
    {
        infos.ForEach(info => info.TempTextures.ForEach(DestroyImmediate));
    }

    private void Update()
    {
        for (int i = 0; i < infos.Count; i++)
        {
            var info = infos[i];
            if (info.IsValid)
            {
                var item = items[i];
                // Ticks divided by 10000 give milliseconds, then seconds, wrapped by the clip
                // length and divided by the frame duration. For example, 2.5 s elapsed on a 1 s
                // clip at 12 fps gives frame 6. The clamp covers clips with fewer keys than length
                // times frameRate.
                var index = Mathf.Clamp(Mathf.FloorToInt((DateTime.Now - startTime).Ticks / 10000f / 1000 % info.Clip.length / (1f / info.Clip.frameRate)), 0, info.TempTextures.Count - 1);
                item.Image.style.backgroundImage = new StyleBackground(Background.FromTexture2D(info.TempTextures[index]));
            }
        }
    }

    private List<AnimationPreviewInfo> infos = new List<AnimationPreviewInfo>();
    private Dictionary<int, Item_AnimationPreview> items = new Dictionary<int, Item_AnimationPreview>();
    public Slider ScaleSlider;
    /// <summary>
    /// Static, so it is shared by all instances and reset only by Open with a non-empty roleId.
    /// </summary>
    private static DateTime startTime;

    /// <summary>
    /// Sprites and TempTextures are kept in keyframe order, one texture per sprite key.
    /// </summary>
    class AnimationPreviewInfo
    {
        public AnimationClip Clip;
        public bool IsValid;
        public List<Sprite> Sprites = new List<Sprite>();
        public List<Texture2D> TempTextures = new List<Texture2D>();
    }

    class Item_AnimationPreview
    {
        public VisualElement Root;
        public Label NameText;
        public VisualElement Image;
        public VisualElement Ground;
    }
}
