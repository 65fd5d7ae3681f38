/*
 * Stores a password only as a SHA-256 hash over a random per-password byte prefix, the UTF-8
 * password and, if set, the UTF-8 name. Candidates are checked by recomputing that hash. The
 * prefix and hash are replaced together on construction and on a verified change. Both are written
 * to and read from a "password" configuration node as Base64 attributes. A default-constructed
 * instance verifies nothing until Load has supplied both values.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using DorviTro.Core.Utils;
using DorviTro.Core.Diagnostics;

namespace DorviTro.Core.Security
{
    /// <summary>
    /// Represents a class for secure passwords. The "name" is optional. 
    /// </summary>
    public class Password : IStorable
    {
        private string name;
        private byte[] storedHash;
        private byte[] addOn;

        /// <summary>
        /// Random.Next excludes its upper bound, so prefix lengths run from 6 to 14 bytes.
        /// </summary>
        private readonly int MinAddOnLength = 6; //min size of the hash additional data (bytes)
        private readonly int MaxAddOnLength = 15; //max size of the hash additional data (bytes)

        private Random randomGenerator = new Random();

        #region public methods
        public Password()
        {
        }

        public Password(string pwd)
            : this(string.Empty, pwd)
        { 
        }

        public Password(string name, string pwd)
        {
            this.name = name;
            this.addOn = this.GenerateRandomBytes(MinAddOnLength, MaxAddOnLength);
            this.storedHash = this.CalculatePasswordHash(pwd);
        }

        public string Name
        {
            get { return name; }
        }

        public bool Verify(string pwd)
        {
            return this.Verify(string.Empty, pwd);
        }

        public bool Verify(string name, string pwd)
        {
            // A stored non-empty name must match exactly; with no stored name, any name passes.
            // The one-argument overload passes an empty name, so it only succeeds for unnamed
            // passwords.
            if (!string.IsNullOrEmpty(this.name) && this.name != name)
            {
                return false;
            }
            // Both fields stay null after the parameterless constructor until Load fills them.
            if (storedHash == null || addOn == null)
            {
                Trace.WriteInfo("The password was not correctly initialized. The verification therefor fails.");
                return false;
            }
            // The hash mixes in the stored name, not the name argument.
            var hash = this.CalculatePasswordHash(pwd);
            // Both hashes must have equal length and every byte equal. SHA-256 output is 32 bytes,
            // so lengths differ only when a loaded hash has another size.
            if (storedHash.Length == hash.Length)
            {
                for (var i = 0; i < this.storedHash.Length; i++)
                {
                    if (storedHash[i] != hash[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public bool ChangePassword(string oldPwd, string newPwd)
        {
            return this.ChangePassword(this.name, oldPwd, newPwd);
        }

        public bool ChangePassword(string name, string oldPwd, string newPwd)
        {
            if (this.Verify(name, oldPwd))
            {
                // A new prefix is drawn before hashing, because CalculatePasswordHash reads addOn
                // from the field.
                this.addOn = this.GenerateRandomBytes(MinAddOnLength, MaxAddOnLength);
                this.storedHash = this.CalculatePasswordHash(newPwd);
                return true;
            }
            return false;
        }
        #endregion


        private byte[] GenerateRandomBytes(int minLen, int maxLen)
        {
            // The length is chosen by System.Random and the content by the cryptographic
            // generator.
            var data = new byte[this.randomGenerator.Next(minLen, maxLen)];
            using (var cryptoRandom = new RNGCryptoServiceProvider())
            {
                cryptoRandom.GetBytes(data);
            }
            return data;
        } 

        private byte[] CalculatePasswordHash(string pwd)
        {
            byte[] result;

            var encoding = Encoding.UTF8;

            if (pwd==null)
            {
                pwd = string.Empty;
            }
            // A missing prefix is replaced by an empty one, so the hash then covers only the
            // password and the name.
            if (this.addOn==null)
            {
                this.addOn = new byte[0];
            }

            // The buffer is sized by GetMaxByteCount, which is an upper bound. pos counts the
            // bytes actually written, and only that prefix is hashed; for example, an 8-byte
            // prefix plus "abc" gives pos 11.
            var dataLen = this.addOn.Length + encoding.GetMaxByteCount(pwd.Length);
            if (!string.IsNullOrEmpty(this.name))
            {
                dataLen += encoding.GetMaxByteCount(this.name.Length);
            }

            var data = new byte[dataLen];

            Array.Copy(this.addOn, 0, data, 0, this.addOn.Length);
            var pos = this.addOn.Length;
            pos += encoding.GetBytes(pwd, 0, pwd.Length, data, pos);
            if (!string.IsNullOrEmpty(this.name))
            {
                pos += encoding.GetBytes(name, 0, name.Length, data, pos);
            }

            using (HashAlgorithm cryptoProvider = new SHA256Managed())
            {
                result = cryptoProvider.ComputeHash(data, 0, pos);
            }

            return result;
        }

        /// <summary>
        /// Loads the entry from the configuration node.
        /// </summary>
        /// <param name="node">The configuration node.</param>
        public void Load(CfgNode node)
        {
            CfgNode passwordNode = node.GetNode("password");
            var encHash = passwordNode.GetAttributeValue("hash");
            var encaddOn = passwordNode.GetAttributeValue("addOn");
            try
            {
                // Both attributes must be present; otherwise the current hash, prefix and name
                // stay as they were.
                if (!string.IsNullOrEmpty(encHash) && !string.IsNullOrEmpty(encaddOn))
                {
                    this.storedHash = Convert.FromBase64String(encHash);
                    this.addOn = Convert.FromBase64String(encaddOn);
                    //name is only loaded if hash and addOn exist
                    this.name = passwordNode.GetAttributeValue("name", string.Empty); 
                }
            }
            catch (Exception ex)
            {
                // Invalid Base64 is logged here and not rethrown.
                Trace.Write(TraceTypes.Error, "Loading of stored password failed");
                Trace.Write(ex);
            }
        }

        /// <summary>
        /// Saves the specified node.
        /// </summary>
        /// <param name="node">The configuration node.</param>
        public void Save(CfgNode node)
        {
            CfgNode passwordNode = node.GetNode("password");
            // The name attribute is written only when set, matching Load, which falls back to an
            // empty name.
            if (!string.IsNullOrEmpty(this.name))
            {
                passwordNode.SetAttributeValue("name", this.name);
            }
            passwordNode.SetAttributeValue("hash", Convert.ToBase64String(this.storedHash));
            passwordNode.SetAttributeValue("addOn", Convert.ToBase64String(this.addOn));
        }
    }
}
