/*
 * Asks the selected fiscal device to run its popup control. The action connects, makes the library
 * call unless the device is the demo device, and always disconnects. If disconnecting fails, the
 * exception raised in finally replaces any exception from the try block.
 */
using System;
using System.Collections.Generic;
using Core;

namespace DallaDex
{
    public class PopUpControlAction : FiscalDeviceAction
    {
        public PopUpControlAction(byte port, byte[] serialNo) : base("titles", port, serialNo) { }
        public PopUpControlAction(byte[] ip, byte[] serialNo) : base("titles", ip, serialNo) { }

        public override void Execute()
        {
            try
            {
                if (!ConnectToFiscalDevice())
                    throw new Exception(Dictionary.Get("connect_to_fiscal_dev_exception"));

                // The demo check comes first, so the native call is skipped for the demo serial
                // number.
                if(!IsDemoDevice() && DocMsign.CVB_FSL_PopupControl() != 0)
                    throw new Exception(Dictionary.Get("fiscal_dev_error") + "Unable to CVB_FSL_PopupControl");
            }
            finally
            {
                if (!DisconnectFromFiscalDevice())
                    throw new Exception(Dictionary.Get("disconnect_to_fiscal_dev_exception"));
            }
        }
    }
}
