/*
 * Demonstrates the library on one sample text: SM4 and RSA encryption round trips, then
 * field-level encryption of an object. Only properties marked with the Encryption attribute are
 * changed, and the change is made in place on the object.
 */
using System.Security.Cryptography;
using SelreDex.Crypto;
using SelreDex.Crypto.Http;

const string text = "Hello, 你好!";

// SM4 in CBC needs an IV as well as the key, so the generated secret supplies both.
var secret = SM4.GenerateSecretKey();
var sm4 = new SM4(secret.Key, secret.IV);
var sm4Cipher = sm4.Encrypt(text.FromUTF8String());
Console.WriteLine($"SM4: {sm4Cipher.ToHex()} -> {sm4.Decrypt(sm4Cipher).ToUTF8String()}");

// The generated key pair supplies both halves, so this one instance can encrypt and also decrypt
// its own output.
var rsa = new SelreDex.Crypto.RSA(SelreDex.Crypto.RSA.GenerateKeyPair(), RSAEncryptionPadding.Pkcs1);
var rsaCipher = rsa.Encrypt(text.FromUTF8String());
Console.WriteLine($"RSA: {rsaCipher.ToBase64()} -> {rsa.Decrypt(rsaCipher).ToUTF8String()}");

var order = new Order { Name = text, Amount = 100 };
var encryptor = new DefaultObjectEncryptor();
// EncryptObject rewrites order's marked strings in place, so the next line prints Name encrypted
// while Amount stays 100.
encryptor.EncryptObject(sm4, order, "utf-8");
Console.WriteLine($"Object encrypted: Name = {order.Name}, Amount = {order.Amount}");
encryptor.DecryptObject(sm4, order, "utf-8");
Console.WriteLine($"Object decrypted: Name = {order.Name}, Amount = {order.Amount}");

class Order
{
    /// <summary>
    /// Only this property is encrypted; Amount has no attribute and is left as is.
    /// </summary>
    [Encryption]
    public string Name { get; set; } = "";

    public int Amount { get; set; }
}
