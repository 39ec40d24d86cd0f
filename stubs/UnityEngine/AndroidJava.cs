// Stand-in for UnityEngine.AndroidJavaObject/AndroidJavaClass: calls go by reflection to the device stand-in object
// registered for the Java class name with StandIn.RegisterJavaClass.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject
    {
        readonly object target;
        readonly string className;

        internal AndroidJavaObject(string className)
        {
            this.className = className;
            target = StandIn.JavaObject(className);
        }

        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args);
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => (ReturnType)Invoke(methodName, args);

        /// <summary>The public method of that name and argument count; each argument converted to its parameter's type.</summary>
        object Invoke(string methodName, object[] args)
        {
            args ??= new object[0];
            var m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            if (m == null) throw new AndroidJavaException($"java.lang.NoSuchMethodError: no method {methodName} with {args.Length} arguments in class {className}");
            var ps = m.GetParameters();
            var call = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                call[i] = args[i] == null || ps[i].ParameterType.IsInstanceOfType(args[i]) ? args[i]
                    : Convert.ChangeType(args[i], ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            try { return m.Invoke(m.IsStatic ? null : target, call); }
            catch (TargetInvocationException e) { throw new AndroidJavaException($"{className}.{methodName}: {e.InnerException?.Message}"); }
        }
    }

    /// <summary>One device object per Java class name, shared by every AndroidJavaClass of that name.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
