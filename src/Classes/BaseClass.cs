using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BaseClass
{
    public static class Text
    {
        /// <summary>
        /// The text without the characters that could break out of SQL or markup: ' " &lt; &gt;
        /// </summary>
        public static string SecureText(string text)
        {
            foreach (char c in "'\"<>")
            {
                text = text.Replace(c.ToString(), "");
            }
            return text;
        }

        /// <summary>
        /// The number in full-width digits, so that it lines up with Chinese text: 12 gives １２.
        /// </summary>
        public static string StrTo2Char(int value)
        {
            return new string(value.ToString().Select(c => (char)(c - '0' + '０')).ToArray());
        }

        public static class Encryption
        {
            /// <summary>
            /// Decrypts Base64 AES-256-CBC text: the key is the SHA-256 of sKey's UTF-8 bytes, the IV
            /// their MD5.
            /// </summary>
            public static string AESDecode(string sCipher, string sKey)
            {
                byte[] key = Encoding.UTF8.GetBytes(sKey);
                byte[] data = System.Convert.FromBase64String(sCipher);
                using (Aes aes = Aes.Create())
                using (SHA256 sha = SHA256.Create())
                using (MD5 md5 = MD5.Create())
                using (ICryptoTransform decryptor = aes.CreateDecryptor(sha.ComputeHash(key), md5.ComputeHash(key)))
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }
    }

    public static class Convert
    {
        /// <summary>
        /// The value as T, or tDefault when it cannot be converted.
        /// </summary>
        public static T ChangeType<T>(object value, T tDefault)
        {
            try
            {
                return (T)System.Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                return tDefault;
            }
        }

        /// <summary>
        /// "yyyyMM" as "yyy/MM" of the Republic of China calendar (year less 1911): 201307 gives 102/07.
        /// </summary>
        public static string ConvAdYM(string sAdYM)
        {
            return (int.Parse(sAdYM.Substring(0, 4)) - 1911).ToString("000") + "/" + sAdYM.Substring(4, 2);
        }
    }

    public static class Date
    {
        /// <summary>
        /// Today as "yyyyMMdd".
        /// </summary>
        public static string GetCurrentAdDate()
        {
            return DateTime.Now.ToString("yyyyMMdd");
        }

        /// <summary>
        /// This month as "yyyyMM".
        /// </summary>
        public static string GetCurrentAdYM()
        {
            return DateTime.Now.ToString("yyyyMM");
        }

        /// <summary>
        /// Today as "yyyMMdd" of the Republic of China calendar: 2026-12-13 gives 1151213.
        /// </summary>
        public static string GetCurrentRocDate()
        {
            return (DateTime.Now.Year - 1911).ToString("000") + DateTime.Now.ToString("MMdd");
        }
    }
}
