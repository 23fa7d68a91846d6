using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public static class FileHelper
{
    public static Task<Texture2D> LoadTexture(string path)
    {
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(path));
        return Task.FromResult(texture);
    }

    public static void CreateFile(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }

    public static void CreateTextFile(string path, string text)
    {
        CreateFile(path, Encoding.UTF8.GetBytes(text));
    }

    public static string GetFileText(string path)
    {
        return File.ReadAllText(path);
    }
}
