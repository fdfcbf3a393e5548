// Stand-in for the Java bridge of Xamarin.Android (Java.Lang, Java.IO, Java.Interop, Android.Runtime):
// plain .NET objects, no JNI. See shared/standin.md.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object
    {
        // Lets an array of Java objects be passed where one Java object is expected, as the binding does.
        public static implicit operator Object(Object[] value) => new Android.Runtime.JavaArray(value);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";
        private readonly string _path;

        public File(string path) => _path = path;

        public bool Exists() => System.IO.File.Exists(_path) || System.IO.Directory.Exists(_path);

        public bool Mkdirs() => !Exists() && System.IO.Directory.CreateDirectory(_path).Exists;

        public override string ToString() => _path;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    // A Java array handed over as one Java object.
    public sealed class JavaArray : Java.Lang.Object
    {
        public JavaArray(Java.Lang.Object[] items) => Items = items;

        public IReadOnlyList<Java.Lang.Object> Items { get; }
    }
}
