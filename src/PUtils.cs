using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Boomlagoon.JSON;

/// <summary>
/// Small helpers shared by the game's scripts. Random draws here use UnityEngine.Random; the battle
/// keeps its own repeatable source in GameMap.rnd.
/// </summary>
public static class PUtils {

	public static int GetInt(this JSONObject obj, string key) {
		return (int)obj.GetNumber(key);
	}

	/// <summary>
	/// A number that may have been saved as text.
	/// </summary>
	public static int ParseJsonInt(JSONValue value) {
		return value.Type == JSONValueType.String ? int.Parse(value.Str) : (int)value.Number;
	}

	public static int RoundToInt(this float x) {
		return Mathf.RoundToInt(x);
	}

	/// <summary>
	/// Both ends are included: Rnd(1, 3) gives 1, 2 or 3.
	/// </summary>
	public static int Rnd(int min, int max) {
		return Random.Range(min, max + 1);
	}

	public static T PickRandom<T>(this IList<T> list) {
		return list.Count == 0 ? default(T) : list[Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Index drawn in proportion to the weights; -1 when no weight is above zero.
	/// </summary>
	public static int PickWeightedRandom(float[] weighted) {
		float total = 0f;
		for (int i = 0; i < weighted.Length; i++) {
			if (weighted[i] > 0f) {
				total += weighted[i];
			}
		}
		float r = Random.Range(0f, total);
		int last = -1;
		for (int i = 0; i < weighted.Length; i++) {
			if (weighted[i] <= 0f) {
				continue;
			}
			last = i;
			if (r < weighted[i]) {
				return i;
			}
			r -= weighted[i];
		}
		return last;
	}

	public static void Shuffle<T>(IList<T> list) {
		for (int i = list.Count - 1; i > 0; i--) {
			int j = Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	public static T Last<T>(this IList<T> list) {
		return list[list.Count - 1];
	}

	public static bool Contains<T>(this T[] array, T item) {
		return System.Array.IndexOf(array, item) >= 0;
	}

	public static void AddUnique<T>(this List<T> list, T item) {
		if (!list.Contains(item)) {
			list.Add(item);
		}
	}

	/// <summary>
	/// Removes the item from wherever it is in the list.
	/// </summary>
	public static void PopAny<T>(List<T> list, T item) {
		list.Remove(item);
	}

	public static T[] SubArray<T>(T[] array, int start, int length) {
		T[] result = new T[length];
		System.Array.Copy(array, start, result, 0, length);
		return result;
	}

	/// <summary>
	/// Counting down: "45s", "5m 03s", "1h 05m", "2d 04h": the two largest units, the second one
	/// padded. precise shows three units ("1h 05m 03s"). asDuration leaves out units that are zero
	/// and pads none, for a length of time rather than a countdown ("8h", "1h 30m").
	/// A negative time shows as zero.
	/// </summary>
	public static string CooldownToString(long dt, bool precise = false, bool asDuration = false) {
		if (dt < 0) {
			dt = 0;
		}
		long[] values = { dt / 86400, dt / 3600 % 24, dt / 60 % 60, dt % 60 };
		int first = 0;
		while (first < values.Length - 1 && values[first] == 0) {
			first++;
		}
		int last = Mathf.Min(first + (precise ? 2 : 1), values.Length - 1);
		StringBuilder sb = new StringBuilder();
		for (int i = first; i <= last; i++) {
			if (asDuration && i > first && values[i] == 0) {
				continue;
			}
			if (sb.Length > 0) {
				sb.Append(' ');
			}
			sb.Append(i > first && !asDuration ? values[i].ToString("00") : values[i].ToString());
			sb.Append(cooldownUnits[i]);
		}
		return sb.ToString();
	}

	private static readonly string[] cooldownUnits = { "d", "h", "m", "s" };

	/// <summary>
	/// "05:03"; the minutes go past 59 rather than turning into hours.
	/// </summary>
	public static string CooldownToMinSecString(int secondsLeft) {
		secondsLeft = Mathf.Max(secondsLeft, 0);
		return string.Format("{0:00}:{1:00}", secondsLeft / 60, secondsLeft % 60);
	}

	/// <summary>
	/// "01:05:03": hours, minutes, seconds.
	/// </summary>
	public static string CooldownToThreeNumbers(int timeLeft) {
		timeLeft = Mathf.Max(timeLeft, 0);
		return string.Format("{0:00}:{1:00}:{2:00}", timeLeft / 3600, timeLeft / 60 % 60, timeLeft % 60);
	}

	/// <summary>
	/// A fraction as a whole percent: 0.25 gives "25%".
	/// </summary>
	public static string PercentOutput(float value) {
		return Mathf.RoundToInt(value * 100f) + "%";
	}

	/// <summary>
	/// "+5" for gains, "-3" for losses, "0" for nothing.
	/// </summary>
	public static string SignedInt(this int value) {
		return value > 0 ? "+" + value : value.ToString();
	}

	public static string Str(int value, string suffix) {
		return value + suffix;
	}

	private static readonly int[] romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	private static readonly string[] romanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	/// <summary>
	/// Roman numerals; zero and below have none and give an empty string.
	/// </summary>
	public static string ToRoman(this int value) {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < romanValues.Length; i++) {
			while (value >= romanValues[i]) {
				sb.Append(romanDigits[i]);
				value -= romanValues[i];
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Rounds to two significant digits, so rewards read as round figures: 1437 gives 1400, 187
	/// gives 190; below 100 the amount stays as it is.
	/// </summary>
	public static int RoundToRounder(int cash) {
		int step = 1;
		while (cash / step >= 100) {
			step *= 10;
		}
		return (cash + step / 2) / step * step;
	}

	/// <summary>
	/// Instantiates under parent with a clean local transform: position zero, no rotation, scale
	/// one. destroyOthers first destroys what the parent already holds.
	/// </summary>
	public static T CleanInstantiate<T>(T prefab, Transform parent, bool destroyOthers = false) where T : Object {
		if (destroyOthers) {
			DestroyChildren(parent);
		}
		T copy = Object.Instantiate(prefab, parent);
		GameObject go = copy as GameObject;
		Transform t = go != null ? go.transform : (copy as Component).transform;
		t.localPosition = Vector3.zero;
		t.localEulerAngles = Vector3.zero;
		t.localScale = Vector3.one;
		return copy;
	}

	/// <summary>
	/// As CleanInstantiate; stretch makes the copy fill its parent's rectangle.
	/// </summary>
	public static RectTransform CleanInstantiateRectTransform(RectTransform prefab, Transform parent, bool stretch = false) {
		RectTransform rt = CleanInstantiate(prefab, parent);
		if (stretch) {
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.sizeDelta = Vector2.zero;
		}
		rt.anchoredPosition = Vector2.zero;
		return rt;
	}

	/// <summary>
	/// A copy of the component's object beside the original, with the same local placement.
	/// </summary>
	public static T ExactCopy<T>(T origin) where T : Component {
		return Object.Instantiate(origin, origin.transform.parent);
	}

	public static void DestroyChildren(Transform transform) {
		foreach (Transform child in transform) {
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Depth first; the first descendant with that name, or null.
	/// </summary>
	public static Transform FindNamedChildObject(Transform transform, string name) {
		foreach (Transform child in transform) {
			if (child.gameObject.name == name) {
				return child;
			}
			Transform found = FindNamedChildObject(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Depth first, inactive objects included: the first T on the object or below it.
	/// </summary>
	public static T GetComponentInChildren<T>(GameObject go) where T : Component {
		T found = go.GetComponent<T>();
		if (found != null) {
			return found;
		}
		foreach (Transform child in go.transform) {
			found = GetComponentInChildren<T>(child.gameObject);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Every renderer under container that uses original gets replacement instead.
	/// </summary>
	public static void ChangeMaterialInChildren(Material original, Material replacement, Transform container) {
		foreach (Renderer r in container.gameObject.GetComponentsInChildren<Renderer>()) {
			if (r.material == original) {
				r.material = replacement;
			}
		}
	}

	/// <summary>
	/// The centre of the object's rectangle in world space (screen pixels for an overlay canvas).
	/// </summary>
	public static Vector2 CenterOfRectInWorld(GameObject pointed) {
		RectTransform rt = pointed.GetComponent<RectTransform>();
		if (rt == null) {
			return pointed.transform.position;
		}
		Vector3[] corners = new Vector3[4];
		rt.GetWorldCorners(corners);
		return (corners[0] + corners[2]) / 2f;
	}

	/// <summary>
	/// A short scale punch; a punch still running is stopped and the scale reset first.
	/// </summary>
	public static void PunchGO(this GameObject go, float scale) {
		iTween.Stop(go);
		go.transform.localScale = Vector3.one;
		iTween.PunchScale(go, Vector3.one * scale, 0.8f);
	}
}
