// The keyboard, mouse and screen of the start program: one command a line (see Execute), driving the
// engine stand-in through EngineHost and InputDevice.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each command runs to completion before Execute returns, advancing the engine by whole frames
/// through EngineHost, so the next command sees the state the last one left. The only state kept
/// between commands is the hovered control.
/// </summary>
public class Device
{
	/// <summary>
	/// This gives thirty frames per simulated second. `wait` and `key` with seconds step
	/// EngineHost.Run by it, and Drag's thirty-frame hold lasts one second at this rate.
	/// </summary>
	public const float FrameTime = 1f / 30f;
	/// <summary>
	/// Drag moves over this many frames with i running 1 to 10, so t goes 0.1, 0.2 … 1.0 and the
	/// last frame lands exactly on the target.
	/// </summary>
	const int DragFrames = 10;

	readonly TextWriter output;
	/// <summary>
	/// This is the control that last got OnPointerEnter. Hover swaps it and `mouse` clears it after
	/// sending OnPointerExit. It is null until the first hover.
	/// </summary>
	Selectable hovered;

	public Device(TextWriter output = null)
	{
		// With no writer given, replies go to the console.
		this.output = output ?? Console.Out;
	}

	/// <summary>
	/// Only the argument parsers throw this, and only Execute catches it. A malformed line is
	/// reported as "? bad command" and the run goes on.
	/// </summary>
	sealed class BadCommand : Exception
	{
		public BadCommand(string message) : base(message) { }
	}

	static string Arg(string[] args, int i)
	{
		if (i >= args.Length)
			throw new BadCommand("missing argument");
		return args[i];
	}

	static float Num(string s)
	{
		float v;
		// The invariant culture makes "0.5" parse the same on any machine locale; "0,5" is
		// rejected.
		if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
			throw new BadCommand("not a number: " + s);
		return v;
	}

	static KeyCode Key(string s)
	{
		KeyCode k;
		// Matching ignores case, so "space" and "Space" name the same key.
		if (!Enum.TryParse(s, true, out k))
			throw new BadCommand("not a KeyCode: " + s);
		return k;
	}

	static void Frames(int n)
	{
		// The loop stops as soon as a quit is requested, so commands after a quit no longer
		// advance the engine.
		for (int i = 0; i < n && !EngineHost.QuitRequested; i++)
			EngineHost.Frame(FrameTime);
	}

	// Holds for the given time, or one frame; then releases and runs one more frame so the next press is a new edge.
	static void Hold(KeyCode key, float seconds)
	{
		InputDevice.SetKey(key, true);
		if (seconds > 0f)
			EngineHost.Run(seconds, FrameTime);
		else
			Frames(1);
		InputDevice.SetKey(key, false);
		Frames(1);
	}

