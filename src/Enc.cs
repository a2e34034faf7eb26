using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-GCM encryption of the save text, with a key derived from the two strings. The output is
/// Base64 (nonce, tag, cipher text); text that is not its own fails to decrypt and throws.
/// </summary>
public class Enc
{
    const int NonceSize = 12;
    const int TagSize = 16;
    readonly byte[] key;

    public Enc(string password, string salt)
    {
        this.key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password),
            SHA256.HashData(Encoding.UTF8.GetBytes(salt)), 10000, HashAlgorithmName.SHA256, 32);
    }

    public string EncryptString(string text)
    {
        var plain = Encoding.UTF8.GetBytes(text);
        var data = new byte[NonceSize + TagSize + plain.Length];
        var nonce = data.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using (var aes = new AesGcm(this.key, TagSize))
        {
            aes.Encrypt(nonce, plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
        }
        return Convert.ToBase64String(data);
    }

    public string DecryptString(string text)
    {
        var data = Convert.FromBase64String(text);
        var plain = new byte[data.Length - NonceSize - TagSize];
        using (var aes = new AesGcm(this.key, TagSize))
        {
            aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
        }
        return Encoding.UTF8.GetString(plain);
    }
}
