using System;
using System.Security.Cryptography;
using System.Text;

namespace SelreDex.Crypto
{
    /// <summary>
    /// Generate specified key, such as secret key, random number, random alphabet, etc.
    /// </summary>
    public class KeyGenerator
    {
        /// <summary>
        /// Generate bytes for secret key using crypto random
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static byte[] GenerateSecretKey(ushort size = 8)
        {
            // size is a ushort, so at most 65535 bytes; zero is rejected.
            if(size == 0)
                throw new ArgumentException("The size should be greater than zero!!!");
            
            var pbuf = new byte[size];
            // Bytes come from the cryptographic random number generator, not System.Random.
            RandomNumberGenerator.Fill(pbuf);
            return pbuf;
        }

        /// <summary>
        /// Generate numeric string using crypto random
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string GenerateRandomNumber(ushort size = 8)
        {
            if(size == 0)
                throw new ArgumentException("The size should be greater than zero!!!");
            
            // Produces one output character per random byte, so the string length always equals
            // size.
            var pbuf = GenerateSecretKey(size);
            var builder = new StringBuilder(size);
            for(int index = 0; index < pbuf.Length; ++index)
            {
                // Each byte mod 10 picks a digit, and 0x30 is '0'. For example, byte 237 gives
                // '7'. The result may start with '0' and is meant as text.
                builder.Append(((char)(0x30 + (pbuf[index] % 10))));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Generate alphabetic string using crypto random
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string GenerateRandomAlphabet(ushort size = 8)
        {
            if(size == 0)
                throw new ArgumentException("The size should be greater than zero!!!");
            
            var pbuf = GenerateSecretKey(size);
            var builder = new StringBuilder(size);
            for(int index = 0; index < pbuf.Length; ++index)
            {
                // Mod 52 splits into 0–25 for 'A'–'Z' and 26–51 for 'a'–'z'. For example, byte 200
                // % 52 = 44 gives 0x61 + 18 = 's'.
                var val = pbuf[index] % 52;
                if(val < 26)
                    builder.Append((char)(0x41 + val));
                else
                    builder.Append((char)(0x61 + (val - 26)));
            }
            return builder.ToString();
        }
    }
}
