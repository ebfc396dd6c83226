/*
 * Decrypts the licence and transaction records held in an XML config file, and returns the records
 * only when the licence covers the configured card scheme. The licence is decrypted with a key
 * derived from built-in constants. The decrypted licence text then serves as the password for the
 * key that decrypts the records, so the two steps must run in this order.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml;

namespace PritaTor
{
    public class PritaTor
    {
        /// <summary>
        /// Password for the licence key only. The salt and IV below are reused by both decryptors.
        /// </summary>
        private static readonly string sBasePasswordHash = "PASSWORD_PLACEHOLDER";

        private static readonly string sBaseSaltKey = "SALT_PLACEHOLDER";

        private static readonly string sBaseVIKey = "IV_PLACEHOLDER_1";

        public string ProduceClearedTransactionRcds(string strConfigXmlFile)
        {
            XmlDocument xmlEvlevexFileLoaderDetails = new XmlDocument();

            xmlEvlevexFileLoaderDetails.Load(strConfigXmlFile);

            // The root element must have License, CardScheme and TransactionRecords children.
            string strEncryptedLicenseKey = xmlEvlevexFileLoaderDetails.DocumentElement["License"].InnerXml.ToString();

            string strDecryptedLicenseKey = DecryptLicenseKey(strEncryptedLicenseKey);

            string strCardScheme = xmlEvlevexFileLoaderDetails.DocumentElement["CardScheme"].InnerXml.ToString();

            // Only the licence is upper-cased, so CardScheme must already be upper case to match.
            // For example, licence "visa,mc" becomes "VISA,MC", which contains "VISA" but not
            // "visa".
            if(!strDecryptedLicenseKey.ToUpper().Contains(strCardScheme))
            {
                return "Invalid License";
            }

            string strEncryptedTransactionRcds = xmlEvlevexFileLoaderDetails.DocumentElement["TransactionRecords"].InnerXml.ToString();

            string strDecryptedTransactionRcds = DecryptTransactionRcds(strDecryptedLicenseKey, strEncryptedTransactionRcds);

            return strDecryptedTransactionRcds;
        }

        private string DecryptLicenseKey(string encryptedLicenseKey)
        {
            byte[] bytEncryptedLicenseKey = Convert.FromBase64String(encryptedLicenseKey);

            // This Rfc2898DeriveBytes constructor uses its default PBKDF2 settings. Requesting
            // 256/8 = 32 bytes gives a 256-bit key.
            Rfc2898DeriveBytes objDeriveBytes = new Rfc2898DeriveBytes(sBasePasswordHash, Encoding.ASCII.GetBytes(sBaseSaltKey));
            byte[] bytDerivedKeyBaseBytes = objDeriveBytes.GetBytes(256 / 8);

            RijndaelManaged objRijndaelManaged = new RijndaelManaged();
            objRijndaelManaged.Mode = CipherMode.CBC;
            // With no padding, the ciphertext must be a whole number of 16-byte blocks, and the
            // plaintext is the same length. That is why the output buffer is sized to the
            // ciphertext.
            objRijndaelManaged.Padding = PaddingMode.None;

            ICryptoTransform objICryptoTransform = objRijndaelManaged.CreateDecryptor(bytDerivedKeyBaseBytes, Encoding.ASCII.GetBytes(sBaseVIKey));

            MemoryStream objMemoryStream = new MemoryStream(bytEncryptedLicenseKey);
            CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, objICryptoTransform, CryptoStreamMode.Read);

            byte[] bytDecryptedBytes = new byte[bytEncryptedLicenseKey.Length];
            // The count actually read bounds the decoded text. Trailing NUL characters are then
            // trimmed off.
            int decryptedByteCount = objCryptoStream.Read(bytDecryptedBytes, 0, bytDecryptedBytes.Length);

            objMemoryStream.Close();
            objCryptoStream.Close();

            return Encoding.UTF8.GetString(bytDecryptedBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }

        private string DecryptTransactionRcds(string strLicenseKey, string encryptedTransactionRcds)
        {
            byte[] bytEncryptedTransactionRcds = Convert.FromBase64String(encryptedTransactionRcds);

            Rfc2898DeriveBytes objDeriveBytes = new Rfc2898DeriveBytes(strLicenseKey, Encoding.ASCII.GetBytes(sBaseSaltKey));
            byte[] bytDerivedKeyBaseBytes = objDeriveBytes.GetBytes(256 / 8);

            RijndaelManaged objRijndaelManaged = new RijndaelManaged();
            objRijndaelManaged.Mode = CipherMode.CBC;
            objRijndaelManaged.Padding = PaddingMode.None;

            ICryptoTransform objICryptoTransform = objRijndaelManaged.CreateDecryptor(bytDerivedKeyBaseBytes, Encoding.ASCII.GetBytes(sBaseVIKey));

            MemoryStream objMemoryStream = new MemoryStream(bytEncryptedTransactionRcds);
            CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, objICryptoTransform, CryptoStreamMode.Read);

            byte[] bytDecryptedBytes = new byte[bytEncryptedTransactionRcds.Length];
            // ReadAtLeast keeps reading until the buffer is full or the stream ends. Passing false
            // returns a short count instead of throwing.
            int decryptedByteCount = objCryptoStream.ReadAtLeast(bytDecryptedBytes, bytDecryptedBytes.Length, false);

            objMemoryStream.Close();
            objCryptoStream.Close();

            return Encoding.UTF8.GetString(bytDecryptedBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }
    }
}
