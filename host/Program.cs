using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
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
	/// under the active popup if there is one, else the last one found. A static method needs none.
	/// </summary>
	static void Click(string target, string[] args)
	{
		int dot = target.LastIndexOf('.');
		Type type = dot > 0 ? typeof(PanelWindow).Assembly.GetType(target.Substring(0, dot)) : null;
		if (type == null || !typeof(Component).IsAssignableFrom(type))
			throw new ArgumentException("no component class in " + target);
		string name = target.Substring(dot + 1);
		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Where(m => m.Name == name)) {
			object[] values = Parse(method.GetParameters(), args);
			if (values == null)
				continue;
			method.Invoke(method.IsStatic ? null : FindTarget(type), values);
			return;
		}
		throw new ArgumentException("no public method " + target + " taking " + args.Length + " argument(s) of int, float, bool or string");
	}

	static Component FindTarget(Type type)
	{
		var found = ((IEnumerable<Component>)typeof(EnginePlayer).GetMethod("FindActive").MakeGenericMethod(type).Invoke(null, null)).ToList();
		if (found.Count == 0)
			throw new InvalidOperationException("no active " + type.Name);
		PanelWindow popup = NanoMainLoop.instance != null ? NanoMainLoop.instance.popups.activePopup : null;
		return found.LastOrDefault(c => popup != null && Under(c.transform, popup.transform)) ?? found.Last();
	}

	static object[] Parse(ParameterInfo[] parameters, string[] args)
	{
		if (args.Length > parameters.Length || args.Length < parameters.Count(p => !p.IsOptional))
			return null;
		object[] values = new object[parameters.Length];
		for (int i = 0; i < parameters.Length; i++) {
			Type t = parameters[i].ParameterType;
			if (i >= args.Length)
				values[i] = parameters[i].DefaultValue;
			else if (t == typeof(string))
				values[i] = args[i];
			else if (t == typeof(int) && int.TryParse(args[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
				values[i] = n;
			else if (t == typeof(float) && float.TryParse(args[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
				values[i] = f;
			else if (t == typeof(bool) && bool.TryParse(args[i], out bool b))
				values[i] = b;
			else if (t.IsEnum && Enum.TryParse(t, args[i], out object e))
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
