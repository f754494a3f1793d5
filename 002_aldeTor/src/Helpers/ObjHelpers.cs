/*
 * Moves data between strings and an object's public instance fields using reflection. Loading
 * parses text into a key/value dictionary and hands each key to ObjFieldSummary.SetField, then
 * hands its value to SetValue when that succeeds. Saving walks the fields recursively: nested
 * objects get dotted names, and array elements or dictionary entries get bracketed indices or
 * keys, so each leaf becomes one pair. Type lookup across loaded assemblies and enum index
 * stepping round it out.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace aldeTor.Helpers
{
	public class ObjHelpers
	{
		public static bool SetFieldByString(object obj, string field, string value)
		{
			bool ret = false;
			ObjFieldSummary fieldInfo = new ObjFieldSummary();
			ret = fieldInfo.SetField(obj, field);
			if (ret == true)
			{
				ret = fieldInfo.SetValue(value);
			}
			fieldInfo = null;
			return ret;
		}

		public static bool KeyValuePairsToObjFields(Dictionary<string, string> dict, object obj)
		{
			ObjFieldSummary fieldInfo = new ObjFieldSummary();
			foreach (var kvp in dict)
			{
				if (fieldInfo.SetField(obj, kvp.Key))
				{
					// Keys that SetField rejects are skipped, and the method returns true no
					// matter how many fields were set.
					fieldInfo.SetValue(kvp.Value);
				}
			}
			return true;
		}

		public static bool KeyValuePairsToObjFields(string text, string seperator, object obj)
		{
			bool ret = false;
			Dictionary<string, string> dict = new Dictionary<string, string>();
			ret = FileHelpers.ParseKeyValuePairs(text, seperator, ref dict);
			if (ret == true)
			{
				ret = KeyValuePairsToObjFields(dict, obj);
			}
			dict = null;
			return ret;
		}

		// Recursive.
		// If type is specified use that one instead of <T>
		public static bool ObjFieldsToKeyValuePairs<T>(T obj, ref Dictionary<string, string> dictionary, string prefix, Type type)
		{
			if (null == type)
			{
				type = typeof(T);
			}
			if (null == dictionary)
			{
				dictionary = new Dictionary<string, string>();
			}

			// check the type
			// if primitive, can be converted to a key/value pair
			bool is_primative = (type.IsPrimitive || type == typeof(string) || type.IsEnum);
			// Primitives, strings and enums are the leaves, and a null leaf adds no entry.
			if (is_primative)
			{
				if (obj != null)
				{
					dictionary[prefix] = obj.ToString();
				}
				return true;
			}

			// okay, it's not an integer/string/etc
			if (String.IsNullOrEmpty(prefix))
			{
				// Top-level fields get no prefix, and nested ones get the parent path plus a dot,
				// e.g. pos then pos.x.
				prefix = "";
			}
			else
			{
				prefix += ".";
			}

			object tmp;
			FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
			foreach (var field in fields)
			{
				if (field.IsPublic)
				{
					tmp = field.GetValue(obj);
					Type field_type = field.FieldType;

					// Each array element recurses with the element type under names like items[0],
					// and a null array adds nothing.
					if (field_type.IsArray)
					{
						Type elem_type = field_type.GetElementType();
						Array array = (System.Array)tmp;
						int length = (array == null) ? 0 : array.GetLength(0);
						for (int i = 0; i < length; i++)
						{
							object item = array.GetValue(i);
							ObjFieldsToKeyValuePairs(item, ref dictionary, prefix + field.Name + "[" + i + "]", elem_type);
						}
					}
					else if (field_type.IsGenericType)
					{
						Type generic_type = field_type.GetGenericTypeDefinition();
						// Only Dictionary<,> is expanded, with names like stats[hp] built from
						// Key.ToString(). Other generic field types add no entries.
						if (generic_type == typeof(Dictionary<,>))
						{
							object obj_tmp = field.GetValue(obj);

							Type[] generic_args = field_type.GetGenericArguments();
							field_type.GetInterface("IEnumerable", true);

							var enumerator = (System.Collections.IEnumerable)obj_tmp;
							foreach (dynamic item in enumerator)
							{
								string key = item.Key.ToString();

								ObjFieldsToKeyValuePairs(item.Value, ref dictionary, prefix + field.Name + "[" + key + "]", generic_args[1]);
							}
						}
					}
					else
					{
						ObjFieldsToKeyValuePairs(tmp, ref dictionary, prefix + field.Name, field_type);
					}
				}
			}
			return true;
		}

		public static bool ObjFieldsToKeyValuePairs<T>(T obj, string separator, ref string text)
		{
			Dictionary <string, string> dict = null;
			if (false == ObjFieldsToKeyValuePairs(obj, ref dict, null, null))
			{
				return false;
			}
			text = "";
			foreach (var kvp in dict)
			{
				// Each pair becomes one line of key, separator and value, in the dictionary's
				// enumeration order.
				text = text + kvp.Key + separator + kvp.Value + "\n";
			}
			dict = null;
			return true;
		}

		public static void Copy(object src, object dst)
		{
			Type type = src.GetType();
			FieldInfo[] fields = type.GetFields();
			foreach (var field in fields)
			{
			}
		}

		public static Type GetType(string typeName)
		{
			// Type.GetType alone does not search every assembly for a name without an assembly
			// qualifier, so each loaded assembly is tried next.
			Type type = Type.GetType(typeName);
			if (type != null) {
				return type;
			}

			foreach(var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				type = assembly.GetType(typeName);
				if (type != null) {
					return type;
				}
			}
			return null;
		}

		public static int StepEnumInt(Type enum_type, int start_val, int step, bool loop)
		{
			int ret = start_val + step;

			// max is the count of enum values, so the enum is treated as indices 0..count-1 rather
			// than its declared values.
			int max = Enum.GetValues(enum_type).GetLength(0);

			if ((ret >= 0) && (ret < max)) {
				return ret;
			}

			// Example with four values: 2 + 3 = 5 wraps to 1 with loop, or clamps to 3 without it.
			if (ret >= max) {
				if (loop == true) {
					ret %= max;
				} else {
					ret = max - 1;
				}
			}
			// Example: 0 - 1 = -1 becomes 3 with loop, or 0 without it.
			while (ret < 0) {
				if (loop == true) {
					ret = max + ret;
				} else {
					ret = 0;
				}
			}

			return ret;
		}

	}
}
