// Stand-in for Microsoft SQL Server: speaks the part of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN
// without encryption, LOGIN7, SQL batches, RPC calls of stored procedures, attention) and runs what it is sent
// on SQLite (Microsoft.Data.Sqlite), one database file per catalog in the data folder.
// "CREATE PROCEDURE name AS body" is kept in memory; an RPC call of that name runs the body with its @parameters.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class ServidorTds
    {
        private readonly TcpListener escucha;
        private readonly string carpeta, usuario, contrasena;
        private readonly ConcurrentDictionary<string, string> procedimientos = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ServidorTds(int puerto, string carpeta, string usuario, string contrasena)
        {
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            this.carpeta = carpeta;
            this.usuario = usuario;
            this.contrasena = contrasena;
        }

        public int Puerto
        {
            get { return ((IPEndPoint)escucha.LocalEndpoint).Port; }
        }

        public void Iniciar()
        {
            Directory.CreateDirectory(carpeta);
            escucha.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cliente = escucha.AcceptTcpClient();
                        new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Detener()
        {
            escucha.Stop();
        }

        private void Atender(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream red = cliente.GetStream())
            {
                SqliteConnection baseDatos = null;
                string catalogo = "";
                try
                {
                    byte tipo;
                    byte[] datos;
                    while (LeerMensaje(red, out tipo, out datos))
                    {
                        RespuestaTds respuesta = new RespuestaTds();
                        switch (tipo)
                        {
                            case 0x12: // PRELOGIN
                                respuesta.Prelogin();
                                break;
                            case 0x10: // LOGIN7
                                baseDatos = Login(datos, respuesta, out catalogo);
                                break;
                            case 0x01: // SQL batch
                                int inicio = SaltarEncabezados(datos);
                                Lote(baseDatos, catalogo, Encoding.Unicode.GetString(datos, inicio, datos.Length - inicio), respuesta);
                                break;
                            case 0x03: // RPC
                                Rpc(baseDatos, catalogo, datos, respuesta);
                                break;
                            case 0x06: // attention
                                respuesta.Done(0xFD, 0x0020, 0, 0);
                                break;
                            default:
                                respuesta.Error(40000, "Tipo de paquete TDS no soportado: " + tipo, 0xFD);
                                break;
                        }
                        respuesta.Enviar(red);
                        if (tipo == 0x10 && baseDatos == null)
                            return;
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    baseDatos?.Dispose();
                }
            }
        }

        // Un mensaje TDS: paquetes con encabezado de 8 bytes hasta el de fin de mensaje (estado 0x01)
        private static bool LeerMensaje(Stream red, out byte tipo, out byte[] datos)
        {
            MemoryStream mensaje = new MemoryStream();
            byte[] encabezado = new byte[8];
            tipo = 0;
            datos = null;
            while (true)
            {
                if (!LeerCompleto(red, encabezado, 8))
                    return false;
                tipo = encabezado[0];
                byte[] cuerpo = new byte[(encabezado[2] << 8 | encabezado[3]) - 8];
                if (!LeerCompleto(red, cuerpo, cuerpo.Length))
                    return false;
                mensaje.Write(cuerpo, 0, cuerpo.Length);
                if ((encabezado[1] & 0x01) != 0)
                {
                    datos = mensaje.ToArray();
                    return true;
                }
            }
        }

        private static bool LeerCompleto(Stream red, byte[] bufer, int cuantos)
        {
            int leidos = 0;
            while (leidos < cuantos)
            {
                int n = red.Read(bufer, leidos, cuantos - leidos);
                if (n == 0)
                    return false;
                leidos += n;
            }
            return true;
        }

        private SqliteConnection Login(byte[] datos, RespuestaTds respuesta, out string catalogo)
        {
            string usuarioLogin = Cadena(datos, 40);
            byte[] clave = new byte[BitConverter.ToUInt16(datos, 46) * 2];
            Array.Copy(datos, BitConverter.ToUInt16(datos, 44), clave, 0, clave.Length);
            for (int i = 0; i < clave.Length; i++)
            {
                int b = clave[i] ^ 0xA5;
                clave[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }
            catalogo = Cadena(datos, 68);
            if (catalogo.Length == 0)
                catalogo = "master";

            if (usuarioLogin != usuario || Encoding.Unicode.GetString(clave) != contrasena)
            {
                respuesta.Error(18456, "Login failed for user '" + usuarioLogin + "'.", 0xFD, 14);
                return null;
            }
            if (catalogo.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                respuesta.Error(4060, "Cannot open database \"" + catalogo + "\" requested by the login. The login failed.", 0xFD, 11);
                return null;
            }
            SqliteConnection baseDatos = new SqliteConnection("Data Source=" + Path.Combine(carpeta, catalogo + ".db"));
            baseDatos.Open();
            respuesta.LoginAck(catalogo);
            return baseDatos;
        }

        // Texto UTF-16 de LOGIN7 con su posicion y largo en 'indice'
        private static string Cadena(byte[] datos, int indice)
        {
            return Encoding.Unicode.GetString(datos, BitConverter.ToUInt16(datos, indice), BitConverter.ToUInt16(datos, indice + 2) * 2);
        }

        // ALL_HEADERS al inicio de los lotes y RPC: su largo total va en los 4 primeros bytes
        private static int SaltarEncabezados(byte[] datos)
        {
            return datos.Length >= 4 ? BitConverter.ToInt32(datos, 0) : 0;
        }

        private static readonly Regex crearProcedimiento = new Regex(@"^\s*CREATE\s+PROC(EDURE)?\s+(?<nombre>[\w\.\[\]]+)(?<parametros>.*?)\bAS\b(?<cuerpo>.*)$",
                                                                     RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private void Lote(SqliteConnection baseDatos, string catalogo, string texto, RespuestaTds respuesta)
        {
            Match procedimiento = crearProcedimiento.Match(texto);
            if (procedimiento.Success)
            {
                procedimientos[catalogo + "|" + NombreDe(procedimiento.Groups["nombre"].Value)] = procedimiento.Groups["cuerpo"].Value;
                respuesta.Done(0xFD, 0, 0, 0);
                return;
            }
            Ejecutar(baseDatos, texto, new List<SqliteParameter>(), respuesta, 0xFD);
        }

        private void Rpc(SqliteConnection baseDatos, string catalogo, byte[] datos, RespuestaTds respuesta)
        {
            LectorRpc lector = new LectorRpc(datos, SaltarEncabezados(datos));
            string nombre = lector.NombreProcedimiento();
            string cuerpo;
            if (nombre == null || !procedimientos.TryGetValue(catalogo + "|" + NombreDe(nombre), out cuerpo))
            {
                respuesta.Error(2812, "Could not find stored procedure '" + nombre + "'.", 0xFE);
                return;
            }
            List<SqliteParameter> parametros;
            try
            {
                parametros = lector.Parametros();
            }
            catch (NotSupportedException e)
            {
                respuesta.Error(8016, e.Message, 0xFE);
                return;
            }
            if (Ejecutar(baseDatos, cuerpo, parametros, respuesta, 0xFF))
            {
                respuesta.ReturnStatus(0);
                respuesta.Done(0xFE, 0, 0, 0);
            }
        }

        private static string NombreDe(string nombre)
        {
            nombre = nombre.Replace("[", "").Replace("]", "");
            return nombre.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? nombre.Substring(4) : nombre;
        }

        // Ejecuta cada sentencia del texto y responde cada una: sus filas, o su cuenta si es INSERT, UPDATE o DELETE
        private static bool Ejecutar(SqliteConnection baseDatos, string texto, List<SqliteParameter> parametros, RespuestaTds respuesta, byte tokenDone)
        {
            List<string> sentencias = Sentencias(texto);
            for (int i = 0; i < sentencias.Count; i++)
            {
                ushort mas = (ushort)(i < sentencias.Count - 1 || tokenDone == 0xFF ? 0x0001 : 0);
                try
                {
                    using (SqliteCommand comando = new SqliteCommand(sentencias[i], baseDatos))
                    {
                        comando.Parameters.AddRange(parametros);
                        using (SqliteDataReader lector = comando.ExecuteReader())
                        {
                            if (lector.FieldCount > 0)
                            {
                                List<object[]> filas = new List<object[]>();
                                while (lector.Read())
                                {
                                    object[] fila = new object[lector.FieldCount];
                                    lector.GetValues(fila);
                                    filas.Add(fila);
                                }
                                respuesta.Filas(Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray(), filas);
                                respuesta.Done(tokenDone, (ushort)(0x0010 | mas), 0xC1, filas.Count);
                            }
                            else if (Regex.IsMatch(sentencias[i], @"^\s*(INSERT|UPDATE|DELETE|REPLACE)\b", RegexOptions.IgnoreCase))
                            {
                                respuesta.Done(tokenDone, (ushort)(0x0010 | mas), 0, lector.RecordsAffected);
                            }
                            else
                            {
                                respuesta.Done(tokenDone, mas, 0, 0);
                            }
                        }
                    }
                }
                catch (SqliteException e)
                {
                    respuesta.Error(50000, e.Message, tokenDone == 0xFF ? (byte)0xFE : tokenDone);
                    return false;
                }
            }
            if (sentencias.Count == 0 && tokenDone == 0xFD)
                respuesta.Done(0xFD, 0, 0, 0);
            return true;
        }

        // Parte el texto en sentencias donde SQLite las da por completas
        private static List<string> Sentencias(string texto)
        {
            List<string> sentencias = new List<string>();
            int inicio = 0;
            for (int i = texto.IndexOf(';'); i >= 0; i = texto.IndexOf(';', i + 1))
            {
                string candidata = texto.Substring(inicio, i + 1 - inicio);
                if (SQLitePCL.raw.sqlite3_complete(candidata) != 0)
                {
                    if (candidata.Trim().Trim(';').Trim().Length > 0)
                        sentencias.Add(candidata);
                    inicio = i + 1;
                }
            }
            if (texto.Substring(inicio).Trim().Length > 0)
                sentencias.Add(texto.Substring(inicio));
            return sentencias;
        }
    }
}
