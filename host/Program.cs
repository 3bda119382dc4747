using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine player's part. Loads "nano-boot", runs frames, and reads one command a
/// line from stdin until `quit` or the end of input (see README, "Start").
/// </summary>
public static class Program
{
	// Frames to wait at most for the game to settle after a command (30 s of game time).
	const int SettleCap = 900;
	const float FrameTime = 1f / 30f;

	static readonly FieldInfo transitionField = typeof(PanelWindow).GetField("transition", BindingFlags.NonPublic | BindingFlags.Instance);
	static readonly HashSet<string> reported = new HashSet<string>();

	public static int Main(string[] args)
	{
		if (args.Contains("--log"))
			NanoMeta.debugLogging = true;
		Scenes.developmentBuild = args.Contains("--development");
		Scenes.RegisterAll();
		Application.LoadLevel("nano-boot");
		Settle();
		string line;
		while ((line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0)
				continue;
			Console.WriteLine("> " + line);
			if (line == "quit")
				break;
			reported.Clear();
			try {
				Run(line);
			} catch (Exception e) {
				Console.WriteLine("error: " + ((e as TargetInvocationException)?.InnerException ?? e));
			}
			// The game's own quit (Application.Quit, e.g. the back key on the main menu) ends the player.
			if (EnginePlayer.QuitRequested) {
				Console.WriteLine("(the game quit)");
				break;
			}
			Settle();
		}
		return 0;
	}

	static void Run(string line)
	{
		string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
		switch (words[0]) {
		case "click":
			Click(words[1], words.Skip(2).ToArray());
			break;
		case "type":
			TypeText(words[1], words[2]);
			break;
		case "drop":
			Drop(words[1], words[2]);
			break;
		case "touch":
			Touch(int.Parse(words[1]), int.Parse(words[2]));
			break;
		case "key":
			if (words.Length != 2 || words[1] != "escape")
				throw new ArgumentException("only `key escape` is known");
			EnginePlayer.PressKey(KeyCode.Escape);
			Frame();
			break;
		case "wait":
			Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
			break;
		case "screen":
			PrintScreen();
			break;
		default:
			throw new ArgumentException("unknown command: " + words[0]);
		}
	}

