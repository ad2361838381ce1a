/*
 * Registers the fiscal device with a key through the native library. Unlike the other actions, it
 * never selects or releases the device. A return value other than 1 is treated as failure, and the
 * demo device skips the call.
 */
using System;
using System.Collections.Generic;
using Core;

namespace DallaDex
{
    public class RegisterDeviceAction : FiscalDeviceAction
    {
        public byte[] Key;
        public RegisterDeviceAction(byte port, byte[] serialNo, byte[] key) : base("register", port, serialNo) { Key = key; }
        public RegisterDeviceAction(byte[] ip, byte[] serialNo, byte[] key) : base("register", ip, serialNo) { Key = key; }

        public override void Execute()
        {
            try
            {
                if (!IsDemoDevice() && DocMsign.RegisterDevice(Key) != 1)
                    throw new Exception(Dictionary.Get("fiscal_dev_error") + "RegisterDevice");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
