using UnityEngine;

/// <summary>
/// The hat models on a cat rig, named after the hat ids; one is shown at a time.
/// </summary>
public class KittyHats : MonoBehaviour
{
    [SerializeField] private GameObject[] hats = new GameObject[0];

    public string ShownHatId { get; private set; }

    public void ShowHat(string hatId)
    {
        ShownHatId = hatId;
        foreach (GameObject hat in hats)
        {
            if (hat != null)
            {
                hat.SetActive(hat.name == hatId);
            }
        }
    }

    public void HideHats()
    {
        ShowHat(null);
    }
}
