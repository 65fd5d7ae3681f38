using System;
using System.Security.Cryptography;
using System.Text;

namespace Pridanex.HRSoft.Framework.Common.Utils
{
    public static class HashHelper
    {
        /// <summary>
        /// The same text always gives the same Guid: the MD5 hash (16 bytes) of its UTF-8 bytes.
        /// </summary>
        public static Guid HashGuid(string text)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
