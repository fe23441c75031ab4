// Shared helpers for the scene builders: objects, placeholder art and text, uGUI controls with a child label,
// and the parts every scene holds (camera, controls, Master Audio, chatter, a container for prefab templates).
// Build order (as a scene file loads): create objects inactive or under an inactive parent, set the fields the
// scripts read in Awake, then activate (Awake runs then).
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static class SceneKit
{
	static Transform container;

	public static GameObject Go(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		if (parent)
			go.transform.SetParent(parent, false);
		return go;
	}

	// A uGUI object: a Go with a RectTransform.
	public static GameObject Ui(string name, Transform parent = null, bool active = true)
	{
		GameObject go = Go(name, parent, active);
		go.AddComponent<RectTransform>();
		return go;
	}

	public static Sprite BlankSprite(string name)
	{
		return Sprite.Blank(name, 1f, 1f);
	}

	public static TextAsset TextFile(string name, string text)
	{
		return new TextAsset(text) { name = name };
	}

	public static DialogueParticipant Participant(string name, Transform parent, bool left)
	{
		DialogueParticipant d = Go(name, parent).AddComponent<DialogueParticipant>();
		d.name = name;
		d.portrait = BlankSprite(name + "Portrait");
		d.left = left;
		return d;
	}

	public static Text Label(string name, Transform parent, string text = "")
	{
		Text t = Ui(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	// The control's label is a child Text named after the control's kind ("Button: Quit" in `show`).
	public static Button Button(string name, Transform parent, UnityAction onClick)
	{
		GameObject go = Ui(name, parent);
		go.AddComponent<Image>();
		Button b = go.AddComponent<Button>();
		Label("Button", go.transform, name);
		if (onClick != null)
			b.onClick.AddListener(onClick);
		return b;
	}

	public static Toggle Toggle(string name, Transform parent, UnityAction<bool> onChange)
	{
		GameObject go = Ui(name, parent);
		Toggle t = go.AddComponent<Toggle>();
		Label("Toggle", go.transform, name);
		if (onChange != null)
			t.onValueChanged.AddListener(onChange);
		return t;
	}

	public static Slider Slider(string name, Transform parent, UnityAction<float> onChange)
	{
		GameObject go = Ui(name, parent);
		Slider s = go.AddComponent<Slider>();
		Label("Slider", go.transform, name);
		if (onChange != null)
			s.onValueChanged.AddListener(onChange);
		return s;
	}

	// For controls inside prefab templates: a listener kept as target + method name (as a scene file keeps it),
	// so each clone calls its own copy of the target.
	public static UiCall Call(Selectable control, Component target, string method)
	{
		UiCall c = control.gameObject.AddComponent<UiCall>();
		c.control = control;
		c.target = target;
		c.method = method;
		return c;
	}

	public static Camera MainCamera(float z)
	{
		GameObject go = Go("Main Camera");
		go.tag = "MainCamera";
		go.transform.position = new Vector3(0f, 0f, z);
		return go.AddComponent<Camera>();
	}

	static ControlMapping Map(string internalName, string externalName, KeyCode key, KeyCode alt)
	{
		return new ControlMapping { internalName = internalName, externalName = externalName, defaultMapping = key, defaultAltMapping = alt };
	}

	// The nine controls the game asks for by name (awake on return: the saved keys are read).
	public static ControlMap Controls()
	{
		GameObject go = Go("ControlMap", null, false);
		ControlMap map = go.AddComponent<ControlMap>();
		map.mappings = new[] {
			Map("MoveForward", "Forward", KeyCode.W, KeyCode.UpArrow),
			Map("MoveBackward", "Backward", KeyCode.S, KeyCode.DownArrow),
			Map("TurnLeft", "Turn left", KeyCode.A, KeyCode.LeftArrow),
			Map("TurnRight", "Turn right", KeyCode.D, KeyCode.RightArrow),
			Map("MoveLeft", "Strafe left", KeyCode.Q, KeyCode.None),
			Map("MoveRight", "Strafe right", KeyCode.E, KeyCode.None),
			Map("FireWeapons", "Fire", KeyCode.Space, KeyCode.None),
			Map("ZoomIn", "Zoom in", KeyCode.Z, KeyCode.None),
			Map("ZoomOut", "Zoom out", KeyCode.X, KeyCode.None),
		};
		go.SetActive(true);
		return map;
	}

	// MasterAudio with one PlaylistController child per name (awake on return); add playlists with Playlist.
	public static MasterAudio Audio(params string[] controllerNames)
	{
		GameObject go = Go("MasterAudio", null, false);
		MasterAudio audio = go.AddComponent<MasterAudio>();
		foreach (string n in controllerNames)
			Go(n, go.transform).AddComponent<PlaylistController>();
		go.SetActive(true);
		return audio;
	}

	// A playlist of placeholder clips with the given lengths in seconds.
	public static void Playlist(MasterAudio audio, string name, params float[] clipLengths)
	{
		AudioClip[] clips = new AudioClip[clipLengths.Length];
		for (int i = 0; i < clips.Length; i++)
			clips[i] = new AudioClip { name = name + " " + (i + 1), length = clipLengths[i] };
		audio.musicPlaylists.Add(new MasterAudio.Playlist { playlistName = name, clips = clips });
	}

	static UiChatterPortrait Portrait(string name, Transform parent)
	{
		GameObject go = Ui(name, parent);
		go.AddComponent<Image>();
		go.AddComponent<Animator>();
		return go.AddComponent<UiChatterPortrait>();
	}

	// ChatterSystem on its own canvas "ChatterCanvas" (awake on return; the chatter box starts hidden).
	public static ChatterSystem Chatter()
	{
		GameObject root = Ui("ChatterCanvas", null, false);
		root.AddComponent<Canvas>();
		ChatterSystem cs = root.AddComponent<ChatterSystem>();
		GameObject box = Ui("Chatter", root.transform, false);
		cs.chatter = box;
		cs.chatterText = Ui("ChatterText", box.transform).AddComponent<LayoutGroup>();
		cs.chatterName = Label("ChatterName", cs.chatterText.transform);
		cs.chatterLine = Label("ChatterLine", cs.chatterText.transform);
		cs.chatterPortrait = Portrait("Portrait", box.transform);
		cs.chatterPortraitRight = Portrait("PortraitRight", box.transform);
		cs.shakeAmount = new Vector3(0.1f, 0.1f, 0f);
		cs.shakeTime = 0.3f;

		GameObject emote = Prefab("ShipEmote");
		emote.AddComponent<RectTransform>();
		ShipEmote se = emote.AddComponent<ShipEmote>();
		se.text = Label("Text", emote.transform);
		se.emote = Ui("Emote", emote.transform).AddComponent<Image>();
		cs.shipEmotePrefab = se;

		root.SetActive(true);
		return cs;
	}

	// The scene's inactive root "Prefabs": templates parked under it get no lifecycle; their clones come alive.
	public static Transform PrefabContainer()
	{
		if (!container)
			container = Go("Prefabs", null, false).transform;
		return container;
	}

	public static GameObject Prefab(string name)
	{
		return Go(name, PrefabContainer());
	}
}

// The listener SceneKit.Call adds, hooked up when the control wakes.
public class UiCall : MonoBehaviour
{
	public Selectable control;
	public Component target;
	public string method;

	void Awake()
	{
		MethodInfo m = target.GetType().GetMethod(method);
		bool arg = m.GetParameters().Length == 1;
		if (control is Button b)
			b.onClick.AddListener(() => m.Invoke(target, null));
		else if (control is Toggle t)
			t.onValueChanged.AddListener(v => m.Invoke(target, arg ? new object[] { v } : null));
		else if (control is Slider s)
			s.onValueChanged.AddListener(v => m.Invoke(target, arg ? new object[] { v } : null));
	}
}
