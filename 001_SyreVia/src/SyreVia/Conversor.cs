using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SyreVia
{
    #region Conversor
    [Guid("DFC8BE8F-D44A-4b98-9ABC-DA61F50BB627")]
    [ProgId("SyreVia.Conversor")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class Conversor
    {
        /// <summary>
        /// Converte um String de um enconding para UTF8
        /// </summary>
        /// <param name="strAnsi"></param>
        /// <returns> String 64 UTF8 </returns>
        public string AnsiToEncodingUTF8(string strAnsi)
        {
            // The text is round-tripped through code page 1252, so characters that 1252 cannot
            // represent become '?' before the UTF-8 Base64 is produced. strReturn is computed but
            // not returned.
            string strReturn;

            // Pega os bytes da string
            byte[] ansiBytes = System.Text.Encoding.GetEncoding(1252).GetBytes(strAnsi);

            // Converte os bytes da codificação da string (Encoding1252) para UTF-8
            byte[] UTF8Bytes = System.Text.Encoding.Convert(System.Text.Encoding.GetEncoding(1252), System.Text.Encoding.UTF8, ansiBytes);

            // Pega a string correta no formato UTF-8
            strReturn = System.Text.Encoding.UTF8.GetString(UTF8Bytes);
            return Convert.ToBase64String(UTF8Bytes);
        }
        /// <summary>
        /// Recebe uma string e converte para 64 encodando em ansi
        /// </summary>
        /// <param name="strAnsi"></param>
        /// <returns>String Convertida em B64 Encodada em ANSI</returns>
        public string EncodingAnsi(string strAnsi)
        {
            // Returns Base64 of the code page 1252 bytes. Example: "é" becomes the byte 0xE9,
            // which encodes as "6Q==".
            byte[] ansiBytes = System.Text.Encoding.GetEncoding(1252).GetBytes(strAnsi);

            return Convert.ToBase64String(ansiBytes);
        }
        /// <summary>
        /// Recebe uma string B64 e converte para a lista de bytes separados por vírgula
        /// </summary>
        /// <param name="str64"></param>
        /// <returns></returns>
        public string String64ArrDecode(string str64)
        {
            string teste = string.Empty;

            try
            {
                Byte[] b = Convert.FromBase64String(str64);

                foreach (Byte b1 in b)
                {
                    teste = teste + b1.ToString() + ",";
                }
            }
            catch (Exception ex)
            {
                // On invalid Base64, returns "-1 " followed by the exception message instead of
                // throwing.
                return "-1 " + ex.Message;
            }
            // Removes the trailing comma. Example: "AQI=" gives "1,2".
            if (teste.Length > 0)
                teste = teste.Remove(teste.Length - 1, 1);

            return teste;
        }
        public string Base64Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public string HmacSha1(string input, string sKey)
        {
            byte[] baskey = Encoding.UTF8.GetBytes(sKey);
            byte[] baData = Encoding.UTF8.GetBytes(input);
            using (var hmacsha1 = new HMACSHA1(baskey))
            {
                // Returns lowercase hex with no separators: 40 characters for the 20-byte SHA-1
                // MAC.
                hmacsha1.Key = baskey;
                byte[] hashmessage = hmacsha1.ComputeHash(baData);
                return BitConverter.ToString(hashmessage).Replace("-", "").ToLower();
            }
        }
    }
    #endregion
}
