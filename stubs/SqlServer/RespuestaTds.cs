// Stand-in for Microsoft SQL Server: the TDS tokens it answers with, and the reader of RPC parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    internal class RespuestaTds
    {
        private readonly MemoryStream tokens = new MemoryStream();
        private readonly BinaryWriter escritor;

        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public RespuestaTds()
        {
            escritor = new BinaryWriter(tokens, Encoding.Unicode);
        }

        public void Prelogin()
        {
            // VERSION, ENCRYPTION (no soportado), INSTOPT, THREADID, MARS y fin
            byte[][] opciones = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[4], new byte[] { 0x00 } };
            int posicion = opciones.Length * 5 + 1;
            for (int i = 0; i < opciones.Length; i++)
            {
                escritor.Write((byte)i);
                escritor.Write(BigEndian((ushort)posicion));
                escritor.Write(BigEndian((ushort)opciones[i].Length));
                posicion += opciones[i].Length;
            }
            escritor.Write((byte)0xFF);
            foreach (byte[] opcion in opciones)
                escritor.Write(opcion);
        }

        public void LoginAck(string catalogo)
        {
            EnvChange(1, Unicode(catalogo), Unicode("master"));
            EnvChange(7, collation, new byte[0]);
            byte[] programa = Unicode("Microsoft SQL Server");
            escritor.Write((byte)0xAD);
            escritor.Write((ushort)(1 + 4 + 1 + programa.Length + 4));
            escritor.Write((byte)1);
            escritor.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            escritor.Write((byte)(programa.Length / 2));
            escritor.Write(programa);
            escritor.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            Done(0xFD, 0, 0, 0);
        }

        private void EnvChange(byte tipo, byte[] nuevo, byte[] anterior)
        {
            bool texto = tipo == 1;
            escritor.Write((byte)0xE3);
            escritor.Write((ushort)(3 + nuevo.Length + anterior.Length));
            escritor.Write(tipo);
            escritor.Write((byte)(texto ? nuevo.Length / 2 : nuevo.Length));
            escritor.Write(nuevo);
            escritor.Write((byte)(texto ? anterior.Length / 2 : anterior.Length));
            escritor.Write(anterior);
        }

        // ERROR y el DONE que cierra con error
        public void Error(int numero, string mensaje, byte tokenDone, byte clase = 16)
        {
            byte[] texto = Unicode(mensaje), servidor = Unicode("SGPMSQL");
            escritor.Write((byte)0xAA);
            escritor.Write((ushort)(4 + 1 + 1 + 2 + texto.Length + 1 + servidor.Length + 1 + 4));
            escritor.Write(numero);
            escritor.Write((byte)1);
            escritor.Write(clase);
            escritor.Write((ushort)(texto.Length / 2));
            escritor.Write(texto);
            escritor.Write((byte)(servidor.Length / 2));
            escritor.Write(servidor);
            escritor.Write((byte)0);
            escritor.Write(1);
            Done(tokenDone, 0x0002, 0, 0);
        }

        public void Done(byte token, ushort estado, ushort comando, long filas)
        {
            escritor.Write(token);
            escritor.Write(estado);
            escritor.Write(comando);
            escritor.Write(filas);
        }

        public void ReturnStatus(int valor)
        {
            escritor.Write((byte)0x79);
            escritor.Write(valor);
        }

        // COLMETADATA y ROW: bigint si la columna solo tiene enteros, float si solo numeros, si no nvarchar(max)
        public void Filas(string[] nombres, List<object[]> filas)
        {
            byte[] tipos = new byte[nombres.Length];
            escritor.Write((byte)0x81);
            escritor.Write((ushort)nombres.Length);
            for (int c = 0; c < nombres.Length; c++)
            {
                List<object> valores = filas.Select(f => f[c]).Where(v => !(v is DBNull)).ToList();
                tipos[c] = valores.Count > 0 && valores.All(v => v is long) ? (byte)0x26
                         : valores.Count > 0 && valores.All(v => v is long || v is double) ? (byte)0x6D : (byte)0xE7;
                escritor.Write(0u);
                escritor.Write((ushort)0x0001);
                escritor.Write(tipos[c]);
                if (tipos[c] == 0xE7)
                {
                    escritor.Write((ushort)0xFFFF);
                    escritor.Write(collation);
                }
                else
                {
                    escritor.Write((byte)8);
                }
                byte[] nombre = Unicode(nombres[c]);
                escritor.Write((byte)(nombre.Length / 2));
                escritor.Write(nombre);
            }
            foreach (object[] fila in filas)
            {
                escritor.Write((byte)0xD1);
                for (int c = 0; c < nombres.Length; c++)
                {
                    object valor = fila[c];
                    if (tipos[c] == 0xE7)
                    {
                        if (valor is DBNull)
                        {
                            escritor.Write(ulong.MaxValue);
                            continue;
                        }
                        byte[] texto = Unicode(Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture));
                        escritor.Write((ulong)texto.Length);
                        if (texto.Length > 0)
                        {
                            escritor.Write((uint)texto.Length);
                            escritor.Write(texto);
                        }
                        escritor.Write(0u);
                    }
                    else if (valor is DBNull)
                    {
                        escritor.Write((byte)0);
                    }
                    else
                    {
                        escritor.Write((byte)8);
                        if (tipos[c] == 0x26)
                            escritor.Write((long)valor);
                        else
                            escritor.Write(Convert.ToDouble(valor));
                    }
                }
            }
        }

        // Los tokens en paquetes de respuesta (tipo 0x04) de hasta 4096 bytes; el ultimo con fin de mensaje
        public void Enviar(Stream red)
        {
            escritor.Flush();
            byte[] datos = tokens.ToArray();
            int posicion = 0;
            byte paquete = 1;
            do
            {
                int largo = Math.Min(4096 - 8, datos.Length - posicion);
                bool ultimo = posicion + largo == datos.Length;
                byte[] encabezado = { 0x04, (byte)(ultimo ? 0x01 : 0x00), (byte)((largo + 8) >> 8), (byte)(largo + 8), 0, 0, paquete++, 0 };
                red.Write(encabezado, 0, 8);
                red.Write(datos, posicion, largo);
                posicion += largo;
            } while (posicion < datos.Length);
            red.Flush();
        }

        private static byte[] Unicode(string texto)
        {
            return Encoding.Unicode.GetBytes(texto);
        }

        private static byte[] BigEndian(ushort valor)
        {
            return new[] { (byte)(valor >> 8), (byte)valor };
        }
    }

    // Nombre y parametros de una llamada RPC
    internal class LectorRpc
    {
        private readonly byte[] datos;
        private int posicion;

        public LectorRpc(byte[] datos, int posicion)
        {
            this.datos = datos;
            this.posicion = posicion;
        }

        // null si la llamada viene por numero de procedimiento del sistema
        public string NombreProcedimiento()
        {
            long largo = Entero(2);
            string nombre = null;
            if (largo == 0xFFFF)
                Entero(2);
            else
                nombre = Encoding.Unicode.GetString(Bytes((int)largo * 2));
            Entero(2);
            return nombre;
        }

        public List<SqliteParameter> Parametros()
        {
            List<SqliteParameter> parametros = new List<SqliteParameter>();
            while (posicion < datos.Length && datos[posicion] != 0x80 && datos[posicion] != 0xFF)
            {
                string nombre = Encoding.Unicode.GetString(Bytes(datos[posicion++] * 2));
                posicion++; // estado
                byte tipo = datos[posicion++];
                object valor;
                switch (tipo)
                {
                    case 0x26: // INTN
                    case 0x68: // BITN
                    case 0x6D: // FLTN
                        posicion++;
                        int largo = datos[posicion++];
                        valor = largo == 0 ? DBNull.Value
                              : tipo == 0x6D ? (largo == 4 ? BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0))
                              : largo == 2 ? (short)Entero(2) : (object)Entero(largo);
                        break;
                    case 0x6A: // DECIMALN
                    case 0x6C: // NUMERICN
                        posicion += 2;
                        byte escala = datos[posicion++];
                        int largoDecimal = datos[posicion++];
                        if (largoDecimal == 0)
                        {
                            valor = DBNull.Value;
                            break;
                        }
                        bool positivo = datos[posicion++] == 1;
                        byte[] magnitud = new byte[16];
                        Array.Copy(Bytes(largoDecimal - 1), magnitud, largoDecimal - 1);
                        valor = new decimal(BitConverter.ToInt32(magnitud, 0), BitConverter.ToInt32(magnitud, 4), BitConverter.ToInt32(magnitud, 8), !positivo, escala);
                        break;
                    case 0xE7: // NVARCHAR
                    case 0xEF: // NCHAR
                    case 0xA7: // VARCHAR
                    case 0xAF: // CHAR
                    case 0xA5: // VARBINARY
                    case 0xAD: // BINARY
                        int maximo = (int)Entero(2);
                        if (tipo != 0xA5 && tipo != 0xAD)
                            posicion += 5; // collation
                        byte[] bytes = maximo == 0xFFFF ? Plp() : LargoCorto();
                        valor = bytes == null ? DBNull.Value
                              : tipo == 0xE7 || tipo == 0xEF ? Encoding.Unicode.GetString(bytes)
                              : tipo == 0xA7 || tipo == 0xAF ? Encoding.Latin1.GetString(bytes) : (object)bytes;
                        break;
                    default:
                        throw new NotSupportedException("Tipo de parametro TDS no soportado: 0x" + tipo.ToString("X2"));
                }
                parametros.Add(new SqliteParameter(nombre, valor));
            }
            return parametros;
        }

        private byte[] LargoCorto()
        {
            int largo = (int)Entero(2);
            return largo == 0xFFFF ? null : Bytes(largo);
        }

        private byte[] Plp()
        {
            if (BitConverter.ToUInt64(datos, posicion) == ulong.MaxValue)
            {
                posicion += 8;
                return null;
            }
            posicion += 8;
            MemoryStream total = new MemoryStream();
            for (int trozo = (int)Entero(4); trozo > 0; trozo = (int)Entero(4))
                total.Write(Bytes(trozo), 0, trozo);
            return total.ToArray();
        }

        private long Entero(int largo)
        {
            byte[] bytes = Bytes(largo);
            switch (largo)
            {
                case 1: return bytes[0];
                case 2: return BitConverter.ToUInt16(bytes, 0);
                case 4: return BitConverter.ToInt32(bytes, 0);
                default: return BitConverter.ToInt64(bytes, 0);
            }
        }

        private byte[] Bytes(int largo)
        {
            byte[] bytes = new byte[largo];
            Array.Copy(datos, posicion, bytes, 0, largo);
            posicion += largo;
            return bytes;
        }
    }
}
