/*
 * Provides editor utilities: a Windows open-file dialog through a native call, and sprite atlas
 * building. PackAtlas trims each sprite's texture to its opaque bounds with SliceTexture and
 * remaps the pivot into the trimmed rectangle. It then packs the pieces into one PNG and sets that
 * PNG's importer so each packed region becomes a named sprite with its pivot. The importer can
 * only be set after the file is written and the asset database refreshed, because the asset does
 * not exist before that. Two menu commands batch-edit importer settings for fixed asset folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using ET;
using Newtonsoft.Json;
using UnityEditor;
using UnityEngine;
using CharSet = System.Runtime.InteropServices.CharSet;
using Object = UnityEngine.Object;

/// <summary>
/// Calls into the Windows common dialog library, so the dialog works only where that DLL is
/// present.
/// </summary>
public class SystemHelper
{
    /// <summary>
    /// The [In, Out] marshaling copies the fields the dialog writes back into the same OpenFileName
    /// object. CharSet.Auto picks the string encoding for the platform.
    /// </summary>
    [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
    public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

    public static bool GetOpenFileName1([In, Out] OpenFileName ofn)
    {
        return GetOpenFileName(ofn);
    }

    public static bool OpenFileExplorer(string title, string path, string fileExt, string filter)
    {
        OpenFileName ofn = new OpenFileName();
        // The dialog checks the structure size, so it is taken from the marshaled size of the
        // object.
        ofn.structSize = Marshal.SizeOf(ofn);
        ofn.filter = filter;
        // The buffer length caps the longest path the dialog can return. maxFile passes that limit
        // to the dialog.
        ofn.file = new string(new char[256]); // 返回的完整的路径和文件名
        ofn.maxFile = ofn.file.Length;
        ofn.fileTitle = new string(new char[64]); // 返回的文件名
        ofn.maxFileTitle = ofn.fileTitle.Length;
        // Windows paths use backslashes, so Unity-style forward slashes are converted before the
        // dialog opens.
        path = path.Replace('/', '\\');
        ofn.initialDir = path;
        ofn.title = title;
        ofn.defExt = fileExt;
        ofn.flags = 0x00081A08; // OFN_EXPLORER | OFN_FILEMUSTEXIST | OFN_PATHMUSTEXIST | OFN_ALLOWMULTISELECT | OFN_NOCHANGEDIR 资源管理器，文件、路径必须存在，允许多选，不改变当前目录
        return GetOpenFileName(ofn);
    }
}

/// <summary>
/// Builds sprite atlases from trimmed sprite textures and batch-sets import flags for the role
/// animation and skill effect folders.
/// </summary>
public static class TextureHelper
{
    /// <summary>
    /// 把Sprites裁剪后打包成图集，并按Sprite切片
    /// </summary>
    public static Texture2D PackAtlas(List<Sprite> sprites, string directory, string name, bool isReadable = false, bool compression = false)
    {
        SpriteMetaData[] metas = new SpriteMetaData[sprites.Count];
        Texture2D[] texture2Ds = new Texture2D[sprites.Count];
        
        for (int i = 0; i < sprites.Count; i++)
        {
            Sprite sprite = sprites[i];

            // Trims the sprite's whole texture to its opaque pixels plus a 2-pixel margin. rect
            // returns where the trimmed piece sits in the source texture, in pixels.
            texture2Ds[i] = SliceTexture(sprite.texture, 2, out Rect rect);
            
            Vector2 originPivot = sprite.pivot;
            // sprite.pivot is in pixels from the bottom-left. Subtracting the trimmed origin and
            // dividing by the trimmed size gives a normalized pivot. For a pivot of (64,10) and a
            // rect at (30,4) sized 68x60: (34,6) becomes (0.5,0.1).
            Vector2 pixelPivot = new Vector2(originPivot.x - rect.xMin, originPivot.y - rect.yMin);
            pixelPivot = new Vector2(pixelPivot.x / rect.width, pixelPivot.y / rect.height);
            SpriteMetaData meta = new SpriteMetaData();
            meta.alignment = (int)SpriteAlignment.Custom;
            meta.pivot = pixelPivot;
            meta.name = sprites[i].name;
            metas[i] = meta;
        }

        Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        // PackTextures grows the 1x1 texture to fit all pieces with 2 pixels of padding. It
        // returns normalized rects in input order, so UVList[i] belongs to metas[i].
        Rect[] UVList = texture.PackTextures(texture2Ds, 2, 99999, false);
        for (int i = 0; i < metas.Length; i++)
        {
            // Normalized rects become pixel rects by scaling with the atlas size. A UV x of 0.25
            // on a 1024-wide atlas gives x = 256.
            metas[i].rect = new Rect()
            {
                x = Mathf.RoundToInt(UVList[i].x * texture.width),
                y = Mathf.RoundToInt(UVList[i].y * texture.height),
                width = Mathf.RoundToInt(UVList[i].width * texture.width),
                height = Mathf.RoundToInt(UVList[i].height * texture.height)
            };
        }
        
        FileHelper.CreateFile(Path.Combine(directory, name + ".png"), texture.EncodeToPNG());
        // The refresh imports the new PNG so that the importer lookup below can find it.
        AssetDatabase.Refresh();
        
        TextureImporter textureImporter = AssetImporter.GetAtPath(Path.Combine(directory, name + ".png")) as TextureImporter;
        textureImporter.mipmapEnabled = false;
        if (!compression)
        {
            textureImporter.textureCompression = TextureImporterCompression.Uncompressed;
        }
        else
        {
            // With compression on, the Standalone platform is overridden to BC7 at quality 100.
            textureImporter.SetPlatformTextureSettings(new TextureImporterPlatformSettings { name = "Standalone", overridden = true, format = TextureImporterFormat.BC7, compressionQuality = 100 });
            textureImporter.textureCompression = TextureImporterCompression.CompressedHQ;
        }
        textureImporter.spriteImportMode = SpriteImportMode.Multiple;
        // The sprite sheet defines one named sprite per packed piece, each with a custom pivot.
        // SaveAndReimport applies all the settings at once.
        textureImporter.spritesheet = metas;
        textureImporter.isReadable = isReadable;
        textureImporter.SaveAndReimport();
        AssetDatabase.Refresh();

        // Loads the imported asset from disk and returns it instead of the in-memory packing
        // texture.
        return AssetDatabase.LoadAssetAtPath<Texture2D>(textureImporter.assetPath);
    }

    public static Texture2D SliceTexture(Texture2D tex, int edgeSize, out Rect rect)
    {
        // GetPixel needs a readable texture. For an asset, the importer's readable flag is set and
        // the texture is reloaded from its path.
        if (AssetDatabase.Contains(tex))
        {
            if (!tex.isReadable)
            {
                TextureImporter importer = AssetImporter.GetAtPath(AssetDatabase.GetAssetPath(tex)) as TextureImporter;
                importer.isReadable = true;
                importer.SaveAndReimport();
                AssetDatabase.Refresh();
                tex = AssetDatabase.LoadAssetAtPath<Texture2D>(AssetDatabase.GetAssetPath(tex));
            }
        }

        // Four scans find the opaque bounding box: first and last columns with any non-transparent
        // pixel, then first and last rows within those columns. On a 10x10 texture opaque only at
        // x 3..5 and y 2..7, the scans give width 3 and height 6.
        int minx = Int32.MaxValue;
        int miny = Int32.MaxValue;
        int maxx = Int32.MinValue;
        int maxy = Int32.MinValue;
                
        for (int i = 0; i < tex.width; i++)
        {
            bool flag = false;
            for (int j = 0; j < tex.height; j++)
            {
                if (tex.GetPixel(i, j).a != 0)
                {
                    minx = i;
                    flag = true;
                    break;
                }
            }

            if (flag)
            {
                break;
            }
        }

        for (int i = tex.width - 1; i >= 0; i--)
        {
            bool flag = false;
            for (int j = 0; j < tex.height; j++)
            {
                if (tex.GetPixel(i, j).a != 0)
                {
                    maxx = i;
                    flag = true;
                    break;
                }
            }

            if (flag)
            {
                break;
            }
        }

        int width = maxx - minx + 1;

        for (int j = 0; j < tex.height; j++)
        {
            bool flag = false;
            // Rows are scanned only between minx and maxx, because the columns outside that range
            // are already known to be empty.
            for (int i = minx; i <= maxx; i++)
            {
                if (tex.GetPixel(i, j).a != 0)
                {
                    miny = j;
                    flag = true;
                    break;
                }
            }

            if (flag)
            {
                break;
            }
        }

        for (int j = tex.height - 1; j >= 0; j--)
        {
            bool flag = false;
            for (int i = minx; i <= maxx; i++)
            {
                if (tex.GetPixel(i, j).a != 0)
                {
                    maxy = j;
                    flag = true;
                    break;
                }
            }

            if (flag)
            {
                break;
            }
        }

        int height = maxy - miny + 1;

        // The box is widened by edgeSize on every side. With edgeSize 2, the 3x6 box at (3,2)
        // becomes rect (1,0,7,10), and the output texture is 7x10. Margin pixels that fall outside
        // the texture are read according to its wrap mode.
        rect = new Rect(minx - edgeSize, miny - edgeSize, width + edgeSize * 2, height + edgeSize * 2);
        Texture2D result = new Texture2D(width + edgeSize * 2, height + edgeSize * 2, TextureFormat.ARGB32, false);
        for (int x = 0; x < width + edgeSize * 2; x++)
        {
            for (int y = 0; y < height + edgeSize * 2; y++)
            {
                result.SetPixel(x, y, tex.GetPixel(minx - edgeSize + x, miny - edgeSize + y));
            }    
        }

        result.name = tex.name;
        return result;   
    }
    
    /// <summary>
    /// This menu command makes every role animation PNG readable and every skill effect atlas PNG
    /// non-readable.
    /// </summary>
    [MenuItem("Tools/刷图集读写设置")]
    public static void SetAllReadable()
    {
        string[] allPngs = Directory.GetFiles("Assets/Resources/RoleAnim", "*.png", SearchOption.AllDirectories);
        foreach (string png in allPngs)
        {
            TextureImporter importer = AssetImporter.GetAtPath(png) as TextureImporter;
            // Importers that already have the wanted flag are skipped, so only changed files are
            // reimported.
            if (importer.isReadable)
            {
                continue;
            }
            
            importer.isReadable = true;
            importer.SaveAndReimport();
        }
        
        string[] allEffectAtlasPngs = Directory.GetFiles("Assets/Resources/Atlas/Skill", "*.png", SearchOption.AllDirectories);
        foreach (string png in allEffectAtlasPngs)
        {
            TextureImporter importer = AssetImporter.GetAtPath(png) as TextureImporter;
            if (!importer.isReadable)
            {
                continue;
            }
            
            importer.isReadable = false;
            importer.SaveAndReimport();
        }

        AssetDatabase.Refresh();
    }
    
    [MenuItem("Tools/刷技能特效图集压缩设置")]
    public static void SetAllEffectAtlasCompression()
    {
        // Applies the same BC7 Standalone override that PackAtlas uses when compressing, and
        // reimports every skill atlas PNG regardless of its current setting.
        string[] allEffectAtlasPngs = Directory.GetFiles("Assets/Resources/Atlas/Skill", "*.png", SearchOption.AllDirectories);
        foreach (string png in allEffectAtlasPngs)
        {
            TextureImporter importer = AssetImporter.GetAtPath(png) as TextureImporter;
            importer.SetPlatformTextureSettings(new TextureImporterPlatformSettings { name = "Standalone", overridden = true, format = TextureImporterFormat.BC7, compressionQuality = 100 });
            importer.SaveAndReimport();
        }

        AssetDatabase.Refresh();
    }
}
