/*
 * Issues a Z report on the selected fiscal device. The action connects, makes the call unless the
 * device is the demo device, and then disconnects in finally. A disconnect failure replaces any
 * earlier exception.
 */
using System;
using System.Collections.Generic;
using Core;


namespace DallaDex
{
    public class ZAction : FiscalDeviceAction
    {
        public ZAction(byte port, byte[] serialNo) : base("z", port, serialNo) { }
        public ZAction(byte[] ip, byte[] serialNo) : base("z", ip, serialNo) { }
        public override void Execute()
        {
            try
            {
                if (!ConnectToFiscalDevice())
                    throw new Exception(Dictionary.Get("connect_to_fiscal_dev_exception"));
                // Only the native Z report call is skipped for the demo device; connect and
                // disconnect still run, and they return early on their own.
                if (!IsDemoDevice())
                    if (DocMsign.CVB_FSL_IssueZreport() != 0)
                        throw new Exception(Dictionary.Get("fiscal_dev_error") + "Z issue");
            }
            finally
            {
                if (!DisconnectFromFiscalDevice())
                    throw new Exception(Dictionary.Get("disconnect_to_fiscal_dev_exception"));
            }
        }

    }
}
