/*
 * Tests AADEService's register, start and stop calls by pointing CMD_EXE_LOG at a file in the test
 * folder and reading back the command lines written there, one line per launch, in call order. A
 * second test checks that bad arguments throw before anything writes to that log.
 */
using System.Text.RegularExpressions;
using DallaDex.DocMPend;
using Xunit;

namespace BrameVex.Tests
{
    // Upload Register, Upload Activate, Upload Delete, through the cmd.exe stand-in, which logs each command.
    public class AADEServiceTests : JobTest
    {
        private readonly string _log;
        private readonly AADEService _service = new AADEService();

        public AADEServiceTests()
        {
            _log = Folder + "cmd.log";
            Environment.SetEnvironmentVariable("CMD_EXE_LOG", _log);
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about ten seconds, until the log has at least count
        /// lines, then returns the count-th line (1-based), so launches must be checked in the
        /// order they were made.
        /// </summary>
        private string LastLaunch(int count)
        {
            for (var tries = 0; tries < 100 && (!File.Exists(_log) || File.ReadAllLines(_log).Length < count); tries++)
                Thread.Sleep(100);
            return File.ReadAllLines(_log)[count - 1];
        }

        [Fact]
        public void UploadButtons_LaunchTheServiceScripts()
        {
            // The separators are kept mixed as written; the start assertion expects this folder
            // without its trailing backslash, followed by further arguments.
            var workfolder = Folder + "device/" + "\\signatures\\";
            Directory.CreateDirectory(workfolder);

            _service.RegisterToService("DEV00000042", "UPKEY");
            Assert.Matches(@"srvregister\.bat .*DocMPend\.exe DEV00000042 UPKEY", LastLaunch(1));

            _service.StartService(workfolder, "upload.example", "8080", "secret", "DEV00000042");
            Assert.Matches(@"srvstart\.bat .*DocMPend\.exe 1 " + Regex.Escape(Folder + "device/\\signatures") + @".* upload\.example 8080 secret DEV00000042", LastLaunch(2));

            _service.StopService();
            Assert.Matches(@"srvstop\.bat .*DocMPend\.exe", LastLaunch(3));
        }

        [Fact]
        public void UploadArguments_AreCheckedBeforeAnythingIsLaunched()
        {
            var missing = Assert.Throws<Exception>(() => _service.RegisterToService("DEV00000042", ""));
            Assert.Equal(Said("missing_argument"), missing.Message);
            var noWorkspace = Assert.Throws<Exception>(() => _service.StartService(Folder + "missing/", "upload.example", "8080", "secret", "DEV00000042"));
            Assert.Equal(Said("non_existent_workspace"), noWorkspace.Message);
            foreach (var unsafeCharacter in new[] { "\"", "&", "|", "<", ">", "^" })
                Assert.Throws<ArgumentException>(() => _service.RegisterToService("DEV00000042", "UPKEY" + unsafeCharacter));

            // Half a second gives any launch time to write the log before its absence is asserted.
            Thread.Sleep(500);
            Assert.False(File.Exists(_log));
        }
    }
}
