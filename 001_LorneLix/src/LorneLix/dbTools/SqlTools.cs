using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using System.IO;


namespace LorneLix.dbTools
{
    public class SqlTools
    {

        public SqlConnection connection;
        /// <summary>
        /// Store String Connection controll from Sql
        /// </summary>
        public String rPropConnectionString { get; set; }

        /// <summary>
        /// Store Server name
        /// </summary>
        public String rPropServer { get; set; }

        /// <summary>
        /// Store Base name
        /// </summary>
        public String rPropBase { get; set; }

        /// <summary>
        /// Store User name
        /// </summary>
        public String rPropUser { get; set; }

        /// <summary>
        /// Store Password name
        /// </summary>
        public String rPropPass { get; set; }

        public SqlTools(String connectionString)
        {

            rPropConnectionString = connectionString;
            connection = new SqlConnection(rPropConnectionString);
            rPropServer = "??";
            rPropBase = connection.Database;
            rPropUser = "??";
            rPropPass = "??";
        }
        public SqlTools(String server, String Base, String user, String pass)
        {

            rPropConnectionString = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = Base, UserID = user, Password = pass }.ConnectionString;
            rPropServer = server;
            rPropBase = Base;
            rPropUser = user;
            rPropPass = pass;
            connection = new SqlConnection(rPropConnectionString);
        }

        public static DataSet rGetDataSetFromQueryS(String connectionString, String query)
        {
            SqlTools conn = new SqlTools(connectionString);
            try
            {

                DataSet rvz = conn.rGetDataSetFromQuery(query);
                SqlConnection.ClearPool(conn.connection);
                conn.rSetEndThis();
                return rvz;

            }
            catch
            {
                throw;
            }
            finally
            {
                conn.rSetEndThis();
            }


        }

        public static DataSet rGetDataSetFromQueryS(String server, String Base, String user, String pass, String query)
        {
            SqlTools conn = new SqlTools(server, Base, user, pass);
            try
            {

                DataSet rvz = conn.rGetDataSetFromQuery(query);
                 conn.rSetEndThis();
                return rvz;

            }
            catch
            {
                throw;
            }
            finally
            {
                conn.rSetEndThis();
            }


        }

        public static string rGetStringFromQueryS(String connectionString, String query)
        {
            SqlTools conn = new SqlTools(connectionString);
            try
            {

                String rvz = conn.rGetStringFromQuery(query);
                conn.rSetEndThis();
                return rvz;
            }
            catch
            {
                throw;
            }
            finally
            {
                conn.rSetEndThis();
            }



        }

        public static string rGetStringFromQueryS(String server, String Base, String user, String pass, String query)
        {
            SqlTools conn = new SqlTools(server, Base, user, pass);
            try
            {

                String rvz = conn.rGetStringFromQuery(query);
                conn.rSetEndThis();
                return rvz;
            }
            catch
            {
                throw;
            }
            finally
            {
                conn.rSetEndThis();
            }



        }

        public static void rSendNonQueryS(String connectionString, String query)
        {
            SqlTools conn = new SqlTools(connectionString);
            try
            {
                
                conn.rSendNonQuery(query);
                conn.rSetEndThis();
            }
            catch
            {
                throw ;
            }
            finally
            {
                conn.rSetEndThis();
            }



        }

