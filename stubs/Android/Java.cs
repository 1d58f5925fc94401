// Stand-in for the Android host: the Java.Lang and Java.IO members that the app calls, with the plainest behaviour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public Class Class
		{
			get { return Class.FromType(GetType()); }
		}

		public IntPtr Handle
		{
			get { return IntPtr.Zero; }
		}

		public virtual void Dispose()
		{
		}
	}

	public class Throwable : System.Exception
	{
		public Throwable(string message, System.Exception inner = null) : base(message, inner)
		{
		}

		public static Throwable FromException(System.Exception e)
		{
			return e as Throwable ?? new Throwable(e.Message, e);
		}
	}

	public class Exception : Throwable
	{
		public Exception(string message = null) : base(message)
		{
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message = null) : base(message)
		{
		}
	}

	public class ClassNotFoundException : Exception
	{
		public ClassNotFoundException(string message) : base(message)
		{
		}
	}

	public sealed class String : Object
	{
		readonly string _value;

		public String(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}
	}

	public sealed class Boolean : Object
	{
		public Boolean(bool value)
		{
			Value = value;
		}

		public bool Value { get; }
	}

	public class Class : Object
	{
		static readonly Dictionary<string, Type> Known = new Dictionary<string, Type>
		{
			{ "android.os.SystemProperties", typeof(Android.OS.SystemProperties) },
			{ "java.lang.String", typeof(String) },
		};

		readonly Type _type;

		Class(Type type)
		{
			_type = type;
		}

		internal Type Type
		{
			get { return _type; }
		}

		public static Class FromType(Type type)
		{
			return new Class(type);
		}

		public static Class ForName(string name)
		{
			Type type;
			// Only the two names in Known resolve; real Class.forName loads any class present and
			// throws only when none is found.
			if (!Known.TryGetValue(name, out type))
				throw new ClassNotFoundException(name);
			return new Class(type);
		}

		public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
		{
			// Parameter types are ignored and the first method with that name wins; real
			// getDeclaredMethod also matches parameter types and throws NoSuchMethodException.
			var m = GetDeclaredMethods().FirstOrDefault(x => x.Name == name);
			if (m == null)
				throw new Exception("NoSuchMethodException: " + name);
			return m;
		}

		public Reflect.Method[] GetDeclaredMethods()
		{
			return _type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)
				.Where(m => char.IsLower(m.Name[0])).Select(m => new Reflect.Method(m)).ToArray();
		}

		public Reflect.Method[] GetMethods()
		{
			return GetDeclaredMethods();
		}
	}

	public class Thread : Object
	{
		public interface IUncaughtExceptionHandler
		{
			void UncaughtException(Thread thread, Throwable ex);
		}

		[ThreadStatic]
		static Thread _current;

		public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

		public IUncaughtExceptionHandler UncaughtExceptionHandler { get; set; }

		public string Name
		{
			get { return System.Threading.Thread.CurrentThread.Name; }
		}

		public static Thread CurrentThread()
		{
			return _current ?? (_current = new Thread());
		}
	}

	public class Runtime : Object
	{
		static readonly Runtime Instance = new Runtime();

		public static Runtime GetRuntime()
		{
			return Instance;
		}

		public Process Exec(string command)
		{
			var args = command.Split(' ');
			var f = Array.IndexOf(args, "-f");
			// Only "logcat ... -f file" runs, writing the host's log to that file; real exec
			// starts any program.
			if (args[0] != "logcat" || f < 0 || f + 1 >= args.Length)
				throw new Java.IO.IOException("Cannot run program \"" + args[0] + "\"");
			File.WriteAllText(args[f + 1], Host.Logcat());
			return new Process();
		}
	}

	public class Process : Object
	{
		public int WaitFor()
		{
			// Returns 0 at once; real waitFor blocks until the process ends and returns its exit
			// code.
			return 0;
		}
	}

	public static class JavaSystem
	{
		public static void Exit(int code)
		{
			Host.Exit(code);
		}

		public static long CurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}
}

namespace Java.Lang.Reflect
{
	public class Method : Object
	{
		readonly System.Reflection.MethodInfo _method;

		internal Method(System.Reflection.MethodInfo method)
		{
			_method = method;
		}

		public string Name
		{
			get { return _method.Name; }
		}

		public bool Accessible { get; set; }

		public Object Invoke(Object obj, params Object[] args)
		{
			var values = args.Select(a => a is String ? a.ToString() : (object)a).ToArray();
			var result = _method.Invoke(_method.IsStatic ? null : obj, values);
			return result is string ? new String((string)result) : result as Object;
		}
	}
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}

	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }
	}
}
