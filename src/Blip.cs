using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label on the UI canvas that tracks a transform (follow) or a fixed world point (at). It can
/// hide itself after a while, remove itself when its target goes, and stay on the screen's edge
/// while its target is off screen (orbit).
/// </summary>
public class Blip : MonoBehaviour
{
	public Text text;
	[Tooltip("Screen offset in pixels when shown above its target")]
	public float aboveOffset = 40f;
	[Tooltip("Distance in pixels kept from the screen edge while orbiting")]
	public float edgeMargin = 40f;

	[HideInInspector]
	public string label = string.Empty;
	[HideInInspector]
	public Transform follow;
	[HideInInspector]
	public Vector3 at;
	[HideInInspector]
	public bool above = true;
	[HideInInspector]
	public bool orbit;
	[HideInInspector]
	public bool autoHide;
	[HideInInspector]
	public float autoHideTime = 2f;
	[HideInInspector]
	public bool autoCleanup = true;
	/// <summary>
	/// The canvas transform to sit under; the scene's canvas when left empty.
	/// </summary>
	[HideInInspector]
	public Transform parent;

	private float age;
	private bool followed;

	protected virtual void Start()
	{
		if (parent == null && SceneReferences.Instance)
		{
			parent = SceneReferences.Instance.canvas.transform;
		}
		if (parent)
		{
			transform.SetParent(parent, false);
		}
		Reposition();
	}

	protected virtual void Update()
	{
		if (text)
		{
			text.text = label;
		}

		if (autoHide)
		{
			age += Time.deltaTime;
			if (age >= autoHideTime)
			{
				Destroy(gameObject);
				return;
			}
		}

		// A blip that had a target removes itself once that target is destroyed or switched off.
		if (follow && follow.gameObject.activeInHierarchy)
		{
			followed = true;
		}
		else if (followed && autoCleanup)
		{
			Destroy(gameObject);
			return;
		}

		Reposition();
	}

	void Reposition()
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}

		Vector3 world = follow ? follow.position : at;
		Vector3 screen = camera.WorldToScreenPoint(world);
		if (above)
		{
			screen.y += aboveOffset;
		}

		if (orbit)
		{
			// A point behind the camera projects mirrored, so it is flipped back before clamping.
			if (screen.z < 0)
			{
				screen.x = Screen.width - screen.x;
				screen.y = Screen.height - screen.y;
			}
			screen.x = Mathf.Clamp(screen.x, edgeMargin, Screen.width - edgeMargin);
			screen.y = Mathf.Clamp(screen.y, edgeMargin, Screen.height - edgeMargin);
		}

		transform.position = new Vector3(screen.x, screen.y, 0);
	}
}
