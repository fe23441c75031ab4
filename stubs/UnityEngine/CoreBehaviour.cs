// Stand-in for Unity's MonoBehaviour and its scheduling (coroutines, Invoke), written from the calls in src/.
// Coroutines resume after Update: `yield return null` next frame, WaitForSeconds on scaled time, WaitForEndOfFrame
// at the end of the frame, `yield return StartCoroutine(..)` when the inner one ends. They stop when their object
// is deactivated or destroyed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Sched.Start(this, routine, null); }

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			Msg.H h = Msg.Find(GetType(), methodName);
			if (h == null) {
				EngineHost.Error(null, "Coroutine '" + methodName + "' couldn't be started on " + GetType().Name);
				return null;
			}
			return Sched.Start(this, Msg.Call(this, h, value) as IEnumerator, methodName);
		}

		public void StopCoroutine(IEnumerator routine) { Sched.Stop(this, c => c.m_routine == routine); }
		public void StopCoroutine(string methodName) { Sched.Stop(this, c => c.m_name == methodName); }
		public void StopAllCoroutines() { Sched.Stop(this, c => true); }

		public void Invoke(string methodName, float time)
		{
			Sched.s_invokes.Add(new Sched.Inv { owner = this, name = methodName, due = Time.s_time + time });
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_name;
		internal bool m_done;
		internal int m_kind;     // 0 next frame, 1 seconds, 2 end of frame, 3 inner coroutine
		internal int m_frame;    // first frame it may resume in
		internal double m_until;
		internal Coroutine m_parent;

		internal Coroutine() { }
	}

	internal static class Sched
	{
		internal sealed class Inv
		{
			internal MonoBehaviour owner;
			internal string name;
			internal double due;
			internal bool done;
		}

		internal static readonly List<Coroutine> s_list = new List<Coroutine>();
		internal static readonly List<Inv> s_invokes = new List<Inv>();
		static bool s_endPhase;

		internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (mb.m_destroyed || !mb.m_go.activeInHierarchy) {
				EngineHost.Error(null, "Coroutine couldn't be started because " + mb.name + " is inactive");
				return null;
			}
			var co = new Coroutine { m_owner = mb, m_routine = routine, m_name = name };
			s_list.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			foreach (Coroutine co in s_list)
				if (!co.m_done && ReferenceEquals(co.m_owner, mb) && which(co)) co.m_done = true;
		}

		static void Step(Coroutine co)
		{
			bool more;
			try {
				more = co.m_routine.MoveNext();
			} catch (Exception e) {
				EngineHost.Error(e, co.m_owner.GetType().Name + " coroutine");
				more = false;
			}
			if (co.m_done) return;
			if (!more) {
				co.m_done = true;
				Coroutine p = co.m_parent;
				if (p != null && !p.m_done && p.m_kind == 3) Step(p);
				return;
			}
			co.m_frame = Time.frameCount + 1;
			switch (co.m_routine.Current) {
				case WaitForSeconds w:
					co.m_kind = 1;
					co.m_until = Time.s_time + w.m_seconds;
					break;
				case WaitForEndOfFrame _:
					co.m_kind = 2;
					if (!s_endPhase) co.m_frame = Time.frameCount;
					break;
				case Coroutine inner when !inner.m_done:
					co.m_kind = 3;
					inner.m_parent = co;
					break;
				default:
					co.m_kind = 0;
					break;
			}
		}

		// After Update: coroutines waiting a frame or seconds, then due Invokes.
		internal static void Tick()
		{
			foreach (Coroutine co in s_list.ToArray()) {
				if (co.m_done || Time.frameCount < co.m_frame) continue;
				if (co.m_owner.m_destroyed) co.m_done = true;
				else if (co.m_kind == 0 || co.m_kind == 1 && Time.s_time >= co.m_until) Step(co);
			}
			foreach (Inv inv in s_invokes.ToArray()) {
				if (inv.done || Time.s_time < inv.due) continue;
				inv.done = true;
				if (inv.owner.m_destroyed) continue;
				Msg.H h = Msg.Find(inv.owner.GetType(), inv.name);
				if (h == null) EngineHost.Error(null, "Invoke: " + inv.owner.GetType().Name + "." + inv.name + " not found");
				else Msg.Call(inv.owner, h, null);
			}
			s_invokes.RemoveAll(i => i.done);
		}

		internal static void EndOfFrame()
		{
			s_endPhase = true;
			foreach (Coroutine co in s_list.ToArray())
				if (!co.m_done && co.m_kind == 2 && Time.frameCount >= co.m_frame) Step(co);
			s_endPhase = false;
			s_list.RemoveAll(c => c.m_done);
		}

		internal static void Clear()
		{
			s_list.Clear();
			s_invokes.Clear();
		}
	}
}
