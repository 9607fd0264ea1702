/*
 * Holds three arrays of treat objects, hides all of them or shows one by index, and is reached
 * through a static Instance set by the first copy to wake.
 */
using UnityEngine;

public class TreatCanvas : MonoBehaviour
{
	[SerializeField]
	TreatGameObject[] cookieObjects;

	[SerializeField]
	TreatGameObject[] cupcakeObjects;

	[SerializeField]
	TreatGameObject[] jellyMiceObjects;

	public static TreatCanvas Instance { get; private set; }

	void Awake()
	{
		// A later copy leaves Instance pointing at the first one and is not destroyed.
		if (Instance != null)
		{
			return;
		}
		Instance = this;
	}

	public void HideAll()
	{
		foreach (var e in cookieObjects)
		{
			e.obj.gameObject.SetActive(false);
		}
		foreach (var e in cupcakeObjects)
		{
			e.obj.gameObject.SetActive(false);
		}
		foreach (var e in jellyMiceObjects)
		{
			e.obj.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// idx must lie within the array, or an IndexOutOfRangeException is thrown.
	/// </summary>
	public void ShowCookieTreat(int idx)
	{
		cookieObjects[idx].obj.SetActive(true);
	}

	public void ShowCupcakeTreat(int idx)
	{
		cupcakeObjects[idx].obj.SetActive(true);
	}

	public void ShowJellyMiceTreat(int idx)
	{
		jellyMiceObjects[idx].obj.SetActive(true);
	}
}
