// Stand-in for Unity's Java Native Interface (UnityEngine.AndroidJNI): there is no Java VM. The one
// static field the scripts read is known: android.os.Build$VERSION.SDK_INT, a plain Android 9 (28).
// Other classes and fields are not found (zero handles).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		static readonly List<string> classes = new List<string> { "android/os/Build$VERSION" };
		static readonly List<string> fields = new List<string> { "android/os/Build$VERSION.SDK_INT:I" };
		static readonly int[] intValues = { 28 };

		public static IntPtr FindClass(string name)
		{
			return new IntPtr(classes.IndexOf(name.Replace('.', '/')) + 1);
		}

		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig)
		{
			int c = clazz.ToInt32();
			if (c < 1 || c > classes.Count)
				return IntPtr.Zero;
			return new IntPtr(fields.IndexOf(classes[c - 1] + "." + name + ":" + sig) + 1);
		}

		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID)
		{
			int f = fieldID.ToInt32();
			return f < 1 || f > intValues.Length ? 0 : intValues[f - 1];
		}
	}
}
