using System;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security;
using System.IO;
using System.Xml;
using Microsoft.Win32;


namespace ConfigTool
{
    /// <summary>
    /// Reads, stores and verifies a machine-bound license, kept either in a registry value pair or
    /// in a small XML file. Verification ties the signed license text to the machine fingerprint,
    /// the product id and an optional trial end date.
    /// </summary>
    class Activation
    {
        /// <summary>
        /// Result of GetActivationState. Every failed read or parse is reported as
        /// MissingLicenseData, which is also the default.
        /// </summary>
        internal enum eActivationState
        {
            Activated,
            MissingLicenseData,
            InvalidDataSignature,
            InvalidProductId,
            FingerPrintChanged,
            TimeTrialExpired,
        };

        /// <summary>
        /// Picks where Activate writes and GetActivationState and DeleteLicenseData read. The
        /// constructor used sets it, and it never changes afterwards.
        /// </summary>
        internal enum eDataStore
        {
            Registry,
            File,
        };

        /// <summary>
        /// Trial means the signed data carried an ExpirationDate. Activation means it carried none.
        /// </summary>
        internal enum eLicenseType
        {
            Trial,
            Activation,
        };

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static public extern uint NetUserModalsGet(string server, int level, out IntPtr bufptr);
       
        /// <summary>
        /// Frees the buffer NetUserModalsGet allocates. It must be called once for each successful
        /// call, which GetActivationFingerPrint does on every exit path.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static public extern uint NetApiBufferFree(IntPtr bufptr);

        /// <summary>
        /// Layout of the level-2 result of NetUserModalsGet. usrmod2_domain_id points to a SID
        /// inside the same native buffer, so it is only valid until that buffer is freed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_MODALS_INFO_2
        {
            public string usrmod2_domain_name;
            public IntPtr usrmod2_domain_id;
        }

        private RegistryKey m_rkRoot = null;
        private string m_rkPath = null;
        private string m_rvData = null;
        private string m_rvSignture = null;
        private string m_filePath;
        private string m_productId = null;
        private string m_publicKey = null;
        eDataStore m_dataStore = eDataStore.Registry;

        /// <summary>
        /// The first two are absolute XPaths into the server response. The last three are bare tag
        /// names found by plain string search in the signed data, not by XML parsing.
        /// </summary>
        static private string XML_NODE_ACTIVATION_DATA_SIGNATURE = "/root/ActivationDataSignature";
        static private string XML_NODE_ACTIVATION_MESSAGE = "/root/Message";
        static private string XML_NODE_ACTIVATION_EXPIRATION_DATE = "ExpirationDate";
      
        static private string XML_NODE_ACTIVATION_LICENSE_ID = "RegistrationEmail";
        static private string XML_NODE_ACTIVATION_PRODUCT_ID = "ProductId";

        /// <summary>
        /// Registry store: rvData and rvSignture name the two values written under rkRoot\rkPath.
        /// </summary>
        public Activation( RegistryKey rkRoot, string rkPath, string rvData, string rvSignture, string productId, string publicKey)
        {
            m_rkRoot = rkRoot;
            m_rkPath = rkPath;
            m_rvData = rvData;
            m_rvSignture = rvSignture;
            m_productId = productId;
            m_publicKey = publicKey;
            m_dataStore = eDataStore.Registry;
        }

        /// <summary>
        /// File store: the whole license is one XML file at filePath, whose directory is created on
        /// activation if needed.
        /// </summary>
        public Activation(
            string filePath, 
            string productId, 
            string publicKey)
        {
            m_filePath = filePath;
            m_productId = productId;
            m_publicKey = publicKey;
            m_dataStore = eDataStore.File;
        }

