/*
 * Drives the skill editor through play mode from start to finish. Play() writes skill rows, role
 * and effect frame images and audio files into the workspace. It then generates atlases for two
 * roles and one effect, fills the skill editor's fields and enters play mode. The tests read the
 * resulting grid, role placement, animator clips, skill views and damage text, mostly through the
 * editor singleton and GameEntry. xUnit builds a new class instance per test, so each test also
 * gets a new Workspace.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class PlayModeTests
{
    private readonly Workspace workspace = new Workspace();

    /// <summary>
    /// An expression-bodied property, so it reads the instance again at each use, including the one
    /// that exists after play mode starts.
    /// </summary>
    private SkillEditor Editor => SkillEditor.Instance;

    /// <summary>Generates the player 100's, the enemy 200's and the skill 1001's atlases and clips, then enters play mode.</summary>
    private string Play()
    {
        // Skill 1001 names boom in Audio1 and hit in OnAttackAudio, matching the wav files below;
        // skill 1002 gets no effect images, which the attack test relies on for its error case.
        Workspace.Skills("1001\tSkill1001\t\tboom\t\t\thit\t0\t1\n1002\tSkill1002\tdown\t\t\t\t\t0\t1");
        foreach (string frame in new[] { "B100_attack1_01", "B100_attack1_02", "B100_stand2_01", "Z200_stand2_01", "Z200_hit_01", "Z200_hit_02", "Z200_die_01", "Z200_parry_01" })
        {
            // The second character picks the folder: the B100 frames go to 100主角, and the Z200
            // frames, whose second character is '2', go to 200敌人.
            Workspace.Png($"Assets/Res/Role/{(frame[1] == '1' ? "100主角" : "200敌人")}/{frame}.png", 16, 4, 4, 8, 8);
        }
        for (int frame = 0; frame < 4; frame++)
        {
            // Four frames, 1001_0 to 1001_3, make up the effect for skill 1001.
            Workspace.Png($"Assets/Res/Effect/1001_{frame}.png", 16, 4, 4, 8, 8);
        }
        Directory.CreateDirectory("Assets/Resources/Audio");
        // Only the file names matter here; the first test checks that boom and hit both become
        // keys of MusicDic.
        File.WriteAllBytes("Assets/Resources/Audio/boom.wav", new byte[4]);
        File.WriteAllBytes("Assets/Resources/Audio/hit.wav", new byte[4]);
        // Generate is clicked once per unit on the atlas page, with Type switched to Effect for
        // the skill's frames.
        workspace.Run("menu 总编辑器面板", "inspect 技能编辑器", "inspect 图集编辑器", "set Type Role", "set UnitName 100主角", "click Genrate",
            "set UnitName 200敌人", "click Genrate", "set Type Effect", "set UnitName 1001", "click Genrate");
        // Attack is clicked before play, so the output records it as disabled, which the attack
        // test asserts; DamageRange 7,7 fixes the popped damage at 7.
        return workspace.Run("inspect 技能编辑器", "set CurRoleName 100主角", "set EnemyName 200敌人", "set SkillName 1001", "set NeedPopText true", "set DamageRange 7,7",
            "click Attack OuterKungfu", "play");
    }

    [Fact]
    public void EnteringPlayModeBuildsTheGridAndPlacesTheRoles()
    {
        Play();

        Assert.Equal(700, Editor.Lands.Count);
        LandPos tile = Editor.Lands[146];
        // Tile 146 sits at x 7, y 6, and 7 × 20 + 6 = 146, which matches its label.
        Assert.Equal((7, 6, "146"), (tile.x, tile.y, tile.transform.Find("txt").GetComponent<TextMesh>().text));
        // From tile 146 the neighbour offsets are -20, -19, +21 and +20, while from tile 126 they
        // are -21, -20, +20 and +19, so both tiles are checked.
        Assert.Equal((126, 127, 167, 166), (tile.left.index, tile.up.index, tile.right.index, tile.down.index));
        LandPos even = Editor.Lands[126];
        Assert.Equal((105, 106, 146, 145), (even.left.index, even.up.index, even.right.index, even.down.index));
        // Compared as strings, so Vector3's rounded formatting is used rather than exact float
        // equality.
        Assert.Equal(tile.transform.position.ToString(), GameEntry.Instance.EnemyGameObjects[1].transform.position.ToString());
        Assert.Same(Editor.Player, Editor.Lands[263].LandObject);
        Assert.Equal("B100_stand2", EditorLoop.ClipOf(GameEntry.Instance.PlayerGameObject.GetComponent<Animator>()).name);
        Assert.Equal("Z200_stand2", EditorLoop.ClipOf(GameEntry.Instance.EnemyGameObjects[4].GetComponent<Animator>()).name);
        // 25 equals the tile count of the 5×5 BigCube square tested below.
        Assert.Equal(25, Editor.Skills.Count);
        Assert.Equal(new[] { "boom", "hit" }, AudioManager.Instance.MusicDic.Keys.OrderBy(k => k));
    }

    [Fact]
    public void AttackPlaysTheSkillOnTheEnemyAndPopsItsDamage()
    {
        Assert.Contains("disabled: Attack", Play());

        // wait 1 lets the attack sequence run; the scene dump then prints Enemy1's damage text
        // with its position.
        string output = workspace.Run("click Attack OuterKungfu", "wait 1", "scene Enemy1/txt");

        // The lines must appear in this order: attack event, boom audio, skill hit, hit audio,
        // then the tile attack.
        Assert.Contains("log: OnAttackEvent\naudio: boom\nlog: OnSkillAtck\naudio: hit\nlog: 技能攻击地块\n", output);
        Assert.Contains("Enemy1/txt (3.5, 3.25, 0) text=7", output);
        EditorSkill skill = Editor.Skills[0];
        // After the attack, the first skill view is detached from its tile and hidden, and the
        // player is back on stand2.
        Assert.Null(skill.Land);
        Assert.False(skill.View.gameObject.activeSelf);
        Assert.Equal("(3.5, 3.65, 0)", skill.View.transform.position.ToString());
        Assert.Equal("B100_stand2", EditorLoop.ClipOf(GameEntry.Instance.PlayerGameObject.GetComponent<Animator>()).name);

        // Skill 1002 has no effect frames, so no animation was generated for it.
        Assert.Contains("dialog: 错误 | 技能1002未生成动画", workspace.Run("set SkillName 1002", "click Attack UniqueSkill"));
        // Deleting enemy 200's clip folder makes the next click report the enemy error instead.
        Directory.Delete("Assets/Resources/RoleAnim/200", true);
        Assert.Contains("dialog: 错误 | 敌人200敌人未生成图集和动画", workspace.Run("click Attack UniqueSkill"));
    }

    /// <summary>
    /// Takes |right| steps through right or left links, then |down| steps through down or up links,
    /// with negative counts going left or up; for example, Walk(t, -1, 2) takes one left step and
    /// then two down steps.
    /// </summary>
    private static LandPos Walk(LandPos land, int right, int down)
    {
        for (int i = 0; i < System.Math.Abs(right); i++)
        {
            land = right > 0 ? land.right : land.left;
        }
        for (int i = 0; i < System.Math.Abs(down); i++)
        {
            land = down > 0 ? land.down : land.up;
        }
        return land;
    }

    /// <summary>
    /// Each case gives a range name, a reach in tiles and a shape code; for example, MiddleCube
    /// with reach 3 and +x1 expects a cross with 3-tile arms, which is 13 tiles, plus the 4
    /// diagonal neighbours, 17 in all.
    /// </summary>
    [Theory]
    [InlineData("one", 0, "0")]
    [InlineData("SmallRow", 1, "r")]
    [InlineData("MiddleRow", 2, "r")]
    [InlineData("SmallColumn", 1, "d")]
    [InlineData("MiddleColumn", 2, "d")]
    [InlineData("SmallRice", 1, "x")]
    [InlineData("MiddleRice", 2, "x")]
    [InlineData("BigRice", 3, "x")]
    [InlineData("SmallCube", 1, "square")]
    [InlineData("MiddleCube", 3, "+x1")]
    [InlineData("BigCube", 2, "square")]
    public void SkillRangeCoversItsShapeAroundTheSecondEnemy(string range, int reach, string shape)
    {
        Workspace.Skills("1001\tSkill1001\t\t\t\t\t\t0\t1");
        workspace.Run("menu 总编辑器面板", "inspect 技能编辑器", "set SkillName 1001", "play");
        // Hiding every view first means only the views shown by this attack count as covered.
        Editor.Skills.ForEach(s => s.View.gameObject.SetActive(false));

        workspace.Run("set SkillRange " + range, "click OnAttackEvent");

        LandPos centre = Editor.Lands[146];
        HashSet<int> expected = new HashSet<int>();
        // a steps along the left and right links and b along the up and down links, over the
        // square from -reach to reach.
        for (int a = -reach; a <= reach; a++)
        {
            for (int b = -reach; b <= reach; b++)
            {
                // r keeps one row, d one column, x the two diagonals and square every tile; any
                // other code keeps just the centre.
                bool inShape = shape switch
                {
                    "r" => b == 0,
                    "d" => a == 0,
                    "x" => System.Math.Abs(a) == System.Math.Abs(b),
                    "+x1" => a == 0 || b == 0 || System.Math.Abs(a) == 1 && System.Math.Abs(b) == 1,
                    "square" => true,
                    _ => a == 0 && b == 0,
                };
                if (inShape)
                {
                    // The HashSet drops any tile reached twice.
                    expected.Add(Walk(centre, a, b).index);
                }
            }
        }
        List<int> covered = Editor.Skills.Where(s => s.View.gameObject.activeSelf).Select(s => s.Land.index).ToList();
        Assert.Equal(expected.OrderBy(i => i), covered.OrderBy(i => i));
        // Each shown view is also placed at its tile's x position.
        Assert.All(Editor.Skills.Where(s => s.View.gameObject.activeSelf), s => Assert.Equal(s.Land.transform.position.x, s.View.transform.position.x));
    }

    [Fact]
    public void MiddleEffectShowsCriticalGlyphsAndEndsASeriousInjuryOnTheDiePose()
    {
        Play();
        // Enemies is not public, so the list is read by reflection.
        SkillEditorRole enemy = workspace.Get<List<SkillEditorRole>>(Editor, "Enemies")[1];

        // Critical damage is asserted as a glyph string rather than the digits 352.
        enemy.MiddleEffect(new SkillEditorBattleParams { DamageValue = 352, DamageCondition = DamageCondition.Critical | DamageCondition.SeriousInjury }).Coroutine();
        // Coroutine() starts the effect without awaiting it; wait 0.1 advances the editor loop so
        // the text gets set.
        workspace.Run("wait 0.1");
        Assert.Equal(">qwh", enemy.Text.text);

        // With seed 0 the first roll is 72, so the 25% block does not happen.
        UnityEngine.Random.InitState(0);
        enemy.MiddleEffect(new SkillEditorBattleParams { DamageValue = 40, DamageCondition = DamageCondition.SeriousInjury }).Coroutine();
        workspace.Run("wait 0.1");
        // Without Critical the plain digits are shown, and SeriousInjury leaves the enemy on its
        // die clip.
        Assert.Equal("40", enemy.Text.text);
        Assert.Equal("Z200_die", EditorLoop.ClipOf(enemy.GameObject.GetComponent<Animator>()).name);

        // Without a hit clip the hit lasts no time and the enemy goes straight back to stand2.
        File.Delete("Assets/Resources/RoleAnim/200/Z200_hit.anim");
        workspace.Run("wait 0.1");
        SkillEditorRole other = workspace.Get<List<SkillEditorRole>>(Editor, "Enemies")[2];
        // A plain hit with no damage condition.
        other.MiddleEffect(new SkillEditorBattleParams { DamageValue = 5 }).Coroutine();
        workspace.Run("wait 0.1");
        Assert.Equal("Z200_stand2", EditorLoop.ClipOf(other.GameObject.GetComponent<Animator>()).name);
    }
}
