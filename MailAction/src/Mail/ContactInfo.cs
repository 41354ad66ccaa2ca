using System.Xml;

namespace Mivolix.Mail
{
    /// <summary>
    /// One recipient of the mail: a display name and an address.
    /// </summary>
    public class ContactInfo
    {
        public string Name { get; set; }

        public string MailAddress { get; set; }

        /// <summary>
        /// Reads the Name and MailAddress children of the Recipient element the reader is inside,
        /// and stops on that element's end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var depth = reader.Depth;
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth < depth)
                {
                    return;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth)
                {
                    switch (reader.LocalName)
                    {
                        case "Name":
                            this.Name = reader.ReadElementContentAsString();
                            continue;
                        case "MailAddress":
                            this.MailAddress = reader.ReadElementContentAsString();
                            continue;
                    }
                }
                reader.Read();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("MailAddress", this.MailAddress);
        }
    }
}
