// Stand-in for Unity's Animator, AnimatorStateInfo and AnimationClip, written from the calls in src/.
// No animation is played: the Animator stores its parameters and keeps a current state whose time runs at speed.
using System.Collections.Generic;

namespace UnityEngine
{
	// The Animator rule: every state lasts 1 second of animator time (normalizedTime = time / 1 s).
	// It starts in state "Default". SetTrigger(name) makes `name` the current state and restarts its time;
	// the state then stays current (time keeps growing past 1) until the next SetTrigger.
	// IsName(x) is true when x is the current state, or when the current state has finished (time >= 1),
	// so waits on IsName(...) and on normalizedTime > 1 end. Deactivating the object returns it to "Default".
	public sealed class Animator : Behaviour
	{
		const string DefaultState = "Default";

		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		string state = DefaultState;
		float time;

		public float speed { get; set; } = 1f;

		public void SetTrigger(string name)
		{
			parameters[name] = true;
			state = name;
			time = 0f;
		}

		public void ResetTrigger(string name) { parameters.Remove(name); }

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(state, time); }

		void Update() { time += Time.deltaTime * speed; }

		void OnDisable()
		{
			parameters.Clear();
			state = DefaultState;
			time = 0f;
		}
	}

	public struct AnimatorStateInfo
	{
		readonly string name;

		internal AnimatorStateInfo(string name, float normalizedTime) { this.name = name; this.normalizedTime = normalizedTime; }

		public float normalizedTime { get; }

		public bool IsName(string name) { return name == this.name || normalizedTime >= 1f; }
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
	}
}
