using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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


            ZipArchive archive = new ZipArchive(stream_temp);
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                String nombre = entry.FullName;
                if (nombre.EndsWith(".xml") && !nombre.Equals("META-INF/container.xml") && !nombre.Equals("META-INF\\container.xml"))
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
