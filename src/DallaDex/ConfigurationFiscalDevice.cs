/*
 * Typed access to the "fiscalDevice" configuration section, built on the base class's GetStr,
 * GetInt, GetByte, GetLogFile and SetAttribute helpers. Each property reads, and most also write,
 * one attribute by key, so values are never cached here and every read goes back to the base
 * store. The "port" key is exposed twice, as text (Port) and as a byte (PortValue). SetPortANDIP
 * stores a serial port and an IP address together and requires that at most one of them is
 * non-empty, because the device actions choose the connection type from whichever one is set.
 */
using Core;
using System;
using System.Collections.Generic;

namespace DallaDex
{
    public class ConfigurationFiscalDevice : Configurations
    {
        public int DebugMode
        {
            get { return GetInt("debugMode"); }
            set { SetAttribute("debugMode", value.ToString()); }
        }
        /// <summary>
        /// Reads the same "port" attribute as Port, but as a byte, which is the width the native
        /// device-selection call takes for its port argument.
        /// </summary>
        public Byte PortValue
        {
            get { return GetByte("port"); }
        }
        public String Port
        {
            get { return GetStr("port"); }
        }
        public String IP
        {
            get { return GetStr("ip"); }
        }
        public String SerialNo
        {
            get { return GetStr("serialNo"); }
            set { SetAttribute("serialNo", value); }
        }
        public String Key
        {
            get { return GetStr("key"); }
            set { SetAttribute("key", value); }
        }
        public String UploadKey
        {
            get { return GetStr("uploadKey"); }
            set { SetAttribute("uploadKey", value); }
        }
        public String UploadURL
        {
            get { return GetStr("uploadURL"); }
            set { SetAttribute("uploadURL", value); }
        }
        public String UploadPort
        {
            get { return GetStr("uploadPort"); }
            set { SetAttribute("uploadPort", value); }
        }
        public String UploadPass
        {
            get { return GetStr("uploadPass"); }
            set { SetAttribute("uploadPass", value); }
        }
        public String FiscalDeviceFolder
        {
            get { return GetStr("fiscalDeviceFolder"); }
            set { SetAttribute("fiscalDeviceFolder", value); }
        }
        public String LogFile
        {
            get { return GetLogFile("logFile"); }
            set { SetAttribute("logFile", value); }
        }
        public String Path
        {
            get { return GetStr("path"); }
            set { SetAttribute("path", value); }
        }
        public String BackUpPath
        {
            get { return GetStr("backUpPath"); }
            set { SetAttribute("backUpPath", value); }
        }
        /// <summary>
        /// Stored under the key "_aPath"; the sign action joins it onto FiscalDeviceFolder to name
        /// the folder for its temporary text files.
        /// </summary>
        public String APath
        {
            get { return GetStr("_aPath"); }
            set { SetAttribute("_aPath", value); }
        }


        public ConfigurationFiscalDevice() : base("fiscalDevice", null) { }

        public String ConfigurationFiscalDeviceSerialized()
        {
            // Builds a diagnostic one-line summary that leaves out IP and the Upload* settings.
            return "DebugMode: " + DebugMode + ", PortValue: " + PortValue + ", Port: " + Port + ", SerialNo: " + SerialNo + ", LogFile: " + LogFile + ", Path: " + Path + ", BackUpPath: " + BackUpPath + ", _aPath: " + APath + ", Key: " + Key + ", FiscalDeviceFolder: " + FiscalDeviceFolder;
        }

        public void SetPortANDIP(String port_value, String ip_value)
        {
            // Any value other than "" counts as set, so a null here is treated as set as well.
            // Passing "3" and "" keeps the port and clears the IP. Passing both empty is accepted
            // and clears both, and the message parser later rejects that state.
            if (port_value != "" && ip_value != "") { throw new Exception(Dictionary.Get("choose_port_or_ip")); }
            // Both keys are always written, so the unused connection setting is overwritten with
            // the empty string.
            SetAttribute("port", port_value);
            SetAttribute("ip", ip_value);
        }

    }

}
