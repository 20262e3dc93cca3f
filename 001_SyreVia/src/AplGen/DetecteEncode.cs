/*
 * Guesses the text encoding of a byte range. GetTextEncoding first looks for byte order marks and
 * UTF-7 signatures, then for a leading '<' paired with a zero or non-zero byte. Finally it
 * validates the whole range as UTF-8 with IsUtf8, which walks it one character at a time using
 * GetUtf8MultibyteRank and the lead and continuation byte tests. Other members convert strings to
 * Base64 of their Windows-1252 or UTF-16 bytes, or decode bytes with a chosen code page. The class
 * is exposed to COM.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace AplGen
{
    [ComVisible(true)]
    [Guid("A856DCAB-4AF0-46BB-BB0F-0E95FE996AEB")]
    [ProgId("SyreVia.DetecteEncode")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class DetecteEncode
    {
        /// <summary>
        /// Measures the UTF-8 character that starts at offset, looking at no more than length
        /// bytes. C3 A9 gives Two because C3 is a two-byte lead and A9 a continuation byte, while
        /// 41 gives One.
        /// </summary>
        public MultibyteRank GetUtf8MultibyteRank(byte[] bytes, int offset = 0, int length = 4)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            if (offset < 0 || offset > bytes.Length)
            {
                throw new ArgumentOutOfRangeException("offset", "Offset is out of range.");
            }

            if (length < 0 || length > 4)
            {
                throw new ArgumentOutOfRangeException("length", "Only values 1-4 are valid.");
            }

            if (offset + length > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(
                    "offset",
                    "The specified range is outside of the specified buffer.");
            }

            // A lead byte whose continuation bytes don't match, or that needs more bytes than
            // length allows, falls through to the ASCII test below and ends as None.
            if (length > 3 && IsLead4(bytes[offset]))
            {
                if (IsExtendedByte(bytes[offset + 1]) &&
                    IsExtendedByte(bytes[offset + 2]) &&
                    IsExtendedByte(bytes[offset + 3]))
                {
                    return MultibyteRank.Four;
                }
            }
            else if (length > 2 && IsLead3(bytes[offset]))
            {
                if (IsExtendedByte(bytes[offset + 1]) && IsExtendedByte(bytes[offset + 2]))
                {
                    return MultibyteRank.Three;
                }
            }
            else if (length > 1 && IsLead2(bytes[offset]) && IsExtendedByte(bytes[offset + 1]))
            {
                return MultibyteRank.Two;
            }

            if (bytes[offset] < 0x80)
            {
                return MultibyteRank.One;
            }

            return MultibyteRank.None;
        }

        /// <summary>
        /// The numeric values double as byte counts, from None as 0 through Four as 4. IsUtf8 casts
        /// the rank to int to advance, so this order must stay.
        /// </summary>
        public enum MultibyteRank
        {
            None,
            One,
            Two,
            Three,
            Four,
        }

        /// <summary>
        /// The lead tests match the bit patterns 11110xxx (four bytes), 1110xxxx (three) and
        /// 110xxxxx (two), and continuation bytes match 10xxxxxx.
        /// </summary>
        public bool IsLead4(byte b)
        {
            return b >= 0xF0 && b < 0xF8;
        }

        public bool IsLead3(byte b)
        {
            return b >= 0xE0 && b < 0xF0;
        }

        public bool IsLead2(byte b)
        {
            return b >= 0xC0 && b < 0xE0;
        }

        public bool IsExtendedByte(byte b)
        {
            return b >= 0x80 && b < 0xC0;
        }

        public bool IsUtf8(byte[] bytes, int offset = 0, int? length = null)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            // length defaults to everything from offset to the end of the buffer.
            length = length ?? bytes.Length - offset;

            if (offset < 0 || offset > bytes.Length)
            {
                throw new ArgumentOutOfRangeException("offset", "Offset is out of range.");
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            if (offset + length > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(
                    "offset",
                    "The specified range is outside of the specified buffer.");
            }

            // An empty range skips the loop and counts as valid UTF-8.
            int remaining = (int)length;

            while (remaining > 0)
            {
                // Math.Min keeps the window inside the remaining bytes, so the range checks in
                // GetUtf8MultibyteRank pass. On 41 C3 A9 the steps are One and then Two.
                MultibyteRank rank = GetUtf8MultibyteRank(bytes, offset, Math.Min(4, remaining));

                if (rank == MultibyteRank.None)
                {
                    return false;
                }

                // A None rank has already returned false, so progress is at least 1 and the loop
                // always moves forward.
                int progress = (int)rank;

                offset += progress;
                remaining -= progress;
            }

            return true;
        }

        /// <summary>
        /// Returns null when nothing matches. An empty range or a pure ASCII range is reported as
        /// UTF-8 by the final IsUtf8 check.
        /// </summary>
        public Encoding GetTextEncoding(byte[] bytes, int offset = 0, int? length = null)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            length = length ?? bytes.Length - offset;

            if (offset < 0 || offset > bytes.Length)
            {
                throw new ArgumentOutOfRangeException("offset", "Offset is out of range.");
            }

            if (length < 0 || length > bytes.Length)
            {
                throw new ArgumentOutOfRangeException("length", "Length is out of range.");
            }

            if (offset + length > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(
                    "offset",
                    "The specified range is outside of the specified buffer.");
            }

            // The four-byte patterns are tested before the UTF-16 marks because FF FE 00 00 also
            // starts with the UTF-16 little-endian mark FF FE.
            if (length >= 4)
            {
                byte a = bytes[offset];
                byte b = bytes[offset + 1];
                byte c = bytes[offset + 2];
                byte d = bytes[offset + 3];

                const byte plus = 0x2B;
                const byte slash = 0x2F;
                const byte v = 0x76;
                const byte eight = 0x38;
                const byte nine = 0x39;
                const byte fourType1 = 0x2B;    // '+'
                const byte fourType2 = 0x2F;    // '/'

                // 2B 2F 76 is "+/v", followed by one of "8", "9", "+" or "/".
                if (a == plus && b == slash && c == v &&
                    (d == eight || d == nine || d == fourType1 || d == fourType2))
                {
                    // UTF-7
                    return Encoding.UTF7;
                }
                if (a == 0xFF && b == 0xFE && c == 0x00 && d == 0x00)
                {
                    // Little endian UTF-32
                    return Encoding.UTF32;
                }
                if (d == 0xFF && c == 0xFE && b == 0x00 && a == 0x00)
                {
                    throw new NotSupportedException(
                        "The byte order mark specifies UTF-32 in big endian order, " +
                        "which is not supported by .NET.");
                }
            }

            // These checks need at least three bytes, even though the UTF-16 marks use only two.
            if (length >= 3)
            {
                byte a = bytes[offset];
                byte b = bytes[offset + 1];
                byte c = bytes[offset + 2];

                if (a == 0xFF && b == 0xFE)
                {
                    // Little endian UTF-16
                    return Encoding.Unicode;
                }
                if (a == 0xFE && b == 0xFF)
                {
                    // Big endian UTF-16
                    return Encoding.BigEndianUnicode;
                }
                if (a == 0xEF && b == 0xBB && c == 0xBF)
                {
                    // UTF-8
                    return Encoding.UTF8;
                }
            }

            //none of above
            //now check some random markers for unicode text

            if (length > 1)
            {
                // A '<' followed by any non-zero byte is taken as UTF-8 without checking the rest
                // of the range.
                if (bytes[offset] == 0x3C)  //'<' -> 0x3C 0x00 [Unicode LE] 
                {
                    if (bytes[offset + 1] == 0x00)
                        return Encoding.Unicode;
                    else
                        return Encoding.UTF8;
                }

                if (bytes[offset] == 0x00 && bytes[offset + 1] == 0x3C) //'<' -> 0x00 0x3C [Unicode BE] 
                {
                    return Encoding.BigEndianUnicode;
                }
            }

            // Reached only when no mark and no '<' pattern matched.
            if (IsUtf8(bytes, offset, length))
            {
                return Encoding.UTF8;
            }

            return null;
        }

        public string EncodingAnsi(string strAnsi)
        {
            // Returns code page 1252 bytes as Base64, so "A" gives "QQ==".
            byte[] bytes = System.Text.Encoding.GetEncoding(1252).GetBytes(strAnsi);

            var base64 = Convert.ToBase64String(bytes);

            return base64;
        }

        public string EncodingUnicode(string strAnsi)
        {
            // Returns UTF-16 little-endian bytes as Base64. "A" encodes as 41 00, giving "QQA=".
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(strAnsi);

            var base64 = Convert.ToBase64String(bytes);

            return base64;
        }

        public string EncodingAnsiBytes(byte[] ansiBytes)
        {
            var base64 = Convert.ToBase64String(ansiBytes);
            return base64;
        }

        public static string ByteArrayToString(byte[] bytes, Encoding encoding)
        {
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// Returns the text decoded from bytes with code page cod. No Base64 step takes place.
        /// </summary>
        public string getStringBytesAnsi(byte[] bytes, int cod)
        {
            var aEncode = System.Text.Encoding.GetEncoding(cod);
            var base64 = ByteArrayToString(bytes, aEncode);
            return base64;
        }

    }
    //End class

}
