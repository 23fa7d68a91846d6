/*
 * Edits the pivots of a list of sprites together in one editor window. CreateGUI loads the UXML
 * layout, binds the pivot field and hooks SpriteList.Instance.OnChanged, so the thumbnail grid is
 * rebuilt whenever the list changes. Clicking a thumbnail shows it in the large item. Dragging on
 * any sprite moves either the shared normalized Pivot or the ground reference marker. Update
 * redraws the pivots, the grounds and the grid sizing on every tick. A Pivot of (-1,-1) means
 * "unset", so each sprite shows its own imported pivot until a drag sets a shared one, and Apply
 * writes the shared pivot into every sprite's importer.
 */
using GamePlugins;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using ET;
using GamePlugins.InspectorEnhance;

public class PivotEditor : EditorWindow
{
    public static PivotEditor Instance { get; private set; }
    
    /// <summary>
    /// This is the normalized pivot shared by all sprites, with (-1,-1) meaning unset. It is
    /// serialized so that the bound Vector2Field can edit it.
    /// </summary>
    [GamePlugins.InspectorEnhance.OnValueChanged(nameof(RefreshPivots))]
    [SerializeField]
    private Vector2 Pivot;

    /// <summary>
    /// Position of the ground marker as a fraction of the sprite element on each axis, with y
    /// measured from the top. (0.5,0.5) is the center.
    /// </summary>
    private Vector2 GroundPos = new Vector2(0.3f, 0.5f);

    private IMGUIContainer SpriteListContainer;
    private VisualElement ItemsRootVisualElement;
    private ScrollView ItemsScrollView;
    private ScrollView BigEditItemScrollView;
    private VisualElement BigItemVisualElement;
    private Button ApplyButton;
    private Button RevertButton;
    private Vector2Field PivotValueVector2Field;

    private Editor spriteListInspector;
    /// <summary>
    /// The inspector for the SpriteList asset is created on first use and reused on every IMGUI
    /// draw.
    /// </summary>
    private Editor SpriteListInspector
    {
        get
        {
            if (spriteListInspector == null)
            {
                spriteListInspector = Editor.CreateEditor(SpriteList.Instance);
            }

            return spriteListInspector;
        }
    }
    
    public void CreateGUI()
    {
        Instance = this;
        
        VisualElement root = rootVisualElement;

        VisualTreeAsset visualTree = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>("Assets/EditorAssets/Editor/PivotEditor.uxml");
        visualTree.CloneTree(root);

        SpriteListContainer = root.Q<IMGUIContainer>("SpriteListContainer");
        ItemsRootVisualElement = root.Q<VisualElement>("Grid");
        ItemsScrollView = root.Q<ScrollView>("ScrollView");
        BigItemVisualElement = root.Q<VisualElement>("PivotEditItem");
        BigEditItemScrollView = root.Q<ScrollView>("BigEditItemScrollView");
        ApplyButton = root.Q<Button>("Apply");
        RevertButton = root.Q<Button>("Revert");
        PivotValueVector2Field = root.Q<Vector2Field>("PivotValue");
        // Binding against this window's SerializedObject lets the field edit the window's
        // serialized fields, such as Pivot.
        PivotValueVector2Field.Bind(new SerializedObject(this));
        
        SpriteListContainer.onGUIHandler = () => { SpriteListInspector.OnInspectorGUI(); };
        
        ApplyButton.clicked += OnApply;
        RevertButton.clicked += OnRevert;

        BigEditItemScrollView.RegisterCallback<WheelEvent>(OnBigEditItemScale);

        // Starting unset makes every thumbnail show its imported pivot.
        Pivot = -Vector2.one;

        // Zeroing the cached sizes forces RefreshAdaption to recompute item sizes on the next
        // Update.
        lastItemsCount = 0;
        lastScrollWidth = 0;
        lastScrollHeight = 0;

        // Assigning rather than adding replaces any earlier handler, so only the latest window
        // gets list-change notifications.
        SpriteList.Instance.OnChanged = RefreshItems;
        RefreshItems();
    }

