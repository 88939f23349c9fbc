/*
 * Encrypts and decrypts XElement data with AES, using a key and IV held in static fields for the
 * whole process. SetKey and SetIv must both be called before Encrypt or Decrypt, otherwise those
 * methods throw InvalidOperationException. Aes.Create uses its default mode and padding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;

internal static class XmlCipher
{
    static Func<byte[]> _getKey;

    static Func<byte[]> _getIv;

    /// <summary>
    /// The lambda captures the array reference, so later changes to that array affect later
    /// encryption.
    /// </summary>
    internal static void SetKey(byte[] key)
    {
        _getKey = () => key;
    }

    internal static void SetIv(byte[] iv)
    {
        _getIv = () => iv;
    }

    public static byte[] Encrypt(XElement element)
    {
        if (_getKey == null || _getIv == null)
        {
            throw new InvalidOperationException("ManicTime.Ropcg.CryptedXmlStreamerUtils.EncryptXml key/iv not set");
        }

        byte[] encXml;

        using (Aes aesAlg = Aes.Create())
        using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(_getKey(), _getIv()))
        using (MemoryStream ms = new MemoryStream())
        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
        {
            element.Save(cs);
            // FlushFinalBlock writes the final padded block, and without it the ciphertext would
            // be cut short.
            cs.FlushFinalBlock();

            ms.Position = 0;

            encXml = ms.ToArray();
        }

        return encXml;
    }

    public static XElement Decrypt(byte[] data)
    {
        if (_getKey == null || _getIv == null)
        {
            throw new InvalidOperationException("ManicTime.Ropcg.CryptedXmlStreamerUtils.DecryptXml key/iv not set");
        }

        XElement decXml;

        using (Aes aesAlg = Aes.Create())
        using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(_getKey(), _getIv()))
        using (MemoryStream ms = new MemoryStream())
        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
        {
            // The ciphertext passes through the decryptor into ms, which then holds the plaintext
            // XML.
            cs.Write(data);
            cs.FlushFinalBlock();

            // Rewinding is needed because XElement.Load reads from the current position.
            ms.Position = 0;

            decXml = XElement.Load(ms);
        }

        return decXml;
    }
}
