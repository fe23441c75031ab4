// Stand-in for the iTween plug-in: each tween is an iTween component on its target that moves the
// transform over "time" (scaled game time) and removes itself at the end. A shake adds a random offset
// that shrinks to nothing and takes it away at its end; Stop just ends tweens where they are.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutQuad }

	public string type;
	public string tweenName;
	public EaseType easeType;
	public float time;
	public float elapsed;
	public Vector3 from, to, amount, offset;
	bool done;
	// Shakes draw from their own generator so they leave the game's seeded Random alone.
	static readonly System.Random shakeRandom = new System.Random(1);

	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween t = Add(target, "MoveTo", args);
		t.from = target.transform.position;
		t.to = (Vector3)args["position"];
	}

	public static void ShakePosition(GameObject target, Vector3 amount, float time)
	{
		Hashtable args = new Hashtable();
		args.Add("amount", amount);
		args.Add("time", time);
		ShakePosition(target, args);
	}

	public static void ShakePosition(GameObject target, Hashtable args)
	{
		iTween t = Add(target, "ShakePosition", args);
		t.amount = (Vector3)args["amount"];
	}

	// The target jumps to scale and grows or shrinks back to its own scale over time.
	public static void ScaleFrom(GameObject target, Vector3 scale, float time)
	{
		foreach (iTween old in Of(target, "ScaleFrom"))
			old.Finish();
		Hashtable args = new Hashtable();
		args.Add("time", time);
		iTween t = Add(target, "ScaleFrom", args);
		t.to = target.transform.localScale;
		t.from = scale;
		target.transform.localScale = scale;
	}

	// Ends the target's tweens of that type (or name), leaving the target as it is now.
	public static void Stop(GameObject target, string typeOrName)
	{
		foreach (iTween t in Of(target, typeOrName))
		{
			t.done = true;
			Destroy(t);
		}
	}

	static System.Collections.Generic.List<iTween> Of(GameObject target, string typeOrName)
	{
		System.Collections.Generic.List<iTween> list = new System.Collections.Generic.List<iTween>();
		foreach (iTween t in target.GetComponentsInChildren<iTween>())
		{
			if (t.gameObject == target && !t.done && (t.type == typeOrName || t.tweenName == typeOrName))
				list.Add(t);
		}
		return list;
	}

	static iTween Add(GameObject target, string type, Hashtable args)
	{
		iTween t = target.AddComponent<iTween>();
		t.type = type;
		t.tweenName = args["name"] as string;
		t.time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		if (args.ContainsKey("easetype"))
			t.easeType = (EaseType)args["easetype"];
		return t;
	}

	void Update()
	{
		if (done)
			return;
		elapsed += Time.deltaTime;
		if (elapsed >= time)
		{
			Finish();
			return;
		}
		float k = elapsed / time;
		if (easeType == EaseType.easeOutQuad)
			k = 1f - (1f - k) * (1f - k);
		if (type == "MoveTo")
			transform.position = from + (to - from) * k;
		else if (type == "ScaleFrom")
			transform.localScale = from + (to - from) * k;
		else
		{
			Vector3 a = amount * (1f - k);
			Vector3 next = new Vector3(Jitter(a.x), Jitter(a.y), Jitter(a.z));
			transform.localPosition = transform.localPosition - offset + next;
			offset = next;
		}
	}

	static float Jitter(float a)
	{
		return (float)(shakeRandom.NextDouble() * 2.0 - 1.0) * a;
	}

	void Finish()
	{
		done = true;
		if (type == "MoveTo")
			transform.position = to;
		else if (type == "ScaleFrom")
			transform.localScale = to;
		else
			transform.localPosition = transform.localPosition - offset;
		Destroy(this);
	}
}
