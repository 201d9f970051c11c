// Stand-in for the Gmail (smtp.gmail.com:587) and Hotmail (smtp.live.com:25) SMTP servers, built on the
// SmtpServer package: STARTTLS with a self-signed certificate for both names made at start, AUTH checked against
// the one account it was started with, and each accepted mail written as received to a .eml file in its folder.
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Smtp
{
    public class ServidorSmtp
    {
        private readonly SmtpServer.SmtpServer servidor;
        private readonly int[] puertos;

        public ServidorSmtp(string carpeta, string usuario, string contrasena, params int[] puertos)
        {
            this.puertos = puertos;
            Directory.CreateDirectory(carpeta);
            X509Certificate2 certificado = Certificado();
            SmtpServerOptionsBuilder opciones = new SmtpServerOptionsBuilder().ServerName("smtp.gmail.com");
            foreach (int puerto in puertos)
                opciones.Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, puerto)).Certificate(certificado)
                                        .AllowUnsecureAuthentication(false).AuthenticationRequired(true));

            ServiceProvider servicios = new ServiceProvider();
            servicios.Add(new DelegatingUserAuthenticator((u, p) => u == usuario && p == contrasena));
            servicios.Add(new AlmacenEml(carpeta));
            servidor = new SmtpServer.SmtpServer(opciones.Build(), servicios);
        }

        public void Iniciar()
        {
            _ = servidor.StartAsync(CancellationToken.None);
            foreach (int puerto in puertos)
                for (int intento = 0; ; intento++)
                {
                    try
                    {
                        using (new TcpClient("127.0.0.1", puerto))
                            break;
                    }
                    catch (SocketException) when (intento < 100)
                    {
                        Thread.Sleep(100);
                    }
                }
        }

        public void Detener()
        {
            servidor.Shutdown();
            servidor.ShutdownTask.Wait(TimeSpan.FromSeconds(10));
        }

        private static X509Certificate2 Certificado()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                CertificateRequest pedido = new CertificateRequest("CN=smtp.gmail.com", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder nombres = new SubjectAlternativeNameBuilder();
                nombres.AddDnsName("smtp.gmail.com");
                nombres.AddDnsName("smtp.live.com");
                pedido.CertificateExtensions.Add(nombres.Build());
                using (X509Certificate2 certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    return X509CertificateLoader.LoadPkcs12(certificado.Export(X509ContentType.Pfx), null);
            }
        }

        private class AlmacenEml : MessageStore
        {
            private readonly string carpeta;

            public AlmacenEml(string carpeta)
            {
                this.carpeta = carpeta;
            }

            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                string archivo = Path.Combine(carpeta, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".eml");
                await File.WriteAllBytesAsync(archivo, buffer.ToArray(), cancellationToken);
                return SmtpResponse.Ok;
            }
        }
    }
}
