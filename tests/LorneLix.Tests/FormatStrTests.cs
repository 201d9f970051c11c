using System.Globalization;
using LorneLix.Strings;
using Xunit;

namespace LorneLix.Tests
{
    public class FormatStrTests
    {
        [Fact]
        public void RellenaYCortaAlAncho()
        {
            Assert.Equal("007", formatStr.rGetStringFormatSt("7", "0", 3, ladoRelleno.izquierda));
            Assert.Equal("ab**", formatStr.rGetStringFormatSt("ab", "*", 4, ladoRelleno.derecha));
            Assert.Equal("abc", formatStr.rGetStringFormatSt("abcdef", "0", 3, ladoRelleno.izquierda));
        }

        [Fact]
        public void RellenoDeVariosCaracteresOVacio()
        {
            formatStr funciones = new formatStr();
            Assert.Equal("xx7", funciones.rGetStringFormat("7", "xyz", 3, ladoRelleno.izquierda));
            Assert.Equal("7  ", funciones.rGetStringFormat("7", "", 3, ladoRelleno.derecha));
            Assert.Equal("abc", funciones.rGetStringFormat("abc", "0", 3, ladoRelleno.derecha));
        }

        [Fact]
        public void TextoConEspaciosALaDerecha()
        {
            Assert.Equal("abc  ", formatStr.rGetStringFormatAsStringSt("abc", 5));
            Assert.Equal("abc", formatStr.rGetStringFormatAsStringSt("abcdef", 3));
        }

        [Fact]
        public void NumeroConDosDecimalesImplicitos()
        {
            Assert.Equal("00001250", formatStr.rGetStringFormatAsNumSt("12.5", 8));
            Assert.Equal("0001234", formatStr.rGetStringFormatAsNumSt(12.345m, 7));
            Assert.Equal("00314", formatStr.rGetStringFormatAsNumSt(3.14159, 5));
            Assert.Equal("0250", formatStr.rGetStringFormatAsNumSt(2.5f, 4));
            Assert.Equal("1234", formatStr.rGetStringFormatAsNumSt("12345.67", 4));

            CultureInfo cultura = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                Assert.Equal("00001250", formatStr.rGetStringFormatAsNumSt(12.5m, 8));
            }
            finally
            {
                CultureInfo.CurrentCulture = cultura;
            }
        }

        [Fact]
        public void MascaraSeEnsanchaHastaElAncho()
        {
            Assert.Equal("A   B", formatStr.rGetStringFormatSt("A#B", " ", 5, "#"));
            Assert.Equal("AB", formatStr.rGetStringFormatSt("AB", " ", 2, "#"));
            Assert.Equal("AB", formatStr.rGetStringFormatSt("AB", " ", 4, "#"));
            Assert.Equal("ABC", formatStr.rGetStringFormatSt("ABCD", " ", 3, "#"));
        }

        [Theory]
        [InlineData(0, "cero")]
        [InlineData(-45, "menos cuarenta y cinco")]
        [InlineData(7.9, "siete")]
        [InlineData(16, "dieciseis")]
        [InlineData(21, "veintiuno")]
        [InlineData(45, "cuarenta y cinco")]
        [InlineData(100, "cien")]
        [InlineData(115, "ciento quince")]
        [InlineData(300, "trescientos")]
        [InlineData(500, "quinientos")]
        [InlineData(742, "setecientos cuarenta y dos")]
        [InlineData(1000, "mil")]
        [InlineData(1500, "mil quinientos")]
        [InlineData(25000, "veinticinco mil")]
        [InlineData(1000001, "un millon uno")]
        [InlineData(1000000000000, "un billon")]
        [InlineData(3000000000000, "tres billones")]
        public void NumeroEnLetras(double numero, string letras)
        {
            Assert.Equal(letras, formatStr.rGetTextNumberSt(numero));
            Assert.Equal(letras, new formatStr().rGetTextNumber(numero));
        }

        [Fact]
        public void MillonesEnLetras()
        {
            Assert.Equal("dos millones quinientos mil trescientos", formatStr.rGetTextNumberSt(2500300));
            Assert.Equal("dos millones", formatStr.rGetTextNumberSt(2000000));
        }
    }
}
