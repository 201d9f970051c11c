using System;
using System.Security.Cryptography;
using System.Text;

namespace LorneLix.Encript
{
    /// <summary>
    /// Cifrado AES de texto; la llave y el vector son cadenas de cualquier largo, el texto cifrado va en Base64
    /// </summary>
    public class AESEnhanced
    {
        public static string rGetEncriptaStringS(string texto, string llave, string vector)
        {
            using (Aes aes = rGetAes(llave, vector))
            using (ICryptoTransform cifrador = aes.CreateEncryptor())
            {
                byte[] datos = Encoding.UTF8.GetBytes(texto);
                return Convert.ToBase64String(cifrador.TransformFinalBlock(datos, 0, datos.Length));
            }
        }

        public static string rGetDesEncriptaStringS(string textoCifrado, string llave, string vector)
        {
            using (Aes aes = rGetAes(llave, vector))
            using (ICryptoTransform descifrador = aes.CreateDecryptor())
            {
                byte[] datos = Convert.FromBase64String(textoCifrado);
                return Encoding.UTF8.GetString(descifrador.TransformFinalBlock(datos, 0, datos.Length));
            }
        }

        private static Aes rGetAes(string llave, string vector)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(llave));
            }
            using (MD5 md5 = MD5.Create())
            {
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(vector));
            }
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
