/*
 * Uploads pending receipts from the fiscal device to a remote server, using the URL, port and
 * password given to the constructor. The action connects, calls the upload unless the device is
 * the demo device, and always disconnects. A non-zero return is reported by its ResultCodes name,
 * so 13 appears as "ERR_SERVER_UNAVAILABLE"; a value outside the enum appears as a number.
 */
using System;
using System.Collections.Generic;
using Core;

namespace DallaDex
{
    public class UploadAADEAction : FiscalDeviceAction
    {
        private string UploadURL;
        private int UploadPort;
        private string UploadPass;

        public UploadAADEAction(byte port, byte[] serialNo, string uploadURL, int uploadPort, string uploadPass) : base("uploadAADE", port, serialNo) {
            UploadURL = uploadURL;
            UploadPort = uploadPort;
            UploadPass = uploadPass;
        }

        public UploadAADEAction(byte[] ip, byte[] serialNo, string uploadURL, int uploadPort, string uploadPass) : base("uploadAADE", ip, serialNo) {
            UploadURL = uploadURL;
            UploadPort = uploadPort;
            UploadPass = uploadPass;
        }

        public override void Execute()
        {
            try
            {
                if (!ConnectToFiscalDevice())
                    throw new Exception(Dictionary.Get("connect_to_fiscal_dev_exception"));
                if (!IsDemoDevice())
                {
                    int errorCode = 0;
                    // Empty strings are passed for the file path and file name, and errorCode
                    // starts at 0 before the library may write to it.
                    Int16 iRet = DocMsign.Upload_STXT_FILE(ref errorCode, UploadURL, UploadPort, "", "", UploadPass);
                    if (iRet != 0)
                        throw new Exception(Dictionary.Get("fiscal_dev_error") + "Upload Pending Receipts (" + (DocMsign.ResultCodes)iRet + ")" );
                }
            }
            finally
            {
                if (!DisconnectFromFiscalDevice())
                    throw new Exception(Dictionary.Get("disconnect_to_fiscal_dev_exception"));
            }
        }


    }
}
