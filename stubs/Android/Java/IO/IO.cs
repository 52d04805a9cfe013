// Stand-in of Java.IO for the Android host stand-in: files are plain files of this machine (the
// app's storage folders live under Host.DataDir), streams read and write them.
using System;
using System.IO;

namespace Java.IO
{
    /// <summary>
    /// Maps Java file classes onto System.IO: File holds a path and checks or creates it through
    /// File and Directory, and the streams wrap a FileStream, turning open failures into
    /// FileNotFoundException.
    /// </summary>
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// A null path throws ArgumentNullException here, where Java throws NullPointerException.
        /// </summary>
        public File(string pathname) { Path = pathname ?? throw new ArgumentNullException(nameof(pathname)); }
        public File(File parent, string child) : this(parent == null ? child : System.IO.Path.Combine(parent.Path, child)) { }

        public string Path { get; }
        /// <summary>
        /// Path.GetFullPath also resolves . and .. segments, which Java's getAbsolutePath keeps.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool Mkdirs()
        {
            if (Exists()) return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        /// <summary>Creates a new empty file named prefix + a random number + suffix (".tmp" when null).</summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            if (prefix == null || prefix.Length < 3) throw new Java.Lang.IllegalArgumentException("Prefix string too short");
            var folder = directory?.Path ?? System.IO.Path.GetTempPath();
            while (true)
            {
                var path = System.IO.Path.Combine(folder, prefix + Random.Shared.NextInt64(0, long.MaxValue) + (suffix ?? ".tmp"));
                try
                {
                    using (new FileStream(path, FileMode.CreateNew)) { }
                    return new File(path);
                }
                catch (System.IO.IOException) when (System.IO.File.Exists(path)) { }
                catch (Exception e) when (e is DirectoryNotFoundException || e is UnauthorizedAccessException) { throw new Java.IO.IOException(e.Message); }
            }
        }

        public override string ToString() => Path;
    }

    /// <summary>An open file, named by its path.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { Path = path; }
        internal string Path { get; }
    }

    public class FileInputStream : Java.Lang.Object
    {
        readonly FileStream stream;
        public FileInputStream(File file) { stream = Open(file.Path, FileMode.Open, FileAccess.Read); }

        /// <summary>The number of bytes read, or -1 at the end of the file.</summary>
        public int Read(byte[] b, int off, int len)
        {
            if (len == 0) return 0;
            int count = stream.Read(b, off, len);
            return count == 0 ? -1 : count;
        }

        public void Close() => stream.Dispose();

        internal static FileStream Open(string path, FileMode mode, FileAccess access)
        {
            try { return new FileStream(path, mode, access); }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) { throw new FileNotFoundException(path + ": " + e.Message); }
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream stream;
        public FileOutputStream(File file) { stream = FileInputStream.Open(file.Path, FileMode.Create, FileAccess.Write); }
        public void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);
        public void Close() => stream.Dispose();
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    /// <summary>What the host throws when a file cannot be opened.</summary>
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class UnsupportedEncodingException : IOException
    {
        public UnsupportedEncodingException() { }
    }
}
