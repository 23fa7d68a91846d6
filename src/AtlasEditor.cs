/*
 * Packs hand-picked sprites into an atlas and builds 6 fps sprite animation clips for either a
 * role or a skill effect, all driven from inspector buttons. Choosing a type clears the unit.
 * Choosing a unit fills AtlasName and SrcAssets from SkillEditor, and every change to SrcAssets
 * rebuilds the Sprites list after a short debounce. Genrate hands Sprites to the role or effect
 * path: each packs the atlas, groups or orders sprites by name and writes .anim clips, returning
 * warning text for the dialog. GenrateForVariant instead reuses an existing base unit's atlas
 * slicing and clips, copying them and retargeting every frame to the variant's sprites.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GamePlugins.InspectorEnhance;
using GamePlugins.Utilities;
using GamePlugins.Utilities.Editor;
using UnityEditor;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ET;

/// <summary>
/// 图集编辑器
/// </summary>
[CreateAssetMenu(fileName = nameof(AtlasEditor), menuName = nameof(GlobalEditorWindow) + "/" + nameof(AtlasEditor))]
public class AtlasEditor : ScriptableObject
{
    /// <summary>
    /// Changing the type runs OnTypeChange, which empties UnitName, SrcAssets and Sprites so
    /// nothing from the previous type is carried over.
    /// </summary>
    [LabelText("图集类型")]
    [ShowInInspector]
    [OnValueChanged("OnTypeChange")]
    private AtlasType Type;

    /// <summary>
    /// The dropdown lists names for the current Type only. Picking one runs OnUnitChange, which
    /// refills AtlasName and SrcAssets for that unit.
    /// </summary>
    [LabelText("个体")]
    [ValueDropdown("GetUnitNames")]
    [ShowInInspector]
    [OnValueChanged("OnUnitChange")]
    private string UnitName;

    /// <summary>
    /// Editable only for a unit whose SkillEditor id has no '-'. Ids with a '-' are variants, and
    /// those go through GenrateForVariant instead.
    /// </summary>
    [LabelText("图集名")]
    [EnableIf("@!string.IsNullOrEmpty(UnitName) && !SkillEditor.Instance.GetIdByDirectoryName(UnitName).Contains(\"-\")")]
    [ShowInInspector]
    private string AtlasName;

    /// <summary>
    /// Rebuilt by InnerOnSrcAssetsChanged from SrcAssets and never edited by hand. It is the list
    /// that both generators pass to TextureHelper.PackAtlas.
    /// </summary>
    [LabelText("图片")]
    [ShowInInspector]
    [ReadOnly]
    private List<Sprite> Sprites = new List<Sprite>();

    /// <summary>
    /// Regex patterns tested against the action segment of a role clip name. The match is
    /// unanchored, so a pattern "idle" also makes "idle2" loop.
    /// </summary>
    [ShowIf("@Type == AtlasType.Role")]
    [LabelText("循环动作（适用于所有角色）")]
    public List<string> LoopAnimNames;

    /// <summary>
    /// Regex patterns tested the same way. A match gives the clip an OnAttack event at time 0
    /// unless it already has one.
    /// </summary>
    [ShowIf("@Type == AtlasType.Role")]
    [LabelText("有攻击帧的动画名（适用于所有角色）")]
    public List<string> AttackAnimNames;

    /// <summary>
    /// May hold folders and single sprite files together. Any edit to the collection schedules a
    /// rebuild of Sprites.
    /// </summary>
    [LabelText("图片及文件夹")]
    [OnCollectionChanged("OnSrcAssetsChanged")]
    [ShowInInspector]
    [EnableIf("@!string.IsNullOrEmpty(UnitName) && !SkillEditor.Instance.GetIdByDirectoryName(UnitName).Contains(\"-\")")]
    private List<UnityEngine.Object> SrcAssets = new List<UnityEngine.Object>();

    /// <summary>
    /// Debounce flag: it stays true while a rebuild of Sprites is waiting, so further change
    /// notifications are dropped instead of queuing more rebuilds.
    /// </summary>
    private bool needCollectSprites = false;

    [Button("打开锚点编辑器（先编辑锚点再生成图集）")]
    public void OpenPivotEditor()
    {
        EditorWindow.GetWindow<PivotEditor>().position = GUIHelper.GetEditorWindowRect().AlignCenter(800, 1000);
    }

    [Button("生成图集和动画（生成之前先编辑锚点）")]
    [EnableIf("@!string.IsNullOrEmpty(UnitName) && !SkillEditor.Instance.GetIdByDirectoryName(UnitName).Contains(\"-\")")]
    private void Genrate()
    {
        // These checks only test for null. The button's EnableIf already keeps it disabled while
        // UnitName is empty.
        if (UnitName == null)
        {
            EditorUtility.DisplayDialog("失败", $"个体为空", "返回");
            return;
        }

        if (AtlasName == null)
        {
            EditorUtility.DisplayDialog("失败", $"图集名为空", "返回");
            return;
        }

        if (Sprites.Count == 0)
        {
            EditorUtility.DisplayDialog("失败", $"没有图片", "返回");
            return;
        }

        // Each generator returns its warnings concatenated into one string, and an empty string
        // means nothing needs reporting.
        string warningWhenAnimExist = Type switch
        {
            AtlasType.Role => GenerateRoleRes(),
            AtlasType.Effect => GenerateSkillEffectRes(),
            _ => default
        };
        
        // Imports the atlas and clip files just written, so they show up as assets before the
        // result dialog appears.
        AssetDatabase.Refresh();
        
        if (warningWhenAnimExist == "")
        {
            EditorUtility.DisplayDialog("完成", "生成完成", "确定");
        }
        else
        {
            EditorUtility.DisplayDialog("完成", "警告：\n" + warningWhenAnimExist, "确定");
        }
    }
    
    [Button("为角色变体切图并生成动画")]
    [EnableIf("@!string.IsNullOrEmpty(UnitName) && SkillEditor.Instance.GetIdByDirectoryName(UnitName).Contains(\"-\")")]
    private void GenrateForVariant()
    {
        // The base unit id is the part before the first '-'. For example, a variant id "1001-2"
        // gives unit id "1001".
        string variantId = SkillEditor.Instance.GetIdByDirectoryName(UnitName);
        string unitId = variantId.Split('-')[0];
        
        // The base unit's folder must already exist, because its atlases and clips are the
        // templates for the variant.
        if (!Directory.Exists($"Assets/Resources/RoleAnim/{unitId}"))
        {
            EditorUtility.DisplayDialog("错误", $"未创建本体文件夹 Assets/Resources/RoleAnim/{unitId}", "取消");
            return;
        }
        
        if (!Directory.Exists($"Assets/Resources/RoleAnim/{variantId}"))
        {
            Directory.CreateDirectory($"Assets/Resources/RoleAnim/{variantId}");
        }
        
        // Variant atlases are read from RoleImageDirectory/<variantId>, and only the top-level PNG
        // files are taken.
        string[] variantAtlases = Directory.GetFiles(SkillEditor.Instance.RoleImageDirectory + "/" + variantId, "*.png");
        
        if (variantAtlases.Length == 0)
        {
            EditorUtility.DisplayDialog("错误", $"未创建变体图集 Assets/Resources/RoleAnim/{variantId}/*.png", "取消");
            return;
        }
        
        // Without base clips there is nothing to copy and retarget, so the method stops here
        // before any file is copied.
        string[] animRes = Directory.GetFiles($"Assets/Resources/RoleAnim/{unitId}", "*.anim");
        if (animRes.Length == 0)
        {
            EditorUtility.DisplayDialog("错误", "未生成本体动画", "取消");
            return;
        }
        
        // 复制图集和修改Sprite精灵图名
        List<string> variantAtlasPath = new List<string>(variantAtlases.Length);

        for (int i = 0; i < variantAtlases.Length; i++)
        {
            // Each variant PNG is copied into the variant's Resources folder under the same file
            // name, overwriting any earlier copy.
            string copyPath = $"Assets/Resources/RoleAnim/{variantId}/{Path.GetFileName(variantAtlases[i])}";

            variantAtlasPath.Add(copyPath);

            File.Copy(variantAtlases[i], copyPath, true);
            // The refresh has to run before the importer lookup further down, because the copied
            // file has no importer until it has been imported.
            AssetDatabase.Refresh();
            
            // The matching base atlas is found by swapping variantId for unitId in the file name,
            // e.g. "1001-2.png" becomes "1001.png". An early return here leaves already-copied
            // atlases in place.
            string unitAtlasPath = $"Assets/Resources/RoleAnim/{unitId}/{Path.GetFileName(variantAtlases[i]).Replace(variantId, unitId)}";
            if (!File.Exists(unitAtlasPath))
            {
                EditorUtility.DisplayDialog("错误", "本体图集不存在 " + unitAtlasPath, "取消");
                return;
            }
            
            // 修改Sprite精灵图名
            TextureImporter unitImpoter = AssetImporter.GetAtPath(unitAtlasPath) as TextureImporter;
            // Reuses the base sheet's slices unchanged: same rects and pivots, with unitId renamed
            // to variantId in each sprite name. This only lines up if the variant image has the
            // same layout as the base atlas.
            SpriteMetaData[] datas = unitImpoter.spritesheet;
            SpriteMetaData[] newDatas = new SpriteMetaData[datas.Length];

            for (int j = 0; j < datas.Length; j++)
            {
                // Custom alignment makes the importer use the copied pivot values instead of a
                // preset anchor.
                newDatas[j] = new SpriteMetaData()
                {
                    alignment = (int)SpriteAlignment.Custom,
                    pivot = datas[j].pivot,
                    name = datas[j].name.Replace(unitId, variantId),
                    rect = datas[j].rect,
                };
            }
            
            TextureImporter variantImporter = AssetImporter.GetAtPath(copyPath) as TextureImporter;
            // Importer settings for the copy: no mipmaps, no compression, multiple-sprite mode
            // with the renamed slices, and readable pixels. SaveAndReimport applies them all and
            // creates the sprites.
            variantImporter.mipmapEnabled = false;
            variantImporter.textureCompression = TextureImporterCompression.Uncompressed;
            variantImporter.spriteImportMode = SpriteImportMode.Multiple;
            variantImporter.spritesheet = newDatas;
            variantImporter.isReadable = true;
            variantImporter.SaveAndReimport();
        }

        #region 复制动画文件，修改名称
        
        string[] animFilePaths = new string[animRes.Length];
        for (int i = 0; i < animRes.Length; i++)
        {
            string oldAnimFilePath = animRes[i];
            // The replacement covers the whole path, so both the folder and the file name switch
            // to the variant id.
            string animFilePath = oldAnimFilePath.Replace(unitId, variantId);
            animFilePaths[i] = animFilePath;
            
            // Any existing copy is deleted first, because File.Copy without the overwrite flag
            // throws when the target exists.
            if (File.Exists(animFilePath))
            {
                File.Delete(animFilePath);
            }
            File.Copy(oldAnimFilePath, animFilePath);
        }
        // The copied clips must be imported before AssetDatabase can load them as AnimationClip
        // below.
        AssetDatabase.Refresh();
        
        #endregion
        
        // 修改动画关键帧
        Dictionary<string, Sprite> variantSpriteNameMap = new Dictionary<string, Sprite>();
        
        foreach (string atlas in variantAtlasPath)
        {
            foreach (var asset in AssetDatabase.LoadAllAssetsAtPath(atlas))
            {
                if (asset is Sprite sprite)
                {
                    variantSpriteNameMap[sprite.name] = sprite;
                }
            }
        }
        
        StringBuilder warning = new StringBuilder();
        
        for (int i = 0; i < animFilePaths.Length; i++)
        {
            AnimationClip clip = AssetDatabase.LoadAssetAtPath<AnimationClip>(animFilePaths[i]);
            
            // Takes the clip's first object-reference curve, which in role clips is the
            // SpriteRenderer m_Sprite curve written by GenerateRoleAnimationClip.
            EditorCurveBinding binding =
                AnimationUtility.GetObjectReferenceCurveBindings(clip)[0];
            ObjectReferenceKeyframe[] keyFrames =
                AnimationUtility.GetObjectReferenceCurve(clip, binding);
            
            for (int j = 0; j < keyFrames.Length; j++)
            {
                ObjectReferenceKeyframe keyFrame = keyFrames[j];
                
                // Looks up the variant sprite by the base frame's name with unitId swapped for
                // variantId. Frames with no match keep the base sprite and add a warning line.
                if (variantSpriteNameMap.TryGetValue(keyFrame.value.name.Replace(unitId, variantId), out Sprite value))
                {
                    keyFrame.value = value;
                    // ObjectReferenceKeyframe is a struct, so the edited copy has to be written
                    // back into the array.
                    keyFrames[j] = keyFrame;
                }
                else
                {
                    warning.Append("变体图集中不存在" + keyFrame.value.name.Replace(unitId, variantId) + "\n");
                }
            }
            // Writing the curve and marking the clip dirty lets the SaveAssets call below persist
            // the retargeted frames.
            AnimationUtility.SetObjectReferenceCurve(clip, binding, keyFrames);

            EditorUtility.SetDirty(clip);
        }
        
        AssetDatabase.SaveAssets();
        AssetDatabase.Refresh();

        if (warning.Length > 0)
        {
            EditorUtility.DisplayDialog("警告", warning.ToString(), "确定");
        }
    }

    private string GenerateRoleRes()
    {
        string warningWhenAnimExist = "";
        // The directory name is resolved to its id, and the id is used for both the output folder
        // and the clip paths.
        string id = SkillEditor.Instance.GetIdByDirectoryName(UnitName);

        // 生成图集
        Texture2D atlasTexture =
            TextureHelper.PackAtlas(Sprites, $"Assets/Resources/RoleAnim/{id}", AtlasName, true, false);
            
        Debug.Log("生成图集成功");

        Dictionary<string, List<Sprite>> animationClipSprites =
            new Dictionary<string, List<Sprite>>();

        // The sub-assets of the packed texture are its slices, and the Sprite objects among them
        // are what the clips reference.
        object[] textureAssets = AssetDatabase.LoadAllAssetsAtPath(AssetDatabase.GetAssetPath(atlasTexture));
        foreach (var asset in textureAssets)
        {
            if (asset is Sprite sprite)
            {
                // Sprite names must have exactly three underscore parts, and the first two form
                // the clip name. For example, "1001_idle_01" goes into clip "1001_idle". Any other
                // shape is skipped with a warning.
                string[] splitResult = sprite.name.Split('_');
                if (splitResult.Length != 3)
                {
                    warningWhenAnimExist += $"\"{sprite}\"命名不规范，不会生成动画\n";
                    continue;
                }

                string animName = splitResult[0] + '_' + splitResult[1];

                #region 排序

                if (!animationClipSprites.TryGetValue(animName, out List<Sprite> clipSprites))
                {
                    clipSprites = new List<Sprite>();
                    animationClipSprites.Add(animName, clipSprites);
                }

                clipSprites.Add(sprite);

                #endregion
            }
        }

        // 排序动画帧
        foreach (var keyValuePair in animationClipSprites)
        {
            // Frames are ordered by full sprite name as strings, so suffixes need equal width:
            // "_10" would sort before "_2".
            keyValuePair.Value.Sort((a, b) => a.name.CompareTo(b.name));

            // Each clip's warning is appended on its own line, and a null return adds nothing.
            var clipWarning = GenerateRoleAnimationClip(keyValuePair.Value, id, keyValuePair.Key);
            if (clipWarning != null)
            {
                warningWhenAnimExist += clipWarning + "\n";
            }
        }
        
        Debug.Log("生成动画成功");
        
        // Saves the clips that GenerateRoleAnimationClip marked dirty.
        AssetDatabase.SaveAssets();

        return warningWhenAnimExist;
    }
    
    /// <summary>
    /// Builds or updates RoleAnim/&lt;roleId&gt;/&lt;animFileName&gt;.anim. An existing clip is
    /// reused so its events stay. A missing one is created, then reloaded after a refresh so the
    /// saved asset is edited. Returns null, or a warning prefixed with the clip name.
    /// </summary>
    private string GenerateRoleAnimationClip(IList<Sprite> sprites, string roleId, string animFileName)
    {
        if (sprites == null || sprites.Count == 0)
        {
            return null;
        }

        string warning = null;
        // The action segment, e.g. "idle" from "1001_idle", is what the loop and attack patterns
        // are matched against.
        string animName = animFileName.Split('_')[1];
        string actionAnimPath = $"Assets/Resources/RoleAnim/{roleId}/{animFileName}.anim";

        AnimationClip clip = AssetDatabase.LoadAssetAtPath<AnimationClip>(actionAnimPath);
        bool clipIsNull = clip == null;

        if (clipIsNull)
        {
            clip = new AnimationClip();
            AssetDatabase.CreateAsset(clip, actionAnimPath);
            AssetDatabase.Refresh();
            clip = AssetDatabase.LoadAssetAtPath<AnimationClip>(actionAnimPath);
        }

        // At 6 fps, frame k sits at k/6 seconds. Four sprites therefore give keys at 0, 0.167,
        // 0.333 and 0.5 seconds.
        clip.frameRate = 6;
        AnimationClipSettings setting = AnimationUtility.GetAnimationClipSettings(clip);

        #region Loop

        bool isLoop = false;

        foreach (string loopAnimName in LoopAnimNames)
        {
            if (Regex.IsMatch(animName, loopAnimName))
            {
                isLoop = true;
                break;
            }
        }

        setting.loopTime = isLoop;

        #endregion

        #region 攻击动作增加事件

        bool isAttackAnim = false;

        foreach (string attackAnimName in AttackAnimNames)
        {
            if (Regex.IsMatch(animName, attackAnimName))
            {
                isAttackAnim = true;
                break;
            }
        }

        if (isAttackAnim)
        {
            // The OnAttack event is added for a new clip, or for an existing one that lacks it, so
            // regenerating never duplicates the event.
            if (clipIsNull
                || Array.FindIndex(AnimationUtility.GetAnimationEvents(clip), (a) => a.functionName == "OnAttack") ==
                -1)
            {
                AnimationEvent onAttackEvent = new AnimationEvent();
                onAttackEvent.functionName = "OnAttack";
                onAttackEvent.time = 0;
                // Linq Append builds a new array with the event added last, which then replaces
                // the clip's event list.
                AnimationUtility.SetAnimationEvents(clip, AnimationUtility.GetAnimationEvents(clip).Append(onAttackEvent).ToArray());
            }
        }

        #endregion

        AnimationUtility.SetAnimationClipSettings(clip, setting);
        
        #region 生成动画帧率
        
        ObjectReferenceKeyframe[] spriteIndex = new ObjectReferenceKeyframe[sprites.Count];

        // 动画关键帧如果不匹配，警告生成事件
        if (!clipIsNull && CheckAnimNeedWarning(sprites, clip))
        {
            warning ??= animFileName + ": ";
            warning += "动画图片改变且含有事件帧，建议检查；";
        }

        for (int k = 0; k < sprites.Count; k++)
        {
            spriteIndex[k] = new ObjectReferenceKeyframe();
            spriteIndex[k].time = k / 6f;
            spriteIndex[k].value = sprites[k];
        }

        // Binds the curve to m_Sprite on a SpriteRenderer at the clip's root object (empty path),
        // replacing any curve already on that binding.
        EditorCurveBinding spriteBindingIndex = new EditorCurveBinding
            { type = typeof(SpriteRenderer), path = "", propertyName = "m_Sprite" };
        AnimationUtility.SetObjectReferenceCurve(clip, spriteBindingIndex, spriteIndex);
        
        #endregion
        
        EditorUtility.SetDirty(clip);

        return warning;
    }
    
    /// <summary>
    /// Compares the new sprite list with the clip's first object-reference curve. A missing or
    /// empty curve counts as no change. A different count, or any frame holding a different sprite
    /// reference at the same index, counts as changed. Returns true only when the frames changed
    /// and the clip has at least one event.
    /// </summary>
    private static bool CheckAnimNeedWarning(IList<Sprite> sprites, AnimationClip clip)
    {
        if (AnimationUtility.GetObjectReferenceCurveBindings(clip).Length == 0
            || AnimationUtility.GetObjectReferenceCurve(clip,
                AnimationUtility.GetObjectReferenceCurveBindings(clip)[0]).Length == 0)
        {
            return false;
        }

        ObjectReferenceKeyframe[] originSprites =
            AnimationUtility.GetObjectReferenceCurve(clip,
                AnimationUtility.GetObjectReferenceCurveBindings(clip)[0]);

        bool spriteChanged = (originSprites.Length != sprites.Count);

        if (!spriteChanged)
        {
            for (int i = 0; i < originSprites.Length; i++)
            {
                if (originSprites[i].value != sprites[i])
                {
                    spriteChanged = true;
                    break;
                }
            }
        }

        return spriteChanged && AnimationUtility.GetAnimationEvents(clip).Length != 0;
    }

    private string GenerateSkillEffectRes()
    {
        string warning = "";

        // 生成图集
        Texture2D atlasTexture =
            TextureHelper.PackAtlas(Sprites, "Assets/Resources/Atlas/Skill", AtlasName, false, true);
        
        Debug.Log("生成图集成功");

        object[] textureAssets = AssetDatabase.LoadAllAssetsAtPath(AssetDatabase.GetAssetPath(atlasTexture));
        SortedDictionary<int, Sprite> sprites = new SortedDictionary<int, Sprite>();

        foreach (var asset in textureAssets)
        {
            if (asset is Sprite sprite)
            {
                // attack_0000，截取0000，转为数字添加到帧里
                string[] splitResult = sprite.name.Split('_');
                // Names must be "<prefix>_<integer>". "attack_0012" gives frame 12, and a name
                // with any other shape is skipped with a warning.
                if (splitResult.Length != 2 || !int.TryParse(splitResult[1], out int frame))
                {
                    warning += "\"" + sprite.name + "\"命名不规范，不会生成动画\n";
                    continue;
                }

                // The SortedDictionary orders frames by number, so "attack_2" comes before
                // "attack_10". Two sprites with the same number keep the one read last.
                sprites[frame] = sprite;
            }
        }

        string animName = UnitName;

        List<Sprite> spritesToGenerate = new List<Sprite>(sprites.Count);
        foreach (var keyValuePair in sprites)
        {
            spritesToGenerate.Add(keyValuePair.Value);
        }

        #region 生成动画

        var clipWarning = GenerateSkillEffectAnimationClip(animName, spritesToGenerate);

        if (clipWarning != null)
        {
            warning += clipWarning + "\n";
        }

        #endregion

        Debug.Log("生成动画成功");
        
        AssetDatabase.Refresh();

        return warning;
    }
    
    /// <summary>
    /// Creates or updates SkillAnim/&lt;name&gt;.anim. Events are written only when the clip is
    /// new, so events on an existing clip are left as they are. The keyframes are rewritten every
    /// time.
    /// </summary>
    private string GenerateSkillEffectAnimationClip(string name, IList<Sprite> sprites)
    {
        if (sprites == null || sprites.Count == 0)
        {
            return null;
        }

        string warning = null;
        string relPath = $"Assets/Resources/SkillAnim/{name}.anim";

        #region 创建/查找动画文件

        AnimationClip clip = AssetDatabase.LoadAssetAtPath<AnimationClip>(relPath);
        bool isEmptyClip = clip == null;
        
        if (isEmptyClip)
        {
            clip = new AnimationClip();
            AssetDatabase.CreateAsset(clip, relPath);
            AssetDatabase.Refresh();
            clip = AssetDatabase.LoadAssetAtPath<AnimationClip>(relPath);
            
            clip.frameRate = 6;

            AnimationClipSettings setting = AnimationUtility.GetAnimationClipSettings(clip);

            #region 添加事件帧

            // 设置循环
            setting.loopTime = false;

            AnimationEvent attackEvent = new AnimationEvent();
            AnimationEvent endEvent = new AnimationEvent();
            AnimationEvent audioEvent = new AnimationEvent();

            attackEvent.functionName = "OnEvent";
            // The attack event fires slightly after the start, and the audio event fires at time
            // 0.
            attackEvent.time = 0.02f;
            attackEvent.stringParameter = "OnSkillAtck";

            endEvent.functionName = "OnEvent";
            // Placed at the start of the last frame at 6 fps. Seven sprites give 6 × 0.16666667 ≈
            // 1.0 s.
            endEvent.time = (sprites.Count - 1) * 0.16666667f;
            endEvent.stringParameter = "OnSkillEnd";

            audioEvent.functionName = "OnEvent";
            audioEvent.time = 0;
            audioEvent.stringParameter = "OnSkillAudio1";

            AnimationUtility.SetAnimationEvents(clip, new[] { attackEvent, endEvent, audioEvent });

            #endregion
        }

        #endregion

        // 动画关键帧如果不匹配，警告生成事件
        if (!isEmptyClip && CheckAnimNeedWarning(sprites, clip))
        {
            warning ??= name + ": ";
            warning += "动画图片改变且含有事件帧，建议检查；";
        }

        #region 设置动画关键帧
        
        ObjectReferenceKeyframe[] spriteIndex = new ObjectReferenceKeyframe[sprites.Count];
    
        for (int i = 0; i < sprites.Count; i++)
        {
            spriteIndex[i] = new ObjectReferenceKeyframe();
            spriteIndex[i].time = i / 6f;
            spriteIndex[i].value = sprites[i];
        }

        EditorCurveBinding spriteBindingIndex = new EditorCurveBinding
            { type = typeof(SpriteRenderer), path = "", propertyName = "m_Sprite" };
        AnimationUtility.SetObjectReferenceCurve(clip, spriteBindingIndex, spriteIndex);
    
        #endregion

        EditorUtility.SetDirty(clip);

        return warning;
    }


    #region Oninspector 方法

    // 获取当前图集的路径
    private string GetAtlasPath()
    {
        // Returns the atlas PNG path for the current type, and null for any other type.
        return Type switch
        {
            AtlasType.Role => $"Assets/Resources/RoleAnim/100/{AtlasName}.png",
            AtlasType.Effect => $"Assets/Resources/Alats/Skill/{AtlasName}.png",
            _ => null
        };
    }

    // 获取类型下个体的名称，展示在选择框里
    private IEnumerable<string> GetUnitNames()
    {
        // The dropdown options come from SkillEditor: role names for Role, skill names for Effect.
        return Type switch
        {
            AtlasType.Role => SkillEditor.Instance.GetRoleNames(),
            AtlasType.Effect => SkillEditor.Instance.GetSkillNames(),
            _ => null
        };
    }

    // 方便重置当前变量
    private void OnTypeChange()
    {
        // Nulling UnitName first means OnUnitChange only clears the lists and skips the reload.
        UnitName = null;
        OnUnitChange();
    }

    // 方便重置当前变量
    private void OnUnitChange()
    {
        SrcAssets.Clear();
        Sprites.Clear();
        if (UnitName != null)
        {
            if (Type == AtlasType.Effect)
            {
                // Effects share one image folder, so source PNGs are picked by file name. For unit
                // "fire", "fire_0003.png" matches. The atlas name comes from the skill's
                // SkillPosDic entry.
                AtlasName = SkillEditor.Instance.SkillPosDic[UnitName].AtlasName;
                string[] files = Directory.GetFiles(GetUnitResRootPath(), "*.png");
                SrcAssets = files
                    .Where((a) => Regex.IsMatch(Path.GetFileName(a), $"^{UnitName}_[0-9]*.png$"))
                    .Select((a) => AssetDatabase.LoadAssetAtPath<Sprite>(a))
                    .ToList<UnityEngine.Object>();
            }
            else
            {
                // Roles use their id as the atlas name, and the unit's whole image folder is the
                // only source entry.
                AtlasName = SkillEditor.Instance.GetIdByDirectoryName(UnitName);
                SrcAssets.Add(AssetDatabase.LoadAssetAtPath<DefaultAsset>(GetUnitResRootPath()));
            }

            // Called explicitly because assigning SrcAssets in code raises no collection-changed
            // callback.
            OnSrcAssetsChanged();
        }
    }

    // 方便选择当前图片时定位到资源文件
    private string GetUnitResRootPath()
    {
        // Role sources sit in a per-unit subfolder. Effect sources share one directory whatever
        // the unit.
        return Type switch
        {
            AtlasType.Role => UnitName == null
                ? null
                : Path.Combine(SkillEditor.Instance.RoleImageDirectory, UnitName),
            AtlasType.Effect => SkillEditor.Instance.EffectImageDirectory,
            _ => null
        };
    }

    // 获取所有可选的图片，这样当选择文件夹后能较直观的知道选择的是哪些图片
    private IEnumerable<Sprite> GetAllSelectableSprites()
    {
        if (GetUnitResRootPath() == null)
        {
            return null;
        }

        // Lazily loads every PNG under the root, including subfolders. A file not imported as a
        // sprite yields a null entry.
        return Directory.GetFiles(GetUnitResRootPath(), "*.png", SearchOption.AllDirectories)
            .Select((path) => AssetDatabase.LoadAssetAtPath<Sprite>(path));
    }

    // 更改资源时合并优化
    private void OnSrcAssetsChanged()
    {
        // Starts the async rebuild without awaiting it, so the inspector callback returns at once.
        InnerOnSrcAssetsChanged().Coroutine();
    }

    private async ETTask InnerOnSrcAssetsChanged()
    {
        // The first call sets the flag and waits 10 ms. Calls made during that wait return here,
        // so a burst of list edits is collected once, from the list's state after the wait.
        if (needCollectSprites)
        {
            return;
        }

        needCollectSprites = true;

        await Task.Delay(10);

        needCollectSprites = false;

        HashSet<Sprite> spriteSet = new HashSet<Sprite>();

        // Walks backwards so that RemoveAt(i) does not shift entries still to be visited.
        for (int i = SrcAssets.Count - 1; i >= 0; i--)
        {
            string assetPath = AssetDatabase.GetAssetPath(SrcAssets[i]);
            if (Directory.Exists(assetPath))
            {
                // A folder is expanded recursively to every PNG that loads as a sprite.
                string[] pngFiles = Directory.GetFiles(assetPath, "*.png", SearchOption.AllDirectories);
                
                foreach (string filePath in pngFiles)
                {
                    Sprite sprite = AssetDatabase.LoadAssetAtPath<Sprite>(filePath);
                    if (sprite != null)
                    {
                        spriteSet.Add(sprite);
                    }
                }
            }
            else
            {
                Sprite sprite = AssetDatabase.LoadAssetAtPath<Sprite>(assetPath);
                if (sprite != null)
                {
                    spriteSet.Add(sprite);
                }
                else
                {
                    // An entry that is neither a folder nor a sprite is dropped from the source
                    // list itself.
                    SrcAssets.RemoveAt(i);
                }
            }
        }

        // 序列化
        Sprites = spriteSet.ToList();
    }

    // 移除属于别的单位的sprite
    private void RemoveInvalidSprites()
    {
        // With no unit chosen, every picked sprite is discarded and the user is told why.
        if (string.IsNullOrEmpty(UnitName) && Sprites.Count > 0)
        {
            EditorUtility.DisplayDialog("提示", "个体为空，不能选择图片", "返回");
            Sprites.Clear();
            return;
        }

        var tureSprites = GetAllSelectableSprites();

        HashSet<Sprite> spriteSet = new HashSet<Sprite>();
        spriteSet.AddRange(tureSprites);

        StringBuilder sb = null;
        // Any sprite not found under the unit's root folder is removed, and its name is added to
        // the notice. Walking backwards keeps RemoveAt safe.
        for (int i = Sprites.Count - 1; i >= 0; i--)
        {
            if (!spriteSet.Contains(Sprites[i]))
            {
                if (sb == null)
                {
                    sb = new StringBuilder("以下不属于当前个体的图片已被排除：\n");
                }

                sb.Append(Sprites[i].name + "，");
                Sprites.RemoveAt(i);
            }
        }

        if (sb != null)
        {
            // Drops the trailing "，" separator before showing the list.
            sb.Remove(sb.Length - 1, 1);
            EditorUtility.DisplayDialog("提示", sb.ToString(), "确定");
        }
    }

    #endregion

    /// <summary>
    /// Selects the source directories, the dropdown contents and the generation path: role atlases
    /// with per-action clips, or skill-effect atlases with one clip.
    /// </summary>
    private enum AtlasType
    {
        [LabelText("角色")]
        Role,

        [LabelText("技能特效")]
        Effect,
    }
}
