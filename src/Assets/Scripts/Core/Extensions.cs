/*
 * Stateless extension helpers used across the game, each working only on its arguments: transform
 * resets and lookups, forwarding of render-order and shader resets to Utility, list access that
 * falls back to a default, adds that keep a list free of repeats, dictionary queries, and text
 * cleanup for labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Extensions
{
	public static void Reset(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	public static T FindHiddenComponent<T>(this Transform t, params string[] path) where T : Component
	{
		// Walks the path one child name at a time, so a single missing step returns null instead
		// of searching deeper.
		foreach (string name in path) { t = t.Find(name); if (t == null) return null; }
		// Passing true also finds components on inactive objects, which plain
		// GetComponentInChildren skips.
		return t.GetComponentInChildren<T>(true);
	}

	/// <summary>
	/// These four only forward to Utility so they can be called on the object itself.
	/// </summary>
	public static void ResetRenderOrder(this GameObject go, int order, bool withChildren = true) { Utility.ResetRenderOrder(go, order, withChildren); }
	public static void AddRenderOrder(this GameObject go, int order, bool withChildren = true) { Utility.AddRenderOrder(go, order, withChildren); }
	public static void ResetSpineShader(this GameObject go) { Utility.ResetSpineShader(go); }
	public static void ResetPariticlesShader(this GameObject go) { Utility.ResetPariticlesShader(go); }

	/// <summary>
	/// A null or empty list gives byDefault, so callers need no Count check first.
	/// </summary>
	public static T First<T>(this List<T> list, T byDefault = default(T)) { return list != null && list.Count > 0 ? list[0] : byDefault; }
	public static T Last<T>(this List<T> list, T byDefault = default(T)) { return list != null && list.Count > 0 ? list[list.Count - 1] : byDefault; }
	/// <summary>
	/// An index outside the list gives byDefault, e.g. At(5) on a three-item list.
	/// </summary>
	public static T At<T>(this List<T> list, int index, T byDefault = default(T)) { return index >= 0 && index < list.Count ? list[index] : byDefault; }
	public static T Until<T>(this List<T> list, Func<T, bool> match) { return list.FirstOrDefault(match); }
	/// <summary>
	/// The int overload of Range excludes its maximum, so the index runs from 0 to Count - 1.
	/// </summary>
	public static T Random<T>(this List<T> list) { return list[UnityEngine.Random.Range(0, list.Count)]; }
	/// <summary>
	/// Calling Enumerable.Where by name keeps the call from resolving back to this more specific
	/// List overload.
	/// </summary>
	public static IEnumerable<T> Where<T>(this List<T> list, Func<T, bool> match) { return Enumerable.Where(list, match); }
	public static IEnumerable<T> ExceptNull<T>(this IEnumerable<T> items) { return Enumerable.Where(items, x => x != null); }
	public static List<R> ListChildren<T, R>(this List<T> list, Func<T, R> child) { return list.Select(child).ToList(); }

	public static void Enqueue<T>(this Queue<T> queue, params T[] items) { foreach (T item in items) queue.Enqueue(item); }
	/// <summary>
	/// Uses Contains equality and keeps insertion order; a repeated item is skipped.
	/// </summary>
	public static void AddUnqiue<T>(this List<T> list, T item) { if (!list.Contains(item)) list.Add(item); }
	public static void AddUnqiue<T>(this List<T> list, IEnumerable<T> items) { foreach (T item in items) list.AddUnqiue(item); }
	public static void AddRepeat<T>(this List<T> list, T item, int count) { for (int i = 0; i < count; i++) list.Add(item); }

	/// <summary>
	/// Returns the value the dictionary enumerates first, or byDefault when it is empty.
	/// </summary>
	public static V FirstValue<K, V>(this Dictionary<K, V> dict, V byDefault = default(V)) { return dict.Count > 0 ? dict.Values.First() : byDefault; }
	public static K LastKey<K, V>(this Dictionary<K, V> dict) { return dict.Keys.Last(); }
	/// <summary>
	/// Returns only the keys whose key and value pair passes the match.
	/// </summary>
	public static IEnumerable<K> Where<K, V>(this Dictionary<K, V> dict, Func<K, V, bool> match) { return dict.Where(kv => match(kv.Key, kv.Value)).Select(kv => kv.Key); }

	/// <summary>
	/// Drops every bracketed tag, e.g. "[ff0000]Hi[-]" becomes "Hi".
	/// </summary>
	public static string RemoveBBCode(this string text) { return Regex.Replace(text, @"\[[^\]]*\]", string.Empty); }
	/// <summary>
	/// Turns the two-character sequence backslash n into a real line break.
	/// </summary>
	public static string ReplaceNewLine(this string text) { return text.Replace("\\n", "\n"); }
}
