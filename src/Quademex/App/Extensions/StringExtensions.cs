/*
 * Parses strings back into objects from JSON or XML, and wraps text in a qrcode element for
 * receipt markup.
 */
namespace Plugin.Quademex.App.Extensions
{
    using Newtonsoft.Json;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    public static class StringExtensions
    {
        public static T FromJson<T>(this string source)
            where T : class
        {
            return JsonConvert.DeserializeObject<T>(source);
        }

        /// <summary>
        /// Десериализует объект из xml-строки.
        /// </summary>
        /// <param name="value">Xml-строка для десериализации объекта.</param>
        /// <typeparam name="T">Тип объекта, который нужно десериализовать.</typeparam>
        /// <returns>Десериализованный объект.</returns>
        public static T FromXml<T>(this string value)
        {
            using TextReader textReader = new StringReader(value);
            var xmlSerializer = new XmlSerializer(typeof(T));
            // A null XmlResolver stops the reader from fetching external resources, such as DTDs
            // or entities, that the input refers to.
            var xmlReaderSettings = new XmlReaderSettings
            {
                XmlResolver = null,
            };
            var xmlReader = XmlReader.Create(textReader, xmlReaderSettings);

            return (T)xmlSerializer.Deserialize(xmlReader);
        }

        public static XElement GetQrCode(this string source)
        {
            // Builds a qrcode element with medium size and medium correction attributes whose text
            // content is source. It can go inside a document sent to the Print extension.
            return new XElement("qrcode",
                new XAttribute("size", "medium"),
                new XAttribute("correction", "medium"),
                source);
        }
    }
}
