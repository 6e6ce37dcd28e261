// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass: the Java bridge of an Android device
// with nothing of interest installed. Calls answer default values: an empty string, a blank Java
// object, or the type's default.
using System;
namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		internal static T Answer<T>()
		{
			if (typeof(T) == typeof(string)) return (T)(object)"";
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.lang.Object");
			return default;
		}

		public T Call<T>(string methodName, params object[] args) => Answer<T>();
		public T CallStatic<T>(string methodName, params object[] args) => Answer<T>();
		public T GetStatic<T>(string fieldName) => Answer<T>();

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
