/*
 * Gives each test its own copy of the project. The constructor copies the repository's Assets tree
 * into a new temporary folder and makes that folder the current directory, so every relative path
 * the tests read or write lands there. Run and Start feed commands to the console and return what
 * it printed by swapping Console.Out. Png and Skills write input files, and Get reads members by
 * reflection.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEditor;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh Unity project folder holding the shipped Assets, driven through the console.</summary>
public class Workspace
{
    private readonly EditorConsole console = new EditorConsole();

    public Workspace()
    {
        // Walks up from the test binaries to the folder that holds EditorTools.slnx.
        string repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "EditorTools.slnx")))
        {
            repo = Path.GetDirectoryName(repo);
        }
        string root = Directory.CreateTempSubdirectory("editor-tools-").FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(repo, "Assets"), "*", SearchOption.AllDirectories))
        {
            // The relative path keeps its Assets prefix, so the copy ends up under root/Assets.
            string copy = Path.Combine(root, Path.GetRelativePath(repo, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // The current directory is process-wide, and so is Console.Out below, which is why the
        // assembly turns off test parallelization.
        Directory.SetCurrentDirectory(root);
        // Stopping the loop and clearing open windows keeps an earlier test's play mode and
        // windows out of this one.
        EditorLoop.Stop();
        EditorWindow.Windows.Clear();
    }

    public object Inspected => console.Inspected;

    /// <summary>Runs console commands and returns what they printed.</summary>
    public string Run(params string[] commands)
    {
        // Commands run in order on one console, so state such as the inspected object carries over
        // from one Run call to the next.
        return Capture(() => commands.ToList().ForEach(console.Execute));
    }

    /// <summary>Starts the console on a command file, as the README does, and returns what it printed.</summary>
    public static string Start(params string[] commands)
    {
        File.WriteAllLines("commands.txt", commands);
        // The command file is written to the current workspace folder.
        return Capture(() => EditorConsole.Main(new[] { "commands.txt" }));
    }

    private static string Capture(Action commands)
    {
        StringWriter output = new StringWriter();
        TextWriter standard = Console.Out;
        Console.SetOut(output);
        try
        {
            commands();
        }
        finally
        {
            // Restored in finally, so a command that throws does not leave later output captured.
            Console.SetOut(standard);
        }
        return output.ToString();
    }

    /// <summary>Writes a size x size PNG, transparent but for an opaque block (x and y from the bottom-left).</summary>
    public static void Png(string path, int size, int x, int y, int width, int height)
    {
        Texture2D texture = new Texture2D(size, size);
        // SetPixels counts x and y from the bottom-left; the block is filled with opaque red.
        texture.SetPixels(x, y, width, height, Enumerable.Repeat(new Color(1, 0, 0), width * height).ToArray());
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, texture.EncodeToPNG());
    }

    public static void Skills(string rows)
    {
        // Prepends the tab-separated header, so each row gives SkillName, AtlasName, Anchor, three
        // audio columns, OnAttackAudio, CouldFlip and Speed, in that order.
        File.WriteAllText("Assets/StreamingAssets/SkillAnchor.txt", "SkillName\tAtlasName\tAnchor\tAudio1\tAudio2\tAudio3\tOnAttackAudio\tCouldFlip\tSpeed\n" + rows);
    }

    public T Get<T>(object target, string member)
    {
        var type = target.GetType();
        const System.Reflection.BindingFlags all = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        // A field is tried first and then a property, each public or not.
        return (T)(type.GetField(member, all)?.GetValue(target) ?? type.GetProperty(member, all).GetValue(target));
    }
}
