// Stand-in for Xamarin.Mac's ObjCRuntime, which no machine here has. A selector reaches the
// method of the target that carries [Export] or [Action] with that name, found by reflection.
using System;
using System.Linq;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
	public class Selector
	{
		public Selector (string name) { Name = name; }
		public string Name { get; }
		public override string ToString () { return Name; }
	}

	public class Class
	{
		public Class (string name) { Name = name; }
		public string Name { get; }
	}

	public class MarshalObjectiveCExceptionEventArgs : EventArgs
	{
		public NSException Exception { get; set; }
	}

	public delegate void MarshalObjectiveCExceptionHandler (object sender, MarshalObjectiveCExceptionEventArgs args);

	public static class Runtime
	{
		public static event MarshalObjectiveCExceptionHandler MarshalObjectiveCException;

		internal static void RaiseException (NSException ex)
		{
			MarshalObjectiveCException?.Invoke (null, new MarshalObjectiveCExceptionEventArgs { Exception = ex });
		}

		internal static MethodInfo FindExport (Type type, string selector)
		{
			for (var t = type; t != null; t = t.BaseType) {
				var m = t.GetMethods (BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault (mi => mi.GetCustomAttributes<ExportAttribute> (true).Any (a => a.Selector == selector));
				if (m != null)
					return m;
			}
			return null;
		}

		/// <summary>Calls the exported method; false when the target has none.</summary>
		internal static bool TrySendMessage (object target, string selector, object argument, out object result)
		{
			result = null;
			var m = target == null ? null : FindExport (target.GetType (), selector);
			if (m == null)
				return false;
			var parameters = m.GetParameters ();
			// A sender of another class than the method declares arrives as nil.
			var args = parameters.Length == 0 ? new object [0] : new [] { parameters [0].ParameterType.IsInstanceOfType (argument) ? argument : null };
			try {
				result = m.Invoke (m.IsStatic ? null : target, args);
			} catch (TargetInvocationException ex) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
			}
			return true;
		}

		internal static object SendMessage (object target, string selector, object argument)
		{
			TrySendMessage (target, selector, argument, out object result);
			return result;
		}
	}
}
