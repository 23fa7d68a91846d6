/*
 * Drives an in-editor skill preview. In edit mode it fills the inspector dropdowns with role
 * folders, skill entries and effect atlases, and shows a still image of the chosen role. In play
 * mode it builds a 35 by 20 tile board, places the player and enemies on it and plays pooled skill
 * effects over tile patterns. OnEnterPlayMode must run first, because it fills Lands, Enemies and
 * the 25-entry Skills pool that the attack path indexes. Attack plays the player's animation and
 * stores a fresh battleParams. The callbacks registered on GameEntry then reach OnAttackEvent,
 * which lays effects out around the tile of the second enemy, and OnSkillEvent, which applies
 * battleParams to a hit tile and plays sounds named in SkillPosDic under the current SkillName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ET;
using GamePlugins.InspectorEnhance;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;

[CreateAssetMenu(fileName = "SkillEditor", menuName = "GlobalEditorWindow/SkillEditor")]
public class SkillEditor : ScriptableObject
{
    /// <summary>
    /// This path is relative to the working directory, and both GetRoleNames and
    /// RoleImageAbsoluteDirectory resolve it from there; each subfolder's leading digits give a
    /// role id.
    /// </summary>
    [FolderPath, ReadOnly, LabelText("角色图片根路径")]
    public string RoleImageDirectory;
    /// <summary>
    /// GetSkillAtlasNames scans this folder for numbered effect images, passing the path to
    /// Directory.GetFiles unchanged.
    /// </summary>
    [FolderPath, ReadOnly, LabelText("技能特效图片根路径")]
    public string EffectImageDirectory;
    /// <summary>
    /// Still image of the selected role shown in the inspector; it is written only when
    /// ShowRoleTexture finishes, and cleared when no role is selected.
    /// </summary>
    [PreviewField(100), ShowInInspector, HideLabel, ReadOnly]private Texture2D previewRoleTexture;
    /// <summary>
    /// Copied into every battleParams that Attack builds.
    /// </summary>
    [LabelText("触发效果(照搬旧版逻辑)"), ShowInInspector] private DamageCondition DamageCondition;
    
    #region 伤害设置
    /// <summary>
    /// Appended to the attack animation name only when the current role id is "100", so the value 1
    /// gives "attack1" or "skill1".
    /// </summary>
    [LabelText("主角的攻击动画编号"), ShowInInspector]
    private int MainPlayerAttackAnimId = 1;
    [NonSerialized, LabelText("飘字开关"), ShowInInspector]
    public bool NeedPopText;

    /// <summary>
    /// Built in OnEnterPlayMode with one entry per enemy GameObject; OnAttackEvent always aims at
    /// the entry at index 1, so at least two enemies are needed there.
    /// </summary>
    private List<SkillEditorRole> Enemies;

    //战斗参数
    private SkillEditorBattleParams battleParams;

    /// <summary>
    /// 战斗数值伤害范围 在x到y之间随机(不随机就设置一样)
    /// </summary>
    [ShowInInspector, LabelText("随机伤害"),MinMaxSlider(0, 9999, true)]
    private Vector2Int DamageRange = new Vector2Int(0, 1000);
    
    #endregion

    #region Skill

    /// <summary>
    /// Chooses which Generate method OnAttackEvent uses to lay out effects.
    /// </summary>
    [LabelText("技能范围"), ShowInInspector]
    private SkillRangeType SkillRange = SkillRangeType.one;
    /// <summary>
    /// GenerateEnv fills this in column-major order, so the tile at column i and row j sits at
    /// index i*20+j, and its index field equals its list position.
    /// </summary>
    public List<LandPos> Lands { get; private set; } = new();
    /// <summary>
    /// Reads through to the AudioManager singleton, so clips added in OnEnterPlayMode land in the
    /// same dictionary that OnSkillEvent plays from.
    /// </summary>
    private Dictionary<string, AudioClip> MusicDic => AudioManager.Instance.MusicDic;
    /// <summary>
    /// Each of these four maps takes the digit characters '0' to '9' to replacement characters;
    /// InitChaoticCharsDic fills them.
    /// </summary>
    public Dictionary<char, char> BaoJiDic { get; } = new();
    public Dictionary<char, char> ZhongDuDic { get; } = new();
    public Dictionary<char, char> LiuXueDic { get; } = new();
    public Dictionary<char, char> ZhiLiaoDic { get; } = new();
    /// <summary>
    /// Pool of 25 reusable effects created by PreGenerateSkills; the Generate methods take slots
    /// from index 0 upward, and BigCube uses all 25.
    /// </summary>
    public List<EditorSkill> Skills = new List<EditorSkill>();
    /// <summary>
    /// Maps a skill name to its loaded settings (anchor and sound names). ReadSkillTxt reloads it
    /// on construction, on entering play mode, on reload and on each dropdown query.
    /// </summary>
    public Dictionary<string, ReadTxt> SkillPosDic { get; } = new();

    #endregion

    #region Generate

    /// <summary>
    /// The constructor sets this, so Instance returns the most recently constructed asset.
    /// </summary>
    private static SkillEditor instance;

    public static SkillEditor Instance => instance;

    /// <summary>
    /// Runs on every construction of the asset: it registers the static instance, rebuilds the
    /// character maps and loads the skill settings, so the dropdowns have data before play mode
    /// starts.
    /// </summary>
    public SkillEditor()
    {
        instance = this;
        InitChaoticCharsDic();
        ReadSkillTxt.Instance.ReadTxt(SkillPosDic);
    }


    
    #endregion
    /// <summary>
    /// With InvokeOnInitialize, the handler also runs when the inspector first shows this field,
    /// not only when the value changes.
    /// </summary>
    [LabelText("选择角色")]
    [ValueDropdown("GetRoleNames"), ShowInInspector]
    [OnValueChanged(nameof(OnRoleNameChanged), InvokeOnInitialize = true)]
    public string CurRoleName { get; private set; }

    /// <summary>
    /// Derives CurRoleId from the folder name and starts loading the preview without awaiting it;
    /// in play mode it also swaps the role on the player object.
    /// </summary>
    private void OnRoleNameChanged()
    {
        if (string.IsNullOrEmpty(CurRoleName))
        {
            previewRoleTexture = null;
            return;
        }

        // GetIdByDirectoryName throws when the name has no leading digits, so nothing below runs
        // for a badly named folder.
        CurRoleId = GetIdByDirectoryName(CurRoleName);

        // The load is not awaited, so the preview texture is assigned later, when loading
        // finishes.
        ShowRoleTexture().Coroutine();

        if (!Application.isPlaying)
        {
            return;
        }

        LoadRoles();
    }

    public string RoleImageAbsoluteDirectory => Path.GetFullPath(RoleImageDirectory);
    public string EffectImageAbsoluteDirectory => Path.GetFullPath(EffectImageDirectory);

    /// <summary>
    /// The digits-and-dashes prefix of CurRoleName, for example "100" for a folder named "100abc";
    /// it is used to build sprite and resource paths.
    /// </summary>
    public string CurRoleId { get; private set; }

    [Button("打开角色动画预览窗口")]
    public void OpenAnimationsPreviewWindow()
    {
        AnimationsPreviewWindow.Open(CurRoleId);
    }

    /// <summary>
    /// Loads a still image from the role's image folder if that folder holds any PNG; otherwise it
    /// cuts one sprite out of the generated atlases under Assets/Resources/RoleAnim/{id}.
    /// </summary>
    private async ETTask ShowRoleTexture()
    {
        Texture2D showTexture = null;
        var effectAnimDir = $"Assets/Resources/RoleAnim/{CurRoleId}";
        var sprites = Directory.GetFiles(Path.Combine(RoleImageAbsoluteDirectory, CurRoleName), "*.png", SearchOption.AllDirectories);
        //优先直接加载已编辑的图片 没有则加载图集
        if (sprites.Length != 0)
        {
            string spriteName;
            // First throws when no file ends with Z{id}_stand1_01.png, and the catch then falls
            // back to the first PNG found.
            try
            {
                spriteName = Directory.GetFiles(Path.Combine(RoleImageAbsoluteDirectory, CurRoleName), "*.png", SearchOption.AllDirectories)
                    .First(fullName => fullName.EndsWith("Z" + CurRoleId + "_stand1_01.png", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                spriteName = sprites[0];
            }

            showTexture = await FileHelper.LoadTexture(spriteName);
        }
        else
        {
            // Atlas route: each PNG here is a sheet whose sub-assets include Sprites.
            var paths = Directory.GetFiles(effectAnimDir, "*.png");

            for (int i = 0; i < paths.Length; i++)
            {
                string path = paths[i];
                Texture2D full = AssetDatabase.LoadAssetAtPath<Texture2D>(path);
                UnityEngine.Object[] assets = AssetDatabase.LoadAllAssetsAtPath(path);
                for (int j = 0; j < assets.Length; j++)
                {
                    Sprite sprite = assets[j] as Sprite;
                    // Takes the sprite named Z{id}_stand1_01, or, if nothing has been drawn yet,
                    // the last sub-asset of the last sheet. The loop keeps going, so a later match
                    // overwrites an earlier one.
                    if ((sprite != null && sprite.name == "Z" + CurRoleId + "_stand1_01") ||
                        (showTexture == null && i == paths.Length - 1 && j == assets.Length - 1))
                    {
                        // Transparent 180x180 canvas that the sprite is pasted into.
                        Color[] colors = new Color[180 * 180];
                        for (int k = 0; k < colors.Length; k++)
                        {
                            colors[k] = new Color(0, 0, 0, 0);
                        }
                        showTexture = new Texture2D(180, 180, TextureFormat.ARGB32, false);

                        // Offsets the sprite so its pivot lands near the canvas centre (90,90); a
                        // pivot of (40,10) gives posX 51 and posY 81.
                        int posX = (int)(90 - sprite.pivot.x) + 1;
                        int posY = (int)(90 - sprite.pivot.y) + 1;

                        showTexture.SetPixels(0, 0, 180, 180, colors);
                        // Copies the sprite's rectangle out of the full sheet texture into the
                        // canvas at that offset, and Apply then uploads the pixels.
                        showTexture.SetPixels(posX, posY, (int)sprite.rect.width, (int)sprite.rect.height,
                            full.GetPixels((int)sprite.rect.min.x, (int)sprite.rect.min.y, (int)sprite.rect.width,
                                (int)sprite.rect.height));
                        showTexture.Apply();
                    }
                }
            }
        }

        previewRoleTexture = showTexture;
    }

    /// <summary>
    /// Returns the names of the subfolders of the role image root, taking the text after the last
    /// '/' or '\', so either path separator works.
    /// </summary>
    public IEnumerable<string> GetRoleNames()
    {
        return Directory.GetDirectories(Path.Combine(Environment.CurrentDirectory, RoleImageDirectory)).Select(path => path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1));
    }

    /// <summary>
    /// Rereads the settings file on each call, so the dropdown reflects edits without reopening the
    /// editor.
    /// </summary>
    public IEnumerable<string> GetSkillNames()
    {
        ReadSkillTxt.Instance.ReadTxt(SkillPosDic);
        return SkillPosDic.Keys;
    }
    
    /// <summary>
    /// 获取技能的图集列表 这里取目录下每张图 获取文件名的第一部分 然后提取列表
    /// </summary>
    /// <returns></returns>
    public IEnumerable<string> GetSkillAtlasNames()
    {
        // The SortedSet drops repeats and orders numerically: files 12_03.png, 12_04.png and
        // 3_01.png give "3" then "12". Names whose first part is not an integer are skipped.
        SortedSet<int> ids = new();
        foreach (var path in Directory.GetFiles(EffectImageDirectory, "*.png", SearchOption.AllDirectories))
        {
            if (int.TryParse(Path.GetFileNameWithoutExtension(path).Split('_')[0], out int id))
            {
                ids.Add(id);
            }
        }
        return ids.Select(id => id.ToString());
    }

    /// <summary>
    /// Counts the leading digits and '-' characters and returns that prefix; for example, "100abc"
    /// gives "100".
    /// </summary>
    public string GetIdByDirectoryName(string name)
    {
        int idLength = 0;
        for (int i = 0; i < name.Length; i++)
        {
            if (!char.IsNumber(name[i]) && name[i] != '-')
            {
                break;
            }

            idLength++;
        }

        if (idLength > 0)
        {
            return name.Substring(0, idLength);
        }
        else
        {
            // A name without that prefix is treated as fatal: a dialog is shown, the application
            // is asked to quit, and the exception ends the caller.
            EditorUtility.DisplayDialog("错误", "文件夹命名错误：" + name, "ok");
            Application.Quit();
            throw new Exception();
        }
    }
    
    /// <summary>
    /// Uses the same folder list as the role dropdown, and every enemy takes this one role.
    /// </summary>
    [LabelText("选择敌人")]
    [ValueDropdown("GetRoleNames"), ShowInInspector]
    [OnValueChanged(nameof(OnEnemyNameChanged), InvokeOnInitialize = true)]
    private string EnemyName { get; set; }

    /// <summary>
    /// Key into SkillPosDic; changing it re-reads the effect anchor.
    /// </summary>
    [ShowInInspector, LabelText("技能"), ValueDropdown("GetSkillNames"), OnValueChanged(nameof(OnSkillChanged))]
    public string SkillName { get; private set; }
    
    

    /// <summary>
    /// Foot when the skill's settings give anchor "down", otherwise Chest; only LoadSkillAnchor
    /// sets it.
    /// </summary>
    [LabelText("技能特效位置"), ShowInInspector, ReadOnly]
    public EmSkillPosition EmSkillPosition { get; private set; }

    public SkillEditorRole Player { get; private set; }

    /// <summary>
    /// Play-mode setup: loads the audio, builds the tile board, wraps the scene's player and enemy
    /// objects, applies the selected roles, hooks the game callbacks and fills the effect pool.
    /// </summary>
    public void OnEnterPlayMode()
    {
        // Clips are keyed by name, so a later clip with the same name replaces an earlier one.
        foreach (var audio in Resources.LoadAll("Audio"))
        {
            if (audio is AudioClip clip)
            {
                MusicDic[clip.name] = clip;
            }
        }

        GenerateEnv();

        // Tile indices for the player (the first entry) and the enemies (the rest), so only five
        // enemies get a slot.
        List<int> startPos = new List<int>() { 263, 144, 146, 148, 226, 66 };

        Player = new SkillEditorRole(GameEntry.Instance.PlayerGameObject);
        Player.SetPos(startPos[0]);

        Enemies = new List<SkillEditorRole>();

        for (int i = 0; i < GameEntry.Instance.EnemyGameObjects.Count; i++)
        {
            Enemies.Add(new SkillEditorRole(GameEntry.Instance.EnemyGameObjects[i]));
            Enemies[i].SetPos(startPos[i + 1]);
        }

        LoadRoles();

        // These two handlers are how the game's attack and animation events reach the board and
        // the effect pool.
        GameEntry.Instance.OnAttack = OnAttackEvent;
        GameEntry.Instance.OnSkillEvent = OnSkillEvent;

        // The Generate methods index Skills directly, so the pool must be filled before any of
        // them runs.
        PreGenerateSkills();
        
        ReadSkillTxt.Instance.ReadTxt(SkillPosDic);
    }

    /// <summary>
    /// Applies the selected role and enemy names. It does nothing until OnEnterPlayMode has created
    /// Player, and skips either side whose name is empty.
    /// </summary>
    private void LoadRoles()
    {
        if (Player == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(CurRoleName))
        {
            Player.SetRole(CurRoleName);
            Player.PlayAnim("stand2");
        }

        if (!string.IsNullOrEmpty(EnemyName))
        {
            foreach (SkillEditorRole role in Enemies)
            {
                role.SetRole(EnemyName);
                role.PlayAnim("stand2");
            }
        }
    }

    private void OnEnemyNameChanged()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        LoadRoles();
    }

    /// <summary>
    /// Rereads the settings file and refreshes EmSkillPosition for the current skill.
    /// </summary>
    [Button("重新读取技能配置"), EnableIf("@UnityEngine.Application.isPlaying")]
    private void ReloadSkillConfig()
    {
        ReadSkillTxt.Instance.ReadTxt(SkillPosDic);
        LoadSkillAnchor();
    }

    /// <summary>
    /// Enabled only in play mode with a role, an enemy and a skill chosen. It checks that the
    /// generated atlas folders and the skill clip exist, plays the player's attack followed by
    /// idle, and stores fresh battleParams for the hit handlers.
    /// </summary>
    [Button("攻击", DisplayParameters = true, Style = ButtonStyle.Box, Expanded = true),
     EnableIf(
         "@UnityEngine.Application.isPlaying && !string.IsNullOrEmpty(CurRoleName) && !string.IsNullOrEmpty(EnemyName) && !string.IsNullOrEmpty(SkillName)")]
    private void Attack(AttackSkillType skillType)
    {
        if (!Directory.Exists($"Assets/Resources/RoleAnim/{GetIdByDirectoryName(CurRoleName)}"))
        {
            EditorUtility.DisplayDialog("错误", $"角色{CurRoleName}未生成图集和动画", "取消");
            return;
        }

        if (!Directory.Exists($"Assets/Resources/RoleAnim/{GetIdByDirectoryName(EnemyName)}"))
        {
            EditorUtility.DisplayDialog("错误", $"敌人{EnemyName}未生成图集和动画", "取消");
            return;
        }

        if (!File.Exists($"Assets/Resources/SkillAnim/{SkillName}.anim"))
        {
            EditorUtility.DisplayDialog("错误", $"技能{SkillName}未生成动画", "取消");
            return;
        }

        // OuterKungfu maps to "attack"; UniqueSkill and any other value map to "skill".
        var attackAnimName = skillType switch
        {
            AttackSkillType.OuterKungfu => "attack",
            AttackSkillType.UniqueSkill => "skill",
            _ => "skill"
        };

        // Role "100" gets the number suffix, for example "attack1"; any other role plays the bare
        // name.
        Player.PlaySequenceAnims(new List<string>() { attackAnimName + (CurRoleId == "100" ? MainPlayerAttackAnimId.ToString() : "")  , "stand2" }).Coroutine(); //先播放普攻再回到待机动画

        //设置战斗数据
        battleParams = new SkillEditorBattleParams()
        {
            DamageValue = UnityEngine.Random.Range(DamageRange.x, DamageRange.y) ,
            DamageCondition = DamageCondition,
        };
        
        // battleParams has just been replaced, so the hit handlers use this attack's numbers.
        // DamageValue comes from the integer Random.Range, which excludes its upper bound, so the
        // default range gives 0 to 999 and equal bounds give that value.
        Player.AfterEffect(battleParams);
    }
    
    /// <summary>
    /// Attack type chosen on the Attack button; it only changes the animation name.
    /// </summary>
    public enum AttackSkillType
    {
        [LabelText("外功")]
        OuterKungfu,
        [LabelText("绝招")]
        UniqueSkill
    };

    /// <summary>
    /// Game callback that places the chosen SkillRange pattern around the tile of Enemies[1].
    /// </summary>
    public void OnAttackEvent()
    {
        Debug.Log("OnAttackEvent");
           switch (SkillRange)
            {
                case SkillRangeType.one:
                    GenerateSkillOne(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.SmallRow:
                    GenerateSkillSmallRow(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.MiddleRow:
                    GenerateSkillMiddleRow(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.SmallColumn:
                    GenerateSkillSmallColumn(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.MiddleColumn:
                    GenerateSkillMiddleColumn(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.SmallRice:
                    GenerateSkillSmallRice(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.MiddleRice:
                    GenerateSkillMiddleRice(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.BigRice:
                    GenerateSkillBigRice(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.SmallCube:
                    GenerateSkillSmallCube(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.MiddleCube:
                    GenerateSkillMiddleCube(Enemies[1].PosIndex);
                    break;
                case SkillRangeType.BigCube:
                    GenerateSkillBigCube(Enemies[1].PosIndex);
                    break;
            }
    }

    /// <summary>
    /// Routes animation events from an effect view. OnSkillEnd hides the view and detaches its
    /// tile; OnSkillAtck plays the hit sound when the tile's object is active and applies
    /// battleParams to the tile; the three audio events play sounds named in the current skill's
    /// settings.
    /// </summary>
    private void OnSkillEvent(EditorSkillView view, string param)
    {
        var skill = Skills.Find(a => a.View == view);

        if (param == "OnSkillEnd")
        {
            view.gameObject.SetActive(false);
            // Clearing Land makes a later OnSkillAtck for this effect do nothing.
            skill.Land = null;
        }

        if (param == "OnSkillAtck")
        {
            Debug.Log("OnSkillAtck");
            if (skill?.Land?.LandObject != null)
            {
                // Sound names come from the currently selected skill's entry, not from the effect
                // that fired.
                var audio = SkillPosDic[SkillName].OnAttack;
                if (skill.Land.LandObject.GameObject.activeSelf)
                {
                    if (!string.IsNullOrEmpty(audio))
                    {
                       AudioManager.Instance.Audio.PlayOneShot(AudioManager.Instance.MusicDic[audio]);
                    }
                }

                skill.Land.OnAtckOfObject(battleParams);
            }
        }

        if (param == "OnSkillAudio1")
        {
            var audio = SkillPosDic[SkillName].Audio1;
            if (!string.IsNullOrEmpty(audio))
            {
                AudioManager.Instance.Audio.PlayOneShot(AudioManager.Instance.MusicDic[audio]);
            }
        }

        if (param == "OnSkillAudio2")
        {
            var audio = SkillPosDic[SkillName].Audio2;
            if (!string.IsNullOrEmpty(audio))
            {
                AudioManager.Instance.Audio.PlayOneShot(AudioManager.Instance.MusicDic[audio]);
            }
        }

        if (param == "OnSkillAudio3")
        {
            var audio = SkillPosDic[SkillName].Audio3;
            if (!string.IsNullOrEmpty(audio))
            {
                AudioManager.Instance.Audio.PlayOneShot(AudioManager.Instance.MusicDic[audio]);
            }
        }
    }
    
    private void OnSkillChanged()
    {
        LoadSkillAnchor();
    }

    /// <summary>
    /// A null name, a missing entry or any anchor other than "down" all fall through to Chest.
    /// </summary>
    private void LoadSkillAnchor()
    {
        if (SkillName != null && SkillPosDic.TryGetValue(SkillName, out var localTxt))
        {
            if (localTxt.Anchor == "down")
            {
                EmSkillPosition = EmSkillPosition.Foot;
                return;
            }
        }
        EmSkillPosition = EmSkillPosition.Chest;
    }

    /// <summary>
    /// Maps each digit character to the character at the same position in the matching string; only
    /// the first ten characters of each string are used. Clearing first lets this run again without
    /// Add throwing on duplicate keys.
    /// </summary>
    private void InitChaoticCharsDic()
    {
        BaoJiDic.Clear();
        ZhongDuDic.Clear();

        LiuXueDic.Clear();
        ZhiLiaoDic.Clear();

        string baojiChars = "fghq疗wejlt>";
        string zhongDuChars = "零一二三四五六七八九毒";
        string liuXueChars = "zxc,<dkvbnm";
        string zhiLiaoChars = "opyr十百i-as+";


        for (int i = 0; i < 10; i++)
        {
            BaoJiDic.Add(char.Parse(i.ToString()), baojiChars[i]);
            ZhongDuDic.Add(char.Parse(i.ToString()), zhongDuChars[i]);
            LiuXueDic.Add(char.Parse(i.ToString()), liuXueChars[i]);
            ZhiLiaoDic.Add(char.Parse(i.ToString()), zhiLiaoChars[i]);
        }

        // Two of the maps get one extra non-digit key.
        BaoJiDic.Add('暴', '>');
        LiuXueDic.Add('血', 'm');
    }

    /// <summary>
    /// Clones OriginLand into a board of 35 columns by 20 rows under EnvRoot, spaced 0.5 units
    /// apart, with odd columns raised by 0.25 so neighbouring columns interlock. Each tile is named
    /// by its index and shows it as text.
    /// </summary>
    private void GenerateEnv()
    {
        Lands.Clear();
        var pos = GameEntry.Instance.OriginLand.transform.position;
        int num = 0;
        for (int i = 0; i < 35; i++)
        {
            for (int j = 0; j < 20; j++)
            {
                // For example, column 3, row 2 sits at (x+1.5, y+1.25).
                Vector3 posvar = (i % 2 == 0) ? new Vector3(pos.x + i * 0.5f, pos.y + j * 0.5f, pos.z) : new Vector3(pos.x + i * 0.5f, pos.y + 0.25f + j * 0.5f, pos.z);
                var go = UnityEngine.Object.Instantiate(GameEntry.Instance.OriginLand, posvar, Quaternion.identity, GameEntry.Instance.EnvRoot.transform);
                LandPos temp = new(go.transform);
                go.transform.Find("txt").GetComponent<TextMesh>().text = num.ToString();

                go.name = num.ToString();
                go.SetActive(true);
                temp.x = i;
                temp.y = j;
                temp.transform = go.transform;
                // CollectEnvDic sets these links once every tile exists.
                temp.up = temp.right = temp.down = temp.left = null;
                temp.index = num;
                Lands.Add(temp);
                num++;
            }
        }

        CollectEnvDic();
    }

    /// <summary>
    /// Links each tile to its four diagonal neighbours in the previous and next columns; because
    /// odd columns are raised, the index offsets depend on column parity. For tile 42 (column 2,
    /// row 2): left is 21, down-left; up is 22, up-left; right is 62, up-right; down is 61,
    /// down-right. The checks only keep the index inside the list.
    /// </summary>
    private void CollectEnvDic()
    {
        for (int i = 0; i < Lands.Count; i++)
        {
            var land = Lands[i];
            int pos = i;
            if (land.x % 2 == 0)
            {
                if (pos - 21 >= 0 && pos - 21 < Lands.Count) land.left = Lands[pos - 21];
                if (pos - 20 >= 0 && pos - 20 < Lands.Count) land.up = Lands[pos - 20];
                if (pos + 20 >= 0 && pos + 20 < Lands.Count) land.right = Lands[pos + 20];
                if (pos + 19 >= 0 && pos + 19 < Lands.Count) land.down = Lands[pos + 19];
            }
            else
            {
                if (pos - 20 >= 0 && pos - 20 < Lands.Count) land.left = Lands[pos - 20];
                if (pos - 19 >= 0 && pos - 19 < Lands.Count) land.up = Lands[pos - 19];
                if (pos + 21 >= 0 && pos + 21 < Lands.Count) land.right = Lands[pos + 21];
                if (pos + 20 >= 0 && pos + 20 < Lands.Count) land.down = Lands[pos + 20];
            }
        }
    }

    /// <summary>
    /// Creates 25 effect instances under SkillRoot, named Skill_0 to Skill_24; BigCube uses all of
    /// them.
    /// </summary>
    private void PreGenerateSkills()
    {
        Skills.Clear();
        for (int i = 0; i < 25; i++)
        {
            var go = UnityEngine.Object.Instantiate(GameEntry.Instance.SkillPrefab, GameEntry.Instance.SkillRoot);

            go.name = string.Format("Skill_{0}", i);
            Skills.Add(new EditorSkill(go.GetComponent<EditorSkillView>()));
        }
    }

    /// <summary>
    /// Each Generate method moves pooled effects onto tiles, activates them, records the tile for
    /// hit handling and plays them. Left/right and up/down are the diagonal links from
    /// CollectEnvDic, and every pattern needs those neighbours to exist.
    /// </summary>
    public void GenerateSkillOne(int index)
    {
        Skills[0].View.transform.position = Lands[index].transform.position;
        Skills[0].View.gameObject.SetActive(true);
        Skills[0].Land = Lands[index];
        Skills[0].Play();
    }

    /// <summary>
    /// The target plus its left and right links: three tiles along one diagonal, in slots 0 to 2.
    /// </summary>
    public void GenerateSkillSmallRow(int index)
    {
        Skills[0].View.transform.position = Lands[index].transform.position;
        Skills[0].View.gameObject.SetActive(true);
        Skills[0].Land = Lands[index];
        Skills[0].Play();
        Debug.Log(Lands[index].index);

        Skills[1].View.transform.position = Lands[index].left.transform.position;
        Skills[1].View.gameObject.SetActive(true);
        Skills[1].Land = Lands[index].left;
        Skills[1].Play();
        Debug.Log(Lands[index].left.index);

        Skills[2].View.transform.position = Lands[index].right.transform.position;
        Skills[2].View.gameObject.SetActive(true);
        Skills[2].Land = Lands[index].right;
        Skills[2].Play();
        Debug.Log(Lands[index].right.index);
    }

    /// <summary>
    /// Five tiles on the left/right diagonal, from two steps left to two steps right, in slots 0 to
    /// 4.
    /// </summary>
    public void GenerateSkillMiddleRow(int index)
    {
        LandPos temp = Lands[index].left.left;
        for (int i = -2; i < 3; i++)
        {
            Skills[i + 2].View.transform.position = temp.transform.position;
            Skills[i + 2].View.gameObject.SetActive(true);
            Skills[i + 2].Land = temp;
            Skills[i + 2].Play();
            temp = temp.right;
        }
    }

    /// <summary>
    /// The target plus its up and down links, in slots 0 to 2.
    /// </summary>
    public void GenerateSkillSmallColumn(int index)
    {
        Skills[0].View.transform.position = Lands[index].transform.position;
        Skills[0].View.gameObject.SetActive(true);
        Skills[0].Land = Lands[index];
        Skills[0].Play();
        Debug.Log(Lands[index].index);

        Skills[1].View.transform.position = Lands[index].up.transform.position;
        Skills[1].View.gameObject.SetActive(true);
        Skills[1].Land = Lands[index].up;
        Skills[1].Play();

        Skills[2].View.transform.position = Lands[index].down.transform.position;
        Skills[2].View.gameObject.SetActive(true);
        Skills[2].Land = Lands[index].down;
        Skills[2].Play();
    }

    /// <summary>
    /// The target and two steps up go in slots 0 to 2, then one and two steps down go in slots 3
    /// and 4.
    /// </summary>
    public void GenerateSkillMiddleColumn(int index)
    {
        LandPos temp = Lands[index];
        int num = 0;
        for (int i = 0; i < 3; i++)
        {
            Skills[num].View.transform.position = temp.transform.position;
            Skills[num].View.gameObject.SetActive(true);
            Skills[num].Land = temp;
            Skills[num].Play();
            temp = temp.up;
            num++;
        }

        for (int i = 1; i < 3; i++)
        {
            // The second walk restarts from the target because temp has already moved past the
            // top.
            temp = i == 1 ? Lands[index].down : temp.down;
            Skills[num].View.transform.position = temp.transform.position;
            Skills[num].View.gameObject.SetActive(true);
            Skills[num].Land = temp;
            Skills[num].Play();
            num++;
        }
    }

    /// <summary>
    /// The target goes in slot 0, then the four corners of the 3x3 block around it. The block
    /// starts at left.up and walks down and then right, so its middle cell is the target.
    /// </summary>
    public void GenerateSkillSmallRice(int index)
    {
        int num = 0;
        Skills[num].View.transform.position = Lands[index].transform.position;
        Skills[num].View.gameObject.SetActive(true);
        Skills[num].Land = Lands[index];
        Skills[num].Play();

        num++;
        LandPos columnTemp = Lands[index].left.up;
        LandPos temp = columnTemp;
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                // The slot number advances for every cell, so the corners go to slots 1, 3, 7 and
                // 9.
                if (i != 1 && j != 1)
                {
                    Skills[num].View.transform.position = temp.transform.position;
                    Skills[num].View.gameObject.SetActive(true);
                    Skills[num].Land = temp;
                    Skills[num].Play();
                }

                temp = temp.down;
                num++;
            }

            columnTemp = columnTemp.right;
            temp = columnTemp;
        }
    }

    /// <summary>
    /// Two left.up steps reach the corner of a 5x5 block centred on the target; its two diagonals
    /// give 9 tiles, with the centre counted once, in slots 0 to 8.
    /// </summary>
    public void GenerateSkillMiddleRice(int index)
    {
        int num = 0;
        LandPos columnTemp = Lands[index];
        for (int i = 0; i < 2; i++)
        {
            columnTemp = columnTemp.left.up;
        }

        LandPos temp = columnTemp;
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 5; j++)
            {
                if (i == j || i + j == 4)
                {
                    Skills[num].View.transform.position = temp.transform.position;
                    Skills[num].View.gameObject.SetActive(true);
                    Skills[num].Land = temp;
                    Skills[num].Play();
                    num++;
                }

                temp = temp.down;
            }

            columnTemp = columnTemp.right;
            temp = columnTemp;
        }
    }

    /// <summary>
    /// The same X shape over a 7x7 block starting three steps out: 13 tiles in slots 0 to 12.
    /// </summary>
    public void GenerateSkillBigRice(int index)
    {
        int num = 0;
        LandPos columnTemp = Lands[index];
        for (int i = 0; i < 3; i++)
        {
            columnTemp = columnTemp.left.up;
        }

        LandPos temp = columnTemp;
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (i == j || i + j == 6)
                {
                    Skills[num].View.transform.position = temp.transform.position;
                    Skills[num].View.gameObject.SetActive(true);
                    Skills[num].Land = temp;
                    Skills[num].Play();
                    num++;
                }

                temp = temp.down;
            }

            columnTemp = columnTemp.right;
            temp = columnTemp;
        }
    }

    /// <summary>
    /// All nine tiles of the 3x3 block around the target, in slots 0 to 8.
    /// </summary>
    public void GenerateSkillSmallCube(int index)
    {
        int num = 0;
        LandPos columnTemp = Lands[index];
        columnTemp = columnTemp.left.up;
        LandPos temp = columnTemp;
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                Skills[num].View.transform.position = temp.transform.position;
                Skills[num].View.gameObject.SetActive(true);
                Skills[num].Land = temp;
                Skills[num].Play();
                num++;
                temp = temp.down;
            }

            columnTemp = columnTemp.right;
            temp = columnTemp;
        }
    }

    /// <summary>
    /// A plus sign through the target across a 7x7 block (its middle row and column, 13 tiles),
    /// then the four corners of the 3x3 block around the target, for 17 slots in all; up.left
    /// reaches the same start tile as left.up.
    /// </summary>
    public void GenerateSkillMiddleCube(int index)
    {
        int num = 0;
        LandPos columnTemp = Lands[index];
        for (int i = 0; i < 3; i++)
        {
            columnTemp = columnTemp.left.up;
        }

        LandPos temp = columnTemp;
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (i == 3 || j == 3)
                {
                    Skills[num].View.transform.position = temp.transform.position;
                    Skills[num].View.gameObject.SetActive(true);
                    Skills[num].Land = temp;
                    Skills[num].Play();
                    num++;
                }

                temp = temp.down;
            }

            columnTemp = columnTemp.right;
            temp = columnTemp;
        }

        columnTemp = Lands[index].up.left;
        temp = columnTemp;
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                if (i != 1 && j != 1)
                {
                    Skills[num].View.transform.position = temp.transform.position;
                    Skills[num].View.gameObject.SetActive(true);
                    Skills[num].Land = temp;
                    Skills[num].Play();
                    num++;
                }

                temp = temp.down;
            }

            columnTemp = columnTemp.right;
            temp = columnTemp;
        }
    }


    /// <summary>
    /// The full 5x5 block around the target: 25 tiles, using the whole pool.
    /// </summary>
    public void GenerateSkillBigCube(int index)
    {
        int num = 0;
        LandPos columnTemp = Lands[index];
        for (int i = 0; i < 2; i++)
        {
            columnTemp = columnTemp.left.up;
        }

        LandPos temp = columnTemp;
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 5; j++)
            {
                Skills[num].View.transform.position = temp.transform.position;
                Skills[num].View.gameObject.SetActive(true);
                Skills[num].Land = temp;
                Skills[num].Play();
                num++;
                temp = temp.down;
            }

            columnTemp = columnTemp.right;
            temp = columnTemp;
        }
    }
}
