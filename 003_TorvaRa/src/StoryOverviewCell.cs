/*
 * Shows one story entry with a completion tick. In Start it translates the entry's text key and
 * sets the cell's height to the text's preferred height.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// story overview cell.
/// </summary>
public class StoryOverviewCell : MonoBehaviour {
	/*** OBJECT REFERENCES ***/
	[SerializeField] private TextMeshProUGUI content = null;
	[SerializeField] private GameObject tick = null;
	private string text;

	/*** MAIN METHODS ***/
	public void Configure(bool complete, string text) {
		this.text = text;
		if (tick != null) tick.SetActive(complete);
	}

	private void Start() {
		content.text = Translation.Get(text);
		var size = Vector2.zero;
		var rect = GetComponent<RectTransform>();
		if (rect != null) {
			size = rect.sizeDelta;
			// Configure must have stored the key before Start runs. The layout element below
			// receives the same height, so a layout group keeps it.
			size.y = content.preferredHeight;
			rect.sizeDelta = size;
		}

		var ignoreLayout = GetComponent<LayoutElement>();
		if (ignoreLayout != null) ignoreLayout.preferredHeight = size.y;
	}
} //end of StoryOverviewCell class
