/*
 * On every enable, jumps the ScrollRect to the edge chosen in the inspector using normalized
 * positions, where vertical 1 is the top and horizontal 0 is the left; None leaves the position
 * alone.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewController : MonoBehaviour {
  
  public enum MoveTo {
    None,
    Top,
    Bottom,
    Left,
    Right
  }

  private ScrollRect scrollRect;
  [SerializeField]
  private MoveTo onEnableMoveTo;

  private void Awake() {
    scrollRect = GetComponent<ScrollRect>();
  }

  private void OnEnable () {
    // Awake looks for the ScrollRect on this same GameObject. Without one, enabling only logs and
    // skips the move.
    if (scrollRect == null) {
      Debug.Log("ScrollRect Missing");
      return;
    }
    MoveToScrollPosition (onEnableMoveTo);
  }

  private void MoveToScrollPosition (MoveTo moveTo) {
    switch(moveTo) {
      case MoveTo.None:
        return;
      case MoveTo.Top:
        MoveToTop ();
        break;
      case MoveTo.Bottom:
        MoveToBottom ();
        break;
      case MoveTo.Left:
        MoveToLeft ();
        break;
      case MoveTo.Right:
        MoveToRight ();
        break;
      default:
        break;
    }
  }

  private void MoveToTop () {
    scrollRect.verticalNormalizedPosition = 1;
  }
  private void MoveToBottom () {
    scrollRect.verticalNormalizedPosition = 0;
  }
  private void MoveToLeft () {
    scrollRect.horizontalNormalizedPosition = 0;
  }
  private void MoveToRight () {
    scrollRect.horizontalNormalizedPosition = 1;
  }
}
