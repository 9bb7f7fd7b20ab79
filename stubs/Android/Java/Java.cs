// A stand-in of the Android host: the Java.* types of the Xamarin bindings that 002 calls.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Empty here, so nothing is released; in the Xamarin bindings Dispose frees the reference
        /// to the Java peer.
        /// </summary>
        public void Dispose() { }

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator string(Object value) => value?.ToString();
    }

    public interface ICharSequence { }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is String s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public sealed class Integer : Object
    {
        readonly int _value;
        public Integer(int value) { _value = value; }
        public override bool Equals(object obj) => obj is Integer i && i._value == _value;
        public override int GetHashCode() => _value;
        public override string ToString() => _value.ToString();
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = pathname; }

        public static string Separator => "/";
        public string Path { get; }
        /// <summary>
        /// GetFullPath also folds "." and ".." segments; Java's getAbsolutePath keeps them and only
        /// prefixes the working directory.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            // CreateDirectory throws when the folder cannot be made, where Java's mkdirs returns
            // false.
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(Path))
                    System.IO.File.Delete(Path);
                else if (Directory.Exists(Path))
                    Directory.Delete(Path);
                else
                    return false;
                return true;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        public bool RenameTo(File dest)
        {
            try
            {
                System.IO.File.Move(Path, dest.Path, true);
                return true;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public override string ToString() => Path;
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        internal byte[] Bytes;

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer { Bytes = new byte[capacity] };
    }
}

namespace Java.Util
{
    // 002 imports this namespace and uses none of its types.
    static class NamespacePlaceholder { }
}
