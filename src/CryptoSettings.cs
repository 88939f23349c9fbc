using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.IO;

internal class CryptoSettings { 
    private string name;
    private string label;
    private int priority;
    private bool enabled;
    private SettingCategory category;
    private bool locked;
    private RSACryptoServiceProvider signingKey;
    private byte[] data;
    private byte[] checksum;

    public string Name {
        get { return this.name; }
        set { this.name = value; }
    }
    public string Label {
        get { return this.label; }
        set {
            if (value != this.label) {
                this.label = value;
                this.signingKey = XmlCodec.GenerateRSAProvider();
                this.data = null;
                this.checksum = null;
            }
        }
    }
    public int Priority {
        get { return this.priority; }
        set {
            if (value < 1 | value > 2)
                throw new ArgumentOutOfRangeException("value", "authentication credentials must be of type \"privateKey\"");
            if (value != this.priority) {
                this.priority = value;
                this.data = null;
                this.checksum = null;
            }
        }
    }
    public SettingCategory Category {
        get { return this.category; }
        set { this.category = value; }
    }
    public bool Enabled {
        get { return this.enabled; }
        set { this.enabled = value; }
    }
    public bool Locked {
        get { return this.locked; }
        set { this.locked = value; }
    }
    public int LockState {
        get { return this.locked ? 1 : 0; }
    }
    internal RSACryptoServiceProvider SigningKey {
        get { return this.signingKey; }
    }
    internal byte[] Data {
        get {
            if (this.data == null)
                KeyProvider.GenerateKeyCredentials(this);
            return this.data;
        }
        set { this.data = value; }
    }
    internal byte[] Checksum {
        get {
            if (this.checksum == null)
                KeyProvider.GenerateKeyCredentials(this);
            return this.checksum;
        }
        set { this.checksum = value; }
    }
    public virtual void ReadXml(XmlReader reader) {
        // Start off by skipping past the root element.
        reader.ReadStartElement();
        // Now look at each child element.
        while (reader.IsStartElement()) {
            switch(reader.Name) {
                case "userName":
                    this.name = reader.ReadElementString();
                    break;
                case "hostName":
                    this.label = reader.ReadElementString();
                    break;
                case "authentication":
                    XmlCodec.FromBase64String(this.signingKey, reader, "authentication");
                    break;
                case "xyk":
                    this.data = XmlCodec.ReadBytes(reader, "xyk");
                    break;
                case "xyl":
                    this.checksum = XmlCodec.ReadBytes(reader, "xyl");
                    break;
                case "xyf":
                    this.priority = int.Parse(reader.ReadElementString(), System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "encrypted":
                    this.enabled = bool.Parse(reader.ReadElementString());
                    break;
                case "xyh":
                    this.category = (SettingCategory)Enum.Parse(typeof(SettingCategory), reader.ReadElementString());
                    break;
                case "xyi":
                    this.locked = bool.Parse(reader.ReadElementString());
                    break;
                default:
                    string msg = "Unexpected element '{0}'.";
                    throw new InvalidOperationException(string.Format(msg, reader.Name));
            }
        }
        // Move past container
        reader.ReadEndElement();
    }
    public virtual void WriteXml(XmlWriter writer, bool encrypt) {
        writer.WriteStartElement("authentication");
        writer.WriteElementString("userName", this.Name);
        if(encrypt)
            writer.WriteElementString("hostName", this.Label);
        XmlCodec.ToBase64String(this.SigningKey, writer, "authentication", encrypt);
        writer.WriteElementString("xyl", Convert.ToBase64String(this.Checksum));
        writer.WriteElementString("xyk", Convert.ToBase64String(this.Data));
        writer.WriteElementString("xyf", this.Priority.ToString(System.Globalization.CultureInfo.InvariantCulture));
        if (this.Enabled)
            writer.WriteElementString("encrypted", this.Enabled.ToString(System.Globalization.CultureInfo.InvariantCulture));
        if (this.Category != default(SettingCategory))
            writer.WriteElementString("xyh", this.Category.ToString());
        if (!this.Locked)
            writer.WriteElementString("xyi", this.Locked.ToString(System.Globalization.CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }
    public virtual string ToXml(bool encrypt) {
        StringWriter textWriter = new StringWriter();
        XmlTextWriter xmlWriter = new XmlTextWriter(textWriter);
        WriteXml(xmlWriter, encrypt);
        xmlWriter.Close();
        textWriter.Close();
        return textWriter.ToString();
    }
    public virtual void ReadXml(string xmlStr) {
        XmlReader xmlReader = new XmlTextReader(xmlStr, XmlNodeType.Document, null);
        ReadXml(xmlReader);
        xmlReader.Close();
    }
    public CryptoSettings() {
        this.priority = 1;
        this.locked = true;
        this.signingKey = XmlCodec.GenerateRSAProvider();
    }
}
