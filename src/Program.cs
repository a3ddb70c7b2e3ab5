/*
 * Removes the native images of the tool's executable and graphics DLL, reinstalls the executable's
 * image unless the first argument is "-u", and then displays the cached images for four assembly
 * names. Each step starts ngen from the current runtime's directory. Its output lines stream into
 * one shared collection and into the log. The log file is deleted once at startup and then
 * appended to for every message.
 */
namespace NGenBeam
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Diagnostics;
    using System.Collections.Specialized;

    class Program
    {
        /// <summary>
        /// Shared buffer: RunNGen clears it, the output handler fills it, and RunNGen returns this
        /// same instance, so Main's assignments always point at one object.
        /// </summary>
        private static StringCollection outputLines = new StringCollection();
        private enum NGenCommand
        {
            Undefined        = 0,
            Install          = 1,
            Uninstall        = 2,
            Update           = 3,
            ExecuteQueuedItems = 4,
            Display          = 5
        }
        private const string LOG_FILE = "NGenBeam.log";
        static void Main(string[] args)
        {
            LogClear();
            Log(String.Format("NGenBeam - {0} @ {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString()));
            outputLines = RunNGen(NGenCommand.Uninstall, "ESBeamTool3.exe");
            outputLines = RunNGen(NGenCommand.Uninstall, "ESGraphics3.dll");
            // The comparison ignores case, so "-U" also skips the install, while any other first
            // argument still installs.
            if ((args.Length == 0) || !args[0].ToLower().Equals("-u"))
            {
                outputLines = RunNGen(NGenCommand.Install, "ESBeamTool3.exe");
            }
            outputLines = RunNGen(NGenCommand.Display, "ESBeamTool3");
            outputLines = RunNGen(NGenCommand.Display, "ESGraphics3");
            outputLines = RunNGen(NGenCommand.Display, "iccControls");
            outputLines = RunNGen(NGenCommand.Display, "iccLibrary");
        }

        private static StringCollection RunNGen(NGenCommand command, string arguments)
        {
            outputLines.Clear();
            Log(String.Format("\r\n>> {0} {1}\n", command.ToString(), arguments));
            // Returns early with a message in the buffer and never starts ngen.
            if (command == NGenCommand.Undefined)
            {
                outputLines.Add("Please provide a valid NGenCommand");
                return outputLines;
            }
            Process ngenProcess = new Process();

            ngenProcess.StartInfo.FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "ngen");
            // A blank argument passes only the verb, such as "Display". Otherwise the verb comes
            // first, as in "Uninstall ESGraphics3.dll".
            if (arguments == null || arguments.Trim().Length == 0)
            {
                ngenProcess.StartInfo.Arguments = command.ToString();
            }
            else
            {
                ngenProcess.StartInfo.Arguments = String.Format("{0} {1}", command.ToString(), arguments);
            }
            ngenProcess.StartInfo.RedirectStandardOutput = true;
            ngenProcess.StartInfo.UseShellExecute = false;
            ngenProcess.StartInfo.CreateNoWindow = true;

            // The handler must be attached before BeginOutputReadLine starts raising events.
            ngenProcess.OutputDataReceived += new DataReceivedEventHandler(ngenProcess_OutputDataReceived);
            // Start process 
            if (ngenProcess.Start())
            {
                ngenProcess.BeginOutputReadLine();
                // The parameterless WaitForExit also waits for redirected output to reach its end,
                // so the buffer is complete when it is returned.
                ngenProcess.WaitForExit();
            }
            ngenProcess.Dispose();
            return outputLines;
        }

        static void ngenProcess_OutputDataReceived(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Skips empty lines and the null Data that signals the end of the stream.
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                outputLines.Add(outLine.Data);
                Log(outLine.Data);
            }
        }

        private static void LogClear()
        {
            try
            {
                // Any error is swallowed, so a missing or locked log never stops the run.
                File.Delete(LOG_FILE);
            }
            catch { }
        }

        private static void Log(string Message)
        {
            // Reopens the file in append mode for each message, so every line is flushed to disk
            // immediately.
            StreamWriter sw = new StreamWriter(LOG_FILE, true);
            sw.WriteLine(Message);
            sw.Flush();
            sw.Close();
            Console.WriteLine(Message);
        }
    }
}
