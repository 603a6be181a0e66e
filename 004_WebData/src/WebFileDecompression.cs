/*
 * Defines how a downloaded file is turned into its final form, with one subclass per compression
 * kind chosen by the Create factories. Each subclass fixes a StreamingType that tells
 * WebFileClient which member to call: StreamToStream wraps the live response stream, FileToStream
 * reads the saved file back as a decompressed stream, and Unsupported extracts the saved file with
 * Decompress. The members that do not fit a subclass's mode throw, so the mode and the member
 * called have to agree. Output for the streaming modes goes to WritingStream, which creates the
 * target file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Reflection;

namespace WebData
{
    public abstract class WebFileDecompression
    {
        public enum StreamingType { Unsupported = 0, StreamToStream, FileToStream };
        public enum CompressionType { Null = 0, TarZ, GZip, Zip };

        /// <summary>
        /// Fixed at construction by the subclass; there is no setter.
        /// </summary>
        private StreamingType streamingMode;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WebFileDecompression(StreamingType streamingMode)
        {
            this.streamingMode = streamingMode;
        }
        /// <summary>
        /// Builds the target path from folder and file name; Zip and any other type give null here,
        /// and Zip is built only by the overload below.
        /// </summary>
        public static WebFileDecompression Create(CompressionType type, string targetFolder, string fileName)
        {
            string targetFileName = Path.Combine(targetFolder, fileName);
            switch (type)
            {
                case CompressionType.Null:
                    return new WebFileNullDecompression(targetFileName);

                case CompressionType.TarZ:
                    return new WebFileTarZDecompression(targetFileName);

                case CompressionType.GZip:
                    return new WebFileGZipDecompression(targetFileName);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Only Zip is made here, targeting a whole folder; every other type gives null.
        /// </summary>
        public static WebFileDecompression Create(CompressionType type, string targetFolder)
        {
            switch (type)
            {
                case CompressionType.Zip:
                    return new WebFileZipDecompression(targetFolder);

                default:
                    return null;
            }
        }

        public StreamingType StreamingMode
        {
            get
            {
                return streamingMode;
            }
        }

        public abstract Stream WritingStream { get; }
        public abstract Stream GetDecompressedStream(Stream inputStream);
        public abstract Stream GetDecompressedStream(string inputFileName);
        public abstract bool Decompress(string inputFileName);
    }

    /// <summary>
    /// Summary description for WebFileSimpleDecompression.
    /// </summary>
    public abstract class WebFileSimpleDecompression : WebFileDecompression
    {
        private string targetFileName;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WebFileSimpleDecompression(StreamingType streamingMode, string targetFileName)
            : base(streamingMode)
        {
            this.targetFileName = targetFileName;
        }

        /// <summary>
        /// Each read opens the target with FileMode.Create, truncating any existing file and
        /// returning a new stream the caller must close, so it should be read once per output.
        /// </summary>
        public override Stream WritingStream
        {
            get
            {
                return File.Open(TargetFileName, FileMode.Create);
            }
        }

        public string TargetFileName
        {
            get
            {
                return targetFileName;
            }
        }
    }

    public class WebFileNullDecompression : WebFileSimpleDecompression
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WebFileNullDecompression(string targetFileName)
            : base(StreamingType.StreamToStream, targetFileName)
        {
        }

        /// <summary>
        /// Pass-through: the response bytes are written unchanged.
        /// </summary>
        public override Stream GetDecompressedStream(Stream inputStream)
        {
            return inputStream;
        }

        public override Stream GetDecompressedStream(string inputFileName)
        {
            return File.Open(inputFileName, FileMode.Open);
        }

        public override bool Decompress(string inputFileName)
        {
            throw new Exception("The method or operation is not implemented. Please, use streaming modes.");
        }
    }

    public class WebFileTarZDecompression : WebFileSimpleDecompression
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WebFileTarZDecompression(string targetFileName)
            : base(StreamingType.FileToStream, targetFileName)
        {
        }

        public override Stream GetDecompressedStream(Stream inputStream)
        {
            throw new Exception("The method or operation is not implemented. Please, use file to stream mode.");
        }

        /// <summary>
        /// Runs gzip.exe from the folder of the executing assembly with -d -c, which writes the
        /// decompressed data to standard output, and returns that redirected output; the quotes
        /// keep a path with spaces as one argument.
        /// </summary>
        public override Stream GetDecompressedStream(string inputFileName)
        {
            String path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "gzip.exe");

            ProcessStartInfo processStartInfo = new ProcessStartInfo(path, String.Format("-d -c \"{0}\"", inputFileName));
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardInput = false;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = false;
            processStartInfo.CreateNoWindow = true;

            Process process = new Process();
            process.StartInfo = processStartInfo;
            // Null when Start reports that no new process was started; the process is not waited
            // on, and the caller reads its output until end of stream.
            return (!process.Start() ? null : process.StandardOutput.BaseStream);
        }

        public override bool Decompress(string inputFileName)
        {
            throw new Exception("The method or operation is not implemented. Please, use file to stream mode.");
        }
    }

    public class WebFileGZipDecompression : WebFileSimpleDecompression
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WebFileGZipDecompression(string targetFileName)
            : base(StreamingType.StreamToStream, targetFileName)
        {
        }

        public override Stream GetDecompressedStream(Stream inputStream)
        {
            // Wraps the response so bytes are inflated as they are read.
            return new GZipStream(inputStream, CompressionMode.Decompress);
        }

        public override Stream GetDecompressedStream(string inputFileName)
        {
            throw new Exception("The method or operation is not implemented. Please, use stream to stream mode.");
        }

        public override bool Decompress(string inputFileName)
        {
            throw new Exception("The method or operation is not implemented. Please, use stream to stream mode.");
        }
    }

    public class WebFileZipDecompression : WebFileSimpleDecompression
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WebFileZipDecompression(string targetFolder)
            : base(StreamingType.Unsupported, targetFolder)
        {
        }

        public override Stream GetDecompressedStream(Stream inputStream)
        {
            throw new Exception("The method or operation is not implemented. Please, use Decompress method.");
        }

        public override Stream GetDecompressedStream(string inputFileName)
        {
            throw new Exception("The method or operation is not implemented. Please, use Decompress method.");
        }

        /// <summary>
        /// Extracts every entry under the folder, skipping those that resolve outside it; any
        /// exception returns false, and files already extracted stay in place.
        /// </summary>
        public override bool Decompress(string inputFileName)
        {
            try
            {
                String outputDir = TargetFileName;
                using (ZipArchive archive = ZipFile.OpenRead(inputFileName))
                {
                    foreach (var entry in archive.Entries)
                    {
                        String entryPath = Path.Combine(outputDir, entry.FullName);
                        if (!IsInsideFolder(outputDir, entryPath))
                        {
                            continue;
                        }
                        // Files that already exist are left unchanged rather than overwritten. The
                        // entry's folders are created first, and a folder entry has no file.
                        if (!File.Exists(entryPath))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                            if (entry.Name != "")
                                entry.ExtractToFile(entryPath);
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves both paths to full form and checks the prefix; the trailing separator stops a
        /// folder such as C:\out from accepting C:\outer\a, and an entry such as ..\a.txt under
        /// C:\out resolves to C:\a.txt and is rejected. An empty folder means the current
        /// directory, and case is ignored.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
