/*
 * Writes objects to files as tab-indented DataContract XML, creating the target directory when
 * needed, and reads them back; a missing file reads as the type's default value.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Tobii.Gaming.Common.Net.Abstractions;
using Tobii.Gaming.Common.Net.Extensions;

namespace SoldaFen
{
    public class FileSerializer : IFileSerializer
    {
        public void Serialize<T>(T objectToSerialize, string filePath)
        {
            // A null or empty path makes the call return without writing or throwing.
            if (filePath.IsNotNullAndNotEmpty())
            {
                var directoryPath = Path.GetDirectoryName(filePath);
                if (directoryPath.IsNotNullAndNotEmpty())
                {
                    Directory.CreateDirectory(directoryPath);
                }
                
                // The whole document is built in memory and written in one call, so a serializer
                // failure leaves any existing file untouched.
                using (var memoryStream = new MemoryStream())
                {
                    using (var xmlTextWriter = XmlWriter.Create(memoryStream, new XmlWriterSettings { Indent = true, IndentChars = "\t"}))
                    {
                        var dataContractSerializer = new DataContractSerializer(typeof(T));
                        dataContractSerializer.WriteObject(xmlTextWriter, objectToSerialize);
                    }
            
                    // Runs after the writer's using block has closed and flushed it, so the buffer
                    // holds the complete XML.
                    File.WriteAllBytes(filePath, memoryStream.ToArray());
                }
            }
        }
        
        public T Deserialize<T>(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // For reference types this is null, which callers must handle.
                return default(T);
            }

            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var dataContractSerializer = new DataContractSerializer(typeof(T));
                return (T) dataContractSerializer.ReadObject(fileStream);
            }
        }
    }
}
