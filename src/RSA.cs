/*
 * Wraps .NET RSA for encryption, decryption, signing and verification over a KeyPair holding
 * DER-encoded key bytes. Each operation builds a fresh RSACryptoServiceProvider, imports the
 * private or public key in the format that PrivateKey or PublicKey detected from its bytes, makes
 * one call and disposes the provider, so no key state outlives a call. Keys come from
 * GenerateKeyPair, from raw or base64 bytes, or from the nested readers for PEM, certificate and
 * PFX files. The constructor used decides padding and default hash: one takes the encryption
 * padding, the other the signing hash and padding.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SelreDex.Crypto
{
    /// <summary>
    /// Rivest-Shamir-Adleman (RSA) public-key cryptographic algorithm encrypts data with a public key, and decrypts data with a private key
    /// </summary>
    public class RSA: IEncryptor, ISigner
    {
        /// <summary>
        /// The pair is shared by every operation: Decrypt and Sign need its PrivateKey, Encrypt and
        /// Verify need its PublicKey, and either may be null until such a call.
        /// </summary>
        private readonly KeyPair            _key;
        private readonly RSAEncryptionPadding _encryptionPadding;
        private readonly RSASignaturePadding  _signaturePadding;
        /// <summary>
        /// Hash used whenever Sign or Verify is called with HashAlgorithms.Default.
        /// </summary>
        private readonly HashAlgorithmName    _algorithm;
        
        /// <summary>
        /// RSA padding has two options, PKCS#1 and OAEP
        /// </summary>
        /// <param name="key"></param>
        /// <param name="encryptionPadding"></param>
        public RSA(KeyPair key, RSAEncryptionPadding encryptionPadding)
        {
            _key = key;
            _encryptionPadding = encryptionPadding;
            // This constructor fixes signing to SHA256 with PKCS#1 padding, so an instance built
            // for encryption can still sign and verify.
            _algorithm = HashAlgorithmName.SHA256;
            _signaturePadding = RSASignaturePadding.Pkcs1;
        }

        /// <summary>
        /// Decrypt cipher text with RSA algorithm and return plain text
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public byte[] Decrypt(byte[] cipherText)
        {
            if(cipherText == null)
                throw new ArgumentNullException(nameof(cipherText));
            // A missing private key is reported as NullReferenceException before any provider is
            // created.
            if(_key.PrivateKey == null)
                throw new NullReferenceException("missing private key!!!");
            
            // A key Size of 0 (KeySize.Default) falls back to the pair's Size; e.g. a PrivateKey
            // read with Default inside a KeyPair of RSA2048 gives a 2048-bit provider. The import
            // below then supplies the key material.
            using(var rsa = new RSACryptoServiceProvider(_key.PrivateKey.Size == 0 ? _key.Size : _key.PrivateKey.Size))
            {
                try{
                    // The format was fixed when PrivateKey parsed its bytes, so this switch only
                    // routes to the matching import; the default arm's NotSupportedException is
                    // not a CryptographicException and so passes the catch below unwrapped.
                    switch(_key.PrivateKey.Format)
                    {
                        case PrivateKey.PrivateKeyFormat.Pkcs1:
                            rsa.ImportRSAPrivateKey(_key.PrivateKey.Key, out _);
                            break;
                        case PrivateKey.PrivateKeyFormat.Pkcs8:
                            rsa.ImportPkcs8PrivateKey(_key.PrivateKey.Key, out _);
                            break;
                        default:
                            throw new NotSupportedException($"The '{_key.PrivateKey.Format}' format isn't supported yet!");
                    }
                }
                catch(CryptographicException e)
                {
                    // Import failures are rethrown with the original as inner exception, which
                    // keeps bad key bytes apart from a failure of the operation itself.
                    throw new CryptographicException("Your private key is incorrect, please double check it!", e);
                }

                try
                {
                    // The padding is the one given to the encryption constructor, or PKCS#1 v1.5
                    // from the signing constructor; it has to match the padding the data was
                    // encrypted with, or decryption will not succeed and the error is wrapped
                    // below.
                    return rsa.Decrypt(cipherText, _encryptionPadding);
                }
                catch(CryptographicException e)
                {
                    throw new CryptographicException("RSA failed to decrypt your cipher text!", e);
                }
            }
        }

        /// <summary>
        /// Encrypt plain text with RSA algorithm and return cipher text
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public byte[] Encrypt(byte[] plainText)
        {
            if(plainText == null)
                throw new ArgumentNullException(nameof(plainText));
            if(_key.PublicKey == null)
                throw new NullReferenceException("missing public key!!!");
            
            // Same size fallback as Decrypt: the public key's Size, or the pair's when it is 0.
            using(var rsa = new RSACryptoServiceProvider(_key.PublicKey.Size == 0 ? _key.Size : _key.PublicKey.Size))
            {
                try{
                    // Pkcs1 bytes are imported as a bare RSAPublicKey and X509 bytes as a
                    // SubjectPublicKeyInfo; handing bytes to the wrong importer raises the
                    // CryptographicException wrapped below.
                    switch(_key.PublicKey.Format)
                    {
                        case PublicKey.PublicKeyFormat.Pkcs1:
                            rsa.ImportRSAPublicKey(_key.PublicKey.Key, out _);
                            break;
                        case PublicKey.PublicKeyFormat.X509:
                            rsa.ImportSubjectPublicKeyInfo(_key.PublicKey.Key, out _);
                            break;
                        default:
                            throw new NotSupportedException($"The '{_key.PublicKey.Format}' format isn't supported yet!");
                    }
                }
                catch(CryptographicException e)
                {
                    throw new CryptographicException("Your public key is incorrect, please double check it!", e);
                }

                try
                {
                    // RSA can only encrypt a message shorter than the modulus minus the padding
                    // overhead, so longer plain text fails here; e.g. a 2048-bit key with PKCS#1
                    // v1.5 padding takes at most 256 - 11 = 245 bytes.
                    return rsa.Encrypt(plainText, _encryptionPadding);
                }
                catch(CryptographicException e)
                {
                    throw new CryptographicException("RSA failed to encrypt your plain text!", e);
                }
            }
        }

        /// <summary>
        /// Generate your private key and public key for RSA algorithm
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static KeyPair GenerateKeyPair(PrivateKey.PrivateKeyFormat format = PrivateKey.PrivateKeyFormat.Pkcs1, KeySize size = KeySize.RSA2048)
        {
            // The size given to the provider sets the modulus length of the new key; the same size
            // is stored on the KeyPair, while both keys keep Size 0 and defer to it.
            using(var rsa = new RSACryptoServiceProvider((int)size))
            {
                // Pkcs1 pairs a PKCS#1 private key with a PKCS#1 public key, Pkcs8 pairs a PKCS#8
                // private key with a SubjectPublicKeyInfo public key; the PrivateKey and PublicKey
                // constructors then detect these formats again from the exported bytes.
                return format switch
                {
                    PrivateKey.PrivateKeyFormat.Pkcs1 => new KeyPair(new PrivateKey(rsa.ExportRSAPrivateKey()), 
                                                                     new PublicKey(rsa.ExportRSAPublicKey()), size),
                    PrivateKey.PrivateKeyFormat.Pkcs8 => new KeyPair(new PrivateKey(rsa.ExportPkcs8PrivateKey()), 
                                                                     new PublicKey(rsa.ExportSubjectPublicKeyInfo()), size),
                    _ => throw new NotSupportedException("Not support the private key format!")
                };
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key"></param>
        /// <param name="algorithm"></param>
        /// <param name="signaturePadding"></param>
        public RSA(KeyPair key, HashAlgorithmName algorithm, RSASignaturePadding signaturePadding)
        {
            _key = key;
            _algorithm = algorithm;
            _signaturePadding = signaturePadding;
            // Encryption padding is fixed to PKCS#1 v1.5 here, so an instance built for signing
            // encrypts and decrypts with that padding.
            _encryptionPadding = RSAEncryptionPadding.Pkcs1;
        }

        /// <summary>
        /// Sign your plain text and generate your digital signature text
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="algorithm"></param>
        /// <returns></returns>
        public byte[] Sign(byte[] plainText, HashAlgorithms algorithm = HashAlgorithms.Default)
        {
            if(plainText == null)
                throw new ArgumentNullException(nameof(plainText));
            if(_key.PrivateKey == null)
                throw new NullReferenceException("missing private key!!!");

            // The hash is resolved before the provider is created, so an unsupported
            // HashAlgorithms value throws NotSupportedException without touching the key.
            var hashAlgorithm = ConvertToHashAlgorithmName(algorithm);          
            using(var rsa = new RSACryptoServiceProvider(_key.PrivateKey.Size == 0 ? _key.Size : _key.PrivateKey.Size))
            {
                try{
                    switch(_key.PrivateKey.Format)
                    {
                        case PrivateKey.PrivateKeyFormat.Pkcs1:
                            rsa.ImportRSAPrivateKey(_key.PrivateKey.Key, out _);
                            break;
                        case PrivateKey.PrivateKeyFormat.Pkcs8:
                            rsa.ImportPkcs8PrivateKey(_key.PrivateKey.Key, out _);
                            break;
                        default:
                            throw new NotSupportedException($"The '{_key.PrivateKey.Format}' format isn't supported yet!");
                    }
                }
                catch(CryptographicException e)
                {
                    throw new CryptographicException("Your private key is incorrect, please double check it!", e);
                }

                try
                {
                    // SignData hashes plainText itself with the chosen algorithm, so callers pass
                    // the message, not a digest; Verify must be given the same hash and padding.
                    return rsa.SignData(plainText, hashAlgorithm, _signaturePadding);
                }
                catch(CryptographicException e)
                {
                    throw new CryptographicException("RSA failed to sign your plain text!", e);
                }
            }
        }

        /// <summary>
        /// Read certificate(rsa public key) file
        /// </summary>
        public class CertReader: IPublicKeyReader
        {
            private readonly string _filePath;

            public CertReader(string filePath)
            {
                // The file is only checked for existence here; it is opened again on each Read
                // call, so a file removed in between fails there.
                if(!System.IO.File.Exists(filePath))
                    throw new System.IO.FileNotFoundException($"'{filePath}' isn't found!!!");
                
                _filePath = filePath;
            }

            public PublicKey Read(KeySize size = KeySize.Default)
            {
                using(var cert = new X509Certificate2(_filePath))
                {
                    // The certificate's public key is exported as SubjectPublicKeyInfo, so
                    // PublicKey detects it as X509; a certificate without an RSA key yields null
                    // through ?. and the PublicKey constructor throws ArgumentNullException.
                    return new PublicKey(cert.GetRSAPublicKey()?.ExportSubjectPublicKeyInfo(), size);
                }
            }
        }

        /// <summary>
        /// RSA public key class contains key and format
        /// </summary>
        public class PublicKey
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="key"></param>
            /// <param name="size"></param>
            /// <exception cref="ArgumentNullException"></exception>
            /// <exception cref="ArgumentException"></exception>
            /// <exception cref="NotSupportedException"></exception>
            public PublicKey(byte[] key, KeySize size = KeySize.Default)
            {
                this.Key = key ?? throw new ArgumentNullException(nameof(key));
                // Requiring at least 17 bytes keeps the offsets 3 and 4 read below in range.
                if(key.Length < 17)
                    throw new ArgumentException("The key length is too short!!!");

                // The format comes from the byte at offset 4 or 3: a value of 2 gives Pkcs1, 48
                // gives X509, anything else throws. The test for 2 runs first, so bytes that match
                // both rules are taken as Pkcs1.
                if(key[4] == 2 || key[3] == 2)
                    this.Format = PublicKeyFormat.Pkcs1;
                else if(key[4] == 48 || key[3] == 48)
                    this.Format = PublicKeyFormat.X509;
                else throw new NotSupportedException("Unknown key format!!!");
                // Size stays 0 for KeySize.Default, which tells the RSA operations to use the
                // KeyPair's size instead.
                this.Size = (int)size;
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="base64Key"></param>
            /// <param name="size"></param>
            public PublicKey(string base64Key, KeySize size = KeySize.Default): this(base64Key?.FromBase64(), size)
            {}

            /// <summary>
            /// Key size
            /// </summary>
            public int Size {get; private set;}

            /// <summary>
            /// Key format
            /// </summary>
            public PublicKeyFormat Format {get; private set;}

            /// <summary>
            /// Key
            /// </summary>
            public byte[] Key {get; private set;}

            /// <summary>
            /// RSA supports two public key format: pkcs#1 and X509
            /// </summary>
            public enum PublicKeyFormat: int
            {
                Pkcs1 = 0,
                X509  = 1
            }
        }

        /// <summary>
        /// RSA pravite key class contains key and format
        /// </summary>
        public class PrivateKey
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="key"></param>
            /// <param name="size"></param>
            /// <exception cref="ArgumentNullException"></exception>
            /// <exception cref="ArgumentException"></exception>
            /// <exception cref="NotSupportedException"></exception>
            public PrivateKey(byte[] key, KeySize size = KeySize.Default)
            {
                this.Key = key ?? throw new ArgumentNullException(nameof(key));
                // Eight bytes are the minimum so that offset 7 can be read for format detection.
                if(key.Length < 8)
                    throw new ArgumentException("The key length is too short!!!");
                
                // Only the byte at offset 7 decides: 2 gives Pkcs1, 48 gives Pkcs8, and any other
                // value throws NotSupportedException.
                this.Format = key[7] switch 
                {
                    2  => PrivateKeyFormat.Pkcs1,
                    48 => PrivateKeyFormat.Pkcs8,
                    _  => throw new NotSupportedException("Unknown key format!!!")
                };
                this.Size = (int)size;
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="base64Key"></param>
            /// <param name="size"></param>
            public PrivateKey(string base64Key, KeySize size = KeySize.Default): this(base64Key?.FromBase64(), size)
            {}

            /// <summary>
            /// Key size
            /// </summary>
            public int Size {get; private set;}

            /// <summary>
            /// Key format
            /// </summary>
            public PrivateKeyFormat Format {get; private set;}

            /// <summary>
            /// Key
            /// </summary>
            public byte[] Key {get; private set;}

            /// <summary>
            /// RSA supports two private key format: pkcs#1 and pkcs#8
            /// </summary>
            public enum PrivateKeyFormat: int
            {
                Pkcs1 = 0,
                Pkcs8 = 1
            }
        }

        /// <summary>
        /// RSA key pair class
        /// </summary>
        public class KeyPair
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="privateKey"></param>
            /// <param name="publicKey"></param>
            /// <param name="size"></param>
            public KeyPair(PrivateKey privateKey, PublicKey publicKey, KeySize size = KeySize.RSA2048)
            {
                // Either key may be null; the operation needing it throws when called, so a pair
                // holding only a public key can still encrypt and verify.
                this.PrivateKey = privateKey;
                this.PublicKey = publicKey;
                this.Size = (int)size;
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="privateKeyReader"></param>
            /// <param name="publicKeyReader"></param>
            /// <param name="size"></param>
            public KeyPair(IPrivateKeyReader privateKeyReader, IPublicKeyReader publicKeyReader, KeySize size = KeySize.RSA2048)
            {
                // A null reader leaves that key null instead of failing; each reader gets the same
                // size, and the shown readers store it as the key's own Size.
                this.PrivateKey = privateKeyReader?.Read(size);
                this.PublicKey = publicKeyReader?.Read(size);
                this.Size = (int)size;
            }

            /// <summary>
            /// Key size
            /// </summary>
            public int Size {get; private set;}

            /// <summary>
            /// Private key
            /// </summary>
            public PrivateKey PrivateKey {get; private set;}

            /// <summary>
            /// Public key
            /// </summary>
            public PublicKey PublicKey {get; private set;}
        }

        /// <summary>
        /// Read .pem file support using openssl
        /// </summary>
        public class PemReader: IPrivateKeyReader, IPublicKeyReader
        {
            private readonly string _filePath;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="filePath"></param>
            /// <exception cref="System.IO.FileNotFoundException"></exception>
            public PemReader(string filePath)
            {
                if(!System.IO.File.Exists(filePath))
                    throw new System.IO.FileNotFoundException($"'{filePath}' isn't found!!!");
                
                _filePath = filePath;
            }

            /// <summary>
            /// Explicit interface implementations, so Read is reachable only through
            /// IPrivateKeyReader or IPublicKeyReader, as KeyPair calls it. Both read the file's
            /// first block (partIndex 0), and the key class decides the format from the decoded
            /// bytes.
            /// </summary>
            PrivateKey IPrivateKeyReader.Read(KeySize size)
            {
                return new PrivateKey(_filePath.ReadPemFile(), size);
            }

            PublicKey IPublicKeyReader.Read(KeySize size)
            {
                return new PublicKey(_filePath.ReadPemFile(), size);
            }
        }

        /// <summary>
        /// Read .pfx file support using openssl
        /// </summary>
        public class PfxReader: IPrivateKeyReader
        {
            private readonly string _filePath;
            private readonly string _password;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="filePath"></param>
            /// <param name="password"></param>
            /// <exception cref="System.IO.FileNotFoundException"></exception>
            public PfxReader(string filePath, string password)
            {
                if(!System.IO.File.Exists(filePath))
                    throw new System.IO.FileNotFoundException($"'{filePath}' isn't found!!!");
                
                _filePath = filePath;
                _password = password;
            }

            public PrivateKey Read(KeySize size = KeySize.Default)
            {
                // Exportable is needed so the private key can be exported below; a null password
                // is passed as an empty string.
                var cert = new X509Certificate2(_filePath, _password ?? string.Empty, X509KeyStorageFlags.Exportable);
                // The private key is exported as PKCS#8, so PrivateKey detects Pkcs8; a
                // certificate without an RSA private key gives null, which the PrivateKey
                // constructor rejects with ArgumentNullException.
                return new PrivateKey(cert.GetRSAPrivateKey()?.ExportPkcs8PrivateKey(), size);
            }
        }

        /// <summary>
        /// Define private key reader's interface
        /// </summary>
        public interface IPrivateKeyReader
        {
            /// <summary>
            /// Both reader interfaces take the size that KeyPair forwards; Default (0) leaves the
            /// fallback to the pair's size.
            /// </summary>
            PrivateKey Read(KeySize size = KeySize.Default);
        }

        /// <summary>
        /// Define public key reader's interface
        /// </summary>
        public interface IPublicKeyReader
        {
            PublicKey Read(KeySize size = KeySize.Default);
        }

        /// <summary>
        /// Verify your digital signature
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="signatureText"></param>
        /// <param name="algorithm"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NullReferenceException"></exception>
        /// <returns></returns>
        public bool Verify(byte[] plainText, byte[] signatureText, HashAlgorithms algorithm = HashAlgorithms.Default)
        {
            if(plainText == null)
                throw new ArgumentNullException(nameof(plainText));
            if(signatureText == null)
                throw new ArgumentNullException(nameof(signatureText));
            if(_key.PublicKey == null)
                throw new NullReferenceException("missing public key!!!");

            var hashAlgorithm = ConvertToHashAlgorithmName(algorithm);
            using(var rsa = new RSACryptoServiceProvider(_key.PublicKey.Size == 0 ? _key.Size : _key.PublicKey.Size))
            {
                try{
                    switch(_key.PublicKey.Format)
                    {
                        case PublicKey.PublicKeyFormat.Pkcs1:
                            rsa.ImportRSAPublicKey(_key.PublicKey.Key, out _);
                            break;
                        case PublicKey.PublicKeyFormat.X509:
                            rsa.ImportSubjectPublicKeyInfo(_key.PublicKey.Key, out _);
                            break;
                        default:
                            throw new NotSupportedException($"The '{_key.PublicKey.Format}' format isn't supported yet!");
                    }
                }
                catch(CryptographicException e)
                {
                    throw new CryptographicException("Your public key is incorrect, please double check it!", e);
                }

                try
                {
                    // VerifyData returns false for a signature that does not match; only a
                    // cryptographic error raises an exception, which is wrapped below.
                    return rsa.VerifyData(plainText, signatureText, hashAlgorithm, _signaturePadding);
                }
                catch(CryptographicException e)
                {
                    throw new CryptographicException("RSA failed to verify your signature text!", e);
                }
            }
        }

        /// <summary>
        /// Convert hash algorithm to hash algorithm name
        /// </summary>
        /// <param name="algorithm"></param>
        /// <exception cref="NotSupportedException"></exception>
        /// <returns></returns>
        private HashAlgorithmName ConvertToHashAlgorithmName(HashAlgorithms algorithm)
        {
            // Default maps to the hash set by the constructor: SHA256 for the encryption
            // constructor, the given algorithm for the signing one. Each named member maps to the
            // matching HashAlgorithmName, and any other value throws NotSupportedException.
            return algorithm switch
            {
                HashAlgorithms.Default => _algorithm,
                HashAlgorithms.SHA256  => HashAlgorithmName.SHA256,
                HashAlgorithms.SHA384  => HashAlgorithmName.SHA384,
                HashAlgorithms.SHA512  => HashAlgorithmName.SHA512,
                HashAlgorithms.SHA1    => HashAlgorithmName.SHA1,
                HashAlgorithms.MD5     => HashAlgorithmName.MD5,
                _ => throw new NotSupportedException("RSA doesn't support SM3 hash algorithm!!!")
            };
        }
        /// <summary>
        /// RSA Key size
        /// </summary>
        public enum KeySize
        {
            /// <summary>
            /// Default (0) marks no explicit size; key operations then use KeyPair.Size instead.
            /// </summary>
            Default = 0,
            /// <summary>
            /// The other members are bit lengths, cast directly to the provider's key size.
            /// </summary>
            RSA1024 = 1024,
            RSA2048 = 2048,
            RSA3072 = 3072,
            RSA4096 = 4096
        }
    }
}
