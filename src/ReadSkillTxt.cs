/*
 * Loads tab-separated skill settings from SkillAnchor.txt in StreamingAssets into a caller's
 * dictionary and the shared List. It also reads RoleWhileClip.txt as a list of lines. Access goes
 * through the lazily created Instance. ReadTxt reads the whole file into one string and hands it
 * to LoadTxt, which maps header column names onto ReadTxt fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class ReadSkillTxt
{
    private static ReadSkillTxt instance;

    /// <summary>
    /// Rebuilt on every ReadTxt call, in the file's row order, alongside the caller's dictionary.
    /// </summary>
    public List<ReadTxt> List = new List<ReadTxt>();

    private ReadSkillTxt() { }

    public static ReadSkillTxt Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ReadSkillTxt();
            }
            return instance;
        }
    }

    /// <summary>
    /// Both the caller's dictionary and List are emptied first, so a reload replaces entries rather
    /// than appending to them.
    /// </summary>
    public void ReadTxt(Dictionary<string, ReadTxt> Dic)
    {
        Dic.Clear();
        List.Clear();
        var Url = Application.streamingAssetsPath + "/SkillAnchor.txt";

        FileStream fs;
        try
        {
            fs = new FileStream(Url, FileMode.Open, FileAccess.Read);
        }
        catch
        {
            // If the first open fails, the file is opened again with ReadWrite sharing, so it can
            // be read while another process has it open for writing. An error from this second
            // open is not caught.
            fs = File.Open(Url, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
        StreamReader sr = new StreamReader(fs);
        var str = sr.ReadToEnd();
        sr.Close();
        fs.Close();
        LoadTxt(str, Dic);
    }

    public void White() { }


    private void LoadTxt(string content, Dictionary<string, ReadTxt> Dic)
    {
        string[] sArray = content.Split('\n');

        // The first line is the header. Cell j of each row is matched to header cell j after any
        // carriage return is cut off, so header names still match in a file saved with CRLF.
        string[] title = sArray[0].Split('\t');

        for (int i = 1; i < sArray.Length; i++)
        {
            // Blank or whitespace-only lines, such as the one after a trailing newline, produce no
            // entry.
            if (string.IsNullOrWhiteSpace(sArray[i]))
            {
                continue;
            }
            string[] linecontent = sArray[i].Split('\t');

            ReadTxt tab = new ReadTxt();
            for (int j = 0; j < linecontent.Length; j++)
            {
                string fieldname = title[j].Split('\r')[0];

                switch (fieldname)
                {
                    case "SkillName": tab.SkillName = linecontent[j]; break;
                    case "AtlasName": tab.AtlasName = linecontent[j]; break;
                    case "Anchor": tab.Anchor = linecontent[j]; break;
                    case "Audio1": tab.Audio1 = linecontent[j]; break;
                    case "Audio2": tab.Audio2 = linecontent[j]; break;
                    case "Audio3": tab.Audio3 = linecontent[j]; break;
                    case "OnAttackAudio": tab.OnAttack = linecontent[j]; break;
                    case "CouldFlip": tab.CouldFlip = linecontent[j]; break;
                    case "Speed": tab.Speed = linecontent[j]; break;
                    // Columns with unknown names are ignored, and fields that have no column keep
                    // their empty-string default.
                    default: break;
                }
            }
            // Rows are keyed by SkillName, so a repeated name makes Dictionary.Add throw.
            Dic.Add(tab.SkillName, tab);
            List.Add(tab);
        }

    }

    public void LoopString(List<string> str_temp)
    {
        var Url = Application.streamingAssetsPath + "/RoleWhileClip.txt";

        FileStream fs;
        try
        {
            fs = new FileStream(Url, FileMode.Open, FileAccess.Read);
        }
        catch
        {
            fs = File.Open(Url, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
        StreamReader sr = new StreamReader(fs);
        var str = sr.ReadToEnd();
        sr.Close();
        fs.Close();

        string[] sArray = str.Split('\n');

        // The first line is skipped as a header. Each remaining line is cut at its first carriage
        // return and added even when empty, so a trailing newline adds an empty string.
        for (int i = 1; i < sArray.Length; i++)
        {
            string[] linecontent = sArray[i].Split('\r');

            str_temp.Add(linecontent[0]);
        }
    }

}

/// <summary>
/// One row of SkillAnchor.txt, with every cell kept as raw text.
/// </summary>
public class ReadTxt
{
    public string SkillName = string.Empty;
    public string AtlasName = string.Empty;
    public string Anchor = string.Empty;
    public string Audio1 = string.Empty;
    public string Audio2 = string.Empty;
    public string Audio3 = string.Empty;

    public string OnAttack = string.Empty;

    public string CouldFlip = string.Empty;
    public string Speed = string.Empty;

}
