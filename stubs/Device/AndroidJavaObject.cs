// Stands in for Unity's AndroidJavaObject (UnityEngine, Android JNI bridge): a Java object whose methods
// the game calls by name. Here the Java side is the device stand-in (UnityEngine.StandIn.Device): calls go to
// its C# methods of the same name, by reflection, as JNI would find them.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly object Target;
		internal readonly Type TargetType;

		public AndroidJavaObject(string className, params object[] args)
			: this((Type)null, StandIn.Device.JavaClasses.Create(className, args))
		{
		}

		internal AndroidJavaObject(Type staticType, object target)
		{
			Target = target;
			TargetType = staticType ?? target.GetType();
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(Target, methodName, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(Invoke(Target, methodName, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(null, methodName, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(Invoke(null, methodName, args));
		}

		public FieldType Get<FieldType>(string fieldName)
		{
			return Convert<FieldType>(Field(Target, fieldName));
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return Convert<FieldType>(Field(null, fieldName));
		}

		/// <summary>
		/// Does nothing in this stub; Unity's Dispose releases the Java object's JNI reference.
		/// </summary>
		public void Dispose()
		{
		}

		object Invoke(object target, string methodName, object[] args)
		{
			args = args ?? new object[0];
			var flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			// Takes the first public method with this name and argument count, then converts each
			// argument to that method's parameter type; Unity's bridge instead builds a JNI
			// signature from the argument types.
			var method = TargetType.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
			if (method == null)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + methodName + " with " + args.Length + " arguments in " + TargetType.Name);
			var parameters = method.GetParameters();
			var converted = new object[args.Length];
			for (var i = 0; i < args.Length; i++)
				converted[i] = args[i] == null ? null : System.Convert.ChangeType(args[i], parameters[i].ParameterType);
			return method.Invoke(target, converted);
		}

		object Field(object target, string fieldName)
		{
			var flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			var property = TargetType.GetProperty(fieldName, flags);
			if (property != null)
				return property.GetValue(target);
			var field = TargetType.GetField(fieldName, flags);
			if (field == null)
				throw new AndroidJavaException("java.lang.NoSuchFieldError: no field " + fieldName + " in " + TargetType.Name);
			return field.GetValue(target);
		}

		static T Convert<T>(object value)
		{
			if (value == null)
				return default(T);
			if (typeof(T) == typeof(AndroidJavaObject) && !(value is AndroidJavaObject))
				return (T)(object)new AndroidJavaObject((Type)null, value);
			return (T)value;
		}
	}

	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}
}
