/*
 * Turns strings into keyed SHA-256 digests. The input is prefixed with a fixed key, the
 * application key and a backslash, hashed as ASCII and returned as Base64, so the result cannot be
 * turned back into the input.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Talrenix.Utilities
{
    public class EncryptHash : IDisposable
    {
        private string _sKeyCode;
        private SHA256Managed sha256;

        public EncryptHash(string AppKey)
        {
            _sKeyCode = "HASH_KEY_PLACEHOLDER" + AppKey;
            sha256 = new SHA256Managed();
        }
        public static string PropToString(string PropName, string PropData)
        {
            string sRet;
            // An empty property name is replaced by the current local time, so the same data then
            // hashes differently from call to call.
            if (PropName.Length < 1)
            {
                sRet = DateTime.Now.ToString() + "\\" + PropData;
            }
            else
            {
                sRet = PropName + "\\" + PropData;
            }
            return sRet;
        }

        public string Encrypt(string PropName, string PropData)
        {
            return Encrypt(PropToString(PropName, PropData));
        }
       

        public string Encrypt(string sInput)
        {
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(_sKeyCode + "\\" + sInput);
            byte[] EncTable = sha256.ComputeHash(buffer);
            return Convert.ToBase64String(EncTable);
            
        }

        public void Dispose()
        {
            sha256.Clear();
            _sKeyCode = "";
            GC.SuppressFinalize(this);
        }
    }
}
