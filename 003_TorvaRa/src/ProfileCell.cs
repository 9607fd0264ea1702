/*
 * One key and value row. Configure sets both labels and clears the highlight. HighlightCell swaps
 * the font material on the value label and does nothing unless both materials are assigned.
 */
using TorvaRa;
using TMPro;
using UnityEngine;

public class ProfileCell : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI key;

    [SerializeField]
    private TextMeshProUGUI value;

    /// <summary>
    /// Key and Value read straight from the labels, so they need those labels assigned even though
    /// Configure tolerates them being missing.
    /// </summary>
    public string Key
    {
        get { return key.text; }
    }

    public string Value
    {
        get { return value.text; }
    }

    [SerializeField]
    private Material regularMaterial;

    [SerializeField]
    private Material highlightMaterial;

    public void Configure(string title, string info)
    {
        if (key != null)
        {
            key.text = title;
        }

        if (value != null)
        {
            value.text = info;
        }

        // Resetting here means a reused row never carries over an earlier highlight.
        HighlightCell(false);
    }

    public void HighlightCell(bool highlight = true)
    {
        if (highlightMaterial == null || regularMaterial == null)
        {
            return;
        }

        if (value != null)
        {
            value.fontSharedMaterial = highlight ? highlightMaterial : regularMaterial;
        }
    }
}
