using System.Collections.Generic;
using System.IO;
using TorvaRa;
using UnityEngine;

/// <summary>
/// Photos taken in the game, kept as numbered PNG files on the device: each photo in Photos/ and a
/// smaller copy of it in Thumbnails/ under the same number.
/// </summary>
public class PhotoUtils : Singleton<PhotoUtils>
{
    public enum PhotoType
    {
        Photo,
        Thumbnail
    }

    private const float ThumbnailScale = 0.5f;

    /// <summary>
    /// The number the next photo is saved under: one past the newest stored photo.
    /// </summary>
    public static int PhotoIndex
    {
        get
        {
            int next = 0;
            foreach (string file in StoredFiles(PhotoType.Photo))
            {
                int number;
                if (int.TryParse(Path.GetFileNameWithoutExtension(file), out number) && number >= next)
                {
                    next = number + 1;
                }
            }
            return next;
        }
    }

    private static string Folder(PhotoType type)
    {
        return Application.persistentDataPath + (type == PhotoType.Photo ? "/Photos/" : "/Thumbnails/");
    }

    private static string[] StoredFiles(PhotoType type)
    {
        string folder = Folder(type);
        if (!Directory.Exists(folder))
        {
            return new string[0];
        }

        List<string> files = new List<string>();
        foreach (string file in Directory.GetFiles(folder, "*.png"))
        {
            files.Add(folder + Path.GetFileName(file));
        }
        return files.ToArray();
    }

    /// <summary>
    /// Empty when no photo is stored under that number.
    /// </summary>
    public string StoredPath(int index, PhotoType type)
    {
        string path = Folder(type) + index + ".png";
        return File.Exists(path) ? path : string.Empty;
    }

    public string[] GetPhotos()
    {
        return StoredFiles(PhotoType.Photo);
    }

    public string[] GetThumbnails()
    {
        return StoredFiles(PhotoType.Thumbnail);
    }

    /// <summary>
    /// Stores the photo and its thumbnail under index, or under a new number when index is
    /// negative, and returns the photo's path.
    /// </summary>
    public string SavePhoto(Texture2D photo, int index = -1)
    {
        if (index < 0)
        {
            index = PhotoIndex;
        }

        Directory.CreateDirectory(Folder(PhotoType.Photo));
        Directory.CreateDirectory(Folder(PhotoType.Thumbnail));

        string path = Folder(PhotoType.Photo) + index + ".png";
        File.WriteAllBytes(path, photo.EncodeToPNG());

        Texture2D thumbnail = photo.ResizeTexture(MKExtensions.ImageFilterMode.Average, ThumbnailScale);
        File.WriteAllBytes(Folder(PhotoType.Thumbnail) + index + ".png", thumbnail.EncodeToPNG());
        Destroy(thumbnail);

        MKLog.Log("[PhotoUtils] Photo saved to " + path);
        return path;
    }
}
