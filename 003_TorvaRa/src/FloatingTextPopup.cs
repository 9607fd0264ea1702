using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using TorvaRa;

/// <summary>
/// World-space text that turns to face the camera, fades in, holds, then fades out and destroys
/// itself.
/// </summary>
public class FloatingTextPopup : MonoBehaviour
{
	#region FIELDS
	[SerializeField] private TextMeshPro floatingText;
	#endregion

	#region FLOATING
	private void Start()
	{
        LookAtCamera(Camera.main);
	}

	private void Update()
	{
        LookAtCamera(Camera.main);
	}

	// Make the text panel always look at the camera to make it readable to the player
	private void LookAtCamera(Camera camera = null)
	{
        if (camera == null) camera = Camera.main;

        // Look at the camera
        Vector3 cameraPos = camera.transform.position - transform.position;
        Quaternion rotation = Quaternion.LookRotation(cameraPos);
        transform.rotation = rotation;
        // LookRotation points the text's forward axis at the camera, which shows TextMeshPro
        // glyphs mirrored. The extra 180 degree turn makes them read correctly.
        transform.Rotate(0, 180, 0);
	}
	#endregion

	// Sets the text of the floating text control
	public void SetText(string text)
	{
		if (floatingText == null) return;
		floatingText.text = text;
	}

	// Animate it in
	public void Animate(float duration = 0.5f)
	{
		// Timeline: fade in over duration, hold for 1 s, fade out over 0.5 s, then destroy.
		StartCoroutine(FadeEffect(duration));
	}

	private IEnumerator AnimateFloatingXP(float duration = 1f, float fade = 0.5f)
	{
		yield return new WaitForSeconds(duration);

		// Starts the fade without waiting. The wait below gives it time to finish before the
		// object is destroyed.
		DOTween.ToAlpha(() => floatingText.color, x => floatingText.color = x, 0, fade);

		yield return new WaitForSeconds(fade);

		Destroy(this.gameObject);
	}

    public IEnumerator FadeEffect(float fade)
    {
        // Alpha is forced to 0 first so the fade-in always starts from invisible, whatever colour
        // was set in the scene.
        var tempColor = floatingText.color;
        tempColor.a = 0f;
        floatingText.color = tempColor;
        DOTween.ToAlpha(() => floatingText.color, x => floatingText.color = x, 1, fade);

        yield return new WaitForSeconds(fade);

        StartCoroutine(AnimateFloatingXP());
    }
}
