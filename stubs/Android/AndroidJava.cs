// Stand-in for Unity's Android Java bridge (AndroidJavaClass, AndroidJavaObject): binds Java class names to plain C# classes by reflection, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>Thrown where the real bridge reports a Java exception (missing class or method).</summary>
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>A Java object; here a wrapped C# object whose public methods are called by name.</summary>
    public class AndroidJavaObject
    {
        internal readonly object m_target;
        internal readonly Type m_type;

        internal AndroidJavaObject(object target, Type type)
        {
            m_target = target;
            m_type = type;
        }

        /// <summary>Calls an instance method that returns nothing.</summary>
        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        /// <summary>Calls an instance method and returns its result as T.</summary>
        public T Call<T>(string methodName, params object[] args)
        {
            return Wrap<T>(Invoke(methodName, args));
        }

        object Invoke(string methodName, object[] args)
        {
            if (args == null)
            {
                args = new object[0];
            }
            BindingFlags flags = BindingFlags.Public | (m_target == null ? BindingFlags.Static : BindingFlags.Instance);
            foreach (MethodInfo method in m_type.GetMethods(flags))
            {
                if (method.Name != methodName)
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != args.Length)
                {
                    continue;
                }
                object[] converted = new object[args.Length];
                bool fits = true;
                for (int i = 0; i < args.Length && fits; i++)
                {
                    // A value passes when Convert.ChangeType can turn it into the parameter type,
                    // so an int can reach a float parameter; Unity instead builds the Java
                    // signature from the arguments' own C# types.
                    fits = TryConvert(args[i], parameters[i].ParameterType, out converted[i]);
                }
                if (fits)
                {
                    try
                    {
                        return method.Invoke(m_target, converted);
                    }
                    catch (TargetInvocationException e)
                    {
                        // The called method's own exception reaches the caller unwrapped, whereas
                        // Unity raises an exception thrown on the Java side as an
                        // AndroidJavaException.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + methodName + " with "
                + args.Length + " arguments in " + m_type.FullName);
        }

        static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null)
            {
                return !type.IsValueType;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            try
            {
                result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static T Wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return value == null ? default(T) : (T)(object)new AndroidJavaObject(value, value.GetType());
            }
            if (value == null)
            {
                return default(T);
            }
            if (value is T same)
            {
                return same;
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A Java class, looked up by its Java name among the registered C# stand-ins.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>
        /// Only the names listed here resolve; Unity can load any class the app contains.
        /// </summary>
        static readonly Dictionary<string, Type> s_classes = new Dictionary<string, Type>
        {
            { "com.miralia.BowlingGame.MiraLiaActivity", typeof(com.miralia.BowlingGame.MiraLiaActivity) },
        };

        public AndroidJavaClass(string className) : base(null, Find(className))
        {
        }

        static Type Find(string className)
        {
            Type type;
            if (className == null || !s_classes.TryGetValue(className, out type))
            {
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
            return type;
        }

        /// <summary>Reads a static field of the class.</summary>
        public T GetStatic<T>(string fieldName)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static;
            FieldInfo field = m_type.GetField(fieldName, flags);
            if (field != null)
            {
                return Wrap<T>(field.GetValue(null));
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field " + fieldName + " in " + m_type.FullName);
        }
    }
}
