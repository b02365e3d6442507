/*
 * Serializes objects to text, as JSON through Newtonsoft.Json or as XML through XmlSerializer.
 */
namespace Plugin.Quademex.App.Extensions
{
    using Newtonsoft.Json;
    using System.IO;
    using System.Xml.Serialization;

    public static class ObjectExtensions
    {
        public static string ToJson(this object source, Formatting formatting = Formatting.Indented)
        {
            // A property that loops back to an object already being serialized is left out instead
            // of throwing, and null properties are still written.
            var settings = new JsonSerializerSettings { Formatting = formatting, NullValueHandling = NullValueHandling.Include, ReferenceLoopHandling = ReferenceLoopHandling.Ignore, PreserveReferencesHandling = PreserveReferencesHandling.None, ObjectCreationHandling = ObjectCreationHandling.Replace };

            // A null source gives an empty string, not the JSON text null.
            return source == null ? string.Empty : JsonConvert.SerializeObject(source, settings);
        }

        /// <summary>
        /// Сериализует объект в xml-строку.
        /// </summary>
        /// <param name="source">Объект, который нужно сериализовать в xml.</param>
        /// <typeparam name="T">Тип объекта, который нужно сериализовать в xml.</typeparam>
        /// <returns>xml-строка.</returns>
        public static string ToXml<T>(this T source)
            where T : class
        {
            // The serializer is built for the static type T, so the runtime type of source does
            // not choose it.
            var xmlSerializer = new XmlSerializer(typeof(T));

            using var stringWriter = new StringWriter();
            xmlSerializer.Serialize(stringWriter, source);
            // StringWriter reports UTF-16, so the XML declaration names utf-16.
            return stringWriter.ToString();
        }
    }
}