        public static void rSendNonQueryS(String server, String Base, String user, String pass, String query)
        {
            SqlTools conn = new SqlTools(server, Base, user, pass);
            try
            {

                conn.rSendNonQuery(query);
                conn.rSetEndThis();
            }
            catch
            {
                throw;
            }
            finally
            {
                conn.rSetEndThis();
            }



        }




        
        /// <summary>
        /// Obtener un Data Set a partir de una consulta a MSSERVER
        /// </summary>
        public DataSet rGetDataSetFromQuery(String query)
        {
            try
            {
                DataSet DTS = new DataSet();
                SqlDataAdapter adaptador = new SqlDataAdapter(query, connection);
                connection.Open();
                adaptador.Fill(DTS, "Table");
                adaptador.Dispose();
                connection.Close();
                return DTS;

            }
            catch
            {
                throw;
            }
            finally
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
          
            }



        }

        public DataSet rGetDataSetFromStoreProcedure(SqlCommand cmd)
        {
            try
            {
                SqlDataAdapter sda = new SqlDataAdapter();
                sda.SelectCommand = cmd;
                sda.SelectCommand.CommandType = CommandType.StoredProcedure; 

                DataSet ds = new DataSet();
                connection.Open();
                sda.Fill(ds, "Table");
                connection.Close();

                return ds;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }

            }
        }

        /// <summary>
        /// Obtener un String a partir de una consuta a MSSERVER
        /// </summary>
        public String rGetStringFromQuery(String query)
        {
            try
            {
                
                connection.Open();
                SqlCommand SC = new SqlCommand(query, connection);
                Object rvz =  SC.ExecuteScalar();
                connection.Close();
                if (rvz != null)
                {
                    return rvz.ToString();
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
                throw e;
            }
        }

        /// <summary>
        /// Obtener DataSet a partir de consulta MSSERVER  (DataSet codificado en XML)
        /// </summary>
        public String rGetXMLStringDatasetFromQuery(String query)
        {
            DataSet ds = rGetDataSetFromQuery(query);


            MemoryStream stream = new MemoryStream();

            ds.WriteXml(stream, XmlWriteMode.WriteSchema);

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            string ContentASString = encoding.GetString(stream.ToArray());
            ds.Dispose();
            stream.Dispose();

            GC.Collect();
            return ContentASString;
        }

        public String rGetXMLFileDatasetFromQueryZIP(String query)
        {
            DataSet ds = rGetDataSetFromQuery(query);
            

            string tempFilename = "tempDataSet-" + new Random().NextDouble().ToString() + "-" + DateTime.Now.Millisecond.ToString() + ".txt";

           FileStream stream = new FileStream(tempFilename, FileMode.Create);

            ds.WriteXml(stream, XmlWriteMode.WriteSchema);
            stream.Close();
            stream.Dispose();
            ds.Dispose();

            string ContentASString = Compress.CompresorStr.rGetStringCompressStF(tempFilename);
          

            GC.Collect();
            return ContentASString;
        }

        public String rGetXMLFileDatasetFromQueryZIP(String query, string fileName)
        {
            DataSet ds = rGetDataSetFromQuery(query);


            FileStream stream = new FileStream(fileName, FileMode.Create);

            ds.WriteXml(stream, XmlWriteMode.WriteSchema);
            stream.Close();
            stream.Dispose();
            ds.Dispose();

            string ContentASString = Compress.CompresorStr.rGetStringCompressStF(fileName);


            GC.Collect();
            return ContentASString;
        }

        public String rGetXMLStringFromDataset(DataSet ds)
        {
            


            MemoryStream stream = new MemoryStream();

            ds.WriteXml(stream, XmlWriteMode.WriteSchema);

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            string ContentASString = encoding.GetString(stream.ToArray());
            
           
            return ContentASString;
        }

        /// <summary>
        /// Obtener un DataSet (Codificado en XML Struct) a partir de una consulta a MSSERVER y comprimido ZIP
        /// </summary>
        public String rGetXMLStringDatasetFromQueryZIP(String query)
        {
            DataSet ds = rGetDataSetFromQuery(query);


            MemoryStream stream = new MemoryStream();

            ds.WriteXml(stream, XmlWriteMode.WriteSchema);

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

            String ContentASString = Compress.CompresorStr.rGetStringCompressSt(encoding.GetString(stream.ToArray()));
            ds.Dispose();
            stream.Dispose();

            return ContentASString;
        }

        public DataSet rGetDataSetFromXMLString(string stringXMLDataSet)
        {
            StringReader strReader = new StringReader(stringXMLDataSet);
            DataSet ds = new DataSet();
            ds.ReadXml(rGetSafeXmlReader(strReader), XmlReadMode.ReadSchema);
            return ds;
        }

        public DataSet rGetDataSetFromXMLStringZIP(string stringXMLDataSetZIP)
        {
            stringXMLDataSetZIP = Compress.CompresorStr.rGetStringDesCompressSt(stringXMLDataSetZIP);
            StringReader strReader = new StringReader(stringXMLDataSetZIP);
            DataSet ds = new DataSet();
            ds.ReadXml(rGetSafeXmlReader(strReader), XmlReadMode.ReadSchema);
            return ds;
        }

        private XmlReader rGetSafeXmlReader(TextReader textReader)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return XmlReader.Create(textReader, settings);
        }

     

        /// <summary>
        /// Hacer una consulta que actualze o inserte en SQL
        /// </summary>
        public int rSendNonQuery(String query)
        {
            try
            {
              
                SqlCommand SC = new SqlCommand(query, connection);
                connection.Open();
                SC.CommandText = query;
                SC.CommandType = CommandType.Text;
                int num = SC.ExecuteNonQuery();
                connection.Close();
            
                return num;
             }
            catch
            {
                throw ;
            }
            finally
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }


        }

        public void rSetEndThis()
        {
            if (connection.State != ConnectionState.Closed)
            {
                connection.Close();
            }

            connection.Dispose();
           
           
        }
    }
}
