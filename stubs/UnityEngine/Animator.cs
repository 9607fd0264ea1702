// Stand-in for UnityEngine.Animator (Unity engine), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    // Nothing animates: the animator keeps the parameters set on it and answers them back. Its
    // current state is the default one, unless Play names another.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly HashSet<string> triggers = new HashSet<string>();
        private string currentState;

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            triggers.Remove(name);
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        // A trigger reads as true until it is reset.
        public bool GetBool(string name) => (bools.TryGetValue(name, out bool value) && value) || triggers.Contains(name);

        public void SetInteger(string name, int value)
        {
            ints[name] = value;
        }

        public int GetInteger(string name) => ints.TryGetValue(name, out int value) ? value : 0;

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void Play(string stateName)
        {
            currentState = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(currentState, 0f);
        }
    }
}