	/// <summary>
	/// Calls Class.Method on the active component of that class, as a tap on its button would: the one
	/// under the active popup if there is one, else the last one found; Class#N.Method, the N-th. A
	/// static method needs none.
	/// </summary>
	static void Click(string target, string[] args)
	{
		int dot = target.LastIndexOf('.');
		Type type = ComponentType(dot > 0 ? target.Substring(0, dot) : target, out int n);
		string name = target.Substring(dot + 1);
		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Where(m => m.Name == name)) {
			object[] values = Parse(method.GetParameters(), args);
			if (values == null)
				continue;
			method.Invoke(method.IsStatic ? null : FindTarget(type, n), values);
			return;
		}
		throw new ArgumentException("no public method " + target + " taking " + args.Length + " argument(s) of int, float, bool or string");
	}

	/// <summary>Sets the text of an InputField or a Text field of the active component, or a Slider field's value, as typing would.</summary>
	static void TypeText(string target, string text)
	{
		int dot = target.LastIndexOf('.');
		Type type = ComponentType(dot > 0 ? target.Substring(0, dot) : target, out int n);
		FieldInfo field = type.GetField(target.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		object input = field != null ? field.GetValue(FindTarget(type, n)) : null;
		if (input is InputField inputField)
			inputField.text = text;
		else if (input is Text label)
			label.text = text;
		else if (input is Slider slider)
			slider.value = float.Parse(text, CultureInfo.InvariantCulture);
		else
			throw new ArgumentException(target + " is no InputField, Text or Slider field");
	}

	/// <summary>
	/// Drags the active A#N onto the active B#M, as the event system hands a drag on: pressed, moved
	/// up 100 pixels and released over the target, which takes the drop before the drag ends.
	/// </summary>
	static void Drop(string dragged, string target)
	{
		GameObject from = FindTarget(ComponentType(dragged, out int n), n).gameObject;
		Transform to = FindTarget(ComponentType(target, out int m), m).transform;
		var data = new PointerEventData { pointerDrag = from, pressPosition = Vector2.zero, position = new Vector2(0f, 100f) };
		foreach (IBeginDragHandler handler in from.GetComponents<IBeginDragHandler>())
			handler.OnBeginDrag(data);
		foreach (IDragHandler handler in from.GetComponents<IDragHandler>())
			handler.OnDrag(data);
		// The first object up from the target that takes a drop.
		while (to != null && to.GetComponents<IDropHandler>().Length == 0)
			to = to.parent;
		foreach (IDropHandler handler in to != null ? to.GetComponents<IDropHandler>() : new IDropHandler[0])
			handler.OnDrop(data);
		foreach (IEndDragHandler handler in from.GetComponents<IEndDragHandler>())
			handler.OnEndDrag(data);
		Frame();
	}

	/// <summary>A touch on the battle field's square (x, y), as the touch screen and the camera hand it to the game map.</summary>
	static void Touch(int x, int y)
	{
		GameMap map = NanoMainLoop.instance.map;
		Pos pos = new Pos(x, y);
		// A touch on the square touched last counts anew.
		if (map.lastTouchPos == pos) {
			map.lastTouchPos = Pos.outOfField;
			Frame();
		}
		map.lastTouchPos = pos;
		Frame();
	}

	// "Class" or "Class#N": the component class, and N (0 when not given).
	static Type ComponentType(string name, out int n)
	{
		int hash = name.IndexOf('#');
		n = hash > 0 ? int.Parse(name.Substring(hash + 1), CultureInfo.InvariantCulture) : 0;
		Type type = typeof(PanelWindow).Assembly.GetType(hash > 0 ? name.Substring(0, hash) : name);
		if (type == null || !typeof(Component).IsAssignableFrom(type))
			throw new ArgumentException("no component class " + name);
		return type;
	}

	// The active component of that type under the shown popup if there is one, else anywhere: the
	// N-th (from 1) in the order `screen` prints their texts, or with no N the last one.
	static Component FindTarget(Type type, int n = 0)
	{
		var found = ((IEnumerable<Component>)typeof(EnginePlayer).GetMethod("FindActive").MakeGenericMethod(type).Invoke(null, null)).ToList();
		PanelWindow popup = NanoMainLoop.instance != null ? NanoMainLoop.instance.popups.activePopup : null;
		List<Component> under = found.Where(c => popup != null && Under(c.transform, popup.transform)).ToList();
		List<Component> among = under.Count > 0 ? under : found;
		if (among.Count < Math.Max(n, 1))
			throw new InvalidOperationException("no active " + type.Name + (n > 0 ? " #" + n + " (" + among.Count + " found)" : ""));
		return n > 0 ? among[n - 1] : among.Last();
	}

	// A PointerEventData parameter takes no argument: it gets a blank one, as the event system gives it.
	static object[] Parse(ParameterInfo[] parameters, string[] args)
	{
		var taking = parameters.Where(p => p.ParameterType != typeof(PointerEventData)).ToList();
		if (args.Length > taking.Count || args.Length < taking.Count(p => !p.IsOptional))
			return null;
		object[] values = new object[parameters.Length];
		for (int i = 0, a = 0; i < parameters.Length; i++) {
			Type type = parameters[i].ParameterType;
			if (type == typeof(PointerEventData)) {
				values[i] = new PointerEventData();
				continue;
			}
			if (a >= args.Length) {
				values[i] = parameters[i].DefaultValue;
				continue;
			}
			string arg = args[a++];
			if (type == typeof(string))
				values[i] = arg;
			else if (type == typeof(int) && int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
				values[i] = n;
			else if (type == typeof(float) && float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
				values[i] = f;
			else if (type == typeof(bool) && bool.TryParse(arg, out bool b))
				values[i] = b;
			else if (type.IsEnum && Enum.TryParse(type, arg, out object e))
				values[i] = e;
			else
				return null;
		}
		return values;
	}

	/// <summary>Runs frames for that much game time (at most four times its frames at normal speed).</summary>
	static void Wait(float seconds)
	{
		float end = Time.time + seconds;
		int cap = (int)Math.Ceiling(seconds / FrameTime) * 4;
		for (int i = 0; i < cap && Time.time < end - FrameTime / 2; i++)
			Frame();
	}

	/// <summary>Prints the active popup's id and every active, non-empty Text under the popups, the HUDs and the overlays.</summary>
	static void PrintScreen()
	{
		NanoMainLoop loop = NanoMainLoop.instance;
		if (loop == null) {
			Console.WriteLine("popup: (no main loop)");
			return;
		}
		Console.WriteLine("popup: " + loop.popups.ActiveId());
		Component[] layers = { loop.popups, loop.metaHud, loop.hud, loop.trainerOverlay, loop.infoOverlay };
		List<Text> texts = EnginePlayer.FindActive<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)).ToList();
		foreach (Component layer in layers) {
			foreach (Text text in texts.Where(t => Under(t.transform, layer.transform))) {
				// Named by the window (a child of the popup manager) or the HUD it is in.
				Transform top = text.transform;
				while (layer == loop.popups && top.parent != layer.transform)
					top = top.parent;
				string where = layer == loop.popups ? top.name : layer.GetType().Name;
				Console.WriteLine("  " + where + "/" + text.name + ": " + text.text.Replace("\n", "\\n"));
			}
		}
	}

	static bool Under(Transform t, Transform ancestor)
	{
		for (; t != null; t = t.parent) {
			if (t == ancestor)
				return true;
		}
		return false;
	}

	/// <summary>Runs frames until the game waits on nothing: no request out, no popup in transition.</summary>
	static void Settle()
	{
		int frames = 0;
		do {
			Frame();
			frames++;
		} while (Busy() && frames < SettleCap);
		if (frames >= SettleCap)
			Console.Error.WriteLine("(still busy after " + frames + " frames)");
	}

	static bool Busy()
	{
		if (NanoMeta.instance != null && NanoMeta.instance.Busy())
			return true;
		return EnginePlayer.FindActive<PanelWindow>().Any(w => w.effect != PanelWindow.PopinEffect.none
			&& (w.isShown ? (float)transitionField.GetValue(w) < 1f : (float)transitionField.GetValue(w) > 0f));
	}

	// A fault in one frame is printed once per command, and the frames go on, as in the player.
	static void Frame()
	{
		try {
			EnginePlayer.Frame();
		} catch (Exception e) {
			if (reported.Add(e.ToString()))
				Console.WriteLine("error: " + e);
		}
	}
}