    private void OnDestroy()
    {
        SpriteList.Instance.OnChanged -= RefreshItems;
        DestroyImmediate(spriteListInspector);
    }

    private void OnBigEditItemScale(WheelEvent evt)
    {
        // The new scale is the current width over the 300 base times the wheel factor. A delta of
        // 10 on a 600-wide item gives 2 × 0.8 = 1.6, so the width becomes 480. Clamping at 1 keeps
        // the item at least 300 wide. Scroll bars appear only when the item is enlarged.
        float scale = BigItemVisualElement.localBound.width / 300 * (1 - evt.delta.y / 50f);
        scale = Mathf.Max(scale, 1f);
        BigEditItemScrollView.showHorizontal = scale > 1f;
        BigEditItemScrollView.showVertical = scale > 1f;
        BigItemVisualElement.style.width = scale * 300;
        BigItemVisualElement.style.height = scale * 300 + 20;
    }

    /// <summary>
    /// Returns to the imported pivots and the default ground position, then redraws both markers.
    /// </summary>
    private void OnRevert()
    {
        Pivot = - Vector2.one;
        GroundPos = new Vector2(0.3f, 0.5f);
        RefreshPivots();
        RefreshGrounds();
    }

    /// <summary>
    /// Each sprite's importer receives the shared Pivot and is saved and reimported one at a time.
    /// While Pivot is unset, the imported pivots stay as they are.
    /// </summary>
    private void OnApply()
    {
        if (Pivot == -Vector2.one)
        {
            return;
        }
        foreach (var sprite in SpriteList.Instance.Sprites)
        {
            TextureImporter importer = AssetImporter.GetAtPath(AssetDatabase.GetAssetPath(sprite)) as TextureImporter;
            importer.spritePivot = Pivot;
            importer.SaveAndReimport();
        }
    }

    List<VisualElement> items = new List<VisualElement>();
    private void InitItem(VisualElement item, Sprite sprite)
    {
        // InitItem runs again on the large item for every sprite shown there, and earlier
        // callbacks stay registered. isBigItem lets those stale handlers ignore events once the
        // large item shows another sprite.
        bool isBigItem = item == BigItemVisualElement;
        
        VisualElement spriteElement = item.Q<VisualElement>("Sprite");
        VisualElement groundElement = item.Q<VisualElement>("Ground");
        VisualElement pivotElement = item.Q<VisualElement>("Pivot");
        
        item.Q<Label>("Name").text = sprite.name;
        
        // The ground marker's size is set as a percentage inversely proportional to the texture
        // size, so it shrinks relative to the item for larger textures.
        groundElement.style.width = new StyleLength(new Length(6400.4995f / sprite.texture.width, LengthUnit.Percent));
        groundElement.style.height = new StyleLength(new Length(3199.5f / sprite.texture.height, LengthUnit.Percent));
        
        spriteElement.style.backgroundImage = new StyleBackground(Background.FromTexture2D(sprite.texture));
        
        bool isPivotMouseDown = false;
        bool isGroundMouseDown = false;
        
        spriteElement.RegisterCallback<MouseDownEvent>((evt) =>
        {
            // Handlers can outlive a list change, so clicks on sprites no longer in the list are
            // ignored.
            if (SpriteList.Instance.Sprites.FindIndex(a => a == sprite) < 0)
            {
                return;
            }

            if (isBigItem && bigSprite != sprite)
            {
                return;
            }
            
            // Clicking a grid thumbnail of a different sprite makes that sprite the large item.
            if (bigSprite != sprite)
            {
                bigSprite = sprite;
                InitItem(BigItemVisualElement, sprite);
            }

            if (evt.target is not VisualElement target)
            {
                return;
            }
            // The mouse position is converted into the ground marker's local space by subtracting
            // its world origin. Clicking the pivot marker, or anywhere outside the ground marker,
            // starts a pivot drag. Clicking inside the ground marker starts a ground drag.
            if (target == pivotElement || !groundElement.ContainsPoint(new Vector2(evt.mousePosition.x - groundElement.worldBound.position.x, evt.mousePosition.y - groundElement.worldBound.position.y)))
            {
                isPivotMouseDown = true;
                return;
            }
            
            isGroundMouseDown = true;

        });

        spriteElement.RegisterCallback<MouseUpEvent>((evt) =>
        {
            if (isBigItem && bigSprite != sprite)
            {
                return;
            }
            isPivotMouseDown = false;
            isGroundMouseDown = false;
        });
        
        spriteElement.RegisterCallback<MouseMoveEvent>((evt) =>
        {
            if (isBigItem && bigSprite != sprite)
            {
                return;
            }
            
            if (isPivotMouseDown)
            {
                // x is clamped to 0..size from the left. y is flipped, because UI y grows downward
                // while a sprite pivot grows upward. Scaling by rect width and then dividing by it
                // leaves position over size: with size 200, a local (50,150) gives a Pivot of
                // (0.25,0.25).
                float size = spriteElement.localBound.width;
                float x = Mathf.Max(0, evt.localMousePosition.x);
                x = Mathf.Min(x, size) * sprite.rect.width / size;
                
                float y = Mathf.Max(0, size - evt.localMousePosition.y);
                y = Mathf.Min(y, size) * sprite.rect.width / size;
                
                Pivot = new Vector2(x, y) / sprite.rect.width;
                RefreshPivots();
            }
            else if (isGroundMouseDown)
            {
                float size = spriteElement.localBound.width;
                // The drag is measured from the element's world origin, clamped, and divided by
                // size, with y kept downward. An offset of (100,40) in a 200-wide element gives
                // (0.5,0.2).
                float x = Mathf.Clamp(evt.mousePosition.x - spriteElement.worldBound.xMin, 0, size);
                float y = Mathf.Clamp(evt.mousePosition.y - spriteElement.worldBound.yMin, 0, size);
                
                GroundPos = new Vector2(x / size, y / size);
                RefreshGrounds();
            }
        });
    }
    
