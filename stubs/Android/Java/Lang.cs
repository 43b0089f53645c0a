// Stand-in for Mono.Android's Java.Lang binding (not the real thing): the base object, exceptions, boxed
// values, threads and reflection the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Java.Lang
{
    public class Object
    {
        public Class Class
        {
            get { return new Class(GetType()); }
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public void PrintStackTrace()
        {
            Console.Error.WriteLine(this);
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class InterruptedException : Exception
    {
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }

    public class Boolean : Object
    {
        private readonly bool mValue;

        public Boolean(bool value)
        {
            mValue = value;
        }

        public bool BooleanValue()
        {
            return mValue;
        }
    }

    /// <summary>A Java class: the .NET type of the object.</summary>
    public class Class : Object
    {
        private readonly Type mType;

        public Class(Type type)
        {
            mType = type;
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var method = mType.GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                                                                  && m.GetParameters().Length == parameterTypes.Length);
            if (method == null)
            {
                throw new NoSuchMethodException(mType.Name + "." + name);
            }
            return new Reflect.Method(method);
        }
    }

    public static class JavaSystem
    {
        public static void Exit(int status)
        {
            Android.Sim.Phone.Exit("JavaSystem.Exit(" + status + ")");
        }
    }

    /// <summary>A Java thread: here the .NET thread that asks.</summary>
    public class Thread : Object
    {
        private readonly System.Threading.Thread mThread;

        private Thread(System.Threading.Thread thread)
        {
            mThread = thread;
        }

        public static Thread CurrentThread()
        {
            // Each call builds a new wrapper, and Equals is not overridden, so two calls never
            // compare equal. Java's currentThread returns the same Thread object each time.
            return new Thread(System.Threading.Thread.CurrentThread);
        }

        /// <summary>The threads the stand-in can see: the calling one.</summary>
        public static IDictionary<Thread, StackTraceElement[]> AllStackTraces
        {
            get { return new Dictionary<Thread, StackTraceElement[]> { { CurrentThread(), new StackTraceElement[0] } }; }
        }

        public State GetState()
        {
            return mThread.IsAlive ? State.Runnable : State.Terminated;
        }

        public sealed class State : Object
        {
            public static readonly State Runnable = new State();
            public static readonly State Terminated = new State();
        }
    }

    public class StackTraceElement : Object
    {
    }
}

namespace Java.Lang.Reflect
{
    public class Method : Java.Lang.Object
    {
        private readonly System.Reflection.MethodInfo mMethod;

        internal Method(System.Reflection.MethodInfo method)
        {
            mMethod = method;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            object result = mMethod.Invoke(receiver, args);
            // Results other than bool that are not Java.Lang.Object come back as null. Java would
            // box such values.
            return result is bool b ? new Java.Lang.Boolean(b) : result as Java.Lang.Object;
        }
    }
}
