/*
 * Hashes a message prefixed with a salt: the SHA-1 variants write each of the 20 digest bytes as
 * its decimal number, and MD5 returns the 16-byte digest as Base64. The overloads differ in where
 * the salt comes from (the shared strsalt or a Base64 argument) and how the message is encoded
 * (ASCII or UTF-8).
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Alritia.AppFrame
{
     public static class shaimd5
    {
        /// <summary>
        /// Public and mutable, so changing it changes every later hash from the methods that use
        /// it.
        /// </summary>
        public static string strsalt = "SALT_PLACEHOLDER";
        public static int  hashlen = 60;

      //生成hash校验码,ASCII编码
       public static String getHash(string mess)
        {
            byte[] sao = Encoding.ASCII.GetBytes(strsalt);
            // Encoding.ASCII turns any non-ASCII character into '?', so getUTF8Hash yields
            // different digits for such messages.
            byte[] bb = Encoding.ASCII.GetBytes(mess);
            // Holds the salt bytes followed by the message bytes, e.g. salt "ab" and message "c"
            // give bytes 61 62 63 in hex.
            byte[] buffer = new byte[bb.Length + sao.Length];
            for (int i = 0; i < sao.Length; i++)
            {
                buffer[i] = sao[i];
            }
            for (int j = 0; j < bb.Length; j++)
            {
                buffer[sao.Length+j] = bb[j];
            }
            HashAlgorithm hashed = new SHA1Managed();
            byte[] hashedmess = hashed.ComputeHash(buffer);
            string salt = null;
            // No padding or separator: byte 5 adds "5" and byte 255 adds "255", so the 20 bytes
            // give 20 to 60 digits.
            foreach (byte strdasa in hashedmess)
            {
                salt += strdasa.ToString();
            }
            if (salt.Length <= 60)
            {
                return salt;
            }
            return salt.Substring(0, hashlen);
        }

         //生成UTF8编码hash校验码
       public static String getUTF8Hash(string mess)
        {
            byte[] sao = Encoding.UTF8.GetBytes(strsalt);
            byte[] bb = Encoding.UTF8.GetBytes(mess);
            byte[] buffer = new byte[bb.Length + sao.Length];
            for (int i = 0; i < sao.Length; i++)
            {
                buffer[i] = sao[i];
            }
            for (int j = 0; j < bb.Length; j++)
            {
                buffer[sao.Length + j] = bb[j];
            }
            HashAlgorithm hashed = new SHA1Managed();
            byte[] hashedmess = hashed.ComputeHash(buffer);
            string salt = null;
            foreach (byte strdasa in hashedmess)
            {
                salt += strdasa.ToString();
            }
            if (salt.Length <= 60)
            {
                return salt;
            }
            return salt.Substring(0, hashlen);
        }

       public static  String MD5(string mess)
       {
           MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
           byte[] sao = Encoding.ASCII.GetBytes(strsalt);
           byte[] bb = Encoding.UTF8.GetBytes(mess);
           byte[] buffer = new byte[bb.Length + sao.Length];
           for (int i = 0; i < sao.Length; i++)
           {
               buffer[i] = sao[i];
           }
           for (int j = 0; j < bb.Length; j++)
           {
               buffer[sao.Length + j] = bb[j];
           }
           byte[] hash_byte = md5.ComputeHash(buffer);
           // 16 bytes encode to 24 Base64 characters, the last two always "==".
           return Convert.ToBase64String(hash_byte);
       }

        //带额外参数的生成hash校验码
       public static String getHash(string mess,string salt)
        {
            if (salt == null)
            {
                return null;
            }
            // Here the salt is decoded from Base64, so invalid text throws FormatException;
            // strsalt is not used.
            byte[] sao = Convert.FromBase64String(salt);
            byte[] bb = Encoding.ASCII.GetBytes(mess);
            byte[] buffer = new byte[bb.Length + sao.Length];
            for(int i=0;i<sao.Length;i++)
            {
                buffer[i]=sao[i];     
            }
            for (int j = 0; j < bb.Length; j++)
            {
                buffer[sao.Length + j] = bb[j];
            }
            HashAlgorithm hashed = new SHA1Managed();
            byte[] hashedmess = hashed.ComputeHash(buffer);
            string result=null;
            foreach(byte strdasa in hashedmess)
            {
              result+=strdasa.ToString();
            }

            // Unlike the one-argument getHash, this result is not cut to hashlen.
            return result;
        }
    }
}
