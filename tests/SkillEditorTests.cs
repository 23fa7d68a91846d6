/*
 * Tests the pages of the global editor menu. It checks that the menu lists them, how choosing a
 * role or skill sets the skill editor's derived fields and preview texture, reloading the skill
 * anchor file, and reading the loop clip list. Each test writes files into a fresh Workspace,
 * drives the editor through console commands, and reads private fields by reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GamePlugins.InspectorEnhance.Editor;
using UnityEditor;
using UnityEngine;
using Xunit;

public class SkillEditorTests
{
    private readonly Workspace workspace = new Workspace();

    [Fact]
    public void GlobalEditorListsBothPagesBoundToTheirAssets()
    {
        workspace.Run("menu 总编辑器面板");

        // Single also asserts that the menu opened exactly one global window.
        var items = EditorWindow.Windows.OfType<GlobalEditorWindow>().Single().MenuTree.MenuItems;
        Assert.Equal(new[] { "技能编辑器", "图集编辑器" }, items.Select(i => i.Name));
        Assert.IsType<SkillEditor>(items[0].Value);
        Assert.Equal("Assets/EditorAssets/AtlasEditor.asset", AssetDatabase.GetAssetPath(items[1].Value));
        // The atlas page's saved asset lists only stand as a loop name.
        Assert.Equal(new List<string> { "stand" }, ((AtlasEditor)items[1].Value).LoopAnimNames);
    }

    [Fact]
    public void RoleChoiceSetsItsIdAndPreviewTexture()
    {
        // Three role folders: one numbered, holding a 20-pixel and a 30-pixel image; one with a
        // single 12-pixel image; and one with no number and no images.
        Workspace.Png("Assets/Res/Role/100主角/a.png", 20, 0, 0, 20, 20);
        Workspace.Png("Assets/Res/Role/100主角/Z100_stand1_01.png", 30, 10, 10, 5, 5);
        Workspace.Png("Assets/Res/Role/300路人/b.png", 12, 0, 0, 1, 1);
        Directory.CreateDirectory("Assets/Res/Role/无编号");

        string output = workspace.Run("menu 总编辑器面板", "inspect 技能编辑器", "options CurRoleName", "set CurRoleName 100主角");

        // The options printout has one folder name per line, trimmed and sorted before comparing.
        Assert.Equal(new[] { "100主角", "300路人", "无编号" }, output.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).OrderBy(l => l));
        SkillEditor editor = (SkillEditor)workspace.Inspected;
        // The id is the number at the start of the folder name.
        Assert.Equal("100", editor.CurRoleId);
        Texture2D preview = workspace.Get<Texture2D>(editor, "previewRoleTexture");
        // Width 30 shows the preview came from Z100_stand1_01.png, not a.png; that image's opaque
        // block spans 10 to 14, so pixel (12, 12) falls inside it.
        Assert.Equal(30, preview.width);
        Assert.Equal(1, preview.GetPixel(12, 12).a);

        workspace.Run("set CurRoleName 300路人");
        // With one image in the folder, that image is used.
        Assert.Equal(12, workspace.Get<Texture2D>(editor, "previewRoleTexture").width);

        output = workspace.Run("set CurRoleName 无编号");
        // A folder name with no number raises both an error dialog and an exception.
        Assert.Contains("dialog: 错误 | 文件夹命名错误：无编号", output);
        Assert.Contains("exception: Exception", output);
    }

    [Fact]
    public void RoleWithoutImagesShowsAFrameOfItsGeneratedAtlas()
    {
        Workspace.Png("Assets/Res/Role/100主角/Z100_stand1_01.png", 40, 10, 5, 20, 30);
        // Generating role 100's atlas first gives the image-less folder with the same id a frame
        // to show.
        workspace.Run("menu 总编辑器面板", "inspect 技能编辑器", "inspect 图集编辑器", "set Type Role", "set UnitName 100主角", "click Genrate");
        Directory.CreateDirectory("Assets/Res/Role/100无图");

        workspace.Run("inspect 技能编辑器", "set CurRoleName 100无图");

        Texture2D preview = workspace.Get<Texture2D>(workspace.Inspected, "previewRoleTexture");
        Assert.Equal(180, preview.width);
        Assert.Equal(180, preview.height);
        // The sprite's 24x34 trimmed rect is drawn with its pivot (12, 17) at about (90, 90).
        Assert.Equal(1, preview.GetPixel(90, 90).a);
        // 13 to the left is one pixel past the half width of 12, and 20 up is past the 17 above
        // the pivot, so both pixels are transparent.
        Assert.Equal(0, preview.GetPixel(90 - 13, 90).a);
        Assert.Equal(0, preview.GetPixel(90, 90 + 20).a);
    }

    [Fact]
    public void SkillChoiceSetsTheEffectPositionFromItsAnchor()
    {
        // Anchor down maps to Foot and middle to Chest.
        Workspace.Skills("1001\tA\tdown\t\t\t\t\t0\t1\n1002\tB\tmiddle\t\t\t\t\t0\t1");
        Workspace.Png("Assets/Res/Effect/1002_1.png", 4, 0, 0, 1, 1);
        Workspace.Png("Assets/Res/Effect/1001_0.png", 4, 0, 0, 1, 1);
        // glow.png has no skill number and is left out of the options.
        Workspace.Png("Assets/Res/Effect/glow.png", 4, 0, 0, 1, 1);

        string options = workspace.Run("menu 总编辑器面板", "inspect 技能编辑器", "options SkillName");
        SkillEditor editor = (SkillEditor)workspace.Inspected;
        Assert.Equal("1001\n1002\n", options);

        workspace.Run("set SkillName 1001");
        Assert.Equal(EmSkillPosition.Foot, editor.EmSkillPosition);
        workspace.Run("set SkillName 1002");
        Assert.Equal(EmSkillPosition.Chest, editor.EmSkillPosition);

        Workspace.Skills("1002\tB\tdown\t\t\t\t\t0\t1");
        // Reloading is disabled outside play mode, so the rewritten file is read only after play
        // starts.
        Assert.Contains("disabled: ReloadSkillConfig", workspace.Run("click ReloadSkillConfig"));
        workspace.Run("play", "click ReloadSkillConfig");
        Assert.Equal(EmSkillPosition.Foot, editor.EmSkillPosition);
        // After the reload, skill 1001 is gone and 1002's anchor is down.
        Assert.Equal(new[] { "1002" }, editor.SkillPosDic.Keys);

        Assert.Equal("1001\n1002\n", workspace.Run("click GetSkillAtlasNames"));
    }

    [Fact]
    public void LoopStringReadsTheLinesAfterTheHeader()
    {
        // CRLF line ends must not leave \r in the names.
        File.WriteAllText("Assets/StreamingAssets/RoleWhileClip.txt", "ClipName\r\nstand1\r\nstand2");
        List<string> clips = new List<string>();

        // Adds the names to the given list rather than returning a new one.
        ReadSkillTxt.Instance.LoopString(clips);

        Assert.Equal(new[] { "stand1", "stand2" }, clips);
    }
}
