// Stand-in for the store callbacks of Unity IAP, answered one frame later as a store would, written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    internal class StoreRunner : MonoBehaviour
    {
        private struct Answer
        {
            public int frame;
            public Action action;
        }

        private static StoreRunner instance;
        private static readonly List<Answer> answers = new List<Answer>();

        internal static void Ensure()
        {
            if (instance != null)
            {
                return;
            }
            GameObject go = new GameObject("[UnityPurchasing]");
            Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<StoreRunner>();
        }

        internal static void Enqueue(Action action)
        {
            Ensure();
            answers.Add(new Answer { frame = Time.frameCount, action = action });
        }

        private void Update()
        {
            // An answer queued in frame 5 runs at the first Update of frame 6 or later, a fixed
            // delay where a real store takes as long as it needs.
            List<Answer> due = answers.FindAll(answer => answer.frame < Time.frameCount);
            answers.RemoveAll(answer => answer.frame < Time.frameCount);
            foreach (Answer answer in due)
            {
                answer.action();
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
                answers.Clear();
                PurchasingTestHook.Clear();
            }
        }
    }
}
