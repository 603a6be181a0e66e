/*
 * Runs rnx2crx.exe from the assembly's folder on the input file and copies its standard output
 * into the output file. Callers set both paths, call CompressAsync once, then poll GetCompletCode
 * until it returns zero or more. The process, the read buffer and the writer are shared between
 * those calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace GNSS
{
    /// <summary>
    /// Hatanaka compression and decompression of rinex 2.11 observation files
    /// </summary>
    public class Hatanaka
    {
        /// <summary>
        /// Private Members
        /// </summary>
        private String myInputFile;

        private string myOutputFile;

        private Process myProcess;
        /// <summary>
        /// Each GetCompletCode call moves at most 4096 characters from the process output to the
        /// file.
        /// </summary>
        private char[] myBuffer;
        private StreamWriter myWriter;

        public Hatanaka()
        {
            this.myInputFile = String.Empty;
            this.myOutputFile = String.Empty;
            this.myProcess = new Process();
            this.myBuffer = new char[4096];   
        }

        public void SetInputFile(String inputFile)
        {
            this.myInputFile = inputFile;
        }
        public void SetOutputFile(String outputFile)
        {
            this.myOutputFile = outputFile;
        }

        public void CompressAsync()
        {
            String program = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
            @"rnx2crx.exe");

            StringBuilder sb = new StringBuilder();
            // The input path is quoted so that a path containing spaces reaches the program as one
            // argument.
            sb.AppendFormat("\"{0}\"",myInputFile);
            sb.Append(" -");
            sb.Append(" -f");

            ProcessStartInfo info = new ProcessStartInfo(program, sb.ToString());
            info.UseShellExecute = false;
            info.RedirectStandardInput = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = false;
            info.CreateNoWindow = true;
            

            // The output file is created once the process has started. It stays open until
            // GetCompletCode sees the end of the output.
            myProcess.StartInfo = info;
            myProcess.Start();
            myWriter = File.CreateText(myOutputFile);

        }

        /// <summary>
        /// Returns the completion code
        /// -1 = not complete yet
        /// >= 0  complete
        /// </summary>
        public int GetCompletCode()
        {
            StreamReader sr = myProcess.StandardOutput;
            // Read blocks until some output is available or the stream ends. At the end it returns
            // 0, and the Write below then writes nothing.
            int numberOfRead = sr.Read(this.myBuffer, 0, this.myBuffer.Length);
            myWriter.Write(this.myBuffer, 0, numberOfRead);

            // Exit alone is not enough, because output may still be buffered after the process
            // ends. The file is closed only once the stream is also drained, so the tail of the
            // output is not lost.
            if (myProcess.HasExited)
            {
                if (sr.EndOfStream)
                {
                    myWriter.Close();
                    return myProcess.ExitCode;
                }
            }
            return -1;
        }
    }
}
