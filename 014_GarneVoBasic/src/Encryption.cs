/*
 * Encrypts and decrypts strings with a password. The text is encoded as UTF-16, encrypted with
 * Rijndael using a key and IV that PBKDF2 derives from the password and a fixed salt, and carried
 * as Base64. Both public methods must derive key and IV the same way for a round trip to work.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Security.Permissions;

namespace GarneVo.Basic {
  public class Encryption {
    private static byte[] EncryptString(byte[] clearText, byte[] key, byte[] iv) {
      MemoryStream ms = new MemoryStream();
      Rijndael alg = Rijndael.Create();
      alg.Key = key;
      alg.IV = iv;
      CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
      cs.Write(clearText, 0, clearText.Length);
      // Closing the CryptoStream writes the final padded block, so ms is read only after it.
      cs.Close();
      return ms.ToArray();
    }
    
    public static string EncryptString(string clearText, string password) {
      byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
      byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
      Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, salt);
      // GetBytes continues the same derived stream, so the IV is the 16 bytes that follow the
      // 32-byte key. DecryptString requests them in the same order.
      var key = pdb.GetBytes(32);
      var iv = pdb.GetBytes(16);
      var encryptedData = EncryptString(clearBytes, key, iv);

      return Convert.ToBase64String(encryptedData);
    }

    private static byte[] DecryptString(byte[] cipherData, byte[] key, byte[] iv) {
      MemoryStream ms = new MemoryStream();
      Rijndael alg = Rijndael.Create();
      alg.Key = key;
      alg.IV = iv;
      CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
      cs.Write(cipherData, 0, cipherData.Length);
      cs.Close();
      return ms.ToArray();
    }
    
    public static string DecryptString(string cipherText, string password) {
      byte[] cipherBytes = Convert.FromBase64String(cipherText);
      byte[] salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
      Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, salt);
      var key = pdb.GetBytes(32);
      var iv = pdb.GetBytes(16);
      var decryptedData = DecryptString(cipherBytes, key, iv);

      return Encoding.Unicode.GetString(decryptedData);
    }
  }
}
