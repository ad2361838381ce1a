/*
 * Converts between web-server JSON messages and fiscal device actions. Incoming "sign" messages
 * become SignActions. Each incoming message reads a fresh ConfigurationFiscalDevice to get the
 * serial number and to choose a serial-port or IP connection. Malformed input, meaning bad JSON,
 * missing fields or unparsable numbers, yields null rather than an exception. Any other error is
 * rethrown. On the way back, a finished SignAction is serialized into either a "sign" reply
 * carrying the Base64 signature or a "signError" reply carrying its message.
 */
using Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;

namespace DallaDex
{
    public class DorleZo100WebServerMessage : AbstractWebServerMessage
    {
        public override PegasusAction RetreiveActionFromMessage(String Message, String WebServerMessageOrigin)
        {
            try
            {
                PegasusAction action;
                JObject commandJObject = JObject.Parse(Message);
                String type = (String)commandJObject.GetValue("type", System.StringComparison.Ordinal);

                ConfigurationFiscalDevice config = new ConfigurationFiscalDevice();
                // The serial number's bytes are taken once and shared by whichever SignAction
                // constructor is chosen below.
                byte[] serialNo = Encoding.Default.GetBytes(config.SerialNo);

                // Only "sign" is recognized; any other type, or no type, falls through to return
                // null.
                if (type == "sign")
                {
                    // All four fields must be present and not blank. A missing key yields null,
                    // fails this check and raises JsonReaderException, which the catch below turns
                    // into a null result.
                    if (String.IsNullOrWhiteSpace((String)commandJObject.GetValue("id", System.StringComparison.Ordinal)) || String.IsNullOrWhiteSpace((String)commandJObject.GetValue("documentType", System.StringComparison.Ordinal)) || String.IsNullOrWhiteSpace((String)commandJObject.GetValue("documentCopy", System.StringComparison.Ordinal)) || String.IsNullOrWhiteSpace((String)commandJObject.GetValue("documentNr01", System.StringComparison.Ordinal)))
                        throw new JsonReaderException();
                    String id = (String)commandJObject.GetValue("id", System.StringComparison.Ordinal);
                    String documentType = (String)commandJObject.GetValue("documentType", System.StringComparison.Ordinal);
                    // These casts convert the JSON tokens to int; a non-numeric string ends in a
                    // FormatException, which is also returned as null.
                    int documentCopy = (int)commandJObject.GetValue("documentCopy", System.StringComparison.Ordinal);
                    int documentNr01 = (int)commandJObject.GetValue("documentNr01", System.StringComparison.Ordinal);
                    // A non-empty Port takes precedence, and IP is consulted only when Port is
                    // empty.
                    if (config.Port != "") {
                        // The port text is parsed as Int16 and then narrowed to a byte, so "3"
                        // becomes port 3.
                        Byte port = (Byte)Int16.Parse(config.Port);
                        action = new SignAction(WebServerMessageOrigin, id, port, serialNo, documentType, documentCopy, documentNr01);
                    }
                    else
					{
                        if (config.IP != "")
						{
                            Byte[] ip = Encoding.Default.GetBytes(config.IP);
                            action = new SignAction(WebServerMessageOrigin, id, ip, serialNo, documentType, documentCopy, documentNr01);
                        }
						else {
                            // This is a plain Exception, so none of the specific catches below
                            // match it and it reaches the caller.
                            throw new Exception(Dictionary.Get("choose_port_or_ip"));
                        }
					}
                    return action;
                }

                return null;
            }
            catch (JsonReaderException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the empty string for any action type other than "sign". The cast fails if source
        /// is not a FiscalDeviceAction.
        /// </summary>
        public override String FormatSendMessageToWebServerFromAction(Object source)
        {
            String message = String.Empty;

            if (((FiscalDeviceAction)source).Type == "sign")
            {
                // ResultCode is true only after a real or demo signature has been produced.
                if (((SignAction)source).ResultCode)
                {
                    // Id and the document fields are echoed back so the web side can match the
                    // reply to its request.
                    message = JsonConvert.SerializeObject(
                     new
                     {
                         type = "sign",
                         document = Convert.ToBase64String(((SignAction)source).Signature),
                         documentNr01 = ((SignAction)source).DocumentNr01,
                         documentType = ((SignAction)source).DocumentType,
                         documentCopy = ((SignAction)source).DocumentCopy,
                         id = ((SignAction)source).Id,
                     }
                    );
                }
                else
                {
                    // ResultMessage holds the text of the exception that ended the signing
                    // attempt.
                    message = JsonConvert.SerializeObject(
                     new
                     {
                         type = "signError",
                         message = ((SignAction)source).ResultMessage,
                         id = ((SignAction)source).Id
                     }
                    );
                }
            }

            return message;
        }
    }
}
