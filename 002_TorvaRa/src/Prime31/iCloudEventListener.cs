/*
 * Empty MonoBehaviour component in the Prime31 namespace with no members.
 */
namespace Prime31
{
    using UnityEngine;


    public class iCloudEventListener : MonoBehaviour
    {
    }
}
