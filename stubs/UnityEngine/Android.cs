// Stand-in for UnityEngine (engine core): the Android JNI bridge; there is no Java VM here, so every call throws.
using System;

namespace UnityEngine
{
	/// <summary>
	/// With no Java VM behind them, every JNI call, lookup and constructor here throws
	/// NotSupportedException; Dispose alone does nothing.
	/// </summary>
	public struct jvalue { }

	public static class AndroidJNI
	{
		public static IntPtr FindClass(string name) { throw new NotSupportedException("No Android runtime"); }
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { throw new NotSupportedException("No Android runtime"); }
		public static string CallStringMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { throw new NotSupportedException("No Android runtime"); }
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { throw new NotSupportedException("No Android runtime"); }
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className) { throw new NotSupportedException("No Android runtime"); }
		public T GetStatic<T>(string fieldName) { throw new NotSupportedException("No Android runtime"); }
		public IntPtr GetRawObject() { throw new NotSupportedException("No Android runtime"); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
