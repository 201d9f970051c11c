// Stand-in for the Gmail and Hotmail SMTP servers: an SMTP listener on 127.0.0.1 with STARTTLS.
// Start (as root for port 25): dotnet run --project stubs/Smtp -- <mail folder> <user> <password> [ports: 587 25]
using System;
using System.Linq;
using System.Threading;

namespace Smtp
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Uso: Smtp <carpeta de correos> <usuario> <contraseña> [puertos: 587 25]");
                Environment.Exit(2);
            }
            int[] puertos = args.Length > 3 ? args.Skip(3).Select(int.Parse).ToArray() : new[] { 587, 25 };
            ServidorSmtp servidor = new ServidorSmtp(args[0], args[1], args[2], puertos);
            servidor.Iniciar();
            Console.WriteLine("SMTP en 127.0.0.1 puertos " + string.Join(", ", puertos) + ", correos en " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
