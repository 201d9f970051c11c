// Stand-in for Microsoft SQL Server: a TDS listener on 127.0.0.1 that runs each batch on SQLite.
// Start: dotnet run --project stubs/SqlServer -- <port> <data folder> <user> <password>
using System;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Uso: SqlServer <puerto> <carpeta de datos> <usuario> <contraseña>");
                Environment.Exit(2);
            }
            ServidorTds servidor = new ServidorTds(int.Parse(args[0]), args[1], args[2], args[3]);
            servidor.Iniciar();
            Console.WriteLine("SQL Server (SQLite) en 127.0.0.1," + servidor.Puerto + ", datos en " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
