// Stand-in for Mono.Android's Java.IO binding (not the real thing): files, readers and streams on real files.
using System;
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        private readonly string mPath;

        public File(string path)
        {
            mPath = path.Length > 1 ? path.TrimEnd('/') : path;
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.mPath, child))
        {
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(mPath); }
        }

        public string AbsolutePath
        {
            // GetFullPath resolves "." and ".." segments, while Java's getAbsolutePath keeps them;
            // only getCanonicalPath resolves them there.
            get { return System.IO.Path.GetFullPath(mPath); }
        }

        public bool IsDirectory
        {
            get { return Directory.Exists(mPath); }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(mPath) || Directory.Exists(mPath);
        }

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            Directory.CreateDirectory(mPath);
            return true;
        }

        /// <summary>The entries of this directory, or null when it is not one.</summary>
        public File[] ListFiles()
        {
            if (!Directory.Exists(mPath))
            {
                return null;
            }
            // Entries are sorted by ordinal path here. Java's listFiles gives no order guarantee.
            return Directory.GetFileSystemEntries(mPath).OrderBy(p => p, StringComparer.Ordinal).Select(p => new File(p)).ToArray();
        }

        public override string ToString()
        {
            return mPath;
        }
    }

    public abstract class Reader : Java.Lang.Object
    {
        internal abstract TextReader Text { get; }

        public virtual void Close()
        {
            Text.Dispose();
        }
    }

    public class FileReader : Reader
    {
        private readonly StreamReader mReader;

        public FileReader(File file)
        {
            if (!System.IO.File.Exists(file.ToString()))
            {
                throw new FileNotFoundException(file + " (No such file or directory)");
            }
            mReader = new StreamReader(file.ToString());
        }

        internal override TextReader Text
        {
            get { return mReader; }
        }
    }

    public class BufferedReader : Reader
    {
        private readonly Reader mIn;

        public BufferedReader(Reader reader)
        {
            mIn = reader;
        }

        internal override TextReader Text
        {
            get { return mIn.Text; }
        }

        public string ReadLine()
        {
            return mIn.Text.ReadLine();
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream mStream;

        public FileOutputStream(File file, bool append)
        {
            try
            {
                mStream = new FileStream(file.ToString(), append ? FileMode.Append : FileMode.Create, FileAccess.Write);
            }
            catch (System.IO.IOException e)
            {
                throw new FileNotFoundException(file + " (" + e.Message + ")");
            }
        }

        public void Write(byte[] buffer)
        {
            mStream.Write(buffer, 0, buffer.Length);
        }

        public void Flush()
        {
            mStream.Flush();
        }

        public void Close()
        {
            mStream.Dispose();
        }
    }
}
