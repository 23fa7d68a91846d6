/*
 * Checks two UI Toolkit editor windows. The first is the animation preview, which lists a role's
 * clips with looping or broken marks and cycles their frames. The second is the pivot editor,
 * which shows sprites in a grid, lets a large item be dragged and zoomed, and writes the chosen
 * pivot into sprite importers. Tests find elements by name with a recursive search and drive them
 * through ui console commands.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class WindowTests
{
    private readonly Workspace workspace = new Workspace();

    private static IEnumerable<VisualElement> Elements(VisualElement root, string name)
    {
        // Each subtree yields its root before its children, so matches come out in tree order;
        // this matters where a test takes the First or Last match.
        return root.Children().SelectMany(child => Elements(child, name)).Prepend(root).Where(e => e.name == name);
    }

    [Fact]
    public void AnimationPreviewShowsEachClipWithItsFrames()
    {
        for (int frame = 1; frame <= 2; frame++)
        {
            // The two stand2 frames have opaque blocks starting at x 9 and x 10.
            Workspace.Png($"Assets/Res/Role/100主角/Z100_stand2_0{frame}.png", 32, 8 + frame, 4, 12, 20);
        }
        Workspace.Png("Assets/Res/Role/100主角/Z100_attack_01.png", 32, 8, 8, 16, 16);
        workspace.Run("menu 总编辑器面板", "inspect 技能编辑器", "inspect 图集编辑器", "set Type Role", "set UnitName 100主角", "click Genrate");
        // A clip with no keys, which the window marks with [失效] and shows without an image.
        File.WriteAllText("Assets/Resources/RoleAnim/100/Z100_empty.anim", "{\"frameRate\":6,\"events\":[],\"keys\":[]}");
        // At 3 frames a second the clip lasts 0.5 s; its two frames must not be counted at 6 a second.
        File.WriteAllText("Assets/Resources/RoleAnim/100/Z100_slow.anim", File.ReadAllText("Assets/Resources/RoleAnim/100/Z100_stand2.anim").Replace("\"frameRate\": 6.0", "\"frameRate\": 3.0"));

        workspace.Run("inspect 技能编辑器", "set CurRoleName 100主角", "click OpenAnimationsPreviewWindow");

        VisualElement root = EditorWindow.Windows.OfType<AnimationsPreviewWindow>().Single().rootVisualElement;
        // Labels are sorted before comparing; the looping clips carry [循环].
        Assert.Equal(new[] { "Z100_attack", "Z100_empty[失效]", "Z100_slow[循环]", "Z100_stand2[循环]" }, Elements(root, "AnimName").Select(l => ((Label)l).text).OrderBy(t => t));
        List<VisualElement> images = Elements(root, "Image").ToList();
        Assert.Null(images.Single(i => i.parent.Q<Label>("AnimName").text.Contains("失效")).style.backgroundImage.value.texture);
        VisualElement stand = images.Single(i => i.parent.Q<Label>("AnimName").text.Contains("stand2"));
        HashSet<Texture2D> shown = new HashSet<Texture2D>();
        // Eight waits of 0.05 s sample 0.4 s of stand2, and none may print an exception.
        for (int i = 0; i < 8; i++)
        {
            Assert.DoesNotContain("exception", workspace.Run("wait 0.05"));
            shown.Add(stand.style.backgroundImage.value.texture);
        }
        // Only the two stand2 frames appear.
        Assert.Equal(2, shown.Count);
        Texture2D first = shown.First();
        Assert.Equal((180, 180), (first.width, first.height));
        // Each frame is drawn with the sprite's pivot at (90, 90) of the 180x180 texture.
        Assert.Equal(1, first.GetPixel(91, 91).a);
        // 91 - 9 lies outside the frame's opaque block, so it stays transparent, and (5, 5) is far
        // from any drawn pixel.
        Assert.Equal(0, first.GetPixel(91 - 9, 91).a);
        Assert.Equal(0, first.GetPixel(5, 5).a);

        workspace.Run("ui AnimationsPreviewWindow ScaleSlider value 2");
        // At scale 2 each item measures 360 by 380.
        Assert.All(root.Q<VisualElement>("Content").Children(), item => Assert.Equal(new Vector2(360, 380), item.worldBound.size));
    }

    [Fact]
    public void PivotDraggedInTheEditorIsAppliedToEverySpriteImporter()
    {
        Workspace.Png("Assets/Res/Role/100主角/a.png", 128, 0, 0, 10, 10);
        Workspace.Png("Assets/Res/Role/100主角/b.png", 128, 0, 0, 10, 10);
        workspace.Run("menu 总编辑器面板", "inspect 技能编辑器", "inspect 图集编辑器", "click OpenPivotEditor",
            "inspect Assets/EditorAssets/SpriteList.asset", "set Sprites Assets/Res/Role/100主角/a.png;Assets/Res/Role/100主角/b.png");
        PivotEditor editor = EditorWindow.Windows.OfType<PivotEditor>().Single();
        VisualElement root = editor.rootVisualElement;
        // The third Name label belongs to the large edit item and stays empty until a sprite is
        // picked.
        Assert.Equal(new[] { "a", "b", null }, Elements(root, "Name").Select(l => ((Label)l).text));
        Assert.Equal(new Vector2(275, 295), root.Q<VisualElement>("Grid").Children().First().worldBound.size);

        // The large item is 300 wide; its ground marker covers x -60..90 and y 0..80 of the sprite.
        workspace.Run("ui PivotEditor Sprite#1 down 5 5", "ui PivotEditor Sprite#3 down 10 10", "ui PivotEditor Sprite#3 move 150 60", "ui PivotEditor Sprite#3 up");
        Assert.Equal("a", Elements(root, "Name").Last().Q<Label>().text);
        Assert.Equal(new Vector3(0, -96), Elements(root, "Ground").Last().transform.position);
        // The second drag ends at x 75 of the 300-wide item, which gives pivot x 0.25.
        workspace.Run("ui PivotEditor Sprite#3 down 150 200", "ui PivotEditor Sprite#3 move 75 225", "ui PivotEditor Sprite#3 up");
        Assert.Equal(new Vector2(0.25f, 0.25f), root.Q<UnityEditor.UIElements.Vector2Field>("PivotValue").value);

        // A wheel on the scroll view widens the item from 300 to 360, and a wheel on the item
        // itself brings it back to 300.
        workspace.Run("ui PivotEditor BigEditItemScrollView wheel -10");
        Assert.Equal(360, root.Q<VisualElement>("PivotEditItem").worldBound.width);
        workspace.Run("ui PivotEditor PivotEditItem wheel 100");
        Assert.Equal(300, root.Q<VisualElement>("PivotEditItem").worldBound.width);

        // Apply writes the field's pivot, and the fix-anchor menu then saves it into each sprite's
        // meta file.
        workspace.Run("ui PivotEditor PivotValue value 0.25,0.5", "ui PivotEditor Apply click", "menu 修复锚点设置");

        Assert.Contains("spritePivot: {x: 0.25, y: 0.5}", File.ReadAllText("Assets/Res/Role/100主角/b.png.meta"));
        // Sprite pivots are in pixels: 0.25 × 128 = 32 and 0.5 × 128 = 64.
        Assert.Equal(new Vector2(32, 64), SpriteList.Instance.Sprites[0].pivot);
        workspace.Run("ui PivotEditor Revert click", "ui PivotEditor Apply click");
        // Revert sets the field to (-1, -1), and applying that leaves the saved meta pivot
        // unchanged.
        Assert.Equal(-Vector2.one, root.Q<UnityEditor.UIElements.Vector2Field>("PivotValue").value);
        Assert.Contains("spritePivot: {x: 0.25, y: 0.5}", File.ReadAllText("Assets/Res/Role/100主角/b.png.meta"));

        workspace.Run("set Sprites Assets/Res/Role/100主角/b.png;Assets/Res/Role/100主角/a.png");
        // Reordering the sprite list keeps every grid item at 275 by 295.
        Assert.All(root.Q<VisualElement>("Grid").Children(), item => Assert.Equal(new Vector2(275, 295), item.worldBound.size));
    }
}
