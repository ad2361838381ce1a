/*
 * Base class for actions that talk to the fiscal device through DocMsign. It keeps the serial
 * number and either a serial port (connection type 1) or an IP address (connection type 2), loads
 * configuration, checks and creates the working folders, and opens a log file. Subclasses call
 * ConnectToFiscalDevice, make their library call and then DisconnectFromFiscalDevice in a finally
 * block. The demo serial number short-circuits both connect and disconnect, so no library call is
 * made for it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Core;
using System.IO;
using System.Linq;

namespace DallaDex
{
    public abstract class FiscalDeviceAction : PegasusAction
    {
        public byte Port;
        public byte[] SerialNo;
        public byte[] IP;
        /// <summary>
        /// Set only by the constructors: 1 means the port overload was used, and 2 means the IP
        /// overload was used.
        /// </summary>
        private int connection_type;
        protected ConfigurationFiscalDevice config;

        /// <summary>
        /// Decodes the serial bytes as UTF-8 and compares them exactly with the demo serial number.
        /// A null serial throws instead of returning false.
        /// </summary>
        protected bool IsDemoDevice()
        {
            if (SerialNo == null)
                throw new NullReferenceException();
            if (System.Text.Encoding.UTF8.GetString(SerialNo) == "DEM00000001")
                return true;
            else
                return false;
        }

        public FiscalDeviceAction(String type, byte port,byte[] serialNo) : base(type)
        {
            Port = port;
            connection_type = 1;
            FiscalDeviceActionInit(serialNo);
        }

        public FiscalDeviceAction(String type, byte[] ip, byte[] serialNo) : base(type)
        {
            IP = ip;
            connection_type = 2;
            FiscalDeviceActionInit(serialNo);
        }

        protected bool ConnectToFiscalDevice()
        {
            if (IsDemoDevice())
                return true;
            try
            {
                short iRet;
                // Each path is concatenated and NUL-terminated because the library takes C-style
                // strings as byte arrays.
                byte[] mFilename = Encoding.UTF8.GetBytes(config.LogsFolder + config.LogFile + "\0");
                byte[] mBackup = Encoding.UTF8.GetBytes(config.BackUpPath + "\0");
                byte[] mBaseDir = Encoding.UTF8.GetBytes(config.FiscalDeviceFolder + config.Path + "\0");
                // Library debug logging is switched on only when DebugMode equals exactly 1.
                if (config.DebugMode == 1)
                    DocMsign.FSL_SetDebug(null, mFilename, true);
                _logger.LogInfo("Before FSL_SetProgress ");
                DocMsign.FSL_SetProgress(1, null);
                if (config.BackUpPath != "")
                {
                    _logger.LogInfo("Before FSL_SetBackup to " + config.BackUpPath);
                    DocMsign.FSL_SetBackup(mBackup);
                }
                _logger.LogInfo("Before CVB_FSL_SelectDevice ");
                if (connection_type == 1) { 
                    // Connection type 1 passes no IP and the configured port byte.
                    iRet = DocMsign.CVB_FSL_SelectDevice(SerialNo.Concat(new byte[] { 0 }).ToArray(), 1, null, mBaseDir, Port);
                } else {
                    // Connection type 2 passes the NUL-terminated IP bytes and port 0.
                    iRet = DocMsign.CVB_FSL_SelectDevice(SerialNo.Concat(new byte[] { 0 }).ToArray(), 2, IP.Concat(new byte[] { 0 }).ToArray(), mBaseDir, 0);
                }
                // Any non-zero ResultCodes value, and any exception (logged in the catch), comes
                // back only as false, so callers cannot see the specific code.
                if (iRet != 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ConnectToFiscalDevice Exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike connect, failures here are wrapped and thrown rather than returned as false.
        /// Debug logging is switched off after the device is released.
        /// </summary>
        protected bool DisconnectFromFiscalDevice()
        {
            if (IsDemoDevice())
                return true;
            try
            {
                _logger.LogInfo("DisconnectFromFiscalDevice start");
                short iRet = DocMsign.CVB_FSL_ReleaseDevice();
                _logger.LogInfo("DisconnectFromFiscalDevice end, result: " + iRet);
                if (config.DebugMode == 1)
                    DocMsign.FSL_SetDebug(null, null, false);
                if (iRet != 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Disconnect", ex);
            }
        }

        /// <summary>
        /// Runs in both constructors. FiscalDeviceFolder must already exist, while the APath and
        /// Path subfolders are created on demand. Paths are joined by plain string concatenation,
        /// so the folder value needs its own trailing separator for them to nest.
        /// </summary>
        private void FiscalDeviceActionInit(byte[] serialNo)
        {
            this.SerialNo = serialNo;
            config = new ConfigurationFiscalDevice();
            if (!Directory.Exists(config.FiscalDeviceFolder))
            { throw new DirectoryNotFoundException(Dictionary.Get("folder_not_found") + config.FiscalDeviceFolder); }
            if (!Directory.Exists(config.FiscalDeviceFolder + config.APath))
            {
                Directory.CreateDirectory(config.FiscalDeviceFolder + config.APath);
            }
            if (!Directory.Exists(config.FiscalDeviceFolder + config.Path))
            {
                Directory.CreateDirectory(config.FiscalDeviceFolder + config.Path);
            }
            System.IO.Path.GetFullPath(config.FiscalDeviceFolder + config.APath);
            System.IO.Path.GetFullPath(config.FiscalDeviceFolder + config.Path);
            this._logfile = config.LogsFolder + config.LogFile;
            // The action log sits beside the device log under a derived name; for example
            // "log.txt" becomes "log_ pegasus.txt" in the same logs folder.
            this._logger = new FileLogger(config.LogsFolder + config.LogFile.Replace(".txt", "_ pegasus.txt"));
        }
    }
}
