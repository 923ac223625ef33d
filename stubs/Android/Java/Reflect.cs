// Stand-in for java.lang.Class and java.lang.reflect of Mono.Android: a Java class is the .NET type, and its
// fields are looked up by .NET reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        private static readonly Dictionary<Type, Class> classes = new Dictionary<Type, Class>();

        private Class(Type type) { Type = type; }

        /// <summary>The .NET type the class stands for.</summary>
        internal Type Type { get; }

        public string Name => Type.FullName;
        public string SimpleName => Type.Name;

        /// <summary>The one Class object of a type.</summary>
        public static Class FromType(Type type)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(type, out var c))
                {
                    classes[type] = c = new Class(type);
                }
                return c;
            }
        }

        public bool IsInstance(Object obj) => obj != null && Type.IsInstanceOfType(obj);

        public bool IsAssignableFrom(Class cls) => Type.IsAssignableFrom(cls.Type);

        public Reflect.Field GetDeclaredField(string name)
        {
            var field = Type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            return field == null ? throw new NoSuchFieldException(name) : new Reflect.Field(field);
        }

        public override string ToString() => (Type.IsInterface ? "interface " : "class ") + Name;
    }

    public class IllegalAccessException : ReflectiveOperationException
    {
        public IllegalAccessException(string message) : base(message) { }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        private readonly FieldInfo info;

        internal Field(FieldInfo info) { this.info = info; }

        public string Name => info.Name;

        /// <summary>Whether access checks are off; a private field can be read and written only then.</summary>
        public bool Accessible { get; set; }

        public Java.Lang.Object Get(Java.Lang.Object obj)
        {
            Check();
            return (Java.Lang.Object)info.GetValue(obj);
        }

        public void Set(Java.Lang.Object obj, Java.Lang.Object value)
        {
            Check();
            info.SetValue(obj, value);
        }

        private void Check()
        {
            if (!info.IsPublic && !Accessible)
            {
                throw new IllegalAccessException("Field " + info.Name + " is not accessible");
            }
        }
    }
}