        /// <summary>
        /// Sends the product id, license id and machine fingerprint to the activation service and
        /// stores the returned data and signature. Returns false with errorMsg set on any failure.
        /// Nothing is written unless every step before the store succeeds.
        /// </summary>
        public bool Activate(string licenseId, out string errorMsg)
        {
            bool b;

            // initialize results
            string keyData = string.Empty;
            errorMsg = string.Empty;

            string fgprt;
            // The fingerprint is needed before contacting the server. If it can't be computed,
            // errorMsg comes from GetActivationFingerPrint and no request is made.
            b = GetActivationFingerPrint(out fgprt, out errorMsg);
            if (b)
            {
                licenseId = SecurityElement.Escape(licenseId);

                // use my website to validate the key id and retrieve the activation key
                try
                {
                    WebClient wc = new WebClient();
                    string s = string.Format("http://zallenix.com/cgi-bin/register.cgi?p={0}&lid={1}&fgprt={2}",
                        m_productId, licenseId, fgprt);
                    var ws = wc.OpenRead(s);
                    var sr = new StreamReader(ws);
                    keyData = sr.ReadToEnd();
                    ws.Close();
                    b = true;
                }
                catch (Exception e)
                {
                    errorMsg = e.ToString();
                    b = false;
                }

                if (b)
                {
                    string activationData;
                    XmlNode activationDataNode;

                    try
                    {
                        var xml = new XmlDataDocument();
                        xml.LoadXml(keyData);

                        activationDataNode = xml.SelectSingleNode(XML_NODE_ACTIVATION_DATA_SIGNATURE);
                        var activationMessageNode = xml.SelectSingleNode(XML_NODE_ACTIVATION_MESSAGE);
                        // A response without a signature node counts as a refusal. The server's
                        // Message text is shown if present.
                        if (activationDataNode == null)
                        {
                            if (activationMessageNode != null && activationMessageNode.InnerText != null)
                            {
                                errorMsg = activationMessageNode.InnerText;
                            }
                            else
                            {
                                errorMsg = "Activation refused by server";
                            }
                            b = false;
                            goto EXIT_METHOD;
                        }

                        // The activation data is cut out of the raw response text rather than read
                        // from the parsed XML. That keeps it character-for-character as sent,
                        // which matters because GetActivationState hashes exactly these
                        // characters.
                        int offset = keyData.IndexOf("<ActivationData>");
                        if (offset < 0)
                        {
                            errorMsg = "ActivationData start tag not found.";
                            b = false;
                            goto EXIT_METHOD;
                        }
                        offset += "<ActivationData>".Length;
                        int offsetEnd = keyData.IndexOf("</ActivationData>", offset);
                        if (offsetEnd < 0)
                        {
                            errorMsg = "ActivationData end tag not found.";
                            b = false;
                            goto EXIT_METHOD;
                        }

                        // Only the inner text between the tags is kept. For example,
                        // "<ActivationData><X>1</X></ActivationData>" yields "<X>1</X>".
                        activationData = keyData.Substring(offset, offsetEnd - offset);
                    }
                    catch (Exception e)
                    {
                        errorMsg = "Failed to parse activation response: " + e.Message;
                        b = false;
                        goto EXIT_METHOD;
                    }

                    try
                    {
                        if (m_dataStore == eDataStore.Registry)
                        {
                            // CreateSubKey opens the key if it already exists, so reactivation
                            // overwrites both values in place.
                            var rk = m_rkRoot.CreateSubKey(m_rkPath);
                            rk.SetValue(m_rvData, activationData);
                            rk.SetValue(m_rvSignture, activationDataNode.InnerText);
                        }
                        else if (m_dataStore == eDataStore.File)
                        {
                            var xmlDoc = new StringBuilder();
                            xmlDoc.Append("<License>");
                            // The data is Base64-encoded so its own markup doesn't become child
                            // elements of <License>. GetActivationState decodes it from InnerXml.
                            xmlDoc.Append(string.Format("<Data>{0}</Data>", Convert.ToBase64String(Encoding.ASCII.GetBytes(activationData))));
                            // The signature text is stored as received. GetActivationState later
                            // reads it as pairs of hex digits.
                            xmlDoc.Append(string.Format("<Signature>{0}</Signature>", activationDataNode.InnerText));
                            xmlDoc.Append("</License>");
                            if (!Directory.Exists(Path.GetDirectoryName(m_filePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(m_filePath));
                            }
                            File.WriteAllText(m_filePath, xmlDoc.ToString());
                        }
                       
                    }
                    catch (Exception e)
                    {
                        errorMsg = "Failed to write activation key to registry: " + e.Message;
                        b = false;
                        goto EXIT_METHOD;
                    }

                    b = true;
                }
            }

        EXIT_METHOD:
            return b;



        }

        /*
         * C# doesn't directly support PEM encoded public keys (which is what the original cert file contained).
         * After the header and footer are removed, what is left behind is a base64 encoded byte stream
         * that contains the RSA key in a PKCS#1 format.  In theory, this can be loaded as if it were a PKCS#8
         * file.  But you also need to know the detailed encoding of the PKCS#8 file, which involves RSA encoding
         * as an object and a pseudo header.  THE OPENSSL FAQ PREDICTED THIS!  Given the following dump of the
         * certificate file:
               $ openssl x509 -in cert.pem -text -pubkey -
               Certificate:
                   Data:
                       Version: 3 (0x2)
                       Serial Number: 0 (0x0)
                   Signature Algorithm: sha1WithRSAEncryption
                   Validity
                       Not Before: Jun 25 20:20:06 2007 GMT
                       Not After : Jun 25 20:20:06 2009 GMT
                   Subject Public Key Info:
                       Public Key Algorithm: rsaEncryption
                       RSA Public Key: (1024 bit)
                           Modulus (1024 bit):
                               00:a2:9c:0b:ab:cf:d1:69:73:1f:59:c8:a6:94:9b:
                               6f:c2:10:c5:25:fa:93:90:d6:6d:68:0e:4d:5a:0a:
                               dd:db:ff:b8:c9:90:08:6e:b0:6a:d9:39:b2:ae:93:
                               89:f5:aa:00:1b:aa:5f:a7:9f:d3:ca:f6:24:36:0d:
                               bb:48:2f:0b:0f:fc:76:ed:f8:0a:4e:e9:74:18:a9:
                               56:c2:9e:23:8c:d2:44:a5:30:20:da:d6:15:8e:82:
                               f2:43:b0:c8:3e:38:16:df:4b:86:90:e3:ee:b0:7d:
                               51:a8:31:a3:21:64:25:23:43:57:1d:81:80:ca:e0:
                               af:d6:6c:f8:3e:a4:91:4b:e5
                           Exponent: 65537 (0x10001)
               -----BEGIN PUBLIC KEY-----
               MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCinAurz9Fpcx9ZyKaUm2/CEMUl
               +pOQ1m1oDk1aCt3b/7jJkAhusGrZObKuk4n1qgAbql+nn9PK9iQ2DbtILwsP/Hbt
               +ApO6XQYqVbCniOM0kSlMCDa1hWOgvJDsMg+OBbfS4aQ4+6wfVGoMaMhZCUjQ1cd
               gYDK4K/WbPg+pJFL5QIBAw==
               -----END PUBLIC KEY-----

           The DER encoded "expanded" header is listed at the bottom of this FAQ entry:
     
               http://www.mail-archive.com/openssl-dev@openssl.org/msg26068.html

           As is stated in the FAQ, the standard C# load methods don't seem to understand the header, so an additional
           external implementation is provided in:

               http://www.mail-archive.com/openssl-users@openssl.org/msg53280.html

           The code below is an adaptation of this external implementation.
         */

        public static RSACryptoServiceProvider DecodeX509PublicKey(string instr)
        {
            // The markers must be the very first and last text after trimming. Any other PEM type,
            // or text around the key, gives null.
            string x509key = instr.Trim();

            // added sanity check to ensure this is a public key
            if (!x509key.StartsWith("-----BEGIN PUBLIC KEY-----") || !x509key.EndsWith("-----END PUBLIC KEY-----"))
            {
                return null;
            }

            // remove start/end markers from the input string
            var buffer = new StringBuilder(x509key);
            buffer.Replace("-----BEGIN PUBLIC KEY-----", "");
            buffer.Replace("-----END PUBLIC KEY-----", "");
            var sb = buffer.ToString().Trim();
         
            // do not try to verify if the encoded key is invalid
            byte[] x509key_binarydata;
            try
            {
                x509key_binarydata = Convert.FromBase64String(sb);
            }
            catch (FormatException)
            {
                return null;
            }

            // encoded OID sequence for  PKCS #1 rsaEncryption szOID_RSA_RSA = "1.2.840.113549.1.1.1"
            byte[] SeqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

            // ---- Set up the stream to read the x509 (ASN.1) format -------

            byte[] seq = new byte[15];

            // wrap Memory Stream in BinaryReader for easy reading
            var memStream = new MemoryStream(x509key_binarydata);
            var binReader = new BinaryReader(memStream);

            try
            {
                // Each of these branches skips the one or two length bytes that follow without
                // checking them. Only the tags and the OID bytes are compared.
                var twobytes = binReader.ReadUInt16();

                if (twobytes == 0x8130) // data read as little endian order (actual data order for Sequence is 30 81)
                    binReader.ReadByte();	// advance 1 byte
                else if (twobytes == 0x8230)
                    binReader.ReadInt16(); // advance 2 bytes
                else
                    return null;

                seq = binReader.ReadBytes(15);		// read the Sequence OID
                if (seq.Length != SeqOID.Length)	// make sure Sequence for OID is correct
                    return null;

                int i = 0;
                foreach (byte b in seq)
                {
                    if (b != SeqOID[i])		// compare each byte to the expected OID
                        return null;
                    i++;
                }

                twobytes = binReader.ReadUInt16();  // read next bytes, which should be the RSA public key as a BIT String

                if (twobytes == 0x8103) // data read as little endian order (actual data order for Sequence is 30 81)
                    binReader.ReadByte();	// advance 1 byte
                else if (twobytes == 0x8203)
                    binReader.ReadInt16(); // advance 2 bytes
                else
                    return null;

                byte bt = binReader.ReadByte();
                if (bt != 0x00) // expect null byte next
                    return null;

                twobytes = binReader.ReadUInt16();  // read next bytes, which should be the RSA public key as an ASN.1 sequence

                if (twobytes == 0x8130) // data read as little endian order (actual data order for Sequence is 30 81)
                    binReader.ReadByte();	// advance 1 byte
                else if (twobytes == 0x8230)
                    binReader.ReadInt16(); // advance 2 bytes
                else
                    return null;

                twobytes = binReader.ReadUInt16();
                byte lowbyte = 0x00;
                byte highbyte = 0x00;

                if (twobytes == 0x8102) // data read as little endian order (actual data order for Integer is 02 81)
                    lowbyte = binReader.ReadByte();	// read next bytes which is bytes in modulus
                else if (twobytes == 0x8202)
                {
                    highbyte = binReader.ReadByte();	// advance 2 bytes
                    lowbyte = binReader.ReadByte();
                }
                else
                    return null;

                // The length is big-endian in the stream, so the bytes are swapped into a
                // little-endian int. For example, 02 82 01 01 gives highbyte 1 and lowbyte 1, so
                // modsize is 257. With the short form 02 81 81, modsize is 129.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };   // reverse byte order since asn.1 key uses big endian order
                int modsize = BitConverter.ToInt32(modint, 0);

                // Peek at the first modulus byte and step back, so the byte is either skipped or
                // read as part of the modulus.
                byte firstbyte = binReader.ReadByte();
                binReader.BaseStream.Seek(-1, SeekOrigin.Current);

                // A leading zero only keeps the DER integer positive. Dropping it makes the 129
                // from the example above a 128-byte modulus.
                if (firstbyte == 0x00)
                {	// if first byte (highest order) of modulus is zero, don't include it
                    binReader.ReadByte();	// skip this null byte
                    modsize -= 1;	// reduce modulus buffer size by 1
                }

                // ReadBytes returns fewer bytes at end of stream instead of throwing. A truncated
                // key only fails later, if at all, in ImportParameters.
                byte[] Modulus = binReader.ReadBytes(modsize);	// read the modulus bytes

                if (binReader.ReadByte() != 0x02)			// expect an Integer for the exponent data
                    return null;
                // The exponent length is read as a single byte, so only short-form lengths up to
                // 127 are handled.
                int expbytes = binReader.ReadByte();        // should only need one byte for actual exponent data (for all useful values)
                byte[] Exponent = binReader.ReadBytes(expbytes);

                // ------- create RSACryptoServiceProvider instance and initialize with public key -----
                var rsa = new RSACryptoServiceProvider();
                var rsaKeyInfo = new RSAParameters();
                rsaKeyInfo.Modulus = Modulus;
                rsaKeyInfo.Exponent = Exponent;
                rsa.ImportParameters(rsaKeyInfo);

                return rsa;

            }
            catch (Exception)
            {
                return null;
            }

            finally
            {
                // Closing the reader also closes the MemoryStream under it.
                binReader.Close();
            }

        }

        /// <summary>
        /// DeleteValue throws if a value is absent, so in the registry case both values must exist
        /// for this to complete.
        /// </summary>
        public void DeleteLicenseData()
        {
            if (m_dataStore == eDataStore.Registry)
            {
                RegistryKey rk = m_rkRoot.OpenSubKey(m_rkPath, true);
                if (rk != null)
                {
                    rk.DeleteValue(m_rvData);
                    rk.DeleteValue(m_rvSignture);
                }
            }
            else if (m_dataStore == eDataStore.File)
            {
                if (File.Exists(m_filePath))
                {
                    File.Delete(m_filePath);
                }
            }

        }

        /// <summary>
        /// The fingerprint is the domain part of the built-in Administrator account's SID, taken
        /// from the computer's account domain. Every account on that machine or domain gives the
        /// same result.
        /// </summary>
        private bool GetActivationFingerPrint(out string fp, out string errorMsg)
        {
            bool b;
            string rawFp;
            IntPtr bufferAddress = IntPtr.Zero;
         
            fp = string.Empty;
            errorMsg = string.Empty;

            // get the SID for the built-in admin account in the domain
            // NOTE: This is always user #500 in the SID
            SecurityIdentifier sid, sidAdmin;
            try
            {
                // A nonzero return leaves no buffer to free. bufferAddress stays zero, and the
                // exit block skips the free.
                if (NetUserModalsGet(null, 2, out bufferAddress) != 0)
                {
                    errorMsg = "Failed to get required computer information (global information)";
                    b = false;
                    goto EXIT_METHOD;
                }
                USER_MODALS_INFO_2 userModalInfo = new USER_MODALS_INFO_2();
                userModalInfo = (USER_MODALS_INFO_2)Marshal.PtrToStructure(bufferAddress, typeof(USER_MODALS_INFO_2));
                sid = new SecurityIdentifier(userModalInfo.usrmod2_domain_id);
                sidAdmin = new SecurityIdentifier(WellKnownSidType.AccountAdministratorSid, sid);
                var userAdmin = (NTAccount)sidAdmin.Translate(typeof(NTAccount));
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get required computer information (" + e.Message + ")";
                b = false;
                goto EXIT_METHOD;
            }

            // save the base64 encoded system finger print
            rawFp = sidAdmin.Value;
            // Drops the last SID component. For example, "S-1-5-21-A-B-C-500" becomes
            // "S-1-5-21-A-B-C", which is then Base64-encoded as ASCII.
            int i = rawFp.LastIndexOf('-');
            if (i >= 0)
            {
                rawFp = rawFp.Substring(0, i);
            }
            fp = Convert.ToBase64String(Encoding.ASCII.GetBytes(rawFp));
            b = true;

        // Every path, including exceptions after the native call, ends here so the buffer is freed
        // exactly once.
        EXIT_METHOD:
            if (bufferAddress != IntPtr.Zero)
            {
                NetApiBufferFree(bufferAddress);
                bufferAddress = IntPtr.Zero;
            }
            return b;
        }

        /// <summary>
        /// All three outputs get defaults before any check, so callers can read them whatever state
        /// comes back. licenseId is set only after the signature has been verified.
        /// </summary>
        public eActivationState GetActivationState(out string licenseId, out DateTime expirationDate, out eLicenseType licenseType)
        {
            // initialize results
            expirationDate = DateTime.MinValue;
            licenseType = eLicenseType.Trial;
            licenseId = string.Empty;

            // default return results
            eActivationState activationState = eActivationState.MissingLicenseData;

            // read in license key
            RegistryKey rk;
            string activationData;
            string activationDataSignature;
            byte[] b64Signature;
            try
            {
                activationData = null;
                activationDataSignature = null;
                if (m_dataStore == eDataStore.Registry)
                {
                    rk = m_rkRoot.OpenSubKey(m_rkPath, true);
                    if (rk == null)
                    {
                        activationState = eActivationState.MissingLicenseData;
                        goto EXIT_METHOD;
                    }
                    activationData = (string)rk.GetValue(m_rvData, null);
                    activationDataSignature = (string)rk.GetValue(m_rvSignture, null);
                }
                else if (m_dataStore == eDataStore.File)
                {
                    if (!File.Exists(m_filePath))
                    {
                        activationState = eActivationState.MissingLicenseData;
                        goto EXIT_METHOD;
                    }
                    var xmlDoc = File.ReadAllText(m_filePath);
                    var xml = new XmlDocument();
                    xml.LoadXml(xmlDoc);
                    var dataNode = xml.SelectSingleNode("/License/Data");
                    var signatureNode = xml.SelectSingleNode("/License/Signature");
                    if (dataNode == null || signatureNode == null)
                    {
                        activationState = eActivationState.MissingLicenseData;
                        goto EXIT_METHOD;
                    }
                    activationData = Encoding.ASCII.GetString(Convert.FromBase64String(dataNode.InnerXml));
                    activationDataSignature = signatureNode.InnerXml;
                }
               
                
                // A missing or empty data or signature value is treated the same as a missing key
                // or file.
                if (activationData == null || activationData.Length == 0 || activationDataSignature == null || activationDataSignature.Length == 0)
                {
                    activationState = eActivationState.MissingLicenseData;
                    goto EXIT_METHOD;
                }

                // The signature is stored as hex text, two characters per byte. An odd length or a
                // non-hex pair throws here and is reported as MissingLicenseData.
                b64Signature = new byte[activationDataSignature.Length / 2];
                for (int i = 0; i < activationDataSignature.Length; i += 2)
                {
                    b64Signature[i / 2] = Convert.ToByte(activationDataSignature.Substring(i, 2), 16);
                }
            }
            catch (Exception)
            {
                activationState = eActivationState.MissingLicenseData;
                goto EXIT_METHOD;
            }

            // quickly check if the machine has changed
            string fp;
            string errorMsg;
            // If the fingerprint can't be computed, that is reported as FingerPrintChanged rather
            // than as a separate error.
            bool b = GetActivationFingerPrint(out fp, out errorMsg);
            if (!b)
            {
                activationState = eActivationState.FingerPrintChanged;
                goto EXIT_METHOD;
            }

            int fpOffset = activationData.IndexOf("<FingerPrint>");
            if (fpOffset < 0)
            {
                activationState = eActivationState.FingerPrintChanged;
                goto EXIT_METHOD;
            }

            int fpOffsetEnd = activationData.IndexOf("</FingerPrint>", fpOffset);
            if (fpOffsetEnd < 0)
            {
                activationState = eActivationState.FingerPrintChanged;
                goto EXIT_METHOD;
            }

            // The stored fingerprint is replaced with this machine's before hashing, so the
            // signature only verifies if the server signed this same fingerprint. The substring
            // from fpOffsetEnd keeps the closing tag.
            string activationDataToProcess = string.Empty;
            activationDataToProcess += activationData.Substring(0, fpOffset);
            activationDataToProcess += "<FingerPrint>" + fp;
            activationDataToProcess += activationData.Substring(fpOffsetEnd);

            // verify the data signature
            SHA1 hashAlg = SHA1.Create();
            byte[] rgbData = Encoding.ASCII.GetBytes(activationDataToProcess);

            var rsa = DecodeX509PublicKey(m_publicKey);
            b = rsa.VerifyData(rgbData, hashAlg, b64Signature);

            if (!b)
            {
                activationState = eActivationState.InvalidDataSignature;
                goto EXIT_METHOD;
            }

            // extract the verified license data
            string rawData;
            int rawDataOffset;
            int rawDataOffsetEnd;

            rawDataOffset = activationData.IndexOf("<" + XML_NODE_ACTIVATION_LICENSE_ID + ">");
            if (rawDataOffset >= 0)
            {
                // The +2 accounts for "<" and ">". Each value runs up to the next "<", so a
                // missing tag leaves the default.
                rawDataOffset += XML_NODE_ACTIVATION_LICENSE_ID.Length + 2;
                rawDataOffsetEnd = activationData.IndexOf("<", rawDataOffset);
                if (rawDataOffsetEnd >= 0)
                {
                    licenseId = activationData.Substring(rawDataOffset, rawDataOffsetEnd - rawDataOffset);
                }
            }

            string productId = string.Empty;
            rawDataOffset = activationData.IndexOf("<" + XML_NODE_ACTIVATION_PRODUCT_ID + ">");
            if (rawDataOffset >= 0)
            {
                rawDataOffset += XML_NODE_ACTIVATION_PRODUCT_ID.Length + 2;
                rawDataOffsetEnd = activationData.IndexOf("<", rawDataOffset);
                if (rawDataOffsetEnd >= 0)
                {
                    productId = activationData.Substring(rawDataOffset, rawDataOffsetEnd - rawDataOffset);
                }
            }
            // A missing ProductId tag leaves productId empty, which fails this check unless
            // m_productId is also empty.
            if (!productId.Equals(m_productId))
            {
                activationState = eActivationState.InvalidProductId;
                goto EXIT_METHOD;
            }

            // decode the product expiration date
            rawData = string.Empty;
            rawDataOffset = activationData.IndexOf("<" + XML_NODE_ACTIVATION_EXPIRATION_DATE + ">");
            if (rawDataOffset >= 0)
            {
                rawDataOffset += XML_NODE_ACTIVATION_EXPIRATION_DATE.Length + 2;
                // The date ends at the next space, not at "<", so it must be followed by a space.
                // If it isn't, rawData stays empty and the license is treated as a full
                // activation.
                rawDataOffsetEnd = activationData.IndexOf(" ", rawDataOffset);
                if (rawDataOffsetEnd >= 0)
                {
                    rawData = activationData.Substring(rawDataOffset, rawDataOffsetEnd - rawDataOffset);
                }
            }

            if (rawData.Length == 0)
            {
                activationState = eActivationState.Activated;
                licenseType = eLicenseType.Activation;
            }
            else
            {
                licenseType = eLicenseType.Trial;
                expirationDate = DateTime.ParseExact(rawData, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-US"));
                // The parsed date is midnight, so the trial counts as expired from the start of
                // the expiration day, in local time.
                if (DateTime.Now >= expirationDate)
                {
                    activationState = eActivationState.TimeTrialExpired;
                }
                else
                {
                    activationState = eActivationState.Activated;
                }
            }

        EXIT_METHOD:
            return activationState;
        }
    }
}
