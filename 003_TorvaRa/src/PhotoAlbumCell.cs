/*
 * Shows one saved photo. Configure stores the path and index, loads the given sprite and builds
 * the label from the path. OnSelection sends the path and index to the optional callback.
 */
using System;
using System.IO;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class PhotoAlbumCell : MonoBehaviour
{
    public delegate void PhotoSelectionDelegate(string file, int index);

    public PhotoSelectionDelegate photoSelectionDelegate;

    [SerializeField]
    private ManagedImage photo;

    [SerializeField]
    private TextMeshProUGUI amount;

    [SerializeField]
    private TextMeshProUGUI filename;

    public string File
    {
        get { return file; }
    }

    private string file;

    private int index;

    public void Configure(string file, int index, ManagedSprite.ParameterWrapper managedSpriteWrapper, PhotoSelectionDelegate photoSelectionDelegate = null)
    {
        this.file = file;
        this.index = index;

        photo.SetSprite(managedSpriteWrapper);

        this.photoSelectionDelegate = photoSelectionDelegate;

        // The label is the last '/'-separated segment minus its final four characters, for example
        // "Photos/cat_01.png" becomes "cat_01". This assumes the name ends in a four-character
        // extension such as ".png" and is at least that long.
        var parts = file.Split('/');
        var filePart = parts[parts.Length - 1];
        filename.text = filePart.Substring(0, filePart.Length - 4);
    }

    public void OnSelection()
    {
        if (photoSelectionDelegate != null)
        {
            photoSelectionDelegate(file, index);
        }
    }
}
