/*
 * Platform-invoke declarations for the native fiscal signing library. Most functions return an
 * Int16 in which 0 means success and other values match ResultCodes. Strings passed as byte[] must
 * already be NUL-terminated by the caller, which is why the device actions append "\0". Returned
 * strings are marshalled as ANSI BSTRs. Callers select a device before the signing, Z report,
 * popup or upload calls, and release it afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace DallaDex
{
    public class DocMsign
    {
        /// <summary>
        /// This path is relative to the process's current directory, not to the assembly directory
        /// that AADEService uses.
        /// </summary>
        private const string DocMsignFilePath = ".\\" + "DocMsign.dll";
        /// <summary>
        /// Names for the Int16 return codes; UploadAADEAction casts a failing return value to this
        /// enum so the error message shows the code's name.
        /// </summary>
        public enum ResultCodes
        {
            ERR_SUCCESS = 0,
            ERR_BADARGUMENT = 1,
            ERR_FILEIO_ERROR = 2,
            ERR_COMMUNICATION_ERROR = 3,
            ERR_UNRECOVERABLE_ERROR = 4,
            ERR_UNEXPECTED_ERROR = 5,
            ERR_INVALIDDEVICEID = 6,
            ERR_INVALIDBASEDIR = 7,
            ERR_DEVFILELOAD_ERR = 8,
            ERR_NOTSELECTED = 9,
            ERR_INVALIDINPUTFILE = 10,
            ERR_DEVICE_NOT_FOUND = 11,
            ERR_NETSYS_FAILED = 12,
            ERR_SERVER_UNAVAILABLE = 13,
            ERR_SERVER_COM_ERROR = 14,
            ERR_NO_RESOURCES = 15,
            ERR_INVALID_S_FILENAME = 16,
            ERR_INVALID_SERIALNUMBER = 17,
            ERR_Z_ALREADY_POSTED = 18,
            ERR_PREVIOUS_Z_MISSED = 19,
            ERR_IV_LENGTH = 20,
            ERR_IPASSWORD_LENGTH = 21
        }

        /// <summary>
        /// Emit the Z report in the currently selected device
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern Int16 CVB_FSL_IssueZreport();
        /// <summary>
        /// Get statistics counters from the currently selected device
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern Int16 CVB_FSL_GetStat([MarshalAs(UnmanagedType.AnsiBStr)] out string VBpbResult);
        /// <summary>
        /// Select device
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern Int16 CVB_FSL_SelectDevice(byte[] SerialNo, byte TType, byte[] IPP, byte[] VBstrBaseDir, byte port);
        /// <summary>
        /// Release device
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern Int16 CVB_FSL_ReleaseDevice();
        /// <summary>
        /// Set debug parameters
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern void FSL_SetDebug(string fnDebug, byte[] strLogFilename, bool fDebugEnable);
        /// <summary>
        /// Called with 1 and a null callback on every connect.
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern void FSL_SetProgress(int fEnable, string fnProgress);
        /// <summary>
        /// The path arrives as a NUL-terminated byte array; it is set only when a backup path is
        /// configured.
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern void FSL_SetBackup(byte[] strBackupPath);
        /// <summary>
        /// Sign a text file
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern Int16 RET_FSL_SignDocument(byte[] VBstrInfile, [MarshalAs(UnmanagedType.AnsiBStr)] out string VBSign, [MarshalAs(UnmanagedType.AnsiBStr)] out string PATH);
              
        /// <summary>
        /// Takes 17 encoded text fields in this exact order, matched one-to-one by SignAction's
        /// eData[0] to eData[16], and returns the signature text through Sign.
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern Int16 CVB_FSL_InvData(byte[] AFM_publisher, byte[] AFMRecipient, byte[] CustomerID, byte[] InvoiceType, byte[] Seira, byte[] InvoiceNo, byte[] NET_A, byte[] NET_B, byte[] NET_C, byte[] NET_D, byte[] NET_E, byte[] VAT_A, byte[] VAT_B, byte[] VAT_C, byte[] VAT_D, byte[] Total, byte[] Currency, [MarshalAs(UnmanagedType.AnsiBStr)] out string Sign);
       
        /// <summary>
        /// Returns an int; the popup action treats any value other than 0 as failure.
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern int CVB_FSL_PopupControl();

        /// <summary>
        /// SetLastError lets callers read the native error through Marshal.GetLastWin32Error.
        /// Unlike the other calls, a return of 1 is the success value checked by
        /// RegisterDeviceAction.
        /// </summary>
        [DllImport(DocMsignFilePath, SetLastError = true)]
        public static extern int RegisterDevice(byte[] key);

        /// <summary>
        /// The upload action passes empty strings for the path and file name, and ercode is passed
        /// by reference so the library can write an extra error code into it.
        /// </summary>
        [DllImport(DocMsignFilePath)]
        public static extern Int16 Upload_STXT_FILE(ref int ercode, string Server, int Port, string pathfilename, string UfileName, string password);
    }
}
