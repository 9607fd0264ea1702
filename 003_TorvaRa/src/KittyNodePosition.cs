/*
 * Each frame, eases this node toward followTarget's position and back to identity rotation, so the
 * node trails the target without turning.
 */
using UnityEngine;

//used on the Kitty Camera Node, handles following a position
public class KittyNodePosition : MonoBehaviour
{
    [SerializeField]
    private Transform followTarget;

    private float yOffset;

    private float lerpSpeed = 30.0f;

    private void Start()
    {
        yOffset = transform.position.y;
    }

    private void Update()
    {
        // The blend factor is 30 × deltaTime, which is 0.5 at 60 fps. Below 30 fps it reaches 1,
        // and the node snaps to the target.
        transform.position = Vector3.Lerp(transform.position, followTarget.position, lerpSpeed * Time.deltaTime);

        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, lerpSpeed * Time.deltaTime);
    }
}
