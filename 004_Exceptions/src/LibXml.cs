/*
 * Converts between objects, XML text, XmlDocument and streams, and wraps or unwraps SOAP 1.2
 * envelopes, all as stateless extension methods. XmlSerialize and XmlDeserialize pass a value of
 * type T through XmlSerializer using UTF-8 text. ToXmlDocument parses a string into a document.
 * GerarSoap copies that document's root into a soap12 Body, optionally inside an action element,
 * and RemoverSoap pulls the inner XML of the Body or of a named element back out, throwing when it
 * finds nothing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace JaldaTo
{

    /// <summary>
    /// Biblioteca de recursos para manipular XML
    /// </summary>
    public static class LibXml
    {
        /// <summary>
        /// Convert objeto to xml
        /// </summary>
        public static string XmlSerialize<T>(this T value)
        {
            // The serializer is built from the compile-time type T, so the value is written with
            // that type's root element and mapping.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            string xmlResult = "";
            // Indentation is on and the XML declaration is kept, so the result starts with a
            // declaration and spans several lines.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = false,
                Encoding = UTF8Encoding.UTF8
            };

            using (StringWriterWithEncoding textWriter = new StringWriterWithEncoding(Encoding.UTF8))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    xmlSerializer.Serialize(xmlWriter, value);
                    xmlResult = textWriter.ToString();
                }
            }
            return xmlResult;
        }

        /// <summary>
        /// Converter xml para objeto
        /// </summary>
        public static T XmlDeserialize<T>(this string value)
        {
            object obj;
            // The input text is turned into UTF-8 bytes before the serializer reads them from the
            // stream.
            using (MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(value)))
            {
                XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                obj = xmlSerializer.Deserialize(memoryStream);
            }

            // If Deserialize returns null, the method returns default(T) instead of casting.
            if (obj != null)
            {
                return (T)obj;
            }
            return default;
        }

        /// <summary>
        /// Converte o XmlDocument em Stream
        /// </summary>
        /// <param name="xmlDocument"></param>
        public static Stream ToStream(this XmlDocument xmlDocument)
        {
            MemoryStream memoryStream = new MemoryStream();
            // Save leaves the stream's position after the written bytes, so ResetStream runs
            // before the stream is returned to the caller.
            xmlDocument.Save(memoryStream);
            memoryStream.ResetStream();
            return memoryStream;
        }

        public static XmlDocument ToXmlDocument(this string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources such as DTDs that the
            // input refers to.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xml);
            return xmlDocument;
        }

        /// <summary>
        /// Gera uma Xml de envelop Soap
        /// </summary>
        /// <param name="pXml"></param>
        /// <param name="pActionService"></param>
        /// <param name="pXmlnsActionService"></param>
        public static string GerarSoap(this XmlDocument pXml, string pActionService = "", string pXmlnsActionService = "")
        {
            XmlDocument soapEnvelopeXml = new XmlDocument();
            // The envelope and body use the soap12 prefix bound to the SOAP 1.2 namespace, and the
            // xsi, xsd and soap12 prefixes are also declared as explicit attributes on the root.
            XmlElement Envelope = soapEnvelopeXml.CreateElement("soap12", "Envelope", "http://www.w3.org/2003/05/soap-envelope");

            var xsiAttribute = soapEnvelopeXml.CreateAttribute("xmlns:xsi");
            xsiAttribute.Value = "http://www.w3.org/2001/XMLSchema-instance";
            Envelope.Attributes.Append(xsiAttribute);

            var xsdAttribute = soapEnvelopeXml.CreateAttribute("xmlns:xsd");
            xsdAttribute.Value = "http://www.w3.org/2001/XMLSchema";
            Envelope.Attributes.Append(xsdAttribute);

            var soap12Attribute = soapEnvelopeXml.CreateAttribute("xmlns:soap12");
            soap12Attribute.Value = "http://www.w3.org/2003/05/soap-envelope";
            Envelope.Attributes.Append(soap12Attribute);

            soapEnvelopeXml.AppendChild(Envelope);

            XmlElement Body = soapEnvelopeXml.CreateElement("soap12", "Body", "http://www.w3.org/2003/05/soap-envelope");
            Envelope.AppendChild(Body);
            // The payload goes straight into Body unless an action element is created below, in
            // which case it goes inside that element.
            XmlElement elementActionService = Body;

            if (pActionService.IsNotEmpty())
            {
                // When pXmlnsActionService is empty, the action element is created with no
                // namespace.
                XmlElement _elementActionService = soapEnvelopeXml.CreateElement(pActionService, pXmlnsActionService);
                Body.AppendChild(_elementActionService);
                elementActionService = _elementActionService;
            }

            if (pXml.DocumentElement != null)
            {
                // ImportNode makes a deep copy owned by the envelope document, because a node from
                // pXml cannot be appended to a different document.
                elementActionService.AppendChild(soapEnvelopeXml.ImportNode(pXml.DocumentElement, true));
            }

            // OuterXml has no declaration because none was added to the envelope document, so the
            // UTF-8 header is prepended as text.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + soapEnvelopeXml.OuterXml;
        }

        /// <summary>
        /// Remove o envelop Soap e retorna a xml principal
        /// </summary>
        /// <param name="xmlSoap"></param>
        /// <param name="pActionService"></param>
        /// <param name="addXmlHeader"></param>
        public static string RemoverSoap(this XmlDocument xmlSoap, string pActionService = "", bool addXmlHeader = false)
        {
            var xmlValue = "";

            if (pActionService.IsEmpty())
            {
                // GetElementsByTagName matches the qualified name, so only bodies with the prefix
                // "soap" or "soap12" are found. A body under any other prefix ends in the
                // exception below.
                var nodes = xmlSoap.GetElementsByTagName("soap:Body");
                if (nodes.Count == 0)
                {
                    nodes = xmlSoap.GetElementsByTagName("soap12:Body");
                }
                if (nodes.Count > 0)
                {
                    xmlValue = nodes.Item(0)?.InnerXml ?? "";
                }
            }
            else
            {
                // Only the first element in document order with this exact qualified name is used.
                var actionNodeResult = xmlSoap.GetElementsByTagName(pActionService);
                if (actionNodeResult.Count > 0)
                {
                    xmlValue = actionNodeResult.Item(0)?.InnerXml ?? "";
                }
            }
            // A missing node and a node whose inner XML is empty both lead to this exception.
            if (xmlValue.IsEmpty())
            {
                throw new InvalidOperationException($"Não foi possível extrair o Soap do XML {xmlSoap}, pActionService: {pActionService}");
            }

            if (addXmlHeader)
            {
                xmlValue = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xmlValue;
            }

            return xmlValue;
        }
    }
}
