using DG.Tweening;
using UnityEngine;

/// <summary>
/// Floating tutorial hint that shows its images in turn (e.g. the two frames of a gesture) until it
/// is hidden, then shrinks away and removes itself.
/// </summary>
public class TutorialFloatingImageSwap : MonoBehaviour
{
    [SerializeField]
    private GameObject[] images;
    [SerializeField]
    private float swapInterval = 0.8f;
    [SerializeField]
    private float hideTime = 0.3f;

    private int index;
    private float timer;
    private bool hiding;

    private void Start()
    {
        ShowImage(0);
    }

    private void Update()
    {
        if (hiding || images == null || images.Length < 2)
        {
            return;
        }
        timer += Time.unscaledDeltaTime;
        if (timer >= swapInterval)
        {
            timer = 0f;
            ShowImage((index + 1) % images.Length);
        }
    }

    private void ShowImage(int newIndex)
    {
        index = newIndex;
        if (images == null)
        {
            return;
        }
        for (int i = 0; i < images.Length; i++)
        {
            if (images[i] != null)
            {
                images[i].SetActive(i == index);
            }
        }
    }

    public void Hide()
    {
        if (hiding)
        {
            return;
        }
        hiding = true;
        transform.DOScale(0f, hideTime).SetUpdate(true).OnComplete(() => Destroy(gameObject));
    }
}
