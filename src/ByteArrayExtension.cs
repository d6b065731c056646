using System;
using System.Text;

namespace SelreDex.Crypto
{
    /// <summary>
    /// Byte[] extension class
    /// </summary>
    /// <remarks>
    /// Extension function to help you convert Byte[] to any string representation
    /// </remarks>
    public static class ByteArrayExtension
    {
        /// <summary>
        /// Converts the value of a byte array to its equivalent string representation that is encoded with base-64 digits.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        /// <remarks>
        /// Input byte[] { 0x03, 0x05, 0xFF, 0x00, 0x19, 0x27, 0x32 }
        /// Result: "AwX/ABknMg=="
        /// </remarks>
        public static string ToBase64(this byte[] source)
        {
            // Null and empty both give an empty string, so the result cannot tell them apart.
            if(source == null || source.Length == 0)
                return string.Empty;
            else
                return Convert.ToBase64String(source);
        }

        /// <summary>
        /// Converts the value of a byte array to its equivalent string representation that is encoded with base-64 digits.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        /// <remarks>
        /// Input byte[] { 0x03, 0x05, 0xFF, 0x00, 0x19, 0x27, 0x32 }
        /// Result: "AwX/ABknMg=="
        /// </remarks>
        public static string ToBase64(this ReadOnlySpan<byte> source)
        {
            // Null converts to a default, empty span here, so the null test only adds to the
            // length test.
            if(source == null || source.Length == 0)
                return string.Empty;
            else
                return Convert.ToBase64String(source, Base64FormattingOptions.None);
        }

        /// <summary>
        /// Convert input byte[] to hex string
        /// </summary>
        /// <param name="source"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns></returns>
        public static string ToHex(this byte[] source)
        {
            if(source == null || source.Length == 0)
                return string.Empty;
            // The output needs two characters per byte. Above int.MaxValue >> 1 (1073741823)
            // bytes, the capacity Length << 1 would overflow int.
            if(source.Length > int.MaxValue >> 1)
                throw new ArgumentOutOfRangeException(nameof(source), "source length is more than int max value!");
            
            var builder = new StringBuilder(source.Length << 1);
            for(int index = 0; index < source.Length; index++)
            {
                byte val = source[index];
                // High nibble first, then low nibble, in uppercase with no separators. For
                // example, 0xAF gives "AF" and 0x0B gives "0B".
                builder.Append(ConvertToHexChar(val / 0x10));
                builder.Append(ConvertToHexChar(val % 0x10));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Convert input byte[] to hex string
        /// </summary>
        /// <param name="source"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns></returns>
        public static string ToHex(this ReadOnlySpan<byte> source)
        {
            if(source == null || source.Length == 0)
                return string.Empty;
            if(source.Length > int.MaxValue >> 1)
                throw new ArgumentOutOfRangeException(nameof(source), "source length is more than int max value!");
            
            var builder = new StringBuilder(source.Length << 1);
            for(int index = 0; index < source.Length; index++)
            {
                byte val = source[index];
                builder.Append(ConvertToHexChar(val / 0x10));
                builder.Append(ConvertToHexChar(val % 0x10));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Convert int to hex char('0' -> 0 ~ 9; 'A' -> 10 ~ 15)
        /// </summary>
        /// <param name="i">i in [0, 15]</param>
        /// <returns></returns>
        private static char ConvertToHexChar(int i)
        {
            // 48 is '0' and 65 is 'A', so 11 gives 65 + 1 = 'B'. The input must be in [0, 15];
            // larger values produce letters past 'F'.
            if(i < 10)
                return (char)(48 + i);
            else
                return (char)(65 + i - 10);
        }

        /// <summary>
        /// Convert input byte[] to special charset string
        /// </summary>
        /// <param name="source"></param>
        /// <param name="charset"></param>
        /// <returns></returns>
        public static string ToCharsetString(this byte[] source, string charset)
        {
            if(source == null || source.Length == 0)
                return string.Empty;
            
            // Charset names are matched case-insensitively, and null or empty selects the default
            // encoding.
            charset = string.IsNullOrEmpty(charset) ? "default" : charset.ToLowerInvariant();
            switch(charset)
            {
                case "default":
                    // Encoding.Default is UTF-8 on .NET Core but the system ANSI code page on .NET
                    // Framework, so output can differ between runtimes.
                    return System.Text.Encoding.Default.GetString(source);
                case "ascii":
                    return source.ToASCIIString();
                case "utf-8":
                    return source.ToUTF8String();
                case "utf-16":
                    return System.Text.Encoding.Unicode.GetString(source);
                default:
                    // Registration makes code-page encodings available on .NET Core and is
                    // repeated on every call here. An unknown name makes GetEncoding throw
                    // ArgumentException.
                    System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    return System.Text.Encoding.GetEncoding(charset).GetString(source);
            }
        }

        /// <summary>
        /// Convert input byte[] to special charset string
        /// </summary>
        /// <param name="source"></param>
        /// <param name="charset"></param>
        /// <returns></returns>
        public static string ToCharsetString(this ReadOnlySpan<byte> source, string charset)
        {
            if(source == null || source.Length == 0)
                return string.Empty;
            
            charset = string.IsNullOrEmpty(charset) ? "default" : charset.ToLowerInvariant();
            switch(charset)
            {
                case "default":
                    return System.Text.Encoding.Default.GetString(source);
                case "ascii":
                    return source.ToASCIIString();
                case "utf-8":
                    return source.ToUTF8String();
                case "utf-16":
                    return System.Text.Encoding.Unicode.GetString(source);
                default:
                    System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    return System.Text.Encoding.GetEncoding(charset).GetString(source);
            }
        }

        /// <summary>
        /// Convert input byte[] to ASCII string
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ToASCIIString(this byte[] source)
        {
            if(source == null || source.Length == 0)
                return string.Empty;
            
            // Bytes above 0x7F decode to '?'.
            return System.Text.Encoding.ASCII.GetString(source);
        }

        /// <summary>
        /// Convert input byte[] to ASCII string
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ToASCIIString(this ReadOnlySpan<byte> source)
        {
            if(source == null || source.Length == 0)
                return string.Empty;
            
            return System.Text.Encoding.ASCII.GetString(source);
        }

        /// <summary>
        /// Convert input byte[] to UTF8 string
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ToUTF8String(this byte[] source)
        {
            if(source == null || source.Length == 0)
                return string.Empty;
            
            // Invalid UTF-8 sequences decode to U+FFFD instead of throwing.
            return System.Text.Encoding.UTF8.GetString(source);
        }

        /// <summary>
        /// Convert input byte[] to UTF8 string
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ToUTF8String(this ReadOnlySpan<byte> source)
        {
            if(source == null || source.Length == 0)
                return string.Empty;
            
            return System.Text.Encoding.UTF8.GetString(source);
        }
    }
}
