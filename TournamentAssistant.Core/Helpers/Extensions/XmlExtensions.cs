/*
 * Serializes a value to an XML string with an XmlSerializer built for the static type T; a null
 * value gives an empty string.
 */
using System;
using System.Xml.Serialization;

namespace TournamentAssistant.Core.Helpers.Extensions
{
    public static class XmlExtensions
    {
        public static string Serialize<T>(this T value)
        { 

            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                var stringWriter = new System.IO.StringWriter();
                using (var writer = System.Xml.XmlWriter.Create(stringWriter))
                {
                    xmlSerializer.Serialize(writer, value);
                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any serializer failure is rethrown as a plain Exception whose InnerException
                // holds the cause.
                throw new Exception("An error occurred", ex);
            }
        }
    }
}
