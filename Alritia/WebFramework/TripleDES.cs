/*
 * Wraps TripleDES in CBC mode with PKCS7 padding to turn UTF-8 text into Base64 ciphertext and
 * back. Keys and IVs travel as Base64 strings. KeyMaker generates a random pair in that form,
 * while Encrypter and Decrypter decode the pair through Common and build a transform once in their
 * constructors. Common holds the Base64 and UTF-8 conversions that both sides share.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Data;
namespace Alritia.WebFramework
{
    public class Decrypter //解密
    {
        private ICryptoTransform decrypter;

        /// <summary>
        /// Key and IV must be Base64 strings equal to the ones the text was encrypted with.
        /// TripleDES takes a 16- or 24-byte key and an 8-byte IV, and other sizes throw when
        /// assigned.
        /// </summary>
        public Decrypter(string Key, string IV)
        {
            TripleDES des = TripleDES.Create();
            des.Key = Common.Str2Byte(Key);
            des.IV = Common.Str2Byte(IV);
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            decrypter = des.CreateDecryptor();
        }
        public string DecryptString(string InputString)
        {
            // Input is Base64 as produced by EncryptString. A wrong key or altered ciphertext
            // usually fails the PKCS7 padding check and throws a CryptographicException.
            byte[] encryBytes = Common.Str2Byte(InputString);
            byte[] decryBytes = decrypter.TransformFinalBlock(encryBytes, 0, encryBytes.Length);
            return Common.NormalByte2Str(decryBytes);
        }

    }

    public class KeyMaker
    {
        private string key;
        private string iv;
        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
        public string Iv
        {
            get
            {
                return iv;
            }
            set
            {
                iv = value;
            }
        }
        /// <summary>
        /// Each instance holds a fresh random key and IV as Base64 strings, ready to pass to the
        /// Encrypter and Decrypter constructors.
        /// </summary>
        public KeyMaker()
        {
            TripleDES des = TripleDES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            des.GenerateKey();
            des.GenerateIV();
            key = Common.Byte2Str(des.Key);
            iv = Common.Byte2Str(des.IV);
        }
    }
    //	公用函剕,在此类里加添公用的static方汄
    public class Common
    {
        // 二迕刢字符串转椌成byte数组
        public static byte[] Str2Byte(string Str)
        {
            return Convert.FromBase64String(Str);
        }

        // byte数组转椌成二迕刢字符串
        public static string Byte2Str(byte[] Byt)
        {
            return Convert.ToBase64String(Byt);

        }

        // 普違字符串转椌成byte数组
        public static byte[] NormalStr2Byte(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }

        // byte数组转椌成普違字符串
        public static string NormalByte2Str(byte[] Byt)
        {
            return Encoding.UTF8.GetString(Byt);
        }
    }
    public class Encrypter//加密
    {
        private ICryptoTransform encrypter;

        /// <summary>
        /// Must be given the same Base64 key and IV as the Decrypter that will read the output.
        /// </summary>
        public Encrypter(string Key, string IV)
        {
            TripleDES des = TripleDES.Create();
            des.Key = Common.Str2Byte(Key);
            des.IV = Common.Str2Byte(IV);
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            encrypter = des.CreateEncryptor();
        }
        public string EncryptString(string InputString)
        {
            byte[] arrInput = Common.NormalStr2Byte(InputString);
            // Output length is the input byte count rounded up to the next multiple of 8; for
            // example, 5 bytes become 8 and 8 bytes become 16. Base64 then adds roughly a third to
            // that length.
            byte[] arrOutput = encrypter.TransformFinalBlock(arrInput, 0, arrInput.Length);
            return Common.Byte2Str(arrOutput);
        }

    }
}
