/*
 * An empty MonoBehaviour that adds no fields or behaviour to its object.
 */
using UnityEngine;
using TMPro;

public class BugInfoPanel : MonoBehaviour {
}