    /// <summary>
    /// The sprite shown in the large item, or null when it is empty.
    /// </summary>
    private Sprite bigSprite;
    
    private void ShowPivot(VisualElement item, Sprite sprite)
    {
        Vector2 pivot;
        // When unset, the sprite's own pixel pivot is used. Otherwise the shared normalized pivot
        // is scaled to pixels by the rect width.
        if (this.Pivot != -Vector2.one)
        {
            pivot = this.Pivot * sprite.rect.width;
        }
        else
        {
            pivot = sprite.pivot;
        }

        VisualElement spriteElement = item.Q<VisualElement>("Sprite");
        float width = spriteElement.localBound.width;
        VisualElement pivotElement = item.Q<VisualElement>("Pivot");

        // The pixel pivot is scaled to element units and turned into an offset from the element's
        // center, with y flipped. With width 200, a rect width of 100 and a pivot of (50,25), v is
        // (100,50) and the marker sits at (0,50).
        Vector3 v = new Vector3(pivot.x, pivot.y) * width / sprite.rect.width;
        pivotElement.transform.position = new Vector3(v.x - 0.5f * width, width - v.y - 0.5f * width);
        //这里设置个颜色来刷新UI位置
        pivotElement.style.color = new StyleColor(Color.black);
        pivotElement.style.color = new StyleColor(Color.white);
    }
    
    private void RefreshItems()
    {
        // items is rebuilt in the same order as SpriteList.Instance.Sprites, and RefreshPivots
        // relies on matching indexes.
        ItemsRootVisualElement.Clear();
        items.Clear();
        lastItemsCount = 0;
        bool removeBig = true;
        Texture2D bigTexture = null;
        if (bigSprite != null)
        {
            bigTexture = bigSprite.texture;
        }
        foreach (Sprite sprite in SpriteList.Instance.Sprites)
        {
            // The large item survives a rebuild only if some sprite in the new list shares its
            // texture. Otherwise it is cleared below.
            if (sprite.texture == bigTexture)
            {
                removeBig = false;
            }
            VisualTreeAsset itemAsset = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>("Assets/EditorAssets/Editor/PivotEditItem.uxml");
            VisualElement item = itemAsset.CloneTree().contentContainer;
            ItemsRootVisualElement.Add(item);
            items.Add(item);
            InitItem(item, sprite);
        }

        if (removeBig)
        {
            bigSprite = null;
            BigItemVisualElement.Q<VisualElement>("Sprite").style.backgroundImage = default;
        }
    }

