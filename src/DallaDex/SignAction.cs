/*
 * Signs one document on the fiscal device. Execute builds a temporary text file name from the
 * document number and copy. It fetches the document and 17 invoice fields from the origin server
 * over REST, writes the document to the file, connects, signs the file and then submits the
 * invoice fields, whose returned text becomes Signature. The finally block always reports the
 * result to the web app, deletes the file and disconnects, ignoring any disconnect error.
 * ResultCode and ResultMessage are what the message formatter reads to choose between a "sign"
 * reply and a "signError" reply. The demo device takes a separate path that returns a fixed
 * signature without touching files, network or device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Core;

namespace DallaDex
{
    public class SignAction : FiscalDeviceAction
    {
        public Byte[] Document { get; set; }
        public Byte[] Signature { get; set; }
        public string WebServerMessageOrigin { get; set; }
        /// <summary>
        /// Exactly 17 entries, filled in order from the server's "_e_arr" and passed positionally
        /// to CVB_FSL_InvData.
        /// </summary>
        public byte[][] eData;
        public string DocumentType;
        public int DocumentNr01;
        public int DocumentCopy;
        public string Id;
        /// <summary>
        /// Stays false unless signing completes, so every early failure is reported as "signError".
        /// </summary>
        public bool ResultCode;
        public string ResultMessage;


        public SignAction(String webServerMessageOrigin, String id, byte port, byte[] serialNo, String documentType, int documentCopy, int documentNr01) : base("sign", port, serialNo)
        {
            WebServerMessageOrigin = webServerMessageOrigin;
            DocumentNr01 = documentNr01;
            DocumentCopy = documentCopy;
            DocumentType = documentType;
            Id = id;
            eData = new byte[17][];
        }

        public SignAction(String webServerMessageOrigin, String id, byte[] ip, byte[] serialNo, String documentType, int documentCopy, int documentNr01) : base("sign", ip, serialNo)
        {
            WebServerMessageOrigin = webServerMessageOrigin;
            DocumentNr01 = documentNr01;
            DocumentCopy = documentCopy;
            DocumentType = documentType;
            Id = id;
            eData = new byte[17][];
        }

        public override void Execute()
        {
            _logger.LogInfo("Signature requested: " + Convert.ToString(DocumentNr01) + " copy:"+ DocumentCopy);
            if (IsDemoDevice())
            {
                DemoDeviceExecute();
                return;
            }
            // For DocumentNr01 287 and copy 1, the file name is FiscalDeviceFolder + APath +
            // "_a287_1.txt".
            string file_a_name = config.FiscalDeviceFolder + config.APath + "_a" + Convert.ToString(DocumentNr01) + "_" + Convert.ToString(DocumentCopy) + ".txt" ;
            try
            {
                GetDocumentDataFromOriginUsingRest();
                // A leftover file with the same name is removed before the new document is
                // written.
                if (File.Exists(file_a_name))
                {
                    File.Delete(file_a_name);
                }
                WriteASCIIFile(file_a_name);
                if (!ConnectToFiscalDevice())
                    throw new Exception(Dictionary.Get("connect_to_fiscal_dev_exception"));
                ResultCode = Sign(file_a_name);
                // A false result from Sign is raised as ApplicationException; both catch blocks
                // record the message and rethrow.
                if (!ResultCode)
                    throw new System.ApplicationException(Dictionary.Get("fiscal_dev_error") + "Sign" );
            }
            catch (System.ApplicationException ex)
            {
                ResultMessage = ex.Message;
                throw;
            }
            catch (Exception ex)
            {
                ResultMessage = ex.Message; 
                throw;
            }
            finally
            {
                // Runs in finally, so the web app is notified on both success and failure, before
                // cleanup.
                OnSendActionToWebApp();
                if (File.Exists(file_a_name))
                {
                    File.Delete(file_a_name);
                }
                _logger.LogInfo("finally: " + Convert.ToString(DocumentNr01) + " copy:" + DocumentCopy);

                // Disconnect errors are swallowed so they cannot replace the exception already in
                // flight.
                try
                {
                    DisconnectFromFiscalDevice();
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Serves the demo serial number: the fixed text is re-encoded from the default code page
        /// to UTF-8 and treated as a successful signature. Because it returns before the try block,
        /// no temporary file or disconnect is involved.
        /// </summary>
        public void DemoDeviceExecute()
        {
            string document = "€άςA98E3731C01AC8ACE62C4C4291A95CC71D514 0003 00000287 2007231636 DEM00000001-AFM456789;AFM456789;DEM00000001;;2001111111;0001;000001;0059;162; ;61;11.54;0;0;0;0;0.46;0;0;0;12;0;€άς3456789012345678901234567890123456789-https://www1.aade.gr/tameiakes/myweb/q1.php?SIGDEM0000000100000287€άςA98E3731C01AC8ACE62C4C4291A95CC71D51411.54";
            Signature = Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(document));
            ResultCode = true;
            OnSendActionToWebApp();
        }

        private void GetDocumentDataFromOriginUsingRest()
        {
            // For Id "x" and DocumentNr01 287, the request is origin +
            // "/pegasus_cloud_app/ca_server01/a55to_json.php" + "?id=x&a55_nr01=287".
            RestConsumer restConsumer = new RestConsumer(WebServerMessageOrigin + "/pegasus_cloud_app/ca_server01/a55to_json.php", "?id=" + Id + "&a55_nr01=" + DocumentNr01);
            try
            {
                int eDataIndex = 0;
                restConsumer.Execute();
                JObject jsonResponse = JObject.Parse(restConsumer.Result);
                // The server reports failure through "ok" = false, and its "msg" text becomes the
                // exception message.
                if (!(Boolean)jsonResponse.GetValue("ok", System.StringComparison.Ordinal)) { throw new Exception((String)jsonResponse.GetValue("msg", System.StringComparison.Ordinal)); }
                // Both the Base64 "document" and the "_e_arr" array are required.
                if (String.IsNullOrWhiteSpace((String)jsonResponse.GetValue("document", System.StringComparison.Ordinal)) || jsonResponse.GetValue("_e_arr", System.StringComparison.Ordinal) == null) throw new JsonReaderException();
                Document = Convert.FromBase64String((String)jsonResponse.GetValue("document", System.StringComparison.Ordinal));
                foreach (var item in jsonResponse.SelectToken("_e_arr"))
                {
                    // More than 17 items raise ArgumentException here, and fewer than 17 are
                    // caught by the count check after the loop.
                    if (eDataIndex == eData.Length)
                        throw new ArgumentException();
                    eData[eDataIndex++] = Encoding.UTF8.GetBytes(item.ToString());
                }
                if (eDataIndex != eData.Length)
                    throw new ArgumentException();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                throw;
            }
        }

        private void WriteASCIIFile(string dest)
        {
            // Writes the decoded bytes unchanged, replacing any existing file.
            File.WriteAllBytes(dest, Document);
        }

        /// <summary>
        /// Returns false on any non-zero library result or exception. On success it leaves the
        /// UTF-8 signature in Signature.
        /// </summary>
        private Boolean Sign(string aTxtPath)
        {
            String vBSign, PATH;
            String signed;
            try
            {
                // ISO-8859-7 is the Greek single-byte code page that the library expects for its
                // text.
                Encoding encGreek = Encoding.GetEncoding("iso-8859-7");
                // The file path is encoded in that code page and NUL-terminated; the signing step
                // must succeed before the invoice data is sent.
                if (DocMsign.RET_FSL_SignDocument(encGreek.GetBytes(aTxtPath + "\0"), out vBSign, out PATH) != 0)
                    return false;

                // Each field is re-encoded from UTF-8 into the Greek code page, in the fixed order
                // the native signature defines.
                short ret = DocMsign.CVB_FSL_InvData(
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[0]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[1]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[2]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[3]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[4]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[5]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[6]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[7]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[8]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[9]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[10]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[11]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[12]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[13]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[14]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[15]),
                    Encoding.Convert(Encoding.UTF8, encGreek, eData[16]),
                    out signed
                );

                if (ret != 0)
                    return false;

                // The returned text is encoded in the Greek code page and converted to UTF-8
                // bytes, which the formatter then sends as Base64.
                Signature = Encoding.Convert(encGreek, Encoding.UTF8, encGreek.GetBytes(signed));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes Document to test.pdf in the current directory, replacing any existing file.
        /// </summary>
        void PrintTestPDF()
        {
            if (File.Exists("./test.pdf"))
            {
                File.Delete("./test.pdf");
            }
            using (FileStream fs = new FileStream("./test.pdf", FileMode.CreateNew))
            {
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(Document, 0, Document.Length);
                bw.Close();
            }
        }
    }
}
