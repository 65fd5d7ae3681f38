/*
 * Singleton that wraps Encryption.EncryptString and DecryptString with one fixed key constant, and
 * that builds random URL-safe JPEG file names.
 */
using System;
using System.Text;
using System.Web;
using GarneVo.Basic;

namespace Pridanex.HR600.BusinessLayer.Encrypten
{
    public class EncryptenService
    {
        private const string Encrypter = "<encryption-key>";

        public static EncryptenService Instance { get; }

        static EncryptenService()
        {
            Instance = new EncryptenService();
        }

        public string Encrypt(string clearText)
        {
            return Encryption.EncryptString(clearText, Encrypter);
        }

        public string Decrypt(string cipherText)
        {
            return Encryption.DecryptString(cipherText, Encrypter);
        }

        /// <summary>
        /// A GUID string is 36 ASCII characters, so its 36 bytes encode to 48 base64 characters
        /// with no padding. UrlTokenEncode replaces '+' and '/' and appends the padding count '0',
        /// giving 49 characters plus ".jpg".
        /// </summary>
        public string GetRandomJpegName()
        {
            string guid = Guid.NewGuid().ToString();
            byte[] bytes = Encoding.UTF8.GetBytes(guid);
            return String.Format("{0}.jpg", HttpServerUtility.UrlTokenEncode(bytes));
        }
    }
}
