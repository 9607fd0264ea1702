// Stand-in for the ad player of Unity Ads: an ad ends one frame after it is shown, written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    internal class AdRunner : MonoBehaviour
    {
        private struct Answer
        {
            public int frame;
            public Action action;
        }

        private static AdRunner instance;
        private static readonly List<Answer> answers = new List<Answer>();

        internal static void Enqueue(Action action)
        {
            if (instance == null)
            {
                GameObject go = new GameObject("[UnityAds]");
                Object.DontDestroyOnLoad(go);
                instance = go.AddComponent<AdRunner>();
            }
            answers.Add(new Answer { frame = Time.frameCount, action = action });
        }

        private void Update()
        {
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
                // Also forgets initialisation, which Unity Ads keeps for the whole session.
                Advertisement.ResetAll();
            }
        }
    }
}
