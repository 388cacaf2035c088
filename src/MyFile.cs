using System;
using System.IO;
using System.Text;

namespace Telbetec.Utils
{
    /// <summary>
    /// Creates the readers and writers of the program's config file, FlexyMiniRegister.cfg beside
    /// the executable.
    /// </summary>
    internal static class MyFile
    {
        private const string cfgFileName = "FlexyMiniRegister.cfg";

        internal static string CfgFilePath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cfgFileName);
            }
        }

        internal static ReadDiskTextFile NewTextCfgFile()
        {
            return new ReadDiskTextFile(CfgFilePath);
        }

        internal static WriteDiskTextFile NewSaveCfgFile()
        {
            return new WriteDiskTextFile(CfgFilePath);
        }
    }

    /// <summary>
    /// Reads a UTF-8 text file line by line. OpenFile(null) opens the file given at creation.
    /// </summary>
    internal sealed class ReadDiskTextFile : IDisposable
    {
        private readonly string defaultFileName;
        private StreamReader reader;

        internal ReadDiskTextFile(string fileName)
        {
            defaultFileName = fileName;
        }

        /// <summary>
        /// Returns false when the file does not exist.
        /// </summary>
        internal bool OpenFile(string fileName)
        {
            fileName = fileName ?? defaultFileName;
            if (!File.Exists(fileName))
            {
                return false;
            }
            reader = new StreamReader(fileName, Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// Returns false at the end of the file.
        /// </summary>
        internal bool ReadLine(out string line)
        {
            line = reader.ReadLine();
            return line != null;
        }

        public void Dispose()
        {
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }
    }

    /// <summary>
    /// Writes a UTF-8 text file of key=value lines. OpenFile(null) creates the file given at
    /// creation, replacing an older one.
    /// </summary>
    internal sealed class WriteDiskTextFile : IDisposable
    {
        private readonly string defaultFileName;
        private StreamWriter writer;

        internal WriteDiskTextFile(string fileName)
        {
            defaultFileName = fileName;
        }

        internal bool OpenFile(string fileName)
        {
            writer = new StreamWriter(fileName ?? defaultFileName, false, new UTF8Encoding(false));
            return true;
        }

        internal void WriteToLine(string key, string value)
        {
            writer.WriteLine(key + value);
        }

        internal void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
        }
    }
}
