using System;
using System.Text;

namespace SelreDex.Crypto
{
    /// <summary>
    /// String extension class
    /// </summary>
    /// <remarks>
    /// Extension function to help you convert any string representation back to Byte[]
    /// </remarks>
    public static class StringExtension
    {
        /// <summary>
        /// Converts the specified string, which encodes binary data as base-64 digits, to an equivalent byte array.
        /// </summary>
        /// <param name="source"></param>
        /// <exception cref="FormatException"></exception>
        /// <returns></returns>
        public static byte[] FromBase64(this string source)
        {
            if(string.IsNullOrEmpty(source))
                return Array.Empty<byte>();
            else
                return Convert.FromBase64String(source);
        }

        /// <summary>
        /// Convert input hex string to byte[]
        /// </summary>
        /// <param name="source"></param>
        /// <exception cref="FormatException"></exception>
        /// <returns></returns>
        public static byte[] FromHex(this string source)
        {
            if(string.IsNullOrEmpty(source))
                return Array.Empty<byte>();

            return Convert.FromHexString(source);
        }

        /// <summary>
        /// Convert input special charset string to byte[]
        /// </summary>
        /// <param name="source"></param>
        /// <param name="charset"></param>
        /// <returns></returns>
        public static byte[] FromCharsetString(this string source, string charset)
        {
            if(string.IsNullOrEmpty(source))
                return Array.Empty<byte>();

            charset = string.IsNullOrEmpty(charset) ? "default" : charset.ToLowerInvariant();
            switch(charset)
            {
                case "default":
                    return System.Text.Encoding.Default.GetBytes(source);
                case "ascii":
                    return source.FromASCIIString();
                case "utf-8":
                    return source.FromUTF8String();
                case "utf-16":
                    return System.Text.Encoding.Unicode.GetBytes(source);
                default:
                    System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    return System.Text.Encoding.GetEncoding(charset).GetBytes(source);
            }
        }

        /// <summary>
        /// Convert input ASCII string to byte[]
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static byte[] FromASCIIString(this string source)
        {
            if(string.IsNullOrEmpty(source))
                return Array.Empty<byte>();

            return System.Text.Encoding.ASCII.GetBytes(source);
        }

        /// <summary>
        /// Convert input UTF8 string to byte[]
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static byte[] FromUTF8String(this string source)
        {
            if(string.IsNullOrEmpty(source))
                return Array.Empty<byte>();

            return System.Text.Encoding.UTF8.GetBytes(source);
        }
    }
}
