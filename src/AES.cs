using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace SelreDex.Crypto 
{
    /// <summary>
    /// Advanced Encryption Standard (AES) is a symmetric block cipher used by the U.S. government.
    /// </summary>
    public class AES: IEncryptor
    {
        private readonly byte[] _passphrase;
        private readonly byte[] _iv;
        private readonly PaddingMode _padding;
        private readonly CipherMode _mode;
        private readonly KeySize _size;

        /// <summary>
        /// Null and empty passphrases both throw ArgumentNullException. A passphrase of 16, 24 or
        /// 32 bytes is kept as given and any other length is resized by FillPassphrase. A 16-byte
        /// IV is kept as given and anything else, null included, goes through FillIV.
        /// </summary>
        public AES(byte[] passphrase, byte[] iv = null, CipherMode mode = CipherMode.CBC, PaddingMode padding = PaddingMode.PKCS7)
        {
            if(passphrase == null || passphrase.Length == 0)
                throw new ArgumentNullException(nameof(passphrase));
            
            _mode = mode;
            _padding = padding;

            // FillPassphrase is virtual and is called here, so an override runs before the body of
            // a derived constructor has run.
            _passphrase = IsPassphraseLengthValid(passphrase) ? passphrase : FillPassphrase(passphrase);
            _iv = IsIVLengthValid(iv) ? iv: FillIV(iv);
            
            // The key size comes from the final key length. For example, 32 bytes * 8 = 256 gives
            // AES256. If an override returns another length, the enum value is undefined and
            // setting Aes.KeySize later throws.
            _size = (KeySize)(_passphrase.Length * 8);
        }

        /// <summary>
        /// Length of passphrase should be 128, 192 or 256 bits(16, 24 or 32 bytes)
        /// </summary>
        /// <param name="passphrase"></param>
        /// <returns></returns>
        private static bool IsPassphraseLengthValid(byte[] passphrase)
        {
            // A null array gives a null length, which matches no case and so counts as invalid.
            var length = passphrase?.Length;
            switch(length)
            {
                case 16: return true;
                case 24: return true;
                case 32: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Fill valid length for passphrase
        /// </summary>
        /// <param name="passphrase"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        protected virtual byte[] FillPassphrase(byte[] passphrase)
        {
            if(passphrase == null)
                throw new ArgumentNullException(nameof(passphrase));
            
            // A shorter key is rounded up to the next valid size, with zero bytes added at the
            // end. For example, 10 bytes become 16 and 20 bytes become 24.
            int length = passphrase.Length;
            byte[] result;
            if(length < 16)
            {
                result = new byte[16];
                Array.Copy(passphrase, result, passphrase.Length);
            }
            else if(length < 24)
            {
                result = new byte[24];
                Array.Copy(passphrase, result, passphrase.Length);
            }
            else if(length < 32)
            {
                result = new byte[32];
                Array.Copy(passphrase, result, passphrase.Length);
            }
            else
            {
                result = new byte[32];
                // Copies only result.Length bytes, so a 40-byte passphrase keeps its first 32
                // bytes and drops the last 8.
                Array.Copy(passphrase, result, result.Length);
            }
            
            return result;
        }

        /// <summary>
        /// Init vector length should be 128 bits(16 bytes)
        /// </summary>
        /// <param name="iv"></param>
        /// <returns></returns>
        private static bool IsIVLengthValid(byte[] iv)
        {
            var length = iv?.Length;
            switch(length)
            {
                case 16 : return true;
                default : return false;
            }
        }

        /// <summary>
        /// Fill valid length for iv
        /// </summary>
        /// <param name="iv"></param>
        /// <returns></returns>
        protected virtual byte[] FillIV(byte[] iv)
        {
            // A fresh 16-byte array is always returned, never the caller's array.
            var ivTemp = new byte[16];
            if(iv == null)
                return ivTemp;

            // A short IV is zero-filled at the end, so 8 bytes become 8 bytes plus 8 zeros. A
            // longer IV keeps only its first 16 bytes.
            if(iv.Length < 16)
            {
                Array.Copy(iv, ivTemp, iv.Length);
            }
            else
            {
                Array.Copy(iv, ivTemp, ivTemp.Length);
            }
            
            return ivTemp;
        }

        /// <summary>
        /// Decrypt cipher text with AES algorithm and return plain text
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public byte[] Decrypt(byte[] cipherText)
        {
            // Empty input is rejected with the same exception type as null.
            if(cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException(nameof(cipherText));
                
            // No Aes object is kept between calls. Each call builds and disposes its own, and the
            // instance only holds readonly fields.
            using(var aes = Aes.Create())
            {
                // AES has only a 128-bit block, which is why the IV is always normalised to 16
                // bytes. KeySize has to match the length of _passphrase.
                aes.BlockSize = 128;
                aes.KeySize   = (int)_size;
                aes.Padding   = _padding;
                aes.Mode      = _mode;
                using(var decryptor = aes.CreateDecryptor(_passphrase, _iv))
                {
                    // The whole buffer is transformed in one call. With PKCS7, a wrong key or
                    // corrupted data throws CryptographicException when the padding is checked.
                    return decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
                }
            }
        }

        /// <summary>
        /// Encrypt plain text with AES algorithm and return cipher text
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public byte[] Encrypt(byte[] plainText)
        {
            if(plainText == null || plainText.Length == 0)
                throw new ArgumentNullException(nameof(plainText));
            
            using(var aes = Aes.Create())
            {
                aes.BlockSize = 128;
                aes.KeySize   = (int)_size;
                aes.Padding   = _padding;
                aes.Mode      = _mode;
                using(var encryptor = aes.CreateEncryptor(_passphrase, _iv))
                {
                    // With PKCS7 the output is rounded up to whole 16-byte blocks. A 20-byte input
                    // gives 32 bytes, and a 16-byte input also gives 32 because a full padding
                    // block is added.
                    return encryptor.TransformFinalBlock(plainText, 0, plainText.Length);
                }
            }
        }

        /// <summary>
        /// Generate your secret key(including your passphrase and initial vector) for AES algorithm
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static SecretKey GenerateSecretKey(KeySize size)
        {
            // Key length is size / 8 bytes, so AES256 gives a 32-byte Key and a 16-byte IV. Both
            // lengths pass the constructor checks unchanged.
            using(var aes = Aes.Create())
            {
                aes.BlockSize = 128;
                aes.KeySize   = (int)size;
                aes.GenerateKey();
                aes.GenerateIV();
                return new SecretKey(aes.Key, aes.IV);
            }
        }

        /// <summary>
        /// AES supports three key sizes: 128 bits, 192 bits and 256 bits
        /// </summary>
        public enum KeySize
        {
            /// <summary>
            /// The values are bit counts; the constructor casts byte length * 8 directly to this
            /// enum.
            /// </summary>
            AES128 = 128,
            AES192 = 192,
            AES256 = 256
        }

        /// <summary>
        /// Define you AES secret key suit for .NET Framework/.NET Core
        /// </summary>
        public class SecretKey
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="key"></param>
            /// <param name="iv"></param>
            /// <exception cref="ArgumentNullException"></exception>
            public SecretKey(byte[] key, byte[] iv)
            {
                // The caller's arrays are stored by reference.
                this.Key = key ?? throw new ArgumentNullException(nameof(key));
                this.IV = iv ?? throw new ArgumentNullException(nameof(iv));
            }

            /// <summary>
            /// Secret key
            /// </summary>
            public byte[] Key {get; private set;}

            /// <summary>
            /// Initial vector
            /// </summary>
            public byte[] IV {get; private set;}
        }
    }
}
