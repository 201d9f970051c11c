using System.Data;
using LorneLix.Compress;
using LorneLix.dbTools;
using Xunit;

namespace LorneLix.Tests
{
    public class DataSetXmlTests
    {
        private static DataSet Datos()
        {
            DataSet ds = new DataSet("Datos");
            DataTable tabla = ds.Tables.Add("Table");
            tabla.Columns.Add("id", typeof(int));
            tabla.Columns.Add("nombre", typeof(string));
            tabla.Rows.Add(1, "Magna");
            tabla.Rows.Add(2, "Premium ñ");
            return ds;
        }

        [Fact]
        public void DataSetAXmlYDeRegreso()
        {
            SqlTools herramientas = new SqlTools("Data Source=127.0.0.1;Initial Catalog=nada");
            string xml = herramientas.rGetXMLStringFromDataset(Datos());

            DataTable tabla = herramientas.rGetDataSetFromXMLString(xml).Tables["Table"];
            Assert.Equal(typeof(int), tabla.Columns["id"].DataType);
            Assert.Equal("Premium ñ", tabla.Rows[1]["nombre"]);
        }

        [Fact]
        public void XmlComprimidoSeLeeDeRegreso()
        {
            SqlTools herramientas = new SqlTools("Data Source=127.0.0.1;Initial Catalog=nada");
            string zip = CompresorStr.rGetStringCompressSt(herramientas.rGetXMLStringFromDataset(Datos()));

            DataTable tabla = herramientas.rGetDataSetFromXMLStringZIP(zip).Tables["Table"];
            Assert.Equal(2, tabla.Rows.Count);
            Assert.Equal("Magna", tabla.Rows[0]["nombre"]);
        }
    }
}
