using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public static class FileHelper
{
    public static async Task<Texture2D> LoadTexture(string path)
    {
        byte[] bytes = await File.ReadAllBytesAsync(path);
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(bytes);
        return texture;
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
