using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using LorneLix.dbTools;
using SqlServer;
using Xunit;

namespace LorneLix.Tests
{
    // Inicia el servidor SQL de stubs/SqlServer en un puerto libre
    public class ServidorSql : IDisposable
    {
        public readonly string Carpeta = Path.Combine(Path.GetTempPath(), "sqlserver-" + Guid.NewGuid());
        private readonly ServidorTds servidor;

        public ServidorSql()
        {
            servidor = new ServidorTds(0, Carpeta, "sa", "Clave#1");
            servidor.Iniciar();
        }

        public string Servidor
        {
            get { return "127.0.0.1," + servidor.Puerto; }
        }

        public void Dispose()
        {
            servidor.Detener();
            SqlConnection.ClearAllPools();
            Directory.Delete(Carpeta, true);
        }
    }

    public class SqlToolsTests : IClassFixture<ServidorSql>
    {
        private readonly ServidorSql sql;
        private readonly string baseDatos = "gasolinera" + Guid.NewGuid().ToString("N");

        public SqlToolsTests(ServidorSql sql)
        {
            this.sql = sql;
            new SqlTools(sql.Servidor, baseDatos, "sa", "Clave#1").rSendNonQuery(
                "CREATE TABLE precios (grado INTEGER, nombre TEXT, precio REAL);" +
                "INSERT INTO precios VALUES (1, 'Magna', 22.5), (2, 'Premium', 24.1);");
        }

        private string Cadena
        {
            get { return "Data Source=" + sql.Servidor + ";Initial Catalog=" + baseDatos + ";User ID=sa;Password=Clave#1"; }
        }

        [Fact]
        public void EscribeYConsulta()
        {
            SqlTools herramientas = new SqlTools(Cadena);
            Assert.Equal(3, herramientas.rSendNonQuery("INSERT INTO precios VALUES (3, 'Diesel', NULL); UPDATE precios SET precio = precio + 1 WHERE grado < 3"));
            Assert.Equal("Diesel", herramientas.rGetStringFromQuery("SELECT nombre FROM precios WHERE grado = 3"));
            Assert.Equal("", herramientas.rGetStringFromQuery("SELECT nombre FROM precios WHERE grado = 9"));
            Assert.Equal("25.1", SqlTools.rGetStringFromQueryS(sql.Servidor, baseDatos, "sa", "Clave#1", "SELECT precio FROM precios WHERE grado = 2"));

            DataTable tabla = SqlTools.rGetDataSetFromQueryS(Cadena, "SELECT * FROM precios ORDER BY grado").Tables["Table"];
            Assert.Equal(3, tabla.Rows.Count);
            Assert.Equal(typeof(long), tabla.Columns["grado"].DataType);
            Assert.Equal(23.5, tabla.Rows[0]["precio"]);
            Assert.Equal(DBNull.Value, tabla.Rows[2]["precio"]);
        }

        [Fact]
        public void ConsultaComoXmlPlanoYComprimido()
        {
            SqlTools herramientas = new SqlTools(Cadena);
            string consulta = "SELECT nombre FROM precios ORDER BY grado";

            Assert.Equal("Premium", herramientas.rGetDataSetFromXMLString(herramientas.rGetXMLStringDatasetFromQuery(consulta)).Tables["Table"].Rows[1]["nombre"]);
            Assert.Equal("Premium", herramientas.rGetDataSetFromXMLStringZIP(herramientas.rGetXMLStringDatasetFromQueryZIP(consulta)).Tables["Table"].Rows[1]["nombre"]);

            string archivo = Path.Combine(sql.Carpeta, "precios.xml");
            string zip = herramientas.rGetXMLFileDatasetFromQueryZIP(consulta, archivo);
            Assert.Contains("Magna", File.ReadAllText(archivo));
            Assert.Equal("Magna", herramientas.rGetDataSetFromXMLStringZIP(zip).Tables["Table"].Rows[0]["nombre"]);
        }

        [Fact]
        public void ProcedimientoAlmacenadoConParametro()
        {
            SqlTools.rSendNonQueryS(Cadena, "CREATE PROCEDURE dbo.precioDe @grado int AS SELECT nombre, precio FROM precios WHERE grado = @grado");

            SqlTools herramientas = new SqlTools(Cadena);
            SqlCommand comando = new SqlCommand("precioDe", herramientas.connection);
            comando.Parameters.AddWithValue("@grado", 2);
            DataTable tabla = herramientas.rGetDataSetFromStoreProcedure(comando).Tables["Table"];

            Assert.Single(tabla.Rows);
            Assert.Equal("Premium", tabla.Rows[0]["nombre"]);
        }

        [Fact]
        public void ErroresDeConsultaYDeLogin()
        {
            SqlException error = Assert.Throws<SqlException>(() => new SqlTools(Cadena).rGetDataSetFromQuery("SELECT * FROM nada"));
            Assert.Contains("no such table: nada", error.Message);

            error = Assert.Throws<SqlException>(() => SqlTools.rSendNonQueryS(sql.Servidor, baseDatos, "sa", "otra", "SELECT 1"));
            Assert.Contains("Login failed for user 'sa'", error.Message);

            error = Assert.Throws<SqlException>(() => SqlTools.rSendNonQueryS(sql.Servidor, baseDatos, "sa", "otra;clave", "SELECT 1"));
            Assert.Contains("Login failed for user 'sa'", error.Message);
        }
    }
}