    private void RefreshPivots()
    {
        for (int i = 0; i < items.Count; i++)
        {
            ShowPivot(items[i], SpriteList.Instance.Sprites[i]);
        }

        if (bigSprite != null)
        {
            ShowPivot(BigItemVisualElement, bigSprite);
        }
    }

    private void RefreshGrounds()
    {
        for (int i = 0; i < items.Count; i++)
        {
            RefreshGround(items[i]);
        }
        
        // The large item's ground is refreshed even when no sprite is shown there.
        RefreshGround(BigItemVisualElement);
    }
    
    private void RefreshGround(VisualElement item)
    {
        VisualElement spriteElement = item.Q<VisualElement>("Sprite");
        VisualElement groundElement = item.Q<VisualElement>("Ground");
        // GroundPos is turned into an offset from the element's center. The default (0.3,0.5) on a
        // 200-square element gives (-40,0).
        groundElement.transform.position = new Vector3((GroundPos.x - 0.5f) * spriteElement.localBound.width, (GroundPos.y - 0.5f) * spriteElement.localBound.height, 0);
        //这里设置个颜色来刷新UI位置
        groundElement.style.color = new StyleColor(Color.black);
        groundElement.style.color = new StyleColor(Color.white);
    }

    /// <summary>
    /// Marker positions depend on layout sizes, so redrawing on every tick keeps them aligned after
    /// resizes and drags.
    /// </summary>
    private void Update()
    {
        RefreshAdaption();
        RefreshPivots();
        RefreshGrounds();
    }

    private int lastItemsCount;
    private int lastScrollWidth;
    private int lastScrollHeight;
    
    private void RefreshAdaption()
    {
        // 自动调节无缝适应宽度
        int itemCount = items.Count;
        // While the list is empty, Pivot is reset to unset on every tick.
        if (itemCount == 0)
        {
            Pivot = -Vector2.one;
            return;
        }
        int scrollWidth = (int)ItemsScrollView.worldBound.width;
        int scrollHeight = (int)ItemsScrollView.worldBound.height;
        // Sizes are recomputed only when the item count or the scroll view's size changes.
        if (lastItemsCount != itemCount || lastScrollHeight != scrollHeight || lastScrollWidth != scrollWidth)
        {
            lastItemsCount = itemCount;
            lastScrollWidth = scrollWidth;
            lastScrollHeight = scrollHeight;

            // Searches item sizes from 100 upward in steps of 25, with each item final+20 tall.
            // While more slots fit than there are items, the size grows. At the first size that
            // fits too few, it steps back 25 unless it is at 100. For a 600x400 view with 5 items:
            // size 175 fits 3×2 = 6 and size 200 fits 3×1 = 3, so 175 is used.
            int final = 100;
            while (final < 1000)
            {
                int n = scrollWidth / final * (scrollHeight / (final + 20));
                if (n > itemCount)
                {
                    final += 25;
                    continue;
                }

                if (n != itemCount && final > 100)
                {
                    final -= 25;
                }
                
                break;
            }

            for (int i = 0; i < items.Count; i++)
            {
                VisualElement item = items[i];
                item.style.width = final;
                item.style.height = final + 20;
            }
        }
    }
    
    /// <summary>
    /// Rewrites every .png.meta under Assets/Res as raw text, turning "alignment: 0" (Center) into
    /// "alignment: 9" (Custom) so that the stored pivot takes effect.
    /// </summary>
    [MenuItem("大侠立志传/修复锚点设置")]
    public static void RepairPivotSetting()
    {
        string[] metas = Directory.GetFiles("Assets/Res", "*.png.meta", SearchOption.AllDirectories);
        foreach (string meta in metas)
        {
            FileHelper.CreateTextFile(meta, FileHelper.GetFileText(meta).Replace("alignment: 0", "alignment: 9"));
        }
        
        Debug.Log("修复完成");
    }
}
