/*
 * Reverses a character-additive cipher keyed by a repeating string. vl_cst_encryptor keeps the
 * key, the plain text and the encrypted text in public fields. of_set adds key codes to plain
 * characters, of_decrypt subtracts them from encrypted characters, and of_getraw reads the plain
 * result. fn_desencripta_senha drives the decrypt path with a fixed key.
 */
using System;
using System.Text;

namespace AplGen
{
    public class Criptografia_PB
    {
        public string fn_desencripta_senha(string p_ssenha)
        {
            Criptografia_PB.vl_cst_encryptor l_encryptor_pb = null;
            string l_ssenha;
            l_ssenha = p_ssenha;
            l_encryptor_pb = new Criptografia_PB.vl_cst_encryptor();
            // of_decrypt loops over the current length of is_raw. A placeholder of '?' characters
            // with the input's length is set first, so that many characters get decrypted. The
            // placeholder's own encrypted output is discarded.
            l_encryptor_pb.of_set(new string('?', l_ssenha.Length));
            l_encryptor_pb.of_decrypt("MWA", l_ssenha);
            // of_decrypt returns the previous is_raw, so the decrypted text is read back through
            // of_getraw.
            l_ssenha = l_encryptor_pb.of_getraw();
            return l_ssenha;
        }


        /// <summary>
        /// Holds state between calls: is_key is the repeating key, is_raw the plain text and
        /// is_encrypted the cipher text. Each method reads or overwrites these fields.
        /// </summary>
        public class vl_cst_encryptor
        {
            public string is_key = "CGI";
            public string is_raw;
            public string is_encrypted;
            public const uint CALG_SHA2 = 32780;



            protected int? s_nLimite;

            public string of_set(string thestr)
            {
                string ls_chr = "";
                string ls_ret = "";
                char lc_char;
                int ln_count = 0;
                int ln_count1 = 0;
                Int16? ln_lenkey = 0;
                Int16? ln_lenraw = 0;
                Int16? ln_keyval = 0;
                Int16? ln_rawval = 0;
                ls_chr = is_raw;
                is_raw = thestr;
                ln_count1 = 0;
                ln_lenkey = (Int16?)is_key?.Length;
                ln_lenraw = (Int16?)is_raw?.Length;
                is_encrypted = "";
                ln_count = 0;
                // Each plain character's code is added to the key character at the same position
                // modulo the key length. With key "AB" and text "AAA", the sums are 65+65, 65+66
                // and 65+65, giving codes 130, 131 and 130.
                while (ln_count <= ln_lenraw - 1)
                {
                    ln_rawval = (Int16?)Char.ConvertToUtf32(is_raw, ln_count);
                    ln_keyval = (Int16?)Char.ConvertToUtf32(is_key, ln_count1);
                    lc_char = (char)(Int16)(ln_rawval + ln_keyval).Value;
                    is_encrypted += lc_char;
                    ln_count1 += 1;
                    // Resets the key index so the key repeats across the text.
                    if (ln_count1 == (Int16?)is_key?.Length)
                    {
                        ln_count1 = 0;
                    }
                    ln_count = ln_count + 1;
                }

                return is_encrypted;
            }


            public string of_getraw()
            {
                return is_raw;
            }

            public string of_decrypt(string thestr)
            {
                System.Text.Encoding windows1252 = System.Text.Encoding.GetEncoding("windows-1252");
                string ls_chr = "";
                string ls_ret = "";
                char lc_char;
                int ln_count = 0;
                int ln_count1 = 0;
                Int16? ln_lenkey = 0;
                Int16? ln_lenraw = 0;
                Int16? ln_keyval = 0;
                Int16? ln_rawval = 0;
                ls_chr = is_raw;
                is_encrypted = thestr;
                ln_count1 = 0;
                ln_lenkey = (Int16?)is_key?.Length;
                ln_lenraw = (Int16?)is_raw?.Length;
                is_raw = "";
                ln_count = 0;
                // Iterates over the length captured from is_raw before it was cleared, not over
                // the length of thestr.
                while (ln_count <= ln_lenraw - 1)
                {
                    // Encodes the rest of the string in windows-1252 and takes the first byte,
                    // which is the byte of the character at ln_count. Characters above 127
                    // therefore count by their code-page byte, not their Unicode value.
                    ln_rawval = (Int16?)windows1252.GetBytes(is_encrypted.Substring(ln_count))[0];
                    ln_keyval = (Int16?)Char.ConvertToUtf32(is_key, ln_count1);
                    lc_char = (char)(Int16)(ln_rawval - ln_keyval).Value;
                    is_raw += lc_char;
                    ln_count1 += 1;
                    if (ln_count1 == (Int16?)is_key?.Length)
                    {
                        ln_count1 = 0;
                    }
                    ln_count = ln_count + 1;
                }
                // Returns the plain text that was in is_raw before this call, not the newly
                // decrypted text.
                return ls_chr;
            }

            /// <summary>
            /// The key stays set on the instance, so later calls keep using it.
            /// </summary>
            public string of_decrypt(string thekey, string thetext)
            {
                of_setkey(thekey);

                return of_decrypt(thetext);
            }

            /// <summary>
            /// Returns the key that was replaced.
            /// </summary>
            public string of_setkey(string thekey)
            {
                string ls_prev;
                ls_prev = is_key;
                is_key = thekey;

                return ls_prev;
            }

            /// <summary>
            /// Replaces the key and then encrypts thetext with it.
            /// </summary>
            public string of_set(string thetext, string thekey)
            {
                of_setkey(thekey);

                return of_set(thetext);
            }
        }
    }
}
