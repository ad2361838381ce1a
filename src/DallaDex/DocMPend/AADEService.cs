/*
 * Drives an external signing service by launching batch scripts from the DocMPend folder next to
 * the assembly. Each script runs through cmd.exe with the RunAs verb, so it asks for elevation.
 * Register, start and stop each build one command line: the script path, the DocMPend.exe path and
 * the caller's values. Values that go onto the line unquoted are first checked against cmd's
 * special characters. Processes are started without waiting, so a failing script is never reported
 * back to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Core;
using System.Diagnostics;

namespace DallaDex.DocMPend
{
    public class AADEService
    {
        /// <summary>
        /// The cmd switch /k runs the command that follows and then leaves the console window open.
        /// </summary>
        private static readonly String _closeCMD = " /k ";
        /// <summary>
        /// Characters cmd treats as quoting, command chaining, piping, redirection or escaping; a
        /// value containing any of them is rejected before it is placed on the command line.
        /// </summary>
        private static readonly char[] _unsafeArgumentChars = { '"', '&', '|', '<', '>', '^' };
        /// <summary>
        /// All four paths are fixed when the object is constructed, from the assembly's directory.
        /// </summary>
        private string DocMPendPath = ConfigurationConstants.AssemblyDirectory() + "\\DocMPend\\DocMPend.exe";
        private string SrvRegisterPath = ConfigurationConstants.AssemblyDirectory() + "\\DocMPend\\srvregister.bat";
        private string SrvStartPath = ConfigurationConstants.AssemblyDirectory() + "\\DocMPend\\srvstart.bat";
        private string SrvStopPath = ConfigurationConstants.AssemblyDirectory() + "\\DocMPend\\srvstop.bat";

        public void RegisterToService(string serial, string registrationKey)
        {
            if (String.IsNullOrEmpty(serial) || String.IsNullOrEmpty(registrationKey))
            {
                throw new Exception(Dictionary.Get("missing_argument"));
            }
            EnsureSafeArgument(serial);
            EnsureSafeArgument(registrationKey);
            // The whole command is wrapped in an extra outer pair of quotes, so cmd removes that
            // outer pair and keeps the quoted script and executable paths intact.
            RunExecutableCommand(_closeCMD + "\" \"" + SrvRegisterPath + "\" \"" + DocMPendPath + "\" " + serial + " " + registrationKey + "\"");
        }

        public void StartService(string workfolder, string url, string port, string password, string serial)
        {
            // Always passed as the first argument after the executable path.
            string testMode = "1";
            if (String.IsNullOrEmpty(workfolder) || String.IsNullOrEmpty(url) || String.IsNullOrEmpty(port) || String.IsNullOrEmpty(password) || String.IsNullOrEmpty(serial))
            {
                throw new Exception(Dictionary.Get("missing_argument"));
            }
            if (!Directory.Exists(workfolder))
            {
                throw new Exception(Dictionary.Get("non_existent_workspace"));
            }
            // The work folder is placed inside quotes, so only a quote character is rejected for
            // it. The other values go unquoted and are checked against the full character list.
            if (workfolder.IndexOf('"') >= 0)
            {
                throw new ArgumentException("Invalid character in argument");
            }
            EnsureSafeArgument(url);
            EnsureSafeArgument(port);
            EnsureSafeArgument(password);
            EnsureSafeArgument(serial);
            // Joined with single spaces, so a value that contains a space reaches the script as
            // two separate arguments.
            string stackcontrolArgs = url + " " + port + " " + password + " " + serial;
            RunExecutableCommand(_closeCMD + "\" \"" + SrvStartPath + "\" \"" + DocMPendPath + "\" " + testMode + " \"" + workfolder + "\" " + stackcontrolArgs +" \"");
        }

        public void StopService()
        {
            RunExecutableCommand(_closeCMD + "\" \"" + SrvStopPath + "\" \"" + DocMPendPath + "\" \"");            
        }

        private static void EnsureSafeArgument(string value)
        {
            if (value.IndexOfAny(_unsafeArgumentChars) >= 0)
            {
                throw new ArgumentException("Invalid character in argument");
            }
        }

        private void RunExecutableCommand(String command)
        {
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = "cmd.exe";
                    process.StartInfo.Verb = "RunAs";
                    // the RunAs verb (elevation) is carried out only by the Windows shell
                    process.StartInfo.UseShellExecute = Environment.OSVersion.Platform == PlatformID.Win32NT;
                    process.StartInfo.Arguments = command;
                    // Start returns immediately. Disposing the Process only releases the handle
                    // and leaves cmd running, so no exit code is ever checked.
                    process.Start();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
