// Stand-in for the iTween tweening library (global class iTween): a move, scale or rotate takes its end
// value at once and then calls its "oncomplete" method, as SendMessage would, on the "oncompletetarget"
// object (else the tweened one) with "oncompleteparams"; a punch ends where it began, so it changes nothing.
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween
{
	public enum EaseType
	{
		easeInOutCubic,
		easeOutBounce
	}

	public static Hashtable Hash(params object[] args)
	{
		var hash = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
			hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void Init(GameObject target)
	{
		// Tweens end at once, so there is nothing to prepare.
	}

	public static void Stop(GameObject target)
	{
		// Tweens end at once, so none is running.
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		// A punch returns to the scale it started from.
	}

	public static void ScaleTo(GameObject target, Vector3 scale, float time)
	{
		ScaleTo(target, Hash("scale", scale, "time", time));
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		target.transform.localScale = (Vector3)args["scale"];
		Complete(target, args);
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		var position = (Vector3)args["position"];
		if (IsLocal(args))
			target.transform.localPosition = position;
		else
			target.transform.position = position;
		Complete(target, args);
	}

	public static void MoveBy(GameObject target, Vector3 amount, float time)
	{
		target.transform.localPosition += amount;
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		var rotation = (Vector3)args["rotation"];
		if (IsLocal(args))
			target.transform.localEulerAngles = rotation;
		else
			target.transform.eulerAngles = rotation;
		Complete(target, args);
	}

	private static bool IsLocal(Hashtable args)
	{
		return args.ContainsKey("islocal") && (bool)args["islocal"];
	}

	private static void Complete(GameObject target, Hashtable args)
	{
		var method = args["oncomplete"] as string;
		if (method == null)
			return;
		var receiver = args["oncompletetarget"] as GameObject;
		if (receiver == null)
			receiver = target;
		object parameter = args["oncompleteparams"];
		foreach (MonoBehaviour behaviour in receiver.GetComponents<MonoBehaviour>()) {
			foreach (MethodInfo info in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (info.Name != method)
					continue;
				int count = info.GetParameters().Length;
				if (count > 1)
					continue;
				info.Invoke(behaviour, count == 0 ? null : new[] { parameter });
				break;
			}
		}
	}
}
