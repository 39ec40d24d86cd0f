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

    public class AndroidJavaObject : IDisposable
    {
        internal readonly object target;
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) : this(className, false) { }
        internal AndroidJavaObject(string className, bool shared)
        {
            this.className = className;
            target = StandIn.JavaObject(className, shared);
        }
        internal AndroidJavaObject(object target, string className) { this.target = target; this.className = className; }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => Convert<ReturnType>(Invoke(methodName, args));
        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args);
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Convert<ReturnType>(Invoke(methodName, args));
        public FieldType Get<FieldType>(string fieldName) => Convert<FieldType>(Read(fieldName));
        public FieldType GetStatic<FieldType>(string fieldName) => Convert<FieldType>(Read(fieldName));
        public void Set<FieldType>(string fieldName, FieldType val) => Write(fieldName, val);
        public void SetStatic<FieldType>(string fieldName, FieldType val) => Write(fieldName, val);
        public void Dispose() { }

        object Invoke(string methodName, object[] args)
        {
            args ??= new object[0];
            var m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            if (m == null) throw new AndroidJavaException($"java.lang.NoSuchMethodError: no method {methodName} with {args.Length} arguments in class {className}");
            var ps = m.GetParameters();
            var call = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                call[i] = args[i] is AndroidJavaObject j ? j.target : ArgConvert(args[i], ps[i].ParameterType);
            try { return m.Invoke(m.IsStatic ? null : target, call); }
            catch (TargetInvocationException e) { throw new AndroidJavaException($"{className}.{methodName}: {e.InnerException?.Message}"); }
        }
        static object ArgConvert(object a, Type t) =>
            a == null || t.IsInstanceOfType(a) ? a : System.Convert.ChangeType(a, Nullable.GetUnderlyingType(t) ?? t, System.Globalization.CultureInfo.InvariantCulture);
        object Read(string name)
        {
            var t = target.GetType();
            const BindingFlags f = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            if (t.GetField(name, f) is FieldInfo fi) return fi.GetValue(fi.IsStatic ? null : target);
            if (t.GetProperty(name, f) is PropertyInfo pi) return pi.GetValue(target);
            throw new AndroidJavaException($"java.lang.NoSuchFieldError: no field {name} in class {className}");
        }
        void Write(string name, object value)
        {
            var t = target.GetType();
            const BindingFlags f = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            if (t.GetField(name, f) is FieldInfo fi) fi.SetValue(fi.IsStatic ? null : target, value);
            else if (t.GetProperty(name, f) is PropertyInfo pi) pi.SetValue(target, value);
            else throw new AndroidJavaException($"java.lang.NoSuchFieldError: no field {name} in class {className}");
        }
        static T Convert<T>(object r)
        {
            if (r == null) return default;
            if (r is T t) return t;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(r, r.GetType().FullName);
            return (T)ArgConvert(r, typeof(T));
        }
    }

    /// <summary>One device object per Java class name, shared by every AndroidJavaClass of that name.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
