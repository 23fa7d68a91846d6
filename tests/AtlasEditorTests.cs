/*
 * Drives the atlas editor end to end through text commands and checks what it writes: packed
 * sprite sheets, their importer settings, animation clips and the dialogs it shows. Each test
 * first creates source images with Workspace.Png under Assets/Res, then sends commands such as
 * menu, inspect, set and click to workspace.Run or Workspace.Start, and asserts on the returned
 * text and on generated files under Assets/Resources. Later Run calls in a test send no menu or
 * inspect commands, so they rely on the editor state left by the first call, and the order of
 * commands matters. Results are read back through AssetDatabase, AssetImporter and
 * AnimationUtility, or parsed as JSON straight from the written files.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

public class AtlasEditorTests
{
    private const string Role = "Assets/Res/Role/100主角/";
    /// <summary>
    /// xUnit builds a new instance of the class for every test, so each test gets its own
    /// Workspace.
    /// </summary>
    private readonly Workspace workspace = new Workspace();

    /// <summary>
    /// Prepends the commands that open the editor panel and inspect the skill editor and then the
    /// atlas editor, so callers pass only the commands aimed at the atlas editor itself.
    /// </summary>
    private string OpenAtlasEditor(params string[] commands)
    {
        return workspace.Run(new[] { "menu 总编辑器面板", "inspect 技能编辑器", "inspect 图集编辑器" }.Concat(commands).ToArray());
    }

    private static AnimationClip Clip(string path) => AssetDatabase.LoadAssetAtPath<AnimationClip>(path);

    /// <summary>
    /// Lists each keyframe of the clip's first object-reference curve as its time rounded to three
    /// decimals plus the sprite name, e.g. "0.167 Z100_stand2_02" for the second frame at 6 frames
    /// per second.
    /// </summary>
    private static string[] Frames(AnimationClip clip)
    {
        return AnimationUtility.GetObjectReferenceCurve(clip, AnimationUtility.GetObjectReferenceCurveBindings(clip)[0]).Select(k => k.time.ToString("0.###") + " " + k.value.name).ToArray();
    }

    [Fact]
    public void RoleAtlasPacksTrimmedSpritesAndMakesAClipPerAction()
    {
        Workspace.Png(Role + "Z100_stand2_02.png", 40, 12, 6, 16, 20);
        Workspace.Png(Role + "Z100_stand2_01.png", 40, 10, 5, 20, 30);
        Workspace.Png(Role + "攻击/Z100_attack_01.png", 40, 3, 3, 30, 30);
        // This name lacks the action and frame parts the others have, so it is still packed (the
        // sheet below has four entries) but gets no clip and raises the naming warning.
        Workspace.Png(Role + "Z100bad.png", 8, 0, 0, 8, 8);

        string output = OpenAtlasEditor("set Type Role", "set UnitName 100主角", "show", "click Genrate");

        Assert.Contains("图集名 (AtlasName) = 100", output);
        Assert.Contains("dialog: 完成 | 警告： \"Z100bad (UnityEngine.Sprite)\"命名不规范，不会生成动画", output);
        SpriteMetaData[] sheet = ((TextureImporter)AssetImporter.GetAtPath("Assets/Resources/RoleAnim/100/100.png")).spritesheet;
        Assert.Equal(4, sheet.Length);
        SpriteMetaData stand = sheet.Single(s => s.name == "Z100_stand2_01");
        Assert.Equal(new Vector2(24, 34), stand.rect.size);
        // The pivot is stored normalized to the trimmed rect, 12/24 and 17/34, which the packed
        // sprite checked below turns back into the pixel pivot (12, 17).
        Assert.Equal(new Vector2(12 / 24f, 17 / 34f), stand.pivot);
        Assert.Equal(SpriteAlignment.Custom, (SpriteAlignment)stand.alignment);
        Assert.Equal(new Vector2(20, 24), sheet.Single(s => s.name == "Z100_stand2_02").rect.size);
        // Fails if any two distinct rects overlap: two rects intersect exactly when each starts
        // before the other ends on both the x and the y axis.
        Assert.DoesNotContain(sheet, a => sheet.Any(b => !a.Equals(b) && a.rect.x < b.rect.x + b.rect.width && b.rect.x < a.rect.x + a.rect.width
            && a.rect.y < b.rect.y + b.rect.height && b.rect.y < a.rect.y + a.rect.height));
        Sprite packed = AssetDatabase.LoadAllAssetsAtPath("Assets/Resources/RoleAnim/100/100.png").OfType<Sprite>().Single(s => s.name == "Z100_stand2_01");
        Assert.Equal(new Vector2(12, 17), packed.pivot);
        // Reads a pixel two in from the packed rect's corner, checking that image data was copied
        // into the atlas and not only the rect.
        Assert.Equal(1, packed.texture.GetPixel((int)packed.rect.x + 2, (int)packed.rect.y + 2).a);

        AnimationClip standClip = Clip("Assets/Resources/RoleAnim/100/Z100_stand2.anim");
        // At 6 frames per second the second frame lands at 1/6 ≈ 0.167 seconds, as the frame list
        // below expects.
        Assert.Equal(6, standClip.frameRate);
        Assert.True(standClip.isLooping);
        Assert.Empty(AnimationUtility.GetAnimationEvents(standClip));
        Assert.Equal(new[] { "0 Z100_stand2_01", "0.167 Z100_stand2_02" }, Frames(standClip));
        // Unlike the looping stand clip with no events, the attack clip does not loop and gets
        // exactly one OnAttack event.
        AnimationClip attackClip = Clip("Assets/Resources/RoleAnim/100/Z100_attack.anim");
        Assert.False(attackClip.isLooping);
        Assert.Equal("OnAttack", AnimationUtility.GetAnimationEvents(attackClip).Single().functionName);

        // Second run: adds a frame to the attack action, removes the badly named image and renames
        // the clip's event to OnStep by editing the .anim text, to check that regeneration warns
        // about changed frames with events and keeps the edited event.
        Workspace.Png(Role + "攻击/Z100_attack_02.png", 40, 3, 3, 30, 30);
        File.Delete(Role + "Z100bad.png");
        string attackPath = "Assets/Resources/RoleAnim/100/Z100_attack.anim";
        File.WriteAllText(attackPath, File.ReadAllText(attackPath).Replace("\"OnAttack\"", "\"OnStep\""));
        output = workspace.Run("set UnitName 100主角", "click Genrate");
        Assert.Contains("dialog: 完成 | 警告： Z100_attack: 动画图片改变且含有事件帧，建议检查；", output);
        Assert.Equal(2, Frames(Clip(attackPath)).Length);
        // The hand-edited OnStep event is kept first and an OnAttack event follows it.
        Assert.Equal(new[] { "OnStep", "OnAttack" }, AnimationUtility.GetAnimationEvents(Clip(attackPath)).Select(e => e.functionName));
    }

    [Fact]
    public void GenerateRefusesAnEmptyUnitAtlasNameOrImageList()
    {
        // An empty unit folder, used below to reach the no-images failure.
        Directory.CreateDirectory("Assets/Res/Role/101空");
        Workspace.Png(Role + "Z100_stand2_01.png", 8, 0, 0, 8, 8);

        // Before a type and unit are chosen, Genrate and AtlasName are disabled, and the click and
        // set commands report that instead of acting.
        string output = OpenAtlasEditor("show", "click Genrate", "set AtlasName A");
        Assert.Contains("(Genrate) [disabled]", output);
        Assert.Contains("图集名 (AtlasName) = null [disabled]", output);
        Assert.Contains("disabled: Genrate\ndisabled: AtlasName", output);
        Assert.Contains("dialog: 失败 | 没有图片", workspace.Run("set Type Role", "set UnitName 101空", "click Genrate"));
        // A bare set command clears AtlasName, so Genrate fails on the empty atlas name even
        // though the unit has images.
        Assert.Contains("dialog: 失败 | 图集名为空", workspace.Run("set UnitName 100主角", "set AtlasName", "click Genrate"));
    }

    [Fact]
    public void EffectAtlasIsCompressedAndItsClipCarriesTheSkillEvents()
    {
        // One tab-separated skill row for skill 1001; it holds the name Skill1001 that the editor
        // is expected to show as the atlas name.
        Workspace.Skills("1001\tSkill1001\tdown\t\t\t\t\t0\t1");
        for (int frame = 0; frame < 3; frame++)
        {
            Workspace.Png($"Assets/Res/Effect/1001_{frame}.png", 16, frame, 2, 8, 8);
        }
        // An image of another skill, which must stay out of the 1001 clip's three keys.
        Workspace.Png("Assets/Res/Effect/1002_0.png", 16, 0, 0, 4, 4);

        string output = Workspace.Start("menu 总编辑器面板", "inspect 技能编辑器", "inspect 图集编辑器", "set Type Effect", "options UnitName", "set UnitName 1001", "show", "click Genrate");

        Assert.Contains("图集名 (AtlasName) = Skill1001", output);
        Assert.DoesNotContain("LoopAnimNames", output);
        Assert.Contains("dialog: 完成 | 生成完成", output);
        string meta = File.ReadAllText("Assets/Resources/Atlas/Skill/Skill1001.png.meta");
        // Format 25 is TextureImporterFormat.BC7 in the stub enum, set here as a Standalone
        // override at quality 100.
        Assert.Contains("- buildTarget: Standalone\n    overridden: 1\n    textureFormat: 25\n    compressionQuality: 100", meta);
        Assert.Contains("isReadable: 0", meta);
        JObject clip = JObject.Parse(File.ReadAllText("Assets/Resources/SkillAnim/1001.anim"));
        Assert.Equal(6, (float)clip["frameRate"]);
        // Three frames at 6 frames per second give keys at 0, 1/6 and 2/6 seconds; the OnSkillEnd
        // event sits at 0.333, the last key's time.
        Assert.Equal(new[] { "0 1001_0", "0.167 1001_1", "0.333 1001_2" }, clip["keys"].Select(k => ((float)k["time"]).ToString("0.###") + " " + k["sprite"]));
        Assert.Equal(new[] { "OnSkillAtck 0.02", "OnSkillEnd 0.333", "OnSkillAudio1 0" },
            clip["events"].Select(e => e["stringParameter"] + " " + ((float)e["time"]).ToString("0.###")));
    }

    [Fact]
    public void VariantCopiesTheBaseAtlasAndClipsUnderItsOwnNames()
    {
        Workspace.Png(Role + "Z100_stand2_01.png", 40, 10, 5, 20, 30);
        Workspace.Png(Role + "Z100_stand2_02.png", 40, 12, 6, 16, 20);
        Directory.CreateDirectory("Assets/Res/Role/100-1");

        // Fails while the base unit's output folder does not exist yet; the base is generated on
        // the next line.
        Assert.Contains("dialog: 错误 | 未创建本体文件夹 Assets/Resources/RoleAnim/100", OpenAtlasEditor("set Type Role", "set UnitName 100-1", "click GenrateForVariant"));
        workspace.Run("set UnitName 100主角", "click Genrate", "set UnitName 100-1");
        // With a variant unit selected, Genrate is disabled and only GenrateForVariant applies.
        Assert.Contains("disabled: Genrate", workspace.Run("click Genrate"));
        Assert.Contains("dialog: 错误 | 未创建变体图集", workspace.Run("click GenrateForVariant"));
        // The failed variant run still creates the variant's output folder.
        Assert.True(Directory.Exists("Assets/Resources/RoleAnim/100-1"));
        // The variant's source atlas is a copy of the base atlas, named after the variant.
        File.Copy("Assets/Resources/RoleAnim/100/100.png", "Assets/Res/Role/100-1/100-1.png");

        Assert.DoesNotContain("dialog", workspace.Run("click GenrateForVariant"));

        TextureImporter variant = (TextureImporter)AssetImporter.GetAtPath("Assets/Resources/RoleAnim/100-1/100-1.png");
        // Sprite names take the variant's unit name, so Z100_stand2_01 becomes Z100-1_stand2_01.
        Assert.Equal(new[] { "Z100-1_stand2_01", "Z100-1_stand2_02" }, variant.spritesheet.Select(s => s.name).OrderBy(n => n));
        AnimationClip clip = Clip("Assets/Resources/RoleAnim/100-1/Z100-1_stand2.anim");
        Assert.Equal(new[] { "0 Z100-1_stand2_01", "0.167 Z100-1_stand2_02" }, Frames(clip));
        // The variant clip's keys point to sprites in the variant atlas, not in the base one.
        Assert.Equal("Assets/Resources/RoleAnim/100-1/100-1.png", AssetDatabase.GetAssetPath(AnimationUtility.GetObjectReferenceCurve(clip, AnimationUtility.GetObjectReferenceCurveBindings(clip)[0])[0].value));
        Assert.True(clip.isLooping);

        File.Copy("Assets/Resources/RoleAnim/100/100.png", "Assets/Res/Role/100-1/other.png");
        // Each atlas in the variant folder needs a base atlas with the same file name, so
        // other.png fails.
        Assert.Contains("dialog: 错误 | 本体图集不存在 Assets/Resources/RoleAnim/100/other.png", workspace.Run("click GenrateForVariant"));
        File.Delete("Assets/Res/Role/100-1/other.png");
        File.Delete("Assets/Resources/RoleAnim/100/Z100_stand2.anim");
        // Without the base clip there is nothing for the variant to copy.
        Assert.Contains("dialog: 错误 | 未生成本体动画", workspace.Run("click GenrateForVariant"));
    }

    [Fact]
    public void MenusRepairPivotsAndRefreshAtlasImportSettings()
    {
        // Both menus run on a project with no atlases without throwing.
        Assert.DoesNotContain("exception", workspace.Run("menu Tools/刷图集读写设置", "menu 刷技能特效图集压缩设置"));
        Workspace.Png(Role + "Z100_stand2_01.png", 40, 0, 0, 4, 4);
        Workspace.Png("Assets/Resources/RoleAnim/100/100.png", 8, 0, 0, 4, 4);
        Workspace.Png("Assets/Resources/Atlas/Skill/Skill1001.png", 8, 0, 0, 4, 4);
        Sprite sprite = AssetDatabase.LoadAssetAtPath<Sprite>(Role + "Z100_stand2_01.png");
        AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/Resources/RoleAnim/100/100.png");
        Texture2D effect = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/Resources/Atlas/Skill/Skill1001.png");
        // Changes the pivot to (0.25, 0) in the meta by hand; the next assert shows the loaded
        // sprite keeps its old pivot, 0.5 × 40 = 20, until the repair menu runs.
        File.WriteAllText(Role + "Z100_stand2_01.png.meta", File.ReadAllText(Role + "Z100_stand2_01.png.meta").Replace("spritePivot: {x: 0.5, y: 0.5}", "spritePivot: {x: 0.25, y: 0}"));
        // Marks the effect atlas readable so the compression menu can be seen resetting it.
        File.WriteAllText("Assets/Resources/Atlas/Skill/Skill1001.png.meta", File.ReadAllText("Assets/Resources/Atlas/Skill/Skill1001.png.meta").Replace("isReadable: 0", "isReadable: 1"));
        Assert.Equal(new Vector2(20, 20), AssetDatabase.LoadAssetAtPath<Sprite>(Role + "Z100_stand2_01.png").pivot);

        workspace.Run("menu 修复锚点设置", "menu Tools/刷图集读写设置", "menu 刷技能特效图集压缩设置");

        // Alignment 9 is SpriteAlignment.Custom in Unity's enum, so the hand-edited pivot is now
        // the one used.
        Assert.Contains("alignment: 9", File.ReadAllText(Role + "Z100_stand2_01.png.meta"));
        // The repair updates the same Sprite object in place, which now has pivot 0.25 × 40 = 10
        // and 0 × 40 = 0.
        Assert.Same(sprite, AssetDatabase.LoadAssetAtPath<Sprite>(Role + "Z100_stand2_01.png"));
        Assert.Equal(new Vector2(10, 0), sprite.pivot);
        // The read/write menu makes role atlases readable, while the effect atlas, handled by the
        // compression menu, goes back to not readable.
        Assert.True(((TextureImporter)AssetImporter.GetAtPath("Assets/Resources/RoleAnim/100/100.png")).isReadable);
        Assert.False(effect.isReadable);
        Assert.Contains("buildTarget: Standalone\n    overridden: 1\n    textureFormat: 25", File.ReadAllText("Assets/Resources/Atlas/Skill/Skill1001.png.meta"));
    }
}
