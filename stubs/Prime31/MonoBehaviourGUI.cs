// Stand-in for Prime31.MonoBehaviourGUI (prime31 plugin base class), written from the game's calls.
using UnityEngine;

namespace Prime31
{
    public class MonoBehaviourGUI : MonoBehaviour
    {
    }
}
