/*
 * Shifts characters by a key within the printable ASCII range 32 to 126. For encriptar, the
 * shifted text is also written as uppercase hex. The class is exposed to COM.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace AplGen
{
    [ComVisible(true)]
    [Guid("9379B8B4-7AB0-4D8B-9F81-2A884113CEAA")]
    [ProgId("SyreVia.CriptografiaCesar")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class CriptografiaCesar
    {
        /// <summary>
        /// Shifts first and then hex-encodes. decriptarCesar reverses only the shift.
        /// </summary>
        public string encriptar(int chave, string texto)
        {
            string str = this.encriptarCesar(chave, texto);
            string s = encodeHex(str);
            return s;

        }

        public string encriptarCesar(int chave, string texto)
        {
            StringBuilder encriptado = new StringBuilder();

            for (int i = 0, tamanho = texto.Length; i < tamanho; i++)
            {
                int c = texto[i] + chave;
                // Values above 126 wrap back by the 94-character width. Key 3 on '}' (125) gives
                // 128, which wraps to 34 ('"').
                while (c > 126)
                    c -= 94;
                
                encriptado.Append((char)c);
            }

            return encriptado.ToString();
        }

        public string decriptarCesar(int chave, string textoCifrado)
        {

            StringBuilder decriptado = new StringBuilder();

            for (int i = 0, tamanho = textoCifrado.Length; i < tamanho; i++)
            {

                int c = textoCifrado[i] - chave;
                // This mirrors the encrypt wrap: 34 minus 3 is 31, which is below 32, so adding 94
                // restores 125 ('}').
                while (c < 32)
                    c += 94;

                decriptado.Append((char)c);
            }

            return decriptado.ToString();
        }
        public string encodeHex(string input)
        {

            // Encoding.Default gives the bytes, and BitConverter output such as "41-42" becomes
            // "4142" once the dashes are removed.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(input);
            string convertstring = BitConverter.ToString(bytes);

            convertstring = convertstring.Replace("-", "");

            return convertstring;
        }

    }
}
