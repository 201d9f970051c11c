using System.Security.Cryptography;
using LorneLix.Encript;
using Xunit;

namespace LorneLix.Tests
{
    public class AESEnhancedTests
    {
        [Fact]
        public void CifraYDescifraConLaMismaLlave()
        {
            string cifrado = AESEnhanced.rGetEncriptaStringS("1234|1|0|1", "una llave", "un vector");
            Assert.NotEqual("1234|1|0|1", cifrado);
            Assert.Equal("1234|1|0|1", AESEnhanced.rGetDesEncriptaStringS(cifrado, "una llave", "un vector"));
        }

        [Fact]
        public void OtraLlaveNoDevuelveElTexto()
        {
            string cifrado = AESEnhanced.rGetEncriptaStringS("1234|1|0|1", "una llave", "un vector");
            string descifrado;
            try
            {
                descifrado = AESEnhanced.rGetDesEncriptaStringS(cifrado, "otra llave", "un vector");
            }
            catch (CryptographicException)
            {
                descifrado = null;
            }
            Assert.NotEqual("1234|1|0|1", descifrado);
        }
    }
}
