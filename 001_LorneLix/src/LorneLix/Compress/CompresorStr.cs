using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace LorneLix.Compress
{
    /// <summary>
    /// Comprime texto con GZip (UTF-8) y lo entrega en Base64
    /// </summary>
    public class CompresorStr
    {
        public static string rGetStringCompressSt(string texto)
        {
            return rGetBytesCompress(Encoding.UTF8.GetBytes(texto));
        }

        public static string rGetStringCompressStF(string fileName)
        {
            return rGetBytesCompress(File.ReadAllBytes(fileName));
        }

        public static string rGetStringDesCompressSt(string textoComprimido)
        {
            using (MemoryStream entrada = new MemoryStream(Convert.FromBase64String(textoComprimido)))
            using (GZipStream gzip = new GZipStream(entrada, CompressionMode.Decompress))
            using (StreamReader lector = new StreamReader(gzip, Encoding.UTF8))
            {
                return lector.ReadToEnd();
            }
        }

        private static string rGetBytesCompress(byte[] datos)
        {
            using (MemoryStream salida = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(salida, CompressionMode.Compress))
                {
                    gzip.Write(datos, 0, datos.Length);
                }
                return Convert.ToBase64String(salida.ToArray());
            }
        }
    }
}
