using System;
using System.Security.Cryptography;
using System.Text;

namespace DeploymentWizard
{
    /// <summary>
    /// Encrypts the values kept in the config file and the server token: AES with zero padding,
    /// written as Base64 text so that it can sit in XML.
    /// </summary>
    public static class Cryptography
    {
        private static readonly byte[] abKey = Encoding.ASCII.GetBytes("UpgradeAngel-WrenchENT.NET-Key32");
        private static readonly byte[] abIV = Encoding.ASCII.GetBytes("UpgradeAngel-IV!");

        /// <summary>
        /// Encrypts a text
        /// </summary>
        /// <returns>int: 1 Success -1 Failure</returns>
        public static int Encrypt_String(string vsPlain, ref string rsCipher, ref string rsErr)
        {
            try
            {
                byte[] abPlain = Encoding.UTF8.GetBytes(vsPlain);
                rsCipher = Convert.ToBase64String(Transform(abPlain, true));
                return 1;
            }
            catch (Exception oEx)
            {
                rsErr = oEx.Message;
                return -1;
            }
        }

        /// <summary>
        /// Decrypts a text that Encrypt_String wrote; the result may end in "\0" padding.
        /// </summary>
        /// <returns>int: 1 Success -1 Failure</returns>
        public static int Decrypt_String(string vsCipher, ref string rsPlain, ref string rsErr)
        {
            try
            {
                byte[] abCipher = Convert.FromBase64String(vsCipher);
                rsPlain = Encoding.UTF8.GetString(Transform(abCipher, false));
                return 1;
            }
            catch (Exception oEx)
            {
                rsErr = oEx.Message;
                return -1;
            }
        }

        private static byte[] Transform(byte[] abInput, bool bEncrypt)
        {
            using (Aes oAes = Aes.Create())
            {
                oAes.Padding = PaddingMode.Zeros;
                using (ICryptoTransform oTransform = bEncrypt ? oAes.CreateEncryptor(abKey, abIV) : oAes.CreateDecryptor(abKey, abIV))
                    return oTransform.TransformFinalBlock(abInput, 0, abInput.Length);
            }
        }
    }
}
