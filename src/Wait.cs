using UnityEngine;
using System.Collections;

public class Wait : MonoBehaviour
{
	public bool Waiting
	{
		get;
		private set;
	}

	public static Wait Instance
	{
		get;
		private set;
	}

	public IEnumerator WaitForInput()
	{
		// If we are currently waiting then abort.
		// This allows us to only wait for input once at a time.
		while (Waiting)
		{
			print("Already waiting!");
			yield return null;
		}

		Waiting = true;

		// Wait one frame so that if this occurred with the same frame as
		// the completion of another input wait there isn't an accidental
		// double pass.
		yield return null;

		while (!Input.GetKeyDown(KeyCode.Space) && !Input.GetMouseButtonDown(0))
			yield return null;

		Waiting = false;
	}

	public IEnumerator WaitForInputOrTime(float delay)
	{
		IEnumerator routine = WaitForInput();

		StartCoroutine(routine);

		while (Waiting && delay > 0.0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		StopCoroutine(routine);
		Waiting = false;
	}

	void Awake()
	{
		Instance = this;

		Waiting = false;
	}
}
