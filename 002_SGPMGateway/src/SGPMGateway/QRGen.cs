/*
 * Derives a numeric web ID from the dispatch number, pump and date, then pipe-joins station,
 * dispatch and ID, encrypts them with Triple DES under an MD5-derived key and Base64-encodes the
 * result. The ID also returns through the out parameter.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SGPMgateway
{
    class QRPrinter
    {
        public string GetQRPrinter(string estacion, int despacho, int bomba, DateTime fecha, out int webid)
        {
            webid = GetWebID(despacho, 4, 234, bomba, fecha.Month, fecha.Day);
            // The array holds one element, so the Join below returns the encrypted string
            // unchanged.
            string[] data = {
                CodBar(estacion, despacho.ToString(), webid.ToString())
            };
            return string.Join("|", data);
        }

        private int GetWebID(int uno, int dos, int tres, int bomba, int mes, int dia)
        {
            uno = uno * (dos + tres - uno) - 72;
            uno = uno / dos * 3;
            uno = dos * uno;
            uno = ((uno + dos + tres) * uno - dos);
            uno = (uno * (tres / -2) + (dos / 3) / (uno / 4)) * (4 - uno - tres);
            uno = uno + ((dos + uno) / 6);

            if (uno < 0)
            {
                uno *= -1;
            }

            // Repeats until the value lies in 100..99999: large values shrink to uno/10 + uno/2,
            // small ones grow, e.g. 40 becomes 40+142+20+234 = 436.
            while (true)
            {
                if (uno > 99999)
                {
                    uno = (uno / 10) + (uno / 2);
                }
                else
                {
                    if (uno >= 100)
                        break;
                    uno = uno + 142 + (uno / 2) + tres;
                }
            }
            uno *= 1000;
            // The folded value fills the thousands and up; e.g. pump 3 on 10 May adds 30+50 = 80.
            uno += bomba * 10 + mes * dia;
            return uno;
        }

        private string CodBar(string est, string despacho, string webid)
        {
            var dataClave = string.Join("|", new string[] {
                    est ,
                    despacho,
                    webid
                });

            var clave = "YOUR_QR_KEY";

            byte[] llaveTDES;
            var data = Encoding.UTF8.GetBytes(dataClave);
            var MD5 = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, which Triple DES accepts as a two-part key.
            llaveTDES = MD5.ComputeHash(Encoding.UTF8.GetBytes(clave));

            MD5.Clear();

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = llaveTDES;
            tdes.Mode = CipherMode.ECB;
            // Zero padding fills the UTF-8 data out to a multiple of 8 bytes.
            tdes.Padding = PaddingMode.Zeros;
            ICryptoTransform tdesEncrypt = tdes.CreateEncryptor();
            var encryptedData = tdesEncrypt.TransformFinalBlock(data, 0, data.Length);
            tdesEncrypt.Dispose();
            tdes.Clear();
            return Convert.ToBase64String(encryptedData);
        }
    }
}
