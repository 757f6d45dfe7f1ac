// Stand-in for Mono.Android (Xamarin.Android): Android.Runtime — JNIEnv static calls, handed on to
// Java-class stand-ins registered by name (a C# class whose public static methods are the Java methods).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public struct JValue
    {
        internal readonly object value;

        public JValue(int value)
        {
            this.value = value;
        }

        public JValue(long value)
        {
            this.value = value;
        }

        public JValue(Java.Lang.Object value)
        {
            this.value = value;
        }
    }

    public static class JNIEnv
    {
        static readonly Dictionary<string, Type> classes = new Dictionary<string, Type> {
            { "sf2Tools/FluidsynthJNI", typeof(sf2Tools.FluidsynthJNI) }
        };
        // classes and methods handed out, a handle being its index + 1
        static readonly List<object> handles = new List<object>();

        // makes a Java class (JNI name, e.g. "sf2Tools/FluidsynthJNI") be the given stand-in
        public static void RegisterClass(string name, Type standIn)
        {
            lock (handles)
                classes[name] = standIn;
        }

        public static IntPtr FindClass(string name)
        {
            lock (handles) {
                if (!classes.TryGetValue(name, out Type standIn))
                    throw new Java.Lang.Exception("java.lang.NoClassDefFoundError: " + name);
                return handleOf(standIn);
            }
        }

        // the class registered under the type's simple name ("package/Name")
        public static IntPtr FindClass(Type type)
        {
            string name;
            lock (handles)
                name = classes.Keys.FirstOrDefault(n => n.Substring(n.LastIndexOf('/') + 1) == type.Name) ?? type.Name;
            return FindClass(name);
        }

        public static IntPtr GetStaticMethodID(IntPtr jclass, string name, string sig)
        {
            lock (handles) {
                Type standIn = (Type)handles[(int)jclass - 1];
                MethodInfo method = standIn.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == name && signatureOf(m) == sig);
                if (method == null)
                    throw new Java.Lang.Exception("java.lang.NoSuchMethodError: " + name + sig);
                return handleOf(method);
            }
        }

        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            object result = call(jmethod, parms);
            if (result == null)
                return IntPtr.Zero;
            return (result is string s ? new Java.Lang.String(s) : (Java.Lang.Object)result).Handle;
        }

        public static int CallStaticIntMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return (int)call(jmethod, parms);
        }

        public static double CallStaticDoubleMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            return (double)call(jmethod, parms);
        }

        public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms)
        {
            call(jmethod, parms);
        }

        static IntPtr handleOf(object o)
        {
            int index = handles.IndexOf(o);
            if (index < 0) {
                handles.Add(o);
                index = handles.Count - 1;
            }
            return new IntPtr(index + 1);
        }

        static object call(IntPtr jmethod, JValue[] parms)
        {
            MethodInfo method;
            lock (handles)
                method = (MethodInfo)handles[(int)jmethod - 1];
            object[] args = parms.Select(p => p.value is Java.Lang.String s ? s.ToString() : p.value).ToArray();
            try {
                return method.Invoke(null, args);
            } catch (TargetInvocationException e) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // the JNI signature of a stand-in method, e.g. "(Ljava/lang/String;I)I"
        static string signatureOf(MethodInfo method)
        {
            return "(" + string.Concat(method.GetParameters().Select(p => jniType(p.ParameterType))) + ")" + jniType(method.ReturnType);
        }

        static string jniType(Type t)
        {
            if (t == typeof(void)) return "V";
            if (t == typeof(bool)) return "Z";
            if (t == typeof(int)) return "I";
            if (t == typeof(long)) return "J";
            if (t == typeof(double)) return "D";
            if (t == typeof(string)) return "Ljava/lang/String;";
            return "Ljava/lang/Object;";
        }
    }
}
