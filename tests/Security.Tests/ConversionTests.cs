using System;
using System.Linq;
using System.Text;
using AplGen;
using SyreVia;
using Xunit;

namespace Security.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Two hex digits per byte; an odd last digit is dropped, so "ABC" gives the single byte
        /// 0xAB.
        /// </summary>
        static byte[] Hex(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();

        [Fact]
        public void ConversorConvertsText()
        {
            var conversor = new Conversor();
            Assert.Equal("6Q==", conversor.EncodingAnsi("é"));
            Assert.Equal("w6k=", conversor.AnsiToEncodingUTF8("é"));
            Assert.Equal("Pw==", conversor.AnsiToEncodingUTF8("ā")); // not in code page 1252: "?"
            Assert.Equal("T2zDoQ==", conversor.Base64Encode("Olá"));
            Assert.Equal("1,2", conversor.String64ArrDecode("AQI="));
            Assert.Equal("", conversor.String64ArrDecode(""));
            // Bad input gives "-1 " and the exception's message as the result instead of throwing.
            Assert.StartsWith("-1 The input is not a valid Base-64 string", conversor.String64ArrDecode("%%"));
        }

        [Fact]
        public void HmacSha1GivesLowercaseHex()
        {
            // Lowercase hex, 40 digits for the 20 bytes of SHA-1.
            Assert.Equal("de7c9b85b8b78aa6bc8a7a36f70a90701c9db4d9", new Conversor().HmacSha1("The quick brown fox jumps over the lazy dog", "key"));
        }

        [Fact]
        public void DetecteEncodeFindsTheEncoding()
        {
            var detecte = new DetecteEncode();
            Func<string, Encoding> of = hex => detecte.GetTextEncoding(Hex(hex));
            Assert.Same(Encoding.UTF8, of("EFBBBF41"));
            Assert.Same(Encoding.Unicode, of("FFFE4100"));
            Assert.Same(Encoding.BigEndianUnicode, of("FEFF0041"));
            // These bytes also begin with the UTF-16 little-endian mark; UTF-32 is expected, so
            // the four-byte mark is checked first.
            Assert.Same(Encoding.UTF32, of("FFFE0000"));
            Assert.Same(Encoding.UTF7, of("2B2F7638"));
            // Without a byte order mark, a zero byte after or before the first byte tells the
            // UTF-16 order.
            Assert.Same(Encoding.Unicode, of("3C00")); // '<' in UTF-16
            Assert.Same(Encoding.BigEndianUnicode, of("003C"));
            Assert.Same(Encoding.UTF8, of("3C3F"));
            Assert.Same(Encoding.UTF8, of("C3A9F09F9880")); // "é" and an emoji
            // 0xE9 opens a three-byte UTF-8 sequence that 0x21 cannot continue, and with no mark
            // the result is null.
            Assert.Null(of("E921")); // "é!" in code page 1252
            // Offset 1 and count 2 check only C3 A9 and skip the FF, which is never valid in
            // UTF-8.
            Assert.True(detecte.IsUtf8(Hex("FFC3A9"), 1, 2));
            // C3 needs one continuation byte, and the data ends first.
            Assert.False(detecte.IsUtf8(Hex("41C3")));
            // 0000FEFF is the UTF-32 big-endian mark, which has no supported encoding here.
            Assert.Throws<NotSupportedException>(() => of("0000FEFF"));
            Assert.Throws<ArgumentNullException>(() => detecte.GetTextEncoding(null));
            Assert.Throws<ArgumentOutOfRangeException>(() => detecte.GetTextEncoding(new byte[2], 0, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => detecte.IsUtf8(new byte[2], 1, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => detecte.GetUtf8MultibyteRank(new byte[8], 0, 5));
            Assert.Equal("TwBsAOEArCA=", detecte.EncodingUnicode("Olá€")); // UTF-16, little endian
        }

        [Fact]
        public void CriptografiaCesarShiftsWithinPrintableAscii()
        {
            var cesar = new CriptografiaCesar();
            Assert.Equal("646566", cesar.encriptar(3, "abc")); // hex of "def"
            // '|' is 124, and 124 + 3 = 127 passes 126, so 127 - 94 = 33 is '!'; '}' likewise
            // gives 34, '"'.
            Assert.Equal("!\"", cesar.encriptarCesar(3, "|}")); // past 126 it wraps by 94
            Assert.Equal("Senha 123 {|}", cesar.decriptarCesar(7, cesar.encriptarCesar(7, "Senha 123 {|}")));
        }

        [Fact]
        public void GetVersionSyreViaGivesItsErrorWithoutWmi()
        {
            // mono's System.Management has no WMI: the query throws and the version is the error text.
            Assert.Equal("Ocorreu um erro ao obter a versão (The method or operation is not implemented.)", new Ini().GetVersionSyreVia());
        }
    }
}
