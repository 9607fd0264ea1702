/*
 * An empty component marked to run in edit mode; it adds no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LoadAllFurniture : MonoBehaviour
{
}
