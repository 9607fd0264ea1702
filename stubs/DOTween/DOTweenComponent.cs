// Stand-in for the DOTween update component (DOTween by Demigiant), written from the game's calls.
using UnityEngine;

namespace DG.Tweening
{
    internal class DOTweenComponent : MonoBehaviour
    {
        private static DOTweenComponent instance;

        internal static void Ensure()
        {
            if (instance != null)
            {
                return;
            }
            GameObject go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<DOTweenComponent>();
        }

        private void Update()
        {
            TweenManager.Update();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
                TweenManager.Clear();
            }
        }
    }
}
