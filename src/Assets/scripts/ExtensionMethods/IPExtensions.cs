/*
 * Copies a dictionary's key-value pairs into a new list in enumeration order so entries can be
 * indexed; an empty dictionary yields an empty list.
 */
using System.Collections.Generic;

namespace IP.ExtensionMethods {

	public static class IPExtensions {

		public static List<KeyValuePair<TKey, TValue>> ToList<TKey, TValue>(this Dictionary<TKey, TValue> dict) {
			List<KeyValuePair<TKey, TValue>> list = new List<KeyValuePair<TKey, TValue>>();
			foreach (KeyValuePair<TKey, TValue> pair in dict) {
				list.Add(pair);
			}
			return list;
		}
	}
}
