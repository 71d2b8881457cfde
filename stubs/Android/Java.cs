// Stand-in for the Java types of Mono.Android that 003 calls (Java.Lang.Object, Java.IO.File, Java.Util.Locale, Java.Nio.ByteBuffer).
namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public virtual void Dispose() { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = System.IO.Path.DirectorySeparatorChar.ToString();

        public File(string pathname) { Path = pathname; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        /// <summary>
        /// On failure Directory.CreateDirectory throws here, whereas Java's mkdirs returns false.
        /// </summary>
        public bool Mkdirs()
        {
            if (Exists()) return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly string _name;
        Locale(string name) { _name = name; }

        // The device locale is the process culture (LANG); an empty culture reads as en_US.
        public static Locale Default => new Locale(string.IsNullOrEmpty(System.Globalization.CultureInfo.CurrentCulture.Name)
            ? "en_US" : System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_'));

        public string ToLanguageTag() => _name.Replace('_', '-');
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        readonly byte[] _bytes;
        int _position;
        internal ByteBuffer(byte[] bytes) { _bytes = bytes; }

        public int Remaining() => _bytes.Length - _position;
        public ByteBuffer Get(byte[] dst)
        {
            System.Array.Copy(_bytes, _position, dst, 0, dst.Length);
            _position += dst.Length;
            return this;
        }
    }
}
