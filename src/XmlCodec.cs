using System;
using System.Security.Cryptography;
using System.Xml;

internal static class XmlCodec
{
    public static RSACryptoServiceProvider GenerateRSAProvider()
    {
        return new RSACryptoServiceProvider(2048);
    }

    public static void ToBase64String(RSACryptoServiceProvider rsa, XmlWriter writer, string name, bool includePrivate)
    {
        writer.WriteElementString(name, Convert.ToBase64String(rsa.ExportCspBlob(includePrivate)));
    }

    public static void FromBase64String(RSACryptoServiceProvider rsa, XmlReader reader, string name)
    {
        rsa.ImportCspBlob(ReadBytes(reader, name));
    }

    public static byte[] ReadBytes(XmlReader reader, string name)
    {
        return Convert.FromBase64String(reader.ReadElementString(name));
    }
}
