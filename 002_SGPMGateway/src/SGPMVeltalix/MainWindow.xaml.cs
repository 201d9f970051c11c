/*
 * Runs a TCP gateway in a WPF window that lets remote clients query pumps and record payment,
 * customer and invoice data for the station's dispatches. On load it reads the station code and
 * ODBC credentials from the registry, refreshes the licence flags and starts a listener on port
 * 9770. Each client gets its own thread, which reads pipe-separated commands and sends one reply
 * per command. Pump data comes from Connector, and dispatch N lives in the database as
 * transactions N*10 through N*10+9. getInfo records pending dispatches in Cliente_Bomba_Despacho
 * and listaDespachos. setTar, a ten-minute timer or a later getInfo releases them, and every
 * thread logs through addLine.
 */
using LorneLix.Encript;
using Microsoft.Win32;
using SGPMConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Timer = System.Timers.Timer;

namespace SGPMVeltalix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Dispatches that getInfo has reported and that have not yet been released. ProcessGetInfo
        /// adds one entry per reply it builds, and LiberarRegistro removes the entry that matches
        /// both company and dispatch number. For company 2, finding an existing entry here makes
        /// getInfo repeat the stored figures instead of starting a new ten-minute wait.
        /// </summary>
        private List<datosSGPM_Despacho> listaDespachos = new List<datosSGPM_Despacho>();

        /// <summary>
        /// CreateSocket creates a new listener each time the server starts. btnDetener_Click stops
        /// it, which makes the blocked AcceptTcpClient call throw and ends the accept loop.
        /// </summary>
        private TcpListener serverSocket;
        /// <summary>
        /// Holds the read and receive timeout in milliseconds once MainWindow_Loaded replaces this
        /// initial value with getTimeOut's result. A value of -1 means reads never time out.
        /// </summary>
        private double timeOut = 30.0;
        private string dbuser = "";
        private string dbname = "";
        private string dbpass = "";
        private string connectionstring = "";
        /// <summary>
        /// The station key, read from GASOLINERAS by getConnectionString. getServerLicencia sends
        /// it with the licence request and includes it in the decryption key, and ProcessGetInfo
        /// passes it to the QR printer. It stays empty until that database query succeeds.
        /// </summary>
        private string estacion = string.Empty;
        /// <summary>
        /// The station number read from the registry. Every dispatch query filters on it, so it
        /// stays 0 when the Station value is missing from the key or cannot be parsed.
        /// </summary>
        private int codgas;
        /// <summary>
        /// The registry path under the current user where the licence is cached, in the Estacion
        /// and Valor values.
        /// </summary>
        private string regedit = @"Software\ATIO\Getway\";
        private RegistryKey Keylicencia, CG;
        /// <summary>
        /// Pump reservations per company. The first index is the company code minus 1 (codes 1 to
        /// 9), the second picks one of three slots, and the third holds the pump number at 0 and
        /// the assigned dispatch number at 1. A slot with 0 in both cells is free. Only
        /// ValidaBombaDespacho places pumps here, and only for company 2, so company 2 can hold at
        /// most three pumps at once.
        /// </summary>
        private int[,,] Cliente_Bomba_Despacho = new int[9, 3, 2];
        readonly int Puerto = 9770;

        ContextMenu menu = new ContextMenu();

        private System.Windows.Forms.NotifyIcon m_notifyIcon;
        private WindowState m_storedWindowState = WindowState.Normal;
        /// <summary>
        /// One licence flag per company code 1 to 9, in declaration order. getServerLicencia and
        /// getLicencia load them from the licence string, and LicValida sets the flag for the code
        /// it accepts.
        /// </summary>
        private bool Veltalix, ALBERIA, Gulf, ELTEREN, TELLETOR, VIP_GRUPO_CENTRA, LANNORIA, AMIGAS, SENDA;

        public MainWindow()
        {
            // Runs before InitializeComponent. Any earlier instance started from the same
            // executable is ended first, which also frees port 9770 before this window starts its
            // own listener.
            KillProcess();
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {


            // getTimeOut must run before the listener thread starts, because EscuchaPuerto reads
            // timeOut for each new client.
            timeOut = getTimeOut();
            addLine("timeOut: " + timeOut.ToString());
            // AcceptTcpClient blocks, so the listener runs on its own thread and the UI stays
            // responsive. If an exception ends CreateSocket, it is only logged, and the server
            // stays down until it is started again with btnIniciar.
            Thread hilo = new Thread(() => {       
                try
                {
                    CreateSocket();
                }
                catch (Exception ex)
                {
                    addLine("Debug1: " + ex.Message + " ");
                }
            });
            hilo.Start();

            // The server is already starting, so the start button is disabled here. A second
            // CreateSocket on the same port would fail, because TcpListener.Start finds the
            // address already in use.
            this.btnIniciar.IsEnabled = false;

            this.Closed += MainWindow_Closed;
            this.StateChanged += OnStateChanged;
            this.IsVisibleChanged += OnIsVisibleChanged;

            m_notifyIcon = new System.Windows.Forms.NotifyIcon();
            m_notifyIcon.BalloonTipText = "SGPMgateway";
            m_notifyIcon.BalloonTipTitle = "SGPMgateway";
            m_notifyIcon.Text = "SGPMgateway";
            m_notifyIcon.Icon = SGPMgateway.Properties.Resources.sgpm_gateway;
            m_notifyIcon.Click += new EventHandler(m_notifyIcon_Click);

            // The key is opened read-only. codgas has to be set before getConnectionString runs,
            // because that method's queries filter on it.
            CG = Registry.CurrentUser.OpenSubKey(@"Software\ATIO\ControlGAS\Information\");

            if (CG != null)
            {
                // If the Station value does not parse, TryParse leaves codgas at 0 and later
                // queries find no rows for the station.
                Int32.TryParse(CG.GetValue("Station").ToString(), out codgas);
            }

            // The order matters. getConnectionString fills estacion; getServerLicencia then sends
            // estacion and writes the cached licence; getLicencia finally reads that cache. If the
            // server call fails, getLicencia still reads whatever cache an earlier run left.
            getConnectionString();
            Keylicencia = Registry.CurrentUser.OpenSubKey(regedit, true);

            getServerLicencia();

            // The result only chooses which log line is written. The command handlers check
            // LicValida instead.
            if (!getLicencia())
                addLine(string.Format("Estación:{0} Licencia Invalida Puerto {1}", estacion, Puerto));

            else
                addLine(string.Format("Estación:{0} Licencia Valida Puerto {1}", estacion, Puerto));

            addLine("Configuracion de conversion a grado por ID OK");
        }

        #region Encript
        /// <summary>
        /// Decodes an encoded registry value. The first character is dropped, and the rest is read
        /// as two hex digits per output character. With n pairs, pair k (counting from 0) has n
        /// minus k subtracted, so for three pairs the offsets are 3, 2 and 1. An odd number of
        /// digits makes Substring throw, and a shifted value outside 0 to 255 makes Convert.ToByte
        /// throw. Either exception reaches the caller.
        /// </summary>
        public string getDesEnc(string enc)
        {
            enc = enc.Substring(1);
            int t;
            string sDes = "";
            for (int i = 0; i < enc.Length; i = i + 2)
            {
                t = System.Convert.ToInt32(enc.Substring(i, 2), 16);

                t = t - enc.Length / 2 + i / 2;
                sDes += ((Char)System.Convert.ToByte(t)).ToString();
            }
            return sDes;
        }
        #endregion

        /// <summary>
        /// Builds connectionstring from three registry values. Each is taken from its encoded form
        /// when present, otherwise from the plain DBName, DBPWD or DBUID value. The first missing
        /// value logs a message and returns, leaving connectionstring empty, so later queries fail
        /// and are logged. With a complete set, it opens the DSN once to log the station's tank
        /// products and to load estacion.
        /// </summary>
        private void getConnectionString()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\ATIO\ControlGAS - Monitor de Bombas\Settings\");

            if (rk != null)
            {
                object obj = rk.GetValue("x44424E");
                if (obj != null)
                {
                    dbname = getDesEnc(obj.ToString());
                }
                else
                {
                    obj = rk.GetValue("DBName");
                    if (obj != null)
                    {
                        dbname = obj as string;
                    }
                    else
                    {
                        addLine("No se encontro configuracion de la base de datos - DBNAME");
                        return;
                    }
                }
                addLine("Nombre de conexión: " + dbname);

                obj = rk.GetValue("x505744");
                if (obj != null)
                {
                    dbpass = getDesEnc(obj.ToString());
                }
                else
                {
                    obj = rk.GetValue("DBPWD");
                    if (obj != null)
                    {
                        dbpass = obj as string;
                    }
                    else
                    {
                        addLine("No se encontro configuracion de la base de datos - DBPWD");
                        return;
                    }
                }

                obj = rk.GetValue("x554944");
                if (obj != null)
                {
                    dbuser = getDesEnc(obj.ToString());
                }
                else
                {
                    obj = rk.GetValue("DBUID");
                    if (obj != null)
                    {
                        dbuser = obj as string;
                    }
                    else
                    {
                        addLine("No se encontro configuracion de la base de datos - DBUID");
                        return;
                    }
                }
                try
                {
                    // An ODBC DSN connection string. Every query opens a new connection with this
                    // same string.
                    connectionstring = string.Format("DSN={0}; UID={1}; PWD={2}", dbname, dbuser, dbpass);
                    
                    using (OdbcConnection conec = new OdbcConnection(connectionstring))
                    {
                        conec.Open();
                        // Lists each distinct product grade stocked in this station's tanks. The
                        // rows are only written to the log.
                        OdbcCommand cmd = new OdbcCommand("SELECT DISTINCT T.codgas,  P.den, T.graprd--,t.*\r\n                              FROM [Tanques] T\r\n                              join Productos P on T.codprd = P.cod AND T.codgas=" + codgas, conec);
                        OdbcDataReader dr = cmd.ExecuteReader();

                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                addLine("----------------------------------");
                                addLine("GradoEnBase: " + dr["graprd"].ToString());
                                addLine("Producto: " + dr["den"].ToString());
                                addLine("----------------------------------");
                            }
                        }
                        dr.Close();
                        // If GASOLINERAS has no row for codgas, ExecuteScalar returns null and
                        // ToString throws. The catch logs ERROR AD and estacion stays empty, so
                        // the licence request is sent without a station.
                        cmd = new OdbcCommand("SELECT cveest FROM GASOLINERAS WHERE COD=" + codgas, conec);
                        estacion = cmd.ExecuteScalar().ToString();
                        cmd.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    addLine("ERROR AD : " + ex.Message);
                }
            }
            else
            {
                addLine("No se encontro configuracion de la base de datos");
            }
        }

        /// <summary>
        /// Ending the process here also stops the listener and client threads. They are foreground
        /// threads and would otherwise keep the process running after the window closes.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch{}
        }

        /// <summary>
        /// Processes are compared by name first and then by full executable path. A program with
        /// the same name in another folder keeps running, and so does the current process.
        /// </summary>
        private void KillProcess()
        {

            System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);

            // Loop through all running processes with same name
            foreach (System.Diagnostics.Process process in processes)
            {
                if (process.Id != current.Id)
                {
                    // Make sure that the process is running from the exe file.
                    if (process.MainModule.FileName == current.MainModule.FileName)
                    {
                        process.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Binds to all interfaces on Puerto and loops, accepting clients and starting one
        /// EscuchaPuerto thread per connection. FileNotFoundException and RuntimeWrappedException
        /// are logged and accepting continues. A SocketException or any other exception ends the
        /// loop. This is how serverSocket.Stop shuts the server down: the blocked accept fails with
        /// a SocketException, which is logged as Socket Interrupted when its code is
        /// SocketError.Interrupted.
        /// </summary>
        private void CreateSocket()
        {
            addLine("Server on... 1");
            serverSocket = new TcpListener(IPAddress.Any, Puerto);
            addLine("Server on... 2");
            serverSocket.Start();

            while (true)
            {
                try
                {
                    TcpClient clientSocket = serverSocket.AcceptTcpClient();
                    Thread ct = new Thread(EscuchaPuerto);
                    ct.Start(clientSocket);
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    addLine(ex.Message);
                }
                catch (System.Runtime.CompilerServices.RuntimeWrappedException ex)
                {
                    addLine(ex.Message);
                }
                catch (System.Net.Sockets.SocketException se)
                {
                    if (se.SocketErrorCode == SocketError.Interrupted)
                    {
                        addLine("Socket Interrupted");
                    }
                    else
                    {
                        addLine(se.Message);
                    }
                    break;
                }
                catch (Exception ex)
                {
                    addLine(ex.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Serves one client until it disconnects, a read fails or a handler returns. Each Read is
        /// treated as one whole command: the bytes are decoded as UTF-8 and split on '|', and field
        /// 0 picks the handler. Every handler sets retorno and sends it from its finally block. A
        /// return inside a handler's try still sends the reply, then leaves this method, and the
        /// outer finally closes the client.
        /// </summary>
        private void EscuchaPuerto(object objClient)
        {
            try
            {
                TcpClient clientSocket = (TcpClient)objClient;

                // timeOut is already in milliseconds. Rounding keeps a value of -1 as -1, which
                // leaves reads without a timeout.
                int timeout = Convert.ToInt32(Math.Round(timeOut, 0));
                clientSocket.ReceiveTimeout = timeout;

                NetworkStream networkStream = clientSocket.GetStream();
                int idOfSocket = -1;
                string retorno = "";

                while (true)
                {
                    try
                    {
                        // The default reply for handlers whose Connector callback never assigns
                        // one, such as getNumB when the pump list is empty.
                        retorno = "Sin respuesta del comando";
                        // One read takes at most ReceiveBufferSize bytes. A longer message arrives
                        // over several reads, and each part is handled as a separate command.
                        byte[] bytesFrom = new byte[clientSocket.ReceiveBufferSize];
                        networkStream.ReadTimeout = timeout;

                        // The socket handle number only tags log lines, so replies can be matched
                        // to their requests.
                        idOfSocket = clientSocket.Client.Handle.ToInt32();
                        // A read waits up to the timeout, and a timeout throws an IOException. The
                        // catch at the end of the loop logs it and ends the session. A zero-byte
                        // read means the client closed the connection.
                        int read = networkStream.Read(bytesFrom, 0, clientSocket.ReceiveBufferSize);
                        if (read == 0)
                            return;

                        string dataFromClient = System.Text.Encoding.UTF8.GetString(bytesFrom, 0, read);
                        string[] arreglo = dataFromClient.Split('|');

                        addLine("Mensaje: [" + idOfSocket.ToString() + "] [" + dataFromClient + "]");

                        // String.Split always returns at least one element, so commando is the
                        // text before the first '|', or the whole message when there is no '|'.
                        var commando = (arreglo.Length > 0 ? arreglo[0] : "");

                        switch (commando)
                        {
                            // getInfo|bomba reports the dispatch on a pump for company 1.
                            // getInfo|bomba|empresa and getInfoQR|bomba|empresa name the company,
                            // and only the three-field QR form adds receipt data. For example,
                            // getInfoQR|4|2 gives bomba 4, empresa 2 and QR true, while
                            // getInfoQR|4 gives company 1 and QR false.
                            case "getInfo":
                            case "getInfoQR":
                                bool? QR = null;

                                try
                                {
                                    int empresa = 0;
                                    switch (arreglo.Length)
                                    {
                                        case 2: //getInfo | getInfoQR
                                            empresa = 1;
                                            break;
                                        case 3: //getInfo | getInfo other 
                                            QR = false;
                                            empresa = Convert.ToInt16(arreglo[2]);
                                            break;
                                        // Any other field count replies Parametros incorrectos.
                                        // The return still sends that reply through finally, then
                                        // closes the session.
                                        default:
                                            retorno = "Parametros incorrectos";
                                            return;
                                    }

                                    bool isLic = LicValida(empresa.ToString());
                                    addLine("Licencia " + isLic);

                                    if (isLic)
                                    {
                                        int bomba = Convert.ToInt16(arreglo[1]);
                                        string innerMensajeError = string.Empty;

                                        // A true result means the pump cannot be used: for company
                                        // 2, another company holds it or all three slots are busy,
                                        // and innerMensajeError says which. Other companies always
                                        // pass this check.
                                        if (ValidaBombaDespacho(arreglo, empresa, bomba, out innerMensajeError))
                                        {
                                            retorno = "info" + "|" + "0" + "|" + innerMensajeError;
                                        }
                                        else
                                        {
                                            // QR is still null only when the request had two
                                            // fields, so the receipt path requires the three-field
                                            // getInfoQR form.
                                            if (QR != null && commando == "getInfoQR")
                                                QR = true;
                                            else
                                                QR = false;

                                            Connector conector = new Connector();
                                            datosSGPM_Despacho despacho = new datosSGPM_Despacho();
                                            // The handler looks for the requested pump in the list
                                            // Connector delivers and builds the reply through
                                            // ProcessGetInfo. If the pump is not listed, it
                                            // answers with the X0211 message. The finally block
                                            // sends whatever retorno holds once GetBombas has
                                            // returned.
                                            conector.OnGetBombas += delegate (List<Bomba> listaBombas)
                                            {
                                                try
                                                {
                                                    foreach (Bomba itemBomba in listaBombas)
                                                    {
                                                        if (itemBomba.BombaNo == bomba)
                                                        {
                                                            retorno = ProcessGetInfo(despacho, itemBomba, ref empresa, ref bomba, QR.Value);
                                                            return;
                                                        }
                                                    }

                                                    retorno = "info" + "|" + "0" + "|" + "Bomba invalida X0211 ";
                                                    addLine("[" + idOfSocket.ToString() + "] Bomba invalida");
                                                }
                                                catch (Exception ex)
                                                {
                                                    retorno = "getInfo error: " + ex.Message;
                                                }
                                            };

                                            // A false result from GetBombas replaces any reply
                                            // already set with the X0222 message, and the return
                                            // ends the session after sending it.
                                            if (!conector.GetBombas())
                                            {
                                                retorno = "info" + "|" + "0" + "|" + "Bomba invalida X0222 ";
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "getInfo error: " + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // getNumB|empresa replies info|count with the number of pumps
                            // Connector reports. The loop body returns on its first pass, so only
                            // the list's count matters.
                            case "getNumB"://empresa
                                try
                                {
                                    int empresa = Convert.ToInt16(arreglo[1]);
                                    if (LicValida(empresa.ToString()))
                                    {
                                        Connector conector = new Connector();
                                        datosSGPM_Despacho despacho = new datosSGPM_Despacho();
                                        conector.OnGetBombas += delegate (List<Bomba> listaBombas)
                                        {
                                            try
                                            {
                                                foreach (Bomba itemBomba in listaBombas)
                                                {
                                                    retorno = "info" + "|" + listaBombas.Count;
                                                    return;
                                                }
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        };
                                        if (!conector.GetBombas())
                                        {
                                            retorno = "info" + "|" + "0" + "|" + "Error al obtener las bombas";
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "error getNumB: " + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // getStatus|bomba|empresa replies info|Estado|BombaNo| for the
                            // requested pump. The result of GetBombas is not checked here, so if
                            // the callback never runs, the reply stays Sin respuesta del comando.
                            case "getStatus"://empresa
                                try
                                {
                                    int empresa = Convert.ToInt16(arreglo[2]);
                                    if (LicValida(empresa.ToString()))
                                    {
                                        int numeroDeBomba = int.Parse(arreglo[1]);
                                        Connector conector = new Connector();
                                        conector.OnGetBombas += delegate (List<Bomba> listaBombas)
                                        {
                                            try
                                            {
                                                foreach (Bomba itemBomba in listaBombas)
                                                {
                                                    if (itemBomba.BombaNo == numeroDeBomba)
                                                    {
                                                        retorno = string.Format("info|{0}|{1}|", itemBomba.Estado, itemBomba.BombaNo);
                                                        return;
                                                    }
                                                }

                                                retorno = "info" + "|" + "0" + "|" + "Bomba no encontranda";
                                                addLine("[" + idOfSocket.ToString() + "] Bomba no encontranda ");
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        };
                                        conector.GetBombas();
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "getInfo error: " + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // setCli|despacho|codcli|tarjeta|nroveh|empresa attaches a customer
                            // and vehicle to a dispatch. Exactly six fields are accepted, and any
                            // other count ends the session after replying Parametros incorrectos.
                            case "setCli":
                                try
                                {
                                    int empresa = 0;
                                    switch (arreglo.Length)
                                    {
                                        case (6):
                                            empresa = Convert.ToInt16(arreglo[5]);
                                            break;
                                        default:
                                            retorno = "Parametros incorrectos";
                                            return;
                                    }

                                    bool isLic = LicValida(empresa.ToString());
                                    addLine("Licencia " + isLic);
                                    if (isLic)
                                    {
                                        // The company's fixed code from regresaEmpresa. It also
                                        // becomes the customer, card and vehicle values when no
                                        // vehicle record matches.
                                        string codigo = regresaEmpresa(empresa);

                                        if (!string.IsNullOrEmpty(codigo))
                                        {
                                            long despacho = Convert.ToInt64(arreglo[1]);
                                            string sCodCli = arreglo[2];
                                            string sTarjeta = arreglo[3];
                                            string sNroVehi = arreglo[4];

                                            // Clients send dispatch numbers that the database
                                            // stores multiplied by ten, so dispatch 1234 is looked
                                            // up as nrotrn 12340. A missing row gives an empty
                                            // string, which TryParse turns into 0 and the reply
                                            // Despacho no encontrado.
                                            string queryDes = RegresaString("SELECT nrotrn FROM DESPACHOS WHERE codgas =? and nrotrn =? --and codcli=0", new string[] { codgas.ToString(), (despacho * 10).ToString() }, "nrotrn");
                                            int nroDes;
                                            int.TryParse(queryDes, out nroDes);

                                            addLine(string.Format("Gasolinera:{0} Despacho:{1}/{2}", codgas, despacho * 10, queryDes));

                                            if (nroDes > 0)
                                            {
                                                int codcli = 0;
                                                int tarjeta = 0;
                                                int nrovehi = 0;
                                                Dictionary<int, List<KeyValuePair<string, object>>> obj = new Dictionary<int, List<KeyValuePair<string, object>>>();
                                                bool inDataBase = false;

                                                // Fields that fail to parse become 0, which skips
                                                // the lookup branch that depends on them.
                                                int.TryParse(sCodCli, out codcli);
                                                int.TryParse(sTarjeta, out tarjeta);
                                                int.TryParse(sNroVehi, out nrovehi);

                                                // A positive second field is matched against the tar
                                                // column. Otherwise, the third and fourth fields are
                                                // matched against codcli and nroveh. Whichever row
                                                // matches supplies all three values written to the
                                                // dispatch.
                                                if (codcli > 0)
                                                {
                                                    obj = RegresaInfoTable("SELECT TOP 1 tar, codcli, nroveh FROM CLIENTESVEHICULOS where tar=? ", new string[] { codcli.ToString() });
                                                    if (obj.Count > 0)
                                                    {
                                                        inDataBase = true;
                                                        tarjeta = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "tar").Select(s => s.Value).ToList()[0]);
                                                        codcli = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "codcli").Select(s => s.Value).ToList()[0]);
                                                        nrovehi = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "nroveh").Select(s => s.Value).ToList()[0]);
                                                    }
                                                }
                                                else if (tarjeta > 0 && nrovehi > 0)
                                                {
                                                    obj = RegresaInfoTable("SELECT tar, codcli, nroveh FROM CLIENTESVEHICULOS WHERE CODCLI=? AND nroveh=?", new string[] { tarjeta.ToString(), nrovehi.ToString() });
                                                    if (obj.Count > 0)
                                                    {
                                                        inDataBase = true;
                                                        tarjeta = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "tar").Select(s => s.Value).ToList()[0]);
                                                        codcli = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "codcli").Select(s => s.Value).ToList()[0]);
                                                        nrovehi = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "nroveh").Select(s => s.Value).ToList()[0]);
                                                    }
                                                }

                                                if (inDataBase)
                                                {
                                                    if (ActualizaDespacho(despacho * 10, codgas, codcli, tarjeta, nrovehi))
                                                        retorno = "setCli" + "|" + "1";
                                                    else
                                                        retorno = "setCli" + "|" + "0";
                                                }
                                                else
                                                {
                                                    // When no vehicle matched, the company code fills
                                                    // all three columns, for example -2301 for company
                                                    // 3.
                                                    if (ActualizaDespacho(despacho * 10, codgas, Convert.ToInt32(codigo), Convert.ToInt32(codigo), Convert.ToInt32(codigo)))
                                                        retorno = "setCli" + "|" + "1";
                                                    else
                                                        retorno = "setCli" + "|" + "0";
                                                }
                                            }
                                            else
                                            {
                                                retorno = "Despacho no encontrado";
                                            }
                                        }
                                        else
                                        {
                                            retorno = "Empresa incorrecta.";
                                        }
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "setCli error: " + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // setFac|despacho|uuid|rfc|factura|empresa writes an invoice number,
                            // and optionally the UUID and RFC, to the dispatch stored as nrotrn
                            // despacho*10.
                            case "setFac":
                                try
                                {
                                    int empresa = 0;
                                    switch (arreglo.Length)
                                    {
                                        case (6):
                                            empresa = Convert.ToInt16(arreglo[5]);
                                            break;
                                        default:
                                            retorno = "Parametros incorrectos";
                                            return;
                                    }

                                    bool isLic = LicValida(empresa.ToString());
                                    addLine("Licencia " + isLic);
                                    if (isLic)
                                    {
                                        long despacho = Convert.ToInt64(arreglo[1]);
                                        string uuid = arreglo[2];
                                        string rfc = arreglo[3];
                                        string sfactura = arreglo[4];

                                        if (!string.IsNullOrEmpty(sfactura))
                                        {
                                            int factura = 0;

                                            int.TryParse(sfactura, out factura);

                                            Dictionary<int, List<KeyValuePair<string, object>>> obj = RegresaInfoTable("SELECT nrotrn, codgas, nrofac FROM DESPACHOS WHERE codgas =? and nrotrn =? ", new string[] { codgas.ToString(), (despacho * 10).ToString() });

                                            if (obj.Count > 0)
                                            {
                                                int _nrotrn = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "nrotrn").Select(s => s.Value).ToList()[0]);
                                                int _codgas = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "codgas").Select(s => s.Value).ToList()[0]);
                                                int _currentFactura = Convert.ToInt32(obj.FirstOrDefault().Value.Where(wh => wh.Key == "nrofac").Select(s => s.Value).ToList()[0]);

                                                // Only a dispatch whose nrofac is 0 or negative can
                                                // change. A factura of 0 or -1 is written alone, and
                                                // text that fails to parse counts as 0. Any other
                                                // value is written with the RFC and UUID only when
                                                // nrofac is exactly 0, so a dispatch holding -1
                                                // answers Despacho no liberado. If the update fails,
                                                // the reply stays Sin respuesta del comando.
                                                if (_currentFactura <= 0)
                                                {
                                                    if (factura == -1 || factura == 0)
                                                    {
                                                        if (ActualizaDespachoFactura(_nrotrn, _codgas, factura))
                                                            retorno = "setFac" + "|" + "1";
                                                    }
                                                    else if(_currentFactura == 0)
                                                    {
                                                        if (!string.IsNullOrEmpty(rfc) && !string.IsNullOrEmpty(uuid))
                                                        {
                                                            if (ActualizaDespachoFactura(_nrotrn, _codgas, factura, rfc, uuid))
                                                                retorno = "setFac" + "|" + "1";
                                                        }
                                                        else
                                                        {
                                                            retorno = "RFC y/o UUID no válido";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        retorno = "Despacho no liberado";
                                                    }
                                                }
                                                else
                                                {
                                                    retorno = "Despacho ya facturado";
                                                }
                                            }
                                            else
                                            {
                                                retorno = "Despacho no encontrado";
                                            }
                                        }
                                        else
                                        {
                                            retorno = "Factura incorrecta.";
                                        }
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "setFac error: " + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // setTar|nroTrn|numTar|msj|nroAut|tipoTarjeta|mto1|empresa records a
                            // payment, and four more fields (numTar2|msj2|tipoTarjeta2|mto2) add a
                            // second one. Nine to eleven fields switch on the second payment but
                            // index past the end of the array, which gives Parametros incorrectos.
                            case ("setTar"):
                                try
                                {
                                    int empresa = Convert.ToInt16(arreglo[7]);
                                    bool isLic = LicValida(empresa.ToString());
                                    addLine("Licencia " + isLic);
                                    if (isLic)
                                    {
                                        string codigo = regresaEmpresa(empresa);
                                        if (string.IsNullOrEmpty(codigo))
                                        {
                                            retorno = "info|0|Código Invalido";
                                            return;
                                        }
                                        else if (RegresaInt("SELECT COUNT(COD) FROM VALORES WHERE COD=?", new string[] { codigo }) == 0)
                                        {
                                            retorno = "info|0|Favor de actualizar ControlGAS®";
                                            return;
                                        }

                                        long nroTrn = Convert.ToInt64(arreglo[1]);
                                        // Masked digits become zeros, so numTar keeps its length.
                                        // setTar and MovTar both split it at position 8.
                                        string numTar = arreglo[2].Replace("*", "0");
                                        string msj = arreglo[3];
                                        string nroAut = arreglo[4];
                                        string tipoTarjeta = arreglo[5];
                                        bool formaPago2 = false;

                                        // Amounts are rounded to three decimals, the same
                                        // precision setTar uses when comparing the payments
                                        // against the dispatch total.
                                        double mto1 = Math.Round(Convert.ToSingle(arreglo[6]), 3);
                                        double mto2 = 0;

                                        string numTar2 = string.Empty;
                                        string msj2 = string.Empty;
                                        string tipoTarjeta2 = string.Empty;

                                        if (arreglo.Length >= 9)
                                            formaPago2 = true;

                                        if (formaPago2)
                                        {
                                            numTar2 = arreglo[8].Replace("*", "0");
                                            msj2 = arreglo[9];
                                            tipoTarjeta2 = arreglo[10];
                                            mto2 = Math.Round(Convert.ToSingle(arreglo[11]), 3);
                                        }

                                        if (!formaPago2)
                                            retorno = setTar(nroTrn, numTar, msj, nroAut, mto1, tipoTarjeta, codigo, empresa, formaPago2, string.Empty, string.Empty, string.Empty, mto2, string.Empty);
                                        else
                                            retorno = setTar(nroTrn, numTar, msj, nroAut, mto1, tipoTarjeta, codigo, empresa, formaPago2, numTar2, msj2, string.Empty, mto2, tipoTarjeta2);
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "info|0|error setTar: " + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // preset|bomba|grado|monto|empresa presets a pump by amount or volume;
                            // company 3 sends a sixth field, UMedida. Grade 0 means an amount
                            // below 9999, and grades above 0 mean a volume below 999. Company 3
                            // chooses by UMedida instead: 1 for amount, 0 for volume. For example,
                            // preset|2|0|500|1 passes the limit check, becomes monto 50000 and
                            // calls SendPreset(2, 0, 50000).
                            case "preset":
                                try
                                {
                                    int empresa = Convert.ToInt16(arreglo[4]);
                                    bool isLic = LicValida(empresa.ToString());
                                    if (isLic)
                                    {
                                        int bomba = Convert.ToInt16(arreglo[1]);
                                        int grado = Convert.ToInt16(arreglo[2]);
                                        int monto = Convert.ToInt32(arreglo[3]);
                                        int UMedida = 0;

                                        if (empresa == 3)
                                            UMedida = Convert.ToInt32(arreglo[5]);

                                        if (empresa == 3)
                                        {
                                            if (UMedida == 1)
                                            {
                                                // A limit failure replies with the bare message
                                                // rather than the info|0| form used by the catch
                                                // blocks. The return ends the session after the
                                                // reply is sent.
                                                if (monto >= 9999)
                                                {
                                                    retorno = "Pesos no mayor a 9,999";
                                                    return;
                                                }
                                            }
                                            else if (UMedida == 0)
                                            {
                                                if (monto >= 999)
                                                {
                                                    retorno = "Volumen no mayor a 999";
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                retorno = "UMedida incorrecto";
                                                return;
                                            }
                                        }
                                        else if (grado == 0)
                                        {
                                            if (monto >= 9999)
                                            {
                                                retorno = "Pesos no mayor a 9,999";
                                                return;
                                            }
                                        }
                                        else if (grado > 0)
                                        {
                                            if (monto >= 999)
                                            {
                                                retorno = "Volumen no mayor a 999";
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            retorno = "Parametro grado incorrecto.";
                                            return;
                                        }

                                        // An amount preset for company 3 is sent with grade 0,
                                        // which is the form other companies use for amounts.
                                        if (empresa == 3 && UMedida == 1)
                                            grado = 0;

                                        //Se agregan dos ceros para no perder alguna de los números decimales del usuario 
                                        monto = monto * 100;

                                        bool grados = false;

                                        // Only grades 0 to 3 reach the pump controller. A larger
                                        // grade passes the volume check above but is answered with
                                        // Grados incorrectos.
                                        if (grado == 0
                                            || grado == 1
                                            || grado == 2
                                            || grado == 3)
                                            grados = true;

                                        if (grados)
                                        {
                                            Connector conector = new Connector();
                                            if (conector.SendPreset(bomba, grado, monto))
                                            {
                                                retorno = "info" + "|" + "1";
                                            }
                                            else
                                            {
                                                retorno = "info" + "|" + "0";
                                            }
                                        }
                                        else
                                        {
                                            retorno = "info" + "|" + "0" + "|" + "Grados incorrectos";
                                        }
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "info" + "|" + "0" + "|" + "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "info" + "|" + "0" + "|" + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // stop|bomba|empresa sends the SGPM_STOP command name for the pump and
                            // replies info|1 or info|0. The return after it ends the session once
                            // finally has sent the reply.
                            case "stop":
                                try
                                {

                                    int empresa = Convert.ToInt16(arreglo[2]);
                                    bool isLic = LicValida(empresa.ToString());

                                    if (isLic)
                                    {
                                        int bomba = Convert.ToInt16(arreglo[1]);
                                        Connector conector = new Connector();
                                        if (conector.ExecCommand(ConmandosSGPM.SGPM_STOP.ToString(), bomba))
                                        {
                                            retorno = "info" + "|" + "1";
                                        }
                                        else
                                        {
                                            retorno = "info" + "|" + "0";
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "info" + "|" + "0" + "|" + "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "info" + "|" + "0" + "|" + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // close|bomba|empresa works like stop, with SGPM_CLOSE. Here too, the
                            // session ends after the reply is sent.
                            case "close":
                                try
                                {

                                    int empresa = Convert.ToInt16(arreglo[2]);
                                    bool isLic = LicValida(empresa.ToString());

                                    if (isLic)
                                    {
                                        int bomba = Convert.ToInt16(arreglo[1]);
                                        Connector conector = new Connector();
                                        if (conector.ExecCommand(ConmandosSGPM.SGPM_CLOSE.ToString(), bomba))
                                        {
                                            retorno = "info" + "|" + "1";
                                        }
                                        else
                                        {
                                            retorno = "info" + "|" + "0";
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        retorno = "Transacción Invalida";
                                    }
                                }
                                catch (System.IndexOutOfRangeException ex)
                                {
                                    retorno = "info" + "|" + "0" + "|" + "Parametros incorrectos";
                                }
                                catch (Exception ex)
                                {
                                    retorno = "info" + "|" + "0" + "|" + ex.Message;
                                }
                                finally
                                {
                                    SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                }
                                break;
                            // An unknown command gets Comando invalido. The loop then continues,
                            // so the client can send another command on the same connection.
                            default:
                                retorno = "Comando invalido.";
                                addLine("[(Información)Se cierra comunicacion][" + idOfSocket.ToString() + "][" + commando + "]");
                                SendResponse(retorno, ref networkStream, ref idOfSocket, ref commando);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception that reaches this point ends the session and is logged as
                        // a timeout. That includes a read timeout, a closed socket and an error
                        // rethrown by SendResponse.
                        addLine("[Se cierra comunicacion por timeout][" + idOfSocket.ToString() + "][" + ex.Message + "]");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                addLine("Debug5: " + ex.Message);
            }
            finally
            {
                ((TcpClient)objClient).Close();
            }
        }

        /// <summary>
        /// Writes customer, card and vehicle onto the single row nrotrn for the station. ODBC binds
        /// the ? markers by position and ignores parameter names, so parameters must be added in
        /// the order they appear in the statement. An UPDATE returns no result set, so
        /// ExecuteScalar gives null and the method reports true. Any exception is logged and
        /// reports false.
        /// </summary>
        private bool ActualizaDespacho(long despacho, int codgas, int codcli, int tarjeta, int nrovehi)
        {
            try
            {
                string query = "UPDATE DESPACHOS SET codcli=?, tar=?, nroveh=? where nrotrn=? and codgas=?";
                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    OdbcCommand cmd = new OdbcCommand(query, conec);
                    conec.Open();
                    cmd.Parameters.AddWithValue("@codcli", codcli);
                    cmd.Parameters.AddWithValue("@tar", tarjeta);
                    cmd.Parameters.AddWithValue("@nroveh", nrovehi);
                    cmd.Parameters.AddWithValue("@nrotrn", despacho);
                    cmd.Parameters.AddWithValue("@codgas", codgas);
                    if (cmd.ExecuteScalar() == null)
                        return true;
                }
            }
            catch (Exception ex)
            {
                addLine("ActualizaDespacho: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The SQL gains the satuid and satrfc assignments only when rfc is non-empty, and the same
        /// test decides whether their parameters are added, keeping markers and parameters aligned.
        /// When rfc is set, the UUID parameter must come before the RFC parameter to match the
        /// statement.
        /// </summary>
        private bool ActualizaDespachoFactura(long despacho, int codgas, int factura, string rfc = "", string uuid = "")
        {
            try
            {
                string query = "UPDATE DESPACHOS SET nrofac=? " + (string.IsNullOrEmpty(rfc) ? "" : ", satuid=? , satrfc=? ") + " where nrotrn=? and codgas=? ";
                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    OdbcCommand cmd = new OdbcCommand(query, conec);
                    conec.Open();
                    cmd.Parameters.AddWithValue("@nrofac", factura);
                    if (!string.IsNullOrEmpty(rfc))
                    {
                        cmd.Parameters.AddWithValue("@satuid", uuid);
                        cmd.Parameters.AddWithValue("@satrfc", rfc);
                    }
                    cmd.Parameters.AddWithValue("@nrotrn", despacho);
                    cmd.Parameters.AddWithValue("@codgas", codgas);
                    if (cmd.ExecuteScalar() == null)
                        return true;
                }
            }
            catch (Exception ex)
            {
                addLine("ActualizaDespachoFactura: " + ex.Message);
            }
            return false;
        }

        //codbco == codigo empresa
        private string setTar(long nrotrn, string numTar, string msj, string nroAut, double mto1, string tipoTarjeta, string codbco, int empresa, bool formaPago2 = false, string numTar2 = "", string msj2 = "", string nroAut2 = "", double mto2 = 0, string tipoTarjeta2 = "")
        {
            // Records one or two payments for a dispatch and returns the reply text. For company
            // 2, the dispatch must first be assigned to that company. Each payment type becomes a
            // two-digit reference, taken from VALORES.codext or 01 for cash, and then a card type.
            // The payments must add up exactly to the dispatch total before MovTar writes them,
            // and success releases the reservation. If GetDespacho returns no rows, the reply is
            // an empty string.
            string retorno = string.Empty;

            // At this point nrotrn is still the client's dispatch number, which is the value
            // AsignaDespacho stored in the slot.
            if (ValidaDespachoEmpresa(empresa, nrotrn))
            {
                bool isEfectivo = false;
                bool isEfectivo2 = false;

                string codext = "";
                string codext2 = "";

                string datref = "";

                string datref2 = "";

                int codbco_ = 0;
                int tiptar2 = 0;

                double total_ = 0;
                int tiptar = 0;

                // From here on, nrotrn is the stored transaction number; for example, 123 becomes
                // 1230.
                nrotrn = nrotrn * 10;

                addLine("Despacho:" + nrotrn.ToString());

                // The route name comes from VALORES.DEN for the company code. MovTar writes its
                // first word, together with the authorisation number, into DESPACHOS.rut.
                string datroute = RegresaString("SELECT*FROM VALORES WHERE COD=?", new string[] { codbco }, "DEN").Trim();
                codext = RegresaString("SELECT codext, den FROM Valores WHERE codbco = ? AND den = ?", new string[] { codbco, tipoTarjeta }, "codext").Trim();

                // The reference is characters 1 and 2 of codext, normalised to two digits, so a
                // codext of 705 gives 05. Text that does not parse leaves codbco_ unchanged. Here
                // that value is 0, which yields 00, an unknown card type.
                if (codext.Length >= 2)
                {
                    datref = codext.Substring(1, 2);
                    Int32.TryParse(datref, out codbco_);
                    datref = codbco_.ToString().PadLeft(2, '0');
                }

                // Cash is matched without regard to case. It replaces the reference with 01 and
                // the card number with eight spaces, so the later Remove(0, 8) leaves an empty
                // tail.
                if (tipoTarjeta.ToLower().Equals("efectivo"))
                { //efectivo
                    isEfectivo = true;
                    datref = "01";
                    numTar = "        ";
                }

                tiptar = getTipTar(empresa, datref);
                if (tiptar == 0)
                {
                    return "Tipo de tarjeta incorrecto";
                }

                total_ = mto1;

                // The second payment repeats the same steps. codbco_ still holds the first
                // reference's value, so a second codext that does not parse reuses it.
                if (formaPago2)
                {
                    codext2 = RegresaString("SELECT codext, den FROM Valores WHERE codbco =? AND den =?", new string[] { codbco, tipoTarjeta2 }, "codext").Trim();

                    if (codext2.Length >= 2)
                    {
                        datref2 = codext2.Substring(1, 2);
                        Int32.TryParse(datref2, out codbco_);
                        datref2 = codbco_.ToString().PadLeft(2, '0');
                    }

                    if (tipoTarjeta2.ToLower().Equals("efectivo"))
                    { //efectivo
                        isEfectivo2 = true;
                        datref2 = "01";
                        numTar2 = "        ";
                    }
                    tiptar2 = getTipTar(empresa, datref2);
                    if (tiptar2 == 0)
                    {
                        return "Tipo de tarjeta incorrecto";
                    }

                    total_ = mto1 + mto2;
                }

                string formasPago = string.Empty;

                // GetDespacho groups the ten transaction numbers of the dispatch by shift data, so
                // normally one row comes back. Each row is checked and written on its own.
                foreach (DataRow dr in GetDespacho(nrotrn).Rows)
                {
                    // nroitm is 2 followed by the card number after its first eight characters,
                    // matching what MovTar inserts. An existing movement for the same date,
                    // station, transaction and item means this payment was already recorded. For
                    // card 1234567800004321, the item is 200004321. A card number shorter than
                    // eight characters makes Remove throw, and the caller's catch replies with the
                    // error.
                    int cantidad = RegresaInt("SELECT COUNT(*) FROM MovimientosTar WHERE fchmov=? AND codgas=? AND nrotrn=? AND nroitm=?", new string[] { dr["fchcor"].ToString(), codgas.ToString(), nrotrn.ToString(), "2" + numTar.Remove(0, 8) });
                    int cantidad2 = (formaPago2 ? RegresaInt("SELECT COUNT(*) FROM MovimientosTar WHERE fchmov=? AND codgas=? AND nrotrn=? AND nroitm=?", new string[] { dr["fchcor"].ToString(), codgas.ToString(), nrotrn.ToString(), "2" + numTar2.Remove(0, 8) }) : 0);

                    if (cantidad > 0 || cantidad2 > 0)
                        return "info|0|Forma de pago existente";

                    double importe = Convert.ToDouble(dr["TOTAL"]);

                    if (!formaPago2)
                        formasPago = getDatRef(mto1, datref);
                    else
                        formasPago = getDatRef(mto1, datref, formaPago2, mto2, datref2);

                    if (string.IsNullOrEmpty(formasPago))
                        return "info|0|Error al definir las formas de pago";

                    // Both sides are rounded to three decimals and must be equal. Payments of 100
                    // and 50.5 against a total of 150.5 pass, while 150 returns Monto insuficiente
                    // with both figures.
                    total_ = Math.Round(total_, 3);
                    importe = Math.Round(importe, 3);

                    if (total_ < importe)
                        return string.Format("info|0|Monto insuficiente|{0}|{1}", total_, importe);
                    else if (total_ > importe)
                        return string.Format("info|0|Monto excedido|{0}|{1}", total_, importe);

                    // The second MovTar runs only after the first succeeds, and it reuses
                    // formasPago and the first authorisation number. If the second fails, the
                    // first payment stays written and the reply reports an error.
                    bool registra = MovTar(isEfectivo, empresa, nrotrn, codgas, datroute, formasPago, codbco, tiptar, numTar, nroAut, Convert.ToInt32(dr["fchcor"]), Convert.ToInt32(dr["nrotur"]), Convert.ToInt32(dr["codisl"]), codext, msj, mto1);
                    if (formaPago2 && registra)
                    {
                        registra = MovTar(isEfectivo2, empresa, nrotrn, codgas, datroute, formasPago, codbco, tiptar2, numTar2, nroAut, Convert.ToInt32(dr["fchcor"]), Convert.ToInt32(dr["nrotur"]), Convert.ToInt32(dr["codisl"]), codext2, msj2, mto2);
                    }
                    if (registra)
                    {
                        retorno = "info|OK";
                        // Frees the company's slot that holds this dispatch. LiberarRegistro takes
                        // the client's number, so the stored number is divided by ten again.
                        LiberarRegistro(empresa, nrotrn / 10);
                    }
                    else
                        retorno = "info|0|Error al registrar el pago";
                }
            }
            else
            {
                retorno = "info|0|Despacho " + nrotrn.ToString() + " asignado a otro cliente";
            }

            return retorno;
        }

        //codbco == codigo empresa
        private bool MovTar(bool isEfectivo, int empresa, long nrotrn, int codgas, string valRut, string datref, string codbco, int tiptar, string numTar, string nroAut, int fchcor, int nrotur, int codisl, string trxcod, string trxmsg, double mto)
        {
            // Writes one payment. A card payment inserts a MovimientosTar row and, in the same
            // command, sets tiptrn 51 plus card, client, route and reference on every transaction
            // from nrotrn to nrotrn+9. Cash only sets tiptrn 49 and the reference on that range. A
            // true result means the command ran without throwing.
            bool retorno = false;

            if (!isEfectivo) //tarjetas
            {
                string xQuery = "INSERT INTO [dbo].[MovimientosTar]" +
             "([fchmov],[nromov],[codgas],[nroitm],[fchlog],[nrotrn],[nrotar],[nroter],"
         + "[nroref],[trxcod],[trxmsg],[nroaut],[mto],[fchapl],[tiptar],"
         + "[tipmov],[estmov],[codbco],[codres],[fchcor],[nrotur],[lotfch],"
         + "[lotnro],[lottrn],[mdacod],[mdactz],[mdamto],[codisl])"
         + " VALUES(?,?, ?, ?, GETDATE(), ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)" + "UPDATE DESPACHOS SET tiptrn=51, tar=?, codcli=?, rut=?, datref=? WHERE nrotrn BETWEEN ? AND ?";

                // nromov is one more than the highest movement number for this cut date and
                // station, or 1 when none exist. It is read on a separate connection before the
                // insert.
                int nromov = RegresaInt("select ISNULL(MAX(nromov),0)+1 AS nromov From movimientosTAr where fchmov=? AND codgas=?", new string[] { fchcor.ToString(), codgas.ToString() });
                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    OdbcCommand cmd = new OdbcCommand(xQuery, conec);
                    conec.Open();

                    cmd.Parameters.AddWithValue("@fchmov", fchcor);
                    cmd.Parameters.AddWithValue("@nromov", nromov);
                    cmd.Parameters.AddWithValue("@codgas", codgas);
                    // nroitm, tar and codcli split the card number at position 8. For
                    // 1234567800004321, nroitm is 200004321, tar is -200004321 and codcli is
                    // -212345678, while nroref keeps the first eight characters, 12345678.
                    cmd.Parameters.AddWithValue("@nroitm", "2" + numTar.Remove(0, 8));
                    cmd.Parameters.AddWithValue("@nrotrn", nrotrn);
                    cmd.Parameters.AddWithValue("@nrotar", numTar.Replace("*", "X"));
                    cmd.Parameters.AddWithValue("@nroter", "Terminal01");
                    cmd.Parameters.AddWithValue("@nroref", numTar.Remove(8));
                    cmd.Parameters.AddWithValue("@trxcod", trxcod);
                    cmd.Parameters.AddWithValue("@trxmsg", trxmsg);
                    cmd.Parameters.AddWithValue("@nroaut", nroAut);
                    cmd.Parameters.AddWithValue("@mto", mto);
                    cmd.Parameters.AddWithValue("@fchapl", "0");
                    cmd.Parameters.AddWithValue("@tiptar", tiptar);
                    cmd.Parameters.AddWithValue("@tipmov", "65");
                    cmd.Parameters.AddWithValue("@estmov", "0");
                    cmd.Parameters.AddWithValue("@codbco", codbco);
                    cmd.Parameters.AddWithValue("@codres", "0");
                    cmd.Parameters.AddWithValue("@fchcor", fchcor);
                    cmd.Parameters.AddWithValue("@nrotur", nrotur);
                    cmd.Parameters.AddWithValue("@lotfch", "0");
                    cmd.Parameters.AddWithValue("@lotnro", "0");
                    cmd.Parameters.AddWithValue("@lottrn", "0");
                    cmd.Parameters.AddWithValue("@mdacod", "0");
                    cmd.Parameters.AddWithValue("@mdactz", "0");
                    cmd.Parameters.AddWithValue("@mdamto", "0");
                    cmd.Parameters.AddWithValue("@codisl", codisl);
                    cmd.Parameters.AddWithValue("@tar", "-2" + numTar.Remove(0, 8));
                    cmd.Parameters.AddWithValue("@codcli", "-2" + numTar.Remove(8));
                    // DESPACHOS.rut gets the first word of the route name and the authorisation
                    // number, separated by a space.
                    cmd.Parameters.AddWithValue("@rut", valRut.Split(' ')[0] + " " + nroAut);
                    cmd.Parameters.AddWithValue("@datref", datref);
                    cmd.Parameters.AddWithValue("@nrotrn", nrotrn);
                    // This is the upper bound of the dispatch's range. Convert.ToInt32 throws for
                    // a transaction number beyond the int range.
                    cmd.Parameters.AddWithValue("@nrotrn2", (Convert.ToInt32(nrotrn) + 9).ToString());

                    if (cmd.ExecuteScalar() == null)
                        retorno = true;
                }
            }
            else //efectivo
            {
                string xQuery = "UPDATE DESPACHOS SET tiptrn=49, datref=? WHERE nrotrn BETWEEN ? AND ?";
                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    OdbcCommand cmd = new OdbcCommand(xQuery, conec);
                    conec.Open();
                    cmd.Parameters.AddWithValue("@datref", datref);
                    cmd.Parameters.AddWithValue("@nrotrn", nrotrn);
                    cmd.Parameters.AddWithValue("@nrotrn2", (Convert.ToInt32(nrotrn) + 9).ToString());
                    if (cmd.ExecuteScalar() == null)
                        retorno = true;
                }
            }

            return retorno;
        }

        private string getDatRef(double mto1, string datref1, bool formaPago2 = false, double mto2 = 0, string datref2 = "")
        {
            string retorno = string.Empty;
            if (!formaPago2)
                retorno = "@P:" + datref1;
            else
            {
                if (datref1.Equals(datref2))
                    retorno = "@P:" + datref1;
                else if (mto1 >= mto2)
                    retorno = "@P:" + datref1 + "," + datref2;
                else
                    retorno = "@P:" + datref2 + "," + datref1;
            }
            return retorno;
        }

        /// <summary>
        /// Maps company codes 1 to 9 to the fixed code used as VALORES.COD, as VALORES.codbco and
        /// as the fallback customer in setCli. Any other code gives an empty string, which every
        /// caller rejects.
        /// </summary>
        private string regresaEmpresa(int empresa)
        {
            switch (empresa)
            {
                case 1:
                    return "-2101";
                case 2:
                    return "-2201";
                case 3:
                    return "-2301";
                case 4:
                    return "-2401";
                case 5:
                    return "-2501";
                case 6:
                    return "-2601";
                case 7:
                    return "-2402";
                case 8:
                    return "-2404";
                case 9:
                    return "-2409";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Regresa el tipo de tarjeta
        /// </summary>
        private int getTipTar(int empresa, string datref)
        {
            // Maps a two-digit payment reference, trimmed and lower-cased, to a card type code. An
            // unknown reference returns 0, which setTar rejects with Tipo de tarjeta incorrecto.
            int retorno = 0;
            switch (datref.ToLower().Trim())
            {
                case "01":
                    retorno = 49;
                    break;
                case "28":
                    retorno = 68;
                    break;
                case "29":
                    retorno = 83;
                    break;
                case "04":
                    retorno = 67;
                    break;
                case "05":
                    retorno = 77;
                    break;
                default:
                    break;
            }
            return retorno;
        }

        /// <summary>
        /// Builds the getInfo reply for one pump. It looks up the pump's current dispatch as an
        /// unpaid record (tiptrn 0, which MovTar replaces with 49 or 51). It then sums the dispatch
        /// lines for totals and tax, records the dispatch as pending and returns info|1 followed by
        /// the dispatch fields. When no unpaid record exists, it frees the pump's slot and answers
        /// that the dispatch is paid. With QR set, it appends a web id and a receipt string.
        /// </summary>
        private string ProcessGetInfo(datosSGPM_Despacho despacho, Bomba itemBomba, ref int empresa, ref int bomba, bool QR)
        {
            string retorno = string.Empty;
            int nroDespacho;

            string result = RegresaString("SELECT nrotrn AS TOTAL FROM DESPACHOS WHERE codgas =? and nrotrn =? and tiptrn=0", new string[] { codgas.ToString(), (itemBomba.BDespacho.DespachoNo * 10).ToString() }, "TOTAL");
            int.TryParse(result, out nroDespacho);

            if (nroDespacho > 0)
            {
                List<InfoDespacho> infoDespacho = RegresaInfoDespacho(codgas, nroDespacho);

                // Lines whose product is not fuel make up ImporteNC, while the total covers every
                // line from nrotrn to nrotrn+9.
                double importeSinCombustible = infoDespacho.Where(x => !x.Combustible).Sum(x => x.Monto);
                double importeTotal = infoDespacho.Sum(x => x.Monto);
                double importeSinIva = 0d;
                double importeIva = 0d;

                // Each line's excise is the per-unit IIEPS times the quantity, and it is kept out
                // of the VAT base. For example, amount 100, quantity 10, IIEPS 0.5 and IVA 0.16
                // give an excise of 5 and a base of 95/1.16 = 81.90. That makes a pre-tax amount
                // of 86.90 and VAT of 13.10, which add back to 100.
                foreach (InfoDespacho item in infoDespacho)
                {
                    var iieps = item.IIEPS * item.Cantidad;
                    importeSinIva = importeSinIva + ((item.Monto - iieps) / (1 + item.IVA) + iieps);
                    importeIva = importeIva + (((item.Monto - iieps) / (1 + item.IVA)) * item.IVA);
                }

                despacho.Empresa = empresa;
                despacho.Bomba = itemBomba.BombaNo;
                despacho.DespachoNo = itemBomba.BDespacho.DespachoNo;
                despacho.Grado = itemBomba.BDespacho.Grado;
                despacho.Importe = itemBomba.BDespacho.Importe;
                despacho.Nivel = itemBomba.BDespacho.Nivel;
                despacho.Precio = itemBomba.BDespacho.Precio;
                despacho.Volumen = itemBomba.BDespacho.Volumen;
                despacho.Estado = itemBomba.Estado;
                // Totals are sent as integers in thousandths, so 125.5 becomes 125500; the cast
                // truncates anything finer.
                despacho.ImporteNC = (int)(importeSinCombustible * 1000);
                despacho.Total = (int)(importeTotal * 1000);

                string mensaje = string.Join("|", "info", "1", despacho.DespachoNo.ToString(), despacho.Grado, despacho.Importe.ToString(), despacho.Nivel.ToString(), despacho.Precio.ToString(), despacho.Volumen.ToString(), despacho.Estado.ToString(), despacho.ImporteNC.ToString(), despacho.Total.ToString(), despacho.Bomba);

                // Only company 2 can reuse an entry. For company 2, an existing pending dispatch
                // on the same pump is reported again, without starting another timer.
                datosSGPM_Despacho tempDespachos = listaDespachos.Find(x => x.Empresa == despacho.Empresa && x.Bomba == despacho.Bomba);

                if (empresa != 2)
                    tempDespachos = null;

                if (tempDespachos == null)
                {
                    // Stores the dispatch number in the pump's slot, which ValidaDespachoEmpresa
                    // later checks for company 2. It then starts a one-shot timer of 600000 ms,
                    // which releases the dispatch through KeepAliveElapsed if no payment arrives.
                    AsignaDespacho(empresa, bomba, despacho.DespachoNo);
                    listaDespachos.Add(despacho);
                    tempDespachos = listaDespachos.Find(x => x.Empresa == despacho.Empresa && x.Bomba == despacho.Bomba);

                    //10 minutos para recibir pago
                    Timer timerElap = new Timer();
                    timerElap.Interval = 600000;
                    timerElap.Elapsed += delegate (object t, ElapsedEventArgs evt)
                    {
                        timerElap.Stop();
                        KeepAliveElapsed(tempDespachos);
                        timerElap.Dispose();
                    };
                    timerElap.AutoReset = false;
                    timerElap.Start();
                }
                else
                {
                    addLine(string.Format("Despacho {0} sin información de pago", tempDespachos.DespachoNo));
                    // The repeated reply uses the stored dispatch figures together with the pump's
                    // current state.
                    mensaje = string.Join("|", "info", "1", tempDespachos.DespachoNo.ToString(), tempDespachos.Grado, tempDespachos.Importe.ToString(), tempDespachos.Nivel.ToString(), tempDespachos.Precio.ToString(), tempDespachos.Volumen.ToString(), despacho.Estado.ToString(), tempDespachos.ImporteNC.ToString(), tempDespachos.Total.ToString(), tempDespachos.Bomba);
                }

                retorno = mensaje;
                addLine(mensaje);

                if (QR)
                {
                    SGPMgateway.QRPrinter qr = new SGPMgateway.QRPrinter();
                    int webid;
                    // The receipt uses the date, time, station and company names of the first
                    // dispatch line. importeTotal is formatted with N2, which follows the current
                    // culture.
                    var cadena = qr.GetQRPrinter(estacion, nroDespacho, bomba, infoDespacho.Select(s => s.Fecha).First(), out webid);
                    retorno = retorno + "|" + webid + "|" + string.Join("@", infoDespacho.Select(s => s.Estacion).First(), infoDespacho.Select(s => s.Empresa).First(), infoDespacho.Select(s => s.Fecha).First().ToString("dd/MM/yyyy"), infoDespacho.Select(s => s.Hora).First(), Math.Round(importeSinIva, 2), Math.Round(importeIva, 2), importeTotal.ToString("N2"), cadena);
                }
            }
            else
            {
                // The pump is given and the dispatch is left at -1, so LiberarRegistro clears the
                // first slot that holds this pump with no dispatch assigned.
                LiberarRegistro(empresa, -1, bomba);
                addLine(string.Join("--", itemBomba.BombaNo, itemBomba.BDespacho.DespachoNo,
                                    itemBomba.BDespacho.Grado, itemBomba.BDespacho.Importe, itemBomba.BDespacho.Nivel,
                                    itemBomba.BDespacho.Precio, itemBomba.BDespacho.Volumen, itemBomba.Estado,
                                    itemBomba.BombaNo));

                retorno = string.Join("|", "info", "0", string.Format("Despacho {0} pagado", itemBomba.BDespacho.DespachoNo));
            }

            return retorno;
        }

        /// <summary>
        /// Valida que el despacho esté asignado a la empresa.
        /// </summary>
        private bool ValidaDespachoEmpresa(int empresa, long nrotrn)
        {
            // For company 2, the transaction must equal a dispatch stored in one of its three
            // slots; other companies are not checked. For example, if getInfo stored 123 in a
            // slot, setTar for 123 passes, while setTar for 124 replies asignado a otro cliente.
            bool respuesta = false;
            if (empresa == 2)
            {
                for (int i = 0; i < Cliente_Bomba_Despacho.GetLength(1); i++)
                {
                    if (Cliente_Bomba_Despacho[empresa - 1, i, 1] == nrotrn)
                    {
                        respuesta = true;
                        break;
                    }
                }
            }
            else
                respuesta = true;

            return respuesta;
        }

        /// <summary>
        /// The timer callback for a pending dispatch. It runs on a thread-pool thread, like any
        /// System.Timers.Timer handler without a synchronising object. The message is logged only
        /// when a slot was actually cleared.
        /// </summary>
        public void KeepAliveElapsed(object obj)
        {
            try
            {
                datosSGPM_Despacho despacho = (datosSGPM_Despacho)obj;
                if (LiberarRegistro(despacho.Empresa, despacho.DespachoNo))
                    addLine(string.Format("Se excedió el tiempo de espera de la operación {0}", despacho.DespachoNo));
            }
            catch (Exception ex)
            {
                addLine("KeepAliveElapse:" + ex.Message);
            }
        }

        /// <summary>
        /// Libera una bomba o despacho para el correcto funcionamiento del sistema.
        /// </summary>
        private bool LiberarRegistro(int empresa, long despacho = -1, int bomba = -1)
        {
            // Clears the first slot in the company's row that either holds the given dispatch, or
            // has no dispatch and holds the given pump (any pump when none is given). So with a
            // dispatch given and no pump, an earlier slot without a dispatch matches and is
            // cleared instead. The listaDespachos entry is removed by company and dispatch; when
            // none matches, Find returns null and Remove does nothing. A code outside 1 to 9
            // throws inside and yields false.
            bool respuesta = false;
            try
            {
                for (int i = 0; i < Cliente_Bomba_Despacho.GetLength(1); i++)
                {
                    if (Cliente_Bomba_Despacho[empresa - 1, i, 1] == despacho || ((bomba == -1 || Cliente_Bomba_Despacho[empresa - 1, i, 0] == bomba) && Cliente_Bomba_Despacho[empresa - 1, i, 1] == 0))
                    {
                        Cliente_Bomba_Despacho[empresa - 1, i, 0] = 0;
                        Cliente_Bomba_Despacho[empresa - 1, i, 1] = 0;
                        listaDespachos.Remove(
                        listaDespachos.Find(
                        x => x.Empresa == empresa && x.DespachoNo == despacho
                            ));
                        respuesta = true;
                        break;
                    }
                }
            }
            catch
            {
            }
            return respuesta;
        }

        /// <summary>
        /// Valida que una bomba se pueda utilizar en una empresa.
        /// </summary>
        private bool ValidaBombaDespacho(string[] arreglo, int empresa, int bomba, out string mensajeError)
        {
            // Returns true when the pump cannot be used. For company 2, the pump must not sit in
            // another company's row; it then takes the first slot that is empty or already holds
            // it. When all three slots are busy, the message is Limite de bombas alcanzado. When
            // the pump is in another row, BombaDespachoDuplicado's message is returned.
            bool errorBomba = true;
            if (empresa == 2)
            {
                if (!BombaDespachoDuplicado(empresa, bomba, out mensajeError))
                {
                    mensajeError = "Limite de bombas alcanzado";
                    for (int i = 0; i < Cliente_Bomba_Despacho.GetLength(1); i++)
                    {
                        if (Cliente_Bomba_Despacho[empresa - 1, i, 0] == 0 || Cliente_Bomba_Despacho[empresa - 1, i, 0] == bomba)
                        {
                            Cliente_Bomba_Despacho[empresa - 1, i, 0] = bomba;
                            errorBomba = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                mensajeError = string.Empty;
                errorBomba = false;
            }
            return errorBomba;
        }

        /// <summary>
        /// Valida que una bomba no este asignada a otro cliente en ControlGAS
        /// </summary>
        private bool BombaDespachoDuplicado(int empresa, int bomba, out string mensajeError)
        {
            // Looks for the pump in rows other than the caller's own. The outer bound is
            // GetLength(2), which is 2, so rows 0 and 1 are searched, and for company 2 that
            // leaves row 0.
            bool duplicado = false;
            mensajeError = string.Empty;
            for (int i = 0; i < Cliente_Bomba_Despacho.GetLength(2); i++)
            {
                for (int j = 0; j < Cliente_Bomba_Despacho.GetLength(1); j++)
                {
                    if (i != (empresa - 1) && Cliente_Bomba_Despacho[i, j, 0] == bomba)
                    {
                        duplicado = true;
                        mensajeError = "Bomba asignado a otro cliente";
                        break;
                    }
                }

                if (duplicado)
                    break;
            }

            return duplicado;
        }

        /// <summary>
        /// Asigna un despacho a una bomba
        /// </summary>
        private void AsignaDespacho(int empresa, int bomba, int despacho)
        {
            // Puts the dispatch number in the first slot of the company's row whose pump matches.
            // If no slot matches, nothing is stored.
            for (int i = 0; i < Cliente_Bomba_Despacho.GetLength(1); i++)
            {
                if (Cliente_Bomba_Despacho[empresa - 1, i, 0] == bomba)
                {
                    Cliente_Bomba_Despacho[empresa - 1, i, 1] = despacho;
                    break;
                }
            }
        }

        /// <summary>
        /// Entrega la respuesta del comando al cliente
        /// </summary>
        private void SendResponse(string info, ref NetworkStream netStream, ref int idOfSocket, ref string commando)
        {
            // Writes the reply as UTF-8 with no terminator or length prefix. It pauses 300 ms
            // before the write, after the write and after logging, so every reply takes about 0.9
            // s. An error is rethrown, which ends the session in EscuchaPuerto.
            try
            {
                Thread.Sleep(300);
                byte[] outStream = System.Text.Encoding.UTF8.GetBytes(info);
                netStream.Write(outStream, 0, outStream.Length);
                netStream.Flush();
                Thread.Sleep(300);

                addLine("Petición:[" + idOfSocket.ToString() + "] Comando:[" + commando + "] Respuesta:[" + info + "]");
                Thread.Sleep(300);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Valida el código de empresa y habilita su licencia
        /// </summary>
        private bool LicValida(string valor)
        {
            // Returns true when valor parses to a code from 1 to 9, and sets that company's flag.
            // Other numbers, and text that does not parse, return false. The flags loaded from the
            // licence are not read here.
            bool retorno = false;
            int empresa;

            if (int.TryParse(valor.Trim(), out empresa))
            {
                switch (empresa)
                {
                    case 1:
                        Veltalix = retorno = true;
                        break;
                    case 2:
                        ALBERIA = retorno = true;
                        break;
                    case 3:
                        Gulf = retorno = true;
                        break;
                    case 4:
                        ELTEREN = retorno = true;
                        break;
                    case 5:
                        TELLETOR = retorno = true;
                        break;
                    case 6:
                        VIP_GRUPO_CENTRA = retorno = true;
                        break;
                    case 7:
                        LANNORIA = retorno = true;
                        break;
                    case 8:
                        AMIGAS = retorno = true;
                        break;
                    case 9:
                        SENDA = retorno = true;
                        break;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Consulta las licencias en el servidor
        /// </summary>
        private bool getServerLicencia()
        {
            // Requests the licence for estacion from the licence server and caches it. The answer
            // comes back in the ret response header, URL-escaped and encrypted with a key that
            // includes estacion. It is decrypted and stored under Estacion, and stored again under
            // Valor as estacion|licencia, encrypted with the local key. The licence holds nine
            // |-separated numbers, one per company flag, and any non-zero number enables that
            // flag. Any failure returns false.
            try
            {
                if (Keylicencia == null)
                {
                    Keylicencia = Registry.CurrentUser.CreateSubKey(regedit);
                }
                WebRequest wr = WebRequest.Create("https://licencias.example/gatewayl/default.aspx?opr=getLic&val1=" + estacion ?? "");

                WebResponse wres = wr.GetResponse();
                wres.Close();

                string licencia = wres.Headers["ret"];

                licencia = Uri.UnescapeDataString(licencia);
                licencia = AESEnhanced.rGetDesEncriptaStringS(licencia, "SERVER_LICENSE_KEY_PLACEHOLDER" + estacion, "SERVER_LICENSE_IV_PLACEHOLDER");

                Keylicencia.SetValue("Estacion", estacion);
                Keylicencia.SetValue("Valor", AESEnhanced.rGetEncriptaStringS(estacion + "|" + licencia, "LOCAL_LICENSE_KEY_PLACEHOLDER", "LOCAL_LICENSE_IV_PLACEHOLDER"));

                if (!string.IsNullOrEmpty(licencia))
                {
                    int _1, _2, _3, _4, _5, _6, _7, _8, _9;

                    // A licence with fewer than nine fields throws here, after the cache has
                    // already been written. The catch returns false, and the flags keep their old
                    // values because none has been assigned yet.
                    int.TryParse(licencia.Split('|')[0].ToString(), out _1);
                    int.TryParse(licencia.Split('|')[1].ToString(), out _2);
                    int.TryParse(licencia.Split('|')[2].ToString(), out _3);
                    int.TryParse(licencia.Split('|')[3].ToString(), out _4);
                    int.TryParse(licencia.Split('|')[4].ToString(), out _5);
                    int.TryParse(licencia.Split('|')[5].ToString(), out _6);
                    int.TryParse(licencia.Split('|')[6].ToString(), out _7);
                    int.TryParse(licencia.Split('|')[7].ToString(), out _8);
                    int.TryParse(licencia.Split('|')[8].ToString(), out _9);

                    Veltalix = Convert.ToBoolean(_1);
                    ALBERIA = Convert.ToBoolean(_2);
                    Gulf = Convert.ToBoolean(_3);
                    ELTEREN = Convert.ToBoolean(_4);
                    TELLETOR = Convert.ToBoolean(_5);
                    VIP_GRUPO_CENTRA = Convert.ToBoolean(_6);
                    LANNORIA = Convert.ToBoolean(_7);
                    AMIGAS = Convert.ToBoolean(_8);
                    SENDA = Convert.ToBoolean(_9);
                }

                return true;
            }catch{
                return false;
            }
        }

        /// <summary>
        /// Consulta las licencias en el parámetro del sistema
        /// </summary>
        private bool getLicencia()
        {
            // Reads the cached licence from Valor and sets the nine flags from fields 1 to 9;
            // field 0 is the station written by getServerLicencia. Returns true when at least one
            // flag is on. A missing value gives false, and decryption or parse errors are logged
            // and also give false.
            bool retorno = false;

            try
            {
                if (Keylicencia == null)
                {
                    Keylicencia = Registry.CurrentUser.CreateSubKey(regedit);
                }

                object licencia = Keylicencia.GetValue("Valor");

                if (licencia != null)
                {             
                   var  resultado = AESEnhanced.rGetDesEncriptaStringS(licencia.ToString(),"LOCAL_LICENSE_KEY_PLACEHOLDER","LOCAL_LICENSE_IV_PLACEHOLDER").Split('|');

                    if (resultado.Length > 0)
                    {
                        Veltalix = Convert.ToBoolean(Convert.ToInt32(resultado[1].ToString()));
                        ALBERIA = Convert.ToBoolean(Convert.ToInt32(resultado[2].ToString()));
                        Gulf = Convert.ToBoolean(Convert.ToInt32(resultado[3].ToString()));
                        ELTEREN = Convert.ToBoolean(Convert.ToInt32(resultado[4].ToString()));
                        TELLETOR = Convert.ToBoolean(Convert.ToInt32(resultado[5].ToString()));
                        VIP_GRUPO_CENTRA = Convert.ToBoolean(Convert.ToInt32(resultado[6].ToString()));
                        LANNORIA = Convert.ToBoolean(Convert.ToInt32(resultado[7].ToString()));
                        AMIGAS = Convert.ToBoolean(Convert.ToInt32(resultado[8].ToString()));
                        SENDA = Convert.ToBoolean(Convert.ToInt32(resultado[9].ToString()));

                        if (Veltalix || ALBERIA || Gulf || ELTEREN || TELLETOR || VIP_GRUPO_CENTRA || LANNORIA || AMIGAS || SENDA)
                        {
                            retorno = true;
                        }
                    }
                }
            }catch(Exception ex){
                addLine("Error de licencia Server: "+ex.Message);
                return retorno;
            }

            return retorno;
        }

        /// <summary>
        /// Returns whole days since FechaBase, so the day after FechaBase gives 1. OLE date 0 falls
        /// one day before FechaBase, so ObtenFecha applied to the result of FromOADate(value + 1)
        /// in RegresaInfoDespacho gives back the stored value.
        /// </summary>
        public int ObtenFecha(DateTime fini)
        {
            TimeSpan ts;

            try
            {
                DateTime FechaBase = new DateTime(1899, 12, 31);
                ts = fini - FechaBase;
            }
            catch
            {
                throw;
            }

            return ts.Days;
        }

        /// <summary>
        /// Obtiene información del despacho para validar antes de ejecutar alguna accion.
        /// </summary>
        private DataTable GetDespacho(long nrotrn)
        {
            // Returns the dispatch's rows for nrotrn to nrotrn+9, grouped by cut date, shift,
            // island, transaction type, route and reference. Each row carries the total amount,
            // the amount of nrotrn itself as COMBUSTIBLE and the amount of the other nine as
            // PRODUCTOS. A failure is logged and returns an empty table, which makes setTar reply
            // with an empty string.
            DataTable datos = new DataTable();
            try
            {
                string query = string.Format(@"SELECT D.FCHCOR, D.NROTUR, D.CODISL, SUM(D.MTO) AS TOTAL,
		            (select SUM(mto) as mto from despachos where codgas ={2} and nrotrn ={0} ) AS COMBUSTIBLE,
		            (select ISNULL(SUM(mto),0)as mto from despachos where codgas ={2} and nrotrn BETWEEN {0}+1 AND {1}) AS PRODUCTOS,
                    D.TIPTRN,
                    D.RUT,
                    D.DATREF
                    FROM DESPACHOS D WHERE D.nrotrn between {0} and {1} and D.codgas={2} GROUP BY D.FCHCOR,D.NROTUR,D.CODISL, D.TIPTRN,D.RUT,D.DATREF", nrotrn, nrotrn + 9, codgas);

                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    OdbcCommand cmd = new OdbcCommand(query, conec);
                    conec.Open();
                    datos.Load(cmd.ExecuteReader());
                }
            }
            catch (Exception ex)
            {
                addLine("GetDespacho: " + ex.Message);
            }
            return datos;
        }


        /// <summary>
        /// Runs a scalar query with positional parameters and unboxes the result as int. A null
        /// result throws NullReferenceException, and a non-int result fails the cast; both are
        /// logged and give 0. So 0 means either no rows or a failure.
        /// </summary>
        private int RegresaInt(string sql, string[] param)
        {
            int retorno = 0;
            try
            {
                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    OdbcCommand cmd = new OdbcCommand(sql, conec);

                    if (conec.State == ConnectionState.Closed)
                        conec.Open();

                    for (int i = 0; i < param.Length; i++)
                    {
                        cmd.Parameters.AddWithValue(string.Format("@p{0}", i), param[i]);
                    }
                    retorno = (int)cmd.ExecuteScalar();
                }
            }
            catch (NullReferenceException)
            {
                addLine("NRO_MOV: No existe registro");
            }
            catch (Exception ex)
            {
                addLine("NRO_MOV: " + ex.Message + sql);
            }

            return retorno;
        }

        /// <summary>
        /// Returns the named column of the first row as text. It returns an empty string when there
        /// are no rows or the query fails, and the error is logged with the SQL text.
        /// </summary>
        private string RegresaString(string sql, string[] paramValue, string column)
        {
            string retorno = string.Empty;
            try
            {
                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    OdbcCommand cmd = new OdbcCommand(sql, conec);

                    if (conec.State == ConnectionState.Closed)
                        conec.Open();

                    for (int i = 0; i < paramValue.Length; i++)
                    {
                        cmd.Parameters.AddWithValue(string.Format("@p{0}", i), paramValue[i]);
                    }

                    OdbcDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows && dr.Read())
                    {
                        retorno = dr[column].ToString();
                    }
                }
            }
            catch (NullReferenceException)
            {
                addLine("NRO_MOV: No existe registro");
            }
            catch (Exception ex)
            {
                addLine("NRO_MOV: " + ex.Message + sql);
            }

            return retorno;
        }

        /// <summary>
        /// Reads every row into a dictionary keyed by row position, starting at 0, where each row
        /// is a list of column-name and value pairs. DBNull becomes null, typed columns keep their
        /// CLR type, and other values become strings, with empty strings turned into null. A row
        /// that fails to convert is logged and skipped but still uses up its key, so keys can have
        /// gaps. On a later failure, the rows read so far are returned.
        /// </summary>
        private Dictionary<int, List<KeyValuePair<string, object>>> RegresaInfoTable(string sql, string[] paramValue = null)
        {
            Dictionary<int, List<KeyValuePair<string, object>>> filas = new Dictionary<int, List<KeyValuePair<string, object>>>();
            try
            {
                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    OdbcCommand cmd = new OdbcCommand(sql, conec);
                    if (paramValue != null)
                        for (int i = 0; i < paramValue.Length; i++)
                        {
                            cmd.Parameters.AddWithValue(string.Format("@p{0}", i), paramValue[i]);
                        }

                    if (conec.State == ConnectionState.Closed)
                        conec.Open();

                    OdbcDataReader odbcData = cmd.ExecuteReader();
                    var nRow = 0;
                    if (odbcData.HasRows)
                    {
                        while (odbcData.Read())
                        {
                            try
                            {

                                List<KeyValuePair<string, object>> row = new List<KeyValuePair<string, object>>();
                                for (int j = 0; j < odbcData.FieldCount; j++)
                                {
                                    // Type.GetTypeCode reports DBNull as TypeCode.DBNull, so null
                                    // columns are caught by the first case before any typed getter
                                    // runs.
                                    switch (Type.GetTypeCode(odbcData.GetValue(j).GetType()))
                                    {
                                        case TypeCode.DBNull:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), null));
                                            break;
                                        case TypeCode.Boolean:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetBoolean(j)));
                                            break;
                                        case TypeCode.Char:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetChar(j)));
                                            break;
                                        case TypeCode.Byte:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetByte(j)));
                                            break;
                                        case TypeCode.Int16:
                                        case TypeCode.UInt16:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetInt16(j)));
                                            break;
                                        case TypeCode.Int32:
                                        case TypeCode.UInt32:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetInt32(j)));
                                            break;
                                        case TypeCode.Int64:
                                        case TypeCode.UInt64:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetInt64(j)));
                                            break;
                                        case TypeCode.Single:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetFloat(j)));
                                            break;
                                        case TypeCode.Double:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetDouble(j)));
                                            break;
                                        case TypeCode.Decimal:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetDecimal(j)));
                                            break;
                                        case TypeCode.DateTime:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), odbcData.GetDateTime(j)));
                                            break;
                                        case TypeCode.SByte:
                                        case TypeCode.Object:
                                        case TypeCode.String:
                                        case TypeCode.Empty:
                                        default:
                                            row.Add(new KeyValuePair<string, object>(odbcData.GetName(j), string.IsNullOrEmpty(odbcData.GetValue(j).ToString()) ? null : odbcData.GetValue(j).ToString()));
                                            break;
                                    }
                                }
                                filas.Add(nRow, row);

                            }
                            catch (Exception ex)
                            {
                                addLine("NRO_MOV: " + ex.Message);
                            }
                            finally
                            {
                                nRow++;
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {
                addLine("NRO_MOV: No existe registro");
            }
            catch (Exception ex)
            {
                addLine("NRO_MOV: " + ex.Message + sql);
            }

            return filas;
        }

        /// <summary>
        /// Loads every line of the dispatch from nrotrn to nrotrn+9, with station, company and
        /// product names. It also reads the VAT rate and per-unit excise from the newest Precios
        /// row dated on or before the transaction, preferring a station-specific row over the one
        /// stored under station 0. Column positions follow the SELECT order. A row that fails to
        /// read is logged and skipped.
        /// </summary>
        private List<InfoDespacho> RegresaInfoDespacho(int codgas, int nrotrn)
        {
            List<InfoDespacho> infoDespacho = new List<InfoDespacho>();
            try
            {
                using (OdbcConnection conec = new OdbcConnection(connectionstring))
                {
                    conec.Open();
                    using (OdbcCommand cmd = new OdbcCommand(" SELECT D.nrotrn, D.codgas, G.cveest, G.den, P.gas, D.codprd, P.den, D.fchtrn,STUFF(RIGHT('000' + CONVERT(VARCHAR, D.hratrn), 4), 3, 0, ':') Hora,D.can, D.mto,D.pre,  (SELECT TOP 1 iva FROM Precios WHERE codprd = D.codprd AND codgas IN(D.codgas, 0) AND fch <= D.fchtrn ORDER BY codgas DESC, fch DESC) AS iva,  (SELECT TOP 1 preiie FROM Precios WHERE codprd = D.codprd AND codgas IN(D.codgas, 0) AND fch <= D.fchtrn ORDER BY codgas DESC, fch DESC) AS preiie, E.den  FROM Despachos D  INNER JOIN Gasolineras G ON G.cod= D.codgas  INNER JOIN Empresas E ON E.cod= G.codemp  INNER JOIN Productos P ON P.cod= D.codprd  WHERE D.codgas = ? AND D.nrotrn BETWEEN ? AND (?) ", conec))
                    {
                        cmd.Parameters.AddWithValue("@codgas", codgas);
                        cmd.Parameters.AddWithValue("@nrotrn", nrotrn);
                        // Both parameters share a name, which ODBC ignores; the second ? takes
                        // nrotrn+9.
                        cmd.Parameters.AddWithValue("@nrotrn", nrotrn + 9);
                        OdbcDataReader odbcData = cmd.ExecuteReader();

                        if (odbcData.HasRows)
                        {
                            while (odbcData.Read())
                            {
                                try
                                {
                                    InfoDespacho lD = new InfoDespacho();
                                    lD.NroTrn = odbcData.GetInt32(0);
                                    lD.CodigoGasolinera = odbcData.GetInt32(1);
                                    lD.Estacion = odbcData.GetString(2);
                                    lD.Denominacion = odbcData.GetString(3);
                                    // Fuel products have a non-zero P.gas. ProcessGetInfo uses
                                    // this to separate fuel from other items.
                                    lD.Combustible = Convert.ToBoolean(odbcData.GetInt32(4));
                                    lD.CodigoProducto = odbcData.GetInt32(5);
                                    lD.Producto = odbcData.GetString(6);
                                    // fchtrn is a day count. Adding 1 makes it count from
                                    // FechaBase, the same base ObtenFecha uses.
                                    lD.Fecha = DateTime.FromOADate(odbcData.GetInt32(7) + 1);
                                    // Hora is built in SQL: 930 is padded to 0930 and becomes
                                    // 09:30.
                                    lD.Hora = odbcData.GetString(8);
                                    lD.Cantidad = odbcData.GetDouble(9);
                                    lD.Monto = odbcData.GetDouble(10);
                                    lD.Precio = odbcData.GetDouble(11);
                                    // Rates are stored as percentages, so 16 becomes 0.16.
                                    lD.IVA = odbcData.GetDouble(12) / 100;
                                    lD.IIEPS = odbcData.GetDouble(13);
                                    lD.Empresa = odbcData.GetString(14);
                                    infoDespacho.Add(lD);
                                }
                                catch (Exception ex)
                                {
                                    addLine("Consulta Despacho: " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {
                addLine("Consulta Despacho: No existe registro");
            }
            catch (Exception ex)
            {
                addLine("Consulta Despacho: " + ex.Message);
            }

            return infoDespacho;
        }

        /// <summary>
        /// Reads the timeout in seconds from the first line of SGPMgateway.atio in the working
        /// directory and returns milliseconds. A positive number n gives n*1000, while null or a
        /// number of 0 or less gives -1, meaning no timeout. A missing file, an empty file or a
        /// line that does not parse gives 10000. The number is parsed with the current culture.
        /// </summary>
        private double getTimeOut()
        {
            if (File.Exists("SGPMgateway.atio"))
            {
                string[] lineas = File.ReadAllLines("SGPMgateway.atio");
                if (lineas.Length > 0)
                {
                    string lineaTimeOut = lineas[0].Trim();
                    double pt;
                    if (lineaTimeOut == "null")
                    {
                        addLine("[config -> timeout -> null]");
                        return (-1.0);
                    }
                    else
                    if (double.TryParse(lineaTimeOut, out pt))
                    {
                        addLine("[config -> timeout -> " + lineaTimeOut + "]");
                        if (pt > 0)
                            return pt * 1000.0;
                        else
                            return (-1.0);
                    }
                    else
                    {
                        addLine("[config -> error en timeout, debe se un numero o null -> 10.0]");
                        return 10.0 * 1000.0;
                    }
                }
                else
                {
                    addLine("[config -> archivo sin información > 10.0]");
                    return 10.0 * 1000.0;
                }
            }
            else
            {
                addLine("[config -> no hay archivo de configura> 10.0]");
                return 10.0 * 1000.0;
            }
        }

        /// <summary>
        /// Can be called from any thread, because the work is posted to the UI dispatcher without
        /// waiting. Each line is stamped with the time. When the checkbox is ticked, the line goes
        /// to the top of txtLog, which is cut to 4999 characters once it passes 5000. Errors are
        /// ignored.
        /// </summary>
        private void addLine(string data)
        {
            txtLog.Dispatcher.BeginInvoke((Action<string>)(f =>
            {
                var dt = "--";
                try
                {
                    dt = DateTime.Now.ToString("HH:mm:ss") + ": " + f;

                    if (chckShowLog.IsChecked.Value)
                    {

                        txtLog.Text = dt + Environment.NewLine + txtLog.Text;
                        if (txtLog.Text.Length > 5000)
                            txtLog.Text = txtLog.Text.Substring(0, 4999);
                    }

                    try
                    {
                        // Every line is appended under Logs/yyyyMM/ in the executable's folder,
                        // creating the monthly folder when needed. The day of the month is
                        // prefixed to the file name without padding, for example
                        // 5SGPMgatewayLog.atio.
                        string rutaLog = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Logs", DateTime.Now.ToString("yyyyMM/"));
                        if (!Directory.Exists(rutaLog))
                            Directory.CreateDirectory(rutaLog);
                        rutaLog = rutaLog + (DateTime.Now.Day.ToString()) + "SGPMgatewayLog.atio";
                        File.AppendAllText(rutaLog, dt + Environment.NewLine);
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }), new object[] { data });
        }

        /// <summary>
        /// Test button. It asks Connector for the pump list and logs each pump's dispatch fields,
        /// or logs an error when GetBombas returns false.
        /// </summary>
        private void btnProbar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Connector conector = new Connector();
                conector.OnGetBombas += delegate (List<Bomba> listaBombas)
                {
                    foreach (Bomba itemBomba in listaBombas)
                    {
                        addLine("DES.Despacho: " + itemBomba.BDespacho.DespachoNo);
                        addLine("DES.Grado: " + itemBomba.BDespacho.Grado);
                        addLine("DES.Importe: " + itemBomba.BDespacho.Importe);
                        addLine("DES.Nivel: " + itemBomba.BDespacho.Nivel);
                        addLine("DES.Precio: " + itemBomba.BDespacho.Precio);
                        addLine("DES.Volumen: " + itemBomba.BDespacho.Volumen);
                        addLine(".Estado: " + itemBomba.Estado);
                        addLine(".BombaNo: " + itemBomba.BombaNo);
                        addLine("------------------");
                    }
                };

                if (!conector.GetBombas())
                {
                    addLine("Error al conectar con SGPM");
                }
            }
            catch (Exception ex)
            {
                addLine(ex.Message);
            }
        }

        /// <summary>
        /// Stops the listener, so CreateSocket's accept loop ends and its thread exits. Client
        /// threads already running continue until their own sessions end.
        /// </summary>
        private void btnDetener_Click(object sender, RoutedEventArgs e)
        {
            btnIniciar.IsEnabled = true;
            btnDetener.IsEnabled = false;

            try
            {
                serverSocket.Stop();
                addLine("Servidor detenido");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a new listener thread. CreateSocket replaces serverSocket with a new TcpListener.
        /// </summary>
        private void btnIniciar_Click(object sender, RoutedEventArgs e)
        {
            btnIniciar.IsEnabled = false;
            btnDetener.IsEnabled = true;

            Thread hilo = new Thread(() => {

                try
                {
                    CreateSocket();
                }
                catch (Exception ex)
                {
                    addLine("DebugIni: " + ex.Message);
                }
            });
            hilo.Start();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            ShowTrayIcon(false);
            m_notifyIcon.Dispose();
            m_notifyIcon = null;
        }

        /// <summary>
        /// Minimising hides the window and shows a balloon tip, and the tray icon appears through
        /// OnIsVisibleChanged. Any other state is remembered, so a tray click can restore it.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs args)
        {
            if (WindowState == WindowState.Minimized)
            {
                Hide();
                if (m_notifyIcon != null)
                    m_notifyIcon.ShowBalloonTip(10);
            }
            else
            {
                m_storedWindowState = WindowState;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CheckTrayIcon();
        }

        /// <summary>
        /// Restores the last non-minimised state. Becoming visible hides the tray icon again
        /// through OnIsVisibleChanged.
        /// </summary>
        private void m_notifyIcon_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = m_storedWindowState;
        }

        private void CheckTrayIcon()
        {
            ShowTrayIcon(!IsVisible);
        }

        private void ShowTrayIcon(bool show)
        {
            if (m_notifyIcon != null)
                m_notifyIcon.Visible = show;
        }

        /// <summary>
        /// One dispatch line as read by RegresaInfoDespacho. IVA is a fraction, and IIEPS is an
        /// amount per unit of Cantidad.
        /// </summary>
        private class InfoDespacho
        {
            public int NroTrn { get; set; }
            public int CodigoGasolinera { get; set; }
            public string Estacion { get; set; }
            public string Denominacion { get; set; }
            public string Empresa { get; set; }
            public bool Combustible { get; set; }
            public int CodigoProducto { get; set; }
            public string Producto { get; set; }
            public DateTime Fecha { get; set; }
            public string Hora { get; set; }
            public double Cantidad { get; set; }
            public double Monto { get; set; }
            public double Precio { get; set; }
            public double IVA { get; set; }
            public double IIEPS { get; set; }
        }
    }
}
