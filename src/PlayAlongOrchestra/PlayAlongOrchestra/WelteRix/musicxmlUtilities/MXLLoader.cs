using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using SkiaSharp;



namespace WelteRix.musicxmlUtilities
{

    /// <summary>
    ///  This class implements some additional methods for processing
    ///  MusicXML files data.</summary>
    internal class MXLLoader
    {
        /**
	     * extractMXLFile método que procesa un archivo mxl y extrae el archivo .xml que lo compone
	     * @param inputStream
	     * @return stream que contiene el .xml extraido
	     */
        public byte[] extractMXLFile(byte[] inputStream)
        {
            Stream stream_temp = new MemoryStream(inputStream);
            
            Stream entryStream;


            // Throws InvalidDataException if the bytes are not a zip archive.
            ZipArchive archive = new ZipArchive(stream_temp);
            // el contenedor nombra el archivo principal; sin contenedor vale el primer .xml
            String rootFile = null;
            foreach (ZipArchiveEntry entry in archive.Entries)
                if (entry.FullName.Equals("META-INF/container.xml") || entry.FullName.Equals("META-INF\\container.xml"))
                    rootFile = XDocument.Load(entry.Open()).Descendants().First(e => e.Name.LocalName == "rootfile").Attribute("full-path").Value;
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                String nombre = entry.FullName;
                // With a container, only an exact, case-sensitive match of full-path is accepted.
                // Without one, the first entry ending in .xml in archive order is taken, skipping
                // the container itself. If nothing matches, the method returns null.
                if (rootFile != null ? nombre.Equals(rootFile) : nombre.EndsWith(".xml") && !nombre.Equals("META-INF/container.xml") && !nombre.Equals("META-INF\\container.xml"))
                {
                    entryStream = entry.Open();
                    List<byte> listas_bytes = new List<byte>();
                    int result;
                    while ((result = entryStream.ReadByte()) != -1)
                    {
                        listas_bytes.Add((byte)result);
                    }
                    return listas_bytes.ToArray();
                   
                }
            }
            return null;

            

        }
    }





}
