/*
 * Uses reflection to list an enum's values from its public static fields. It also builds a map
 * from each value's upper-cased name to its integer value. A type that is not an enum gives an
 * empty list and an empty map.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rasternauts.Engine
{
	static class EnumExtension
	{
		internal static List<T> GetValues<T>()
		{
			Type enumType = typeof(T);

			List<T> list = new List<T>();

			if (enumType.IsEnum)
			{
				FieldInfo[] fields = enumType.GetFields(
				  BindingFlags.Static | BindingFlags.Public);

				foreach (FieldInfo field in fields)
					list.Add((T)field.GetValue(null));
			}

			return list;
		}

		internal static Dictionary<string, int> GetNamesDictionary<T>()
		{
			Dictionary<string, int> namesDictionary = new Dictionary<string, int>();

			List<T> list = GetValues<T>();

			for (int item = 0; item < list.Count; item++)
			{
				// Add throws when two fields give the same key. That happens with names that
				// differ only in case, or with aliases that share a value, because ToString
				// returns one name for both.
				namesDictionary.Add(list[item].ToString().ToUpperInvariant(), Convert.ToInt32(list[item]));
			}
			return namesDictionary;
		}
	}
}
