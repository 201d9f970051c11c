using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using LorneLix.Mailing;
using Smtp;
using Xunit;

namespace LorneLix.Tests
{
    // Inicia el servidor SMTP de stubs/Smtp en 587 y 25; smtp.gmail.com y smtp.live.com apuntan a 127.0.0.1 en /etc/hosts
    public class ServidorCorreo : IDisposable
    {
        public readonly string Carpeta = Path.Combine(Path.GetTempPath(), "correos-" + Guid.NewGuid());
        private readonly ServidorSmtp servidor;

        public ServidorCorreo()
        {
            ServicePointManager.ServerCertificateValidationCallback = (remitente, certificado, cadena, errores) => true;
            servidor = new ServidorSmtp(Carpeta, "estacion@gmail.com", "Clave#1", 587, 25);
            servidor.Iniciar();
        }

        public string[] Enviar(Action envio)
        {
            string[] antes = Directory.GetFiles(Carpeta);
            envio();
            return Directory.GetFiles(Carpeta).Except(antes).Select(File.ReadAllText).ToArray();
        }

        public void Dispose()
        {
            servidor.Detener();
            Directory.Delete(Carpeta, true);
        }
    }

    public class MailingTests : IClassFixture<ServidorCorreo>
    {
        private readonly ServidorCorreo correo;

        public MailingTests(ServidorCorreo correo)
        {
            this.correo = correo;
        }

        [Fact]
        public void GmailEnviaAVariosDestinatarios()
        {
            string[] enviados = correo.Enviar(() => gmail.rSendMailFromGmail("estacion@gmail.com", "Clave#1", "ventas@gasolinera.mx", "Gasolinera Centro",
                                                                             "Corte del dia", "<b>Total: 1500</b>", new List<string> { "uno@cliente.mx", "dos@cliente.mx" }));

            string eml = Assert.Single(enviados);
            Assert.Contains("uno@cliente.mx", eml);
            Assert.Contains("dos@cliente.mx", eml);
            Assert.Contains("Subject: Corte del dia", eml);
            Assert.Contains("<b>Total: 1500</b>", eml);
            Assert.Contains("From: \"Gasolinera Centro\" <estacion@gmail.com>", eml);
            Assert.Contains("Sender: ventas@gasolinera.mx", eml);
        }

        [Fact]
        public void GmailConRemitenteYAdjunto()
        {
            string adjunto = Path.Combine(correo.Carpeta, "corte.txt");
            File.WriteAllText(adjunto, "magna 1000");
            gmail mensaje = new gmail("estacion@gmail.com", "Clave#1", "ventas@gasolinera.mx", "Gasolinera", "uno@cliente.mx");
            mensaje.rSetInfo("<p>Corte</p>", "Adjunto");
            mensaje.rSetSender("gerente@gasolinera.mx");
            mensaje.rAddTo("dos@cliente.mx");
            mensaje.rAddAttachment(adjunto);

            string eml = Assert.Single(correo.Enviar(mensaje.rSend));
            Assert.Contains("Sender: gerente@gasolinera.mx", eml);
            Assert.Contains("dos@cliente.mx", eml);
            Assert.Contains("corte.txt", eml);
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("magna 1000")), eml);
        }

        [Fact]
        public void HotmailEnviaAUnDestinatario()
        {
            string eml = Assert.Single(correo.Enviar(() => hotmail.rSendMailFromhotmail("estacion@gmail.com", "Clave#1", "ventas@gasolinera.mx", "Gasolinera",
                                                                                        "Aviso", "<i>Listo</i>", "uno@cliente.mx")));
            Assert.Contains("To: uno@cliente.mx", eml);
            Assert.Contains("<i>Listo</i>", eml);
        }

        [Fact]
        public void ContrasenaIncorrectaOSinDestinatarios()
        {
            Assert.Throws<SmtpException>(() => gmail.rSendMailFromGmail("estacion@gmail.com", "otra", "ventas@gasolinera.mx", "Gasolinera", "Corte", "x", "uno@cliente.mx"));
            Assert.Empty(correo.Enviar(() => gmail.rSendMailFromGmail("estacion@gmail.com", "Clave#1", "ventas@gasolinera.mx", "Gasolinera", "Corte", "x", new List<string>())));
        }
    }
}
