using System;
using LorneLix.ADandHardware;
using Xunit;

namespace LorneLix.Tests
{
    public class InfoHardwareTests
    {
        [Fact]
        public void IdentificaLaMaquina()
        {
            InfoHardware info = new InfoHardware();
            string[] pc = info.rGetInfoStandarPC().Split('/');

            Assert.Equal(3, pc.Length);
            Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", pc[0]);
            Assert.Matches("^[0-9A-F]{8}$", pc[1]);
            Assert.Equal(pc[1] + "/" + pc[2], info.rGetInfoStandarPCV3());
            Assert.True(int.Parse(info.rGetNoCores()) > 0);
        }

        [Fact]
        public void IdentificaAlUsuario()
        {
            string[] usuario = new InfoHardware().rGetInfoStandarUser().Split('/');

            Assert.Equal(new[] { Environment.UserName, Environment.UserDomainName, System.Net.Dns.GetHostName() }, usuario);
        }
    }
}