	public void Execute(string line)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#"))
			return;
		// The command word ends at the first space. `rest` keeps its inner spaces because click,
		// hover, type and set take a name or text as a whole. `args` drops empty pieces, so "mouse
		// 3   -2" gives ["3", "-2"].
		int sp = line.IndexOf(' ');
		string cmd = sp < 0 ? line : line.Substring(0, sp);
		string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		string[] args = rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (cmd)
			{
				case "wait": EngineHost.Run(Num(Arg(args, 0)), FrameTime); break;
				// "key Space 0.5" holds the key for half a second. Without a second argument the
				// key is held for one frame.
				case "key": Hold(Key(Arg(args, 0)), args.Length > 1 ? Num(args[1]) : 0f); break;
				// `down` and `up` only change the key state and run no frame; the change is seen
				// on the next command that advances time.
				case "down": InputDevice.SetKey(Key(Arg(args, 0)), true); break;
				case "up": InputDevice.SetKey(Key(Arg(args, 0)), false); break;
				case "mouse":
					// Moving the pointer ends any hover first, so the hovered control gets its
					// exit before the pointer leaves it.
					Pointer(hovered, "OnPointerExit");
					hovered = null;
					InputDevice.PointAtWorld(new Vector2(Num(Arg(args, 0)), Num(Arg(args, 1))));
					break;
				case "click":
					// A bare `click` presses Mouse0 wherever the pointer is. With a name, it
					// clicks a control by caption or object name.
					if (rest.Length == 0)
						Hold(KeyCode.Mouse0, 0f);
					else
						Click(rest);
					break;
				case "drag": Drag(new Vector2(Num(Arg(args, 0)), Num(Arg(args, 1)))); break;
				// The scroll is followed by one frame so that scripts reading it see it.
				case "scroll": InputDevice.Scroll(Num(Arg(args, 0))); Frames(1); break;
				case "hover": Hover(rest); break;
				case "type": Type(rest); break;
				case "set": Set(rest); break;
				case "show": Show(); break;
				default: output.WriteLine("? unknown command: " + line); break;
			}
		}
		catch (BadCommand e)
		{
			output.WriteLine("? bad command: " + line + " (" + e.Message + ")");
		}
	}

	void Drag(Vector2 to)
	{
		// PointAtWorld is used only to convert the world target to a screen point. The pointer is
		// then put back so the press starts at the original spot.
		Vector3 from = InputDevice.mousePosition;
		InputDevice.PointAtWorld(to);
		Vector3 end = InputDevice.mousePosition;
		InputDevice.mousePosition = from;
		InputDevice.SetMouseButton(0, true);
		// One frame with the button down at the start point lets the press register there before
		// any movement.
		Frames(1);
		for (int i = 1; i <= DragFrames; i++)
		{
			// For example, i = 5 places the pointer halfway between start and end.
			InputDevice.mousePosition = Vector3.Lerp(from, end, (float)i / DragFrames);
			Frames(1);
		}
		// held there for a second, as a hand waits for the module to follow the pointer
		Frames(30);
		InputDevice.SetMouseButton(0, false);
		Frames(1);
	}

	// Active objects only, as Unity's Find* would see them.
	static T[] Active<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>();
	}

	static bool Named(Component c, string name)
	{
		// A control matches on its object name or on any child Text's text, so a button labelled
		// "Resume" is found by its label. Inactive children are not searched.
		if (c.gameObject.name == name)
			return true;
		foreach (Text t in c.GetComponentsInChildren<Text>())
			if (t.text == name)
				return true;
		return false;
	}

	static T Find<T>(string name) where T : Component
	{
		// With duplicate names, whichever match FindObjectsOfType returns first is used; null
		// means no match.
		foreach (T c in Active<T>())
			if (Named(c, name))
				return c;
		return null;
	}

	void Click(string name)
	{
		Button button = Find<Button>(name);
		// Buttons win over toggles. A toggle is looked up only when no button has the name.
		Toggle toggle = button ? null : Find<Toggle>(name);
		Selectable control = button ? button : toggle;
		// A control that is found but not interactable is reported, and no frame runs.
		if (control && !control.interactable)
		{
			output.WriteLine("? " + name + " is not interactable");
			return;
		}
		if (button)
			button.onClick.Invoke();
		else if (toggle)
			toggle.isOn = toggle.group ? true : !toggle.isOn;
		else if (InputDevice.guiButtonsShown.Contains(name))
			InputDevice.ClickGuiButton(name);
		else
		{
			output.WriteLine("? nothing to click named " + name);
			return;
		}
		// One frame runs after the click so its handlers' effects are processed.
		Frames(1);
	}

	// Calls the pointer handler (OnPointerEnter / OnPointerExit) of every script on the control that has one.
	static void Pointer(Selectable control, string handler)
	{
		if (!control)
			return;
		foreach (MonoBehaviour b in control.GetComponents<MonoBehaviour>())
		{
			// Non-public handlers are found too. Invoke gets an array of nulls sized to the
			// parameter count, so a handler taking an event argument receives null.
			MethodInfo m = b.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null)
				m.Invoke(b, new object[m.GetParameters().Length]);
		}
	}

	void Hover(string name)
	{
		Selectable control = Find<Selectable>(name);
		if (!control)
		{
			output.WriteLine("? nothing to hover named " + name);
			return;
		}
		// Hovering the control that is already hovered sends no new enter, but a frame still runs.
		if (control != hovered)
		{
			Pointer(hovered, "OnPointerExit");
			hovered = control;
			Pointer(control, "OnPointerEnter");
		}
		Frames(1);
	}

	void Type(string text)
	{
		InputField[] fields = Active<InputField>();
		if (fields.Length == 0)
		{
			output.WriteLine("? no input field");
			return;
		}
		// Only the text of the first active field is set. No end-of-edit event fires; GameScene's
		// Rename button stands in for it.
		fields[0].text = text;
		Frames(1);
	}

	void Set(string rest)
	{
		// The last space splits name from value, so names with spaces work: "set Music Volume 0.5"
		// gives the slider "Music Volume" and the value 0.5.
		int sp = rest.LastIndexOf(' ');
		Slider slider = sp < 0 ? null : Find<Slider>(rest.Substring(0, sp));
		if (!slider)
		{
			output.WriteLine("? no slider: " + rest);
			return;
		}
		slider.value = Num(rest.Substring(sp + 1));
		Frames(1);
	}

	static string At(Transform t)
	{
		Vector3 p = t.position;
		// Coordinates print with at most two decimals in invariant form, e.g. (3.5, -2).
		return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", p.x, p.y);
	}

	static string Caption(Component c)
	{
		Text label = c.GetComponentInChildren<Text>();
		// The caption is the first child Text's text, or the object name when no Text exists.
		return label ? label.text : c.name;
	}

	public void Show()
	{
		foreach (Text t in Active<Text>())
			if (t.enabled)
				output.WriteLine(t.gameObject.name + ": " + t.text);
		foreach (Toggle t in Active<Toggle>())
			output.WriteLine("[" + (t.isOn ? "x" : " ") + "] " + Caption(t));
		foreach (Slider s in Active<Slider>())
			output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1:0.##}", Caption(s), s.value));
		foreach (Cluster c in Active<Cluster>())
		{
			Ship ship = c as Ship;
			// A cluster that is not a Ship is listed as Debris, and its units are not printed.
			output.WriteLine((ship ? c.GetType().Name + " " + c.name : "Debris " + c.name) + " at " + At(c.transform));
			if (!ship)
				continue;
			foreach (Unit u in c.GetUnits())
			{
				List<string> cells = new List<string>();
				// A null grid-point list or null entries are skipped, so a unit may print with no
				// cells.
				if (u.GridPoints != null)
					foreach (IntVector2 p in u.GridPoints)
						if (p != null)
							cells.Add("(" + p.x + "," + p.y + ")");
				output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} level {1} health {2:0.##} at {3}",
					u.GetType().Name, u.Level, u.Health, string.Join(" ", cells)));
			}
		}
		foreach (StageObject s in Active<StageObject>())
			output.WriteLine("StageObject " + s.name + " at " + At(s.transform));
	}
}
