using System;
using System.IO;
using LorneLix.ADandHardware;
using Xunit;

namespace LorneLix.Tests
{
    public class ActiveDirectoryTests : IDisposable
    {
        private readonly string archivo = Path.Combine(Path.GetTempPath(), "directorio-" + Guid.NewGuid() + ".ldif");

        public ActiveDirectoryTests()
        {
            File.WriteAllText(archivo,
                "dn: DC=gasolinera,DC=local\nobjectClass: domain\n\n" +
                "dn: CN=Ana,CN=Users,DC=gasolinera,DC=local\nobjectClass: top\nobjectClass: user\nobjectCategory: person\n" +
                "sAMAccountName: ana\nmail: ana@gasolinera.local\nlockoutTime: 132\n\n" +
                "dn: CN=Rara,CN=Users,DC=gasolinera,DC=local\nobjectClass: user\nobjectCategory: person\n" +
                "sAMAccountName: an(a)*\nmail: rara@gasolinera.local\n");
            Environment.SetEnvironmentVariable("LORNELIX_DIRECTORIO", archivo);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("LORNELIX_DIRECTORIO", null);
            File.Delete(archivo);
        }

        [Fact]
        public void LeePropiedadDelUsuario()
        {
            ActiveDirectory ad = new ActiveDirectory();
            Assert.Equal("ana@gasolinera.local", ad.returnProperty("ana", "mail"));
            Assert.Equal("rara@gasolinera.local", ad.returnProperty("an(a)*", "mail"));
        }

        [Fact]
        public void UsuarioDesconocidoOPropiedadFaltante()
        {
            ActiveDirectory ad = new ActiveDirectory();
            Assert.Equal("", ad.returnProperty("an*", "mail"));
            Assert.Equal("", ad.returnProperty("ana", "telephoneNumber"));
            Assert.Equal("", ad.returnProperty("an*", "mail"));
        }

        [Fact]
        public void CambiaContrasenaYDesbloquea()
        {
            Assert.True(new ActiveDirectory().resetPassword("CN=Ana,CN=Users,DC=gasolinera,DC=local", "Nueva#2026"));

            string texto = File.ReadAllText(archivo);
            Assert.Contains("userPassword: Nueva#2026\n", texto);
            Assert.Contains("lockoutTime: 0\n", texto);
            Assert.DoesNotContain("132", texto);
        }

        [Fact]
        public void CambioDeContrasenaDeDnDesconocido()
        {
            ActiveDirectory ad = new ActiveDirectory();
            Assert.NotEqual("", ad.resetPassword2("CN=Nadie,CN=Users,DC=gasolinera,DC=local", "x"));
            Assert.False(ad.resetPassword("CN=Nadie,CN=Users,DC=gasolinera,DC=local", "x"));
        }
    }
}
