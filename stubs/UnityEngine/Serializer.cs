// Stand-in for the Unity engine (UnityEngine): the field copy that Instantiate does (Unity's serialization rules:
// public or [SerializeField] fields; references inside the copied hierarchy point at the copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serializer
	{
		static readonly object Skip = new object();

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					object v = Copy(f.GetValue(src), map);
					if (v != Skip) f.SetValue(dst, v);
				}
			}
		}

		/// <summary>Unity's serializer never leaves a serialized field null: strings are empty, arrays and lists
		/// empty, [Serializable] classes made. A new component starts that way.</summary>
		internal static void InitDefaults(object o, int depth = 0)
		{
			if (depth > 6) return;
			for (Type t = o.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || f.GetValue(o) != null) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
					else if (ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.Assembly != typeof(object).Assembly && !ft.IsAbstract)
					{
						object n = Activator.CreateInstance(ft, true);
						InitDefaults(n, depth + 1);
						f.SetValue(o, n);
					}
				}
			}
		}

		static object Copy(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) { Object r; return map.TryGetValue(o, out r) ? r : o; }
			Type t = v.GetType();
			// Every struct is returned as it stands, so Object references inside a struct keep
			// pointing at the originals, and structs without [Serializable] are copied too; Unity
			// copies only serializable structs and remaps their references.
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { object e = Copy(a.GetValue(i), map); n.SetValue(e == Skip ? null : e, i); }
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in l) { object c = Copy(e, map); n.Add(c == Skip ? null : c); }
				return n;
			}
			if (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly)
			{
				object n = Activator.CreateInstance(t, true);
				CopyFields(v, n, map);
				return n;
			}
			return Skip;
		}
	}
}
