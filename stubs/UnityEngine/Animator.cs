// Stand-in for Unity's Animator and LineRenderer (UnityEngine). No controller asset, no drawing:
// parameters are kept, a state's tag is its name, states change only by Play and their
// normalizedTime grows 1 a second; the line keeps its points.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int tagHash;
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        private readonly SortedDictionary<string, object> parameters = new SortedDictionary<string, object>();
        //The player's controller has three layers: base, weapon, heal
        private readonly string[] states = { "Idle", "Idle", "Idle" };
        private readonly float[] times = new float[3];

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name) { hash = hash * 31 + c; }
            return hash;
        }

        public bool GetBool(string name) => parameters.TryGetValue(name, out object value) && (bool)value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object value) ? (int)value : 0;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object value) ? (float)value : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;

        //Damped: moves towards the value, the further the longer the frame is beside the damp time
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, Mathf.Lerp(GetFloat(name), value, deltaTime / dampTime));

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { tagHash = StringToHash(states[layerIndex]), normalizedTime = times[layerIndex] };

        public bool IsInTransition(int layerIndex) => false;

        //What the controller's transitions do in Unity: the host plays it
        public void Play(string stateName, int layer = 0, float normalizedTime = 0)
        {
            states[layer] = stateName;
            times[layer] = normalizedTime;
        }

        //Stand-in only, for the host to print: the parameters set and each layer's state
        public IEnumerable<KeyValuePair<string, object>> Parameters => parameters;
        public string[] States => (string[])states.Clone();

        internal void Advance(float deltaTime)
        {
            for (int i = 0; i < times.Length; i++) { times[i] += deltaTime; }
        }
    }

    public class LineRenderer : Behaviour
    {
        private readonly List<Vector3> points = new List<Vector3>();
        public float startWidth, endWidth;

        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

        //Keeps the points it had
        public void SetVertexCount(int count)
        {
            while (points.Count < count) { points.Add(Vector3.zero); }
            points.RemoveRange(count, points.Count - count);
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;

        public int positionCount => points.Count;
        public Vector3 GetPosition(int index) => points[index];
    }
}
