// Stand-in for the maker's Framework library: the payload serializer and the body writer that
// put request parameters and results into WCF messages as DataContractSerializer XML.

using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Xml;

namespace Framework.Common.ProviderEngine
{
    /// <summary>
    /// Turns objects into DataContractSerializer XML text and back.
    /// </summary>
    public class PayloadXml
    {
        public string Serialize(object[] parameters, Type[] knownTypes)
        {
            var serializer = new DataContractSerializer(typeof(object[]), knownTypes);
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(writer, parameters);
            }
            return text.ToString();
        }

        public object Deserialize(string xml, Type type, Type[] knownTypes)
        {
            var serializer = new DataContractSerializer(type, knownTypes);
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return serializer.ReadObject(reader);
            }
        }
    }

    /// <summary>
    /// Writes an XML text as a message body.
    /// </summary>
    public class ResultBodyWriter : BodyWriter
    {
        private readonly string _xml;

        public ResultBodyWriter(string xml)
            : base(true)
        {
            _xml = xml;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            using (var reader = XmlReader.Create(new StringReader(_xml)))
            {
                reader.MoveToContent();
                writer.WriteNode(reader, false);
            }
        }
    }
}
