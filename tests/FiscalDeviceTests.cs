/*
 * Runs the register, Z report with pending-receipt upload, and title-change actions against
 * settings written by SaveSettings. Each test checks that the action completes and that a failing
 * case throws with the exact dictionary text.
 */
using System.Text;
using DallaDex;
using Xunit;

namespace BrameVex.Tests
{
    // Register, Z with the upload of pending receipts, Change Titles, on the device stand-in.
    public class FiscalDeviceTests : JobTest
    {
        /// <summary>
        /// Encoding.Default bytes of the serial that SaveSettings stores by default, because the
        /// actions take the serial as bytes.
        /// </summary>
        private static readonly byte[] Serial = Encoding.Default.GetBytes("DEV00000042");

        [Fact]
        public void Register_CompletesWithAKey_AndFailsWithout()
        {
            SaveSettings();

            new RegisterDeviceAction(1, Serial, Encoding.Default.GetBytes("KEY")).Execute();

            var refused = Assert.Throws<Exception>(() => new RegisterDeviceAction(1, Serial, Encoding.Default.GetBytes("")).Execute());
            Assert.Equal(Said("fiscal_dev_error") + "RegisterDevice", refused.Message);
        }

        [Fact]
        public void Z_IssuesTheReportAndUploads_AndAnUploadWithoutPasswordFailsWithTheDevicesCode()
        {
            SaveSettings();

            new ZAction(1, Serial).Execute();
            new UploadAADEAction(1, Serial, "localhost", 8080, "secret").Execute();

            // Exactly one Z file for this serial must appear under base/, the Path that
            // SaveSettings sets inside the device folder.
            Assert.Single(Directory.GetFiles(Folder + "device/base/", "DEV00000042_Z*.txt"));
            var refused = Assert.Throws<Exception>(() => new UploadAADEAction(1, Serial, "localhost", 8080, "").Execute());
            Assert.Equal(Said("fiscal_dev_error") + "Upload Pending Receipts (ERR_BADARGUMENT)", refused.Message);
        }

        [Fact]
        public void ChangeTitles_Completes_AndNeedsTheDeviceFolder()
        {
            SaveSettings();

            new PopUpControlAction(1, Serial).Execute();

            // A fresh ConfigurationFiscalDevice saves the folder, and later instances read it
            // back, so the next action's constructor meets a folder that does not exist and throws
            // before Execute is reached.
            new ConfigurationFiscalDevice().FiscalDeviceFolder = Folder + "missing/";
            var missing = Assert.Throws<DirectoryNotFoundException>(() => new PopUpControlAction(1, Serial));
            Assert.Equal(Said("folder_not_found") + Folder + "missing/", missing.Message);
        }

        [Fact]
        public void AnEmptySerial_DoesNotConnectToTheDevice()
        {
            SaveSettings();

            // With an empty serial the action fails with the connect message rather than a device
            // error.
            var refused = Assert.Throws<Exception>(() => new ZAction(1, Encoding.Default.GetBytes("")).Execute());

            Assert.Equal(Said("connect_to_fiscal_dev_exception"), refused.Message);
        }
    }
}
