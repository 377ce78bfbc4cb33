/*
 * Runs a periodic health monitor in a Windows Forms window. The start button launches a background
 * worker that runs a cycle about every ten minutes: it requests an auth token, samples CPU and
 * RAM, probes a remote API, and emails the recipients read from SQL Server when usage passes 90%
 * or the probe fails. The worker only raises numeric progress codes, and the UI-thread handler
 * turns each code into a timestamped line in the log box. Recipients and the mail key are loaded
 * once per start, before the loop, while the mail template is reloaded before each send. Shared
 * state lives in static fields written by the worker and read when log lines are formatted.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VigiaApi.Models;

namespace VigiaApi
{
    public partial class Vigia : Form
    {
        /// <summary>
        /// States that drive the start button's text and the estado field through Estado; the
        /// button text, not this value, is what the click handler tests.
        /// </summary>
        private enum EnumEstado
        {
            Normal = 0,
            Configurando = 1,
            Actualizando = 2,
            DeteniendoActualizacion = 3,

        }

        /// <summary>
        /// Readonly and not assigned by the constructor shown here.
        /// </summary>
        private readonly IConfiguration configuration;
        private readonly StringConnectionGenerator generator;
        private bool loadingData = true;

        /// <summary>
        /// Set to null by no code in this file.
        /// </summary>
        private DataGridViewCell lastEditingControl;
        private readonly BackgroundWorker _backgroundWorker;
        private readonly Random _random;
        /// <summary>
        /// Created inside BackgroundWorker_DoWork at the start of each run, so the click handler's
        /// null-conditional Cancel does nothing if it runs before the worker gets there.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private EnumEstado estado = EnumEstado.Normal;
        private bool detener = false;
        private string instancia = string.Empty;
        private Config config = new Config();

        /// <summary>
        /// Set to null by no code in this file.
        /// </summary>
        private string configuracion = null;
        /// <summary>
        /// Display name only; it is inserted into the success and failure log lines and plays no
        /// part in choosing the probed address.
        /// </summary>
        private string api = "API 10";
        /// <summary>
        /// After a run starts, this holds the same list object as cemails, so filling cemails also
        /// changes what the log lines show.
        /// </summary>
        private List<string> correos = new List<string>();


        /// <summary>
        /// Set to null by no code in this file. BackgroundWorker_DoWork declares a local with this
        /// name and uses that local instead.
        /// </summary>
        private string stringConnectionMaestros = null;

        /// <summary>
        /// Process summary built by the worker after a resource alert mail; progress code 10 prints
        /// it.
        /// </summary>
        private string processInfo = null;

        /// <summary>
        /// Static readings written by GetSystemPerformance on the worker thread and read by the UI
        /// thread when code 5 is logged. Both are percentages in the range 0 to 100.
        /// </summary>
        private static float cpuUsada = 0;
        private static float ramUsada = 0;

        /// <summary>
        /// Parallel lists filled by obtenerCorreos: index i of cname is the text before the '@' in
        /// index i of cemails.
        /// </summary>
        private static List<string> cemails = new List<string>();
        private static List<string> cname = new List<string>();
        /// <summary>
        /// Template id loaded by ObtenerPlantilla and passed as text to the mail service. It keeps
        /// its last value when a lookup returns no rows.
        /// </summary>
        private static int plantilla = 0;
        /// <summary>
        /// Image address sent as the value of the LOGO1 mail parameter.
        /// </summary>
        private static string rutalogoPrixus = "https://assets.monitor.example/email/logo.png";

        public Vigia(IConfiguration configuration, StringConnectionGenerator generator)
        {
            // InitializeComponent has to run first, because it creates the buttons and the log box
            // the handlers use.
            InitializeComponent();
            this.generator = generator;
            _random = new Random();
            // Progress reporting and cancellation must both be enabled. Without them,
            // ReportProgress and CancellationPending would throw or never signal.
            _backgroundWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            _backgroundWorker.DoWork += BackgroundWorker_DoWork;
            // The worker is started from the UI thread, so ProgressChanged is raised there and may
            // touch controls directly. DoWork has to use Invoke instead.
            _backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
        }

        /// <summary>
        /// The button text is the state machine. "Iniciar" starts a run, "Detener" requests a stop,
        /// and "Deteniendo" ignores clicks until the worker resets the text to "Iniciar".
        /// </summary>
        private async void btnPrinIniciar_Click(object sender, EventArgs e)
        {
            if (btnPrinIniciar.Text == "Deteniendo") return;
            if (btnPrinIniciar.Text == "Detener")
            {
                if (_backgroundWorker.IsBusy)
                {
                    // Cancels only the token. The worker notices it at the start of its next
                    // cycle, which can be up to about ten minutes away.
                    _cancellationTokenSource?.Cancel();
                }
                Estado(EnumEstado.DeteniendoActualizacion);
            }
            else
            {
                // Estado always returns true for Actualizando, so this check does not stop the
                // start today. It does switch the button to "Detener" before the worker starts.
                if (!Estado(EnumEstado.Actualizando))
                    return;
                // If the worker is still busy from an earlier run, no second run starts, but the
                // button still reads "Detener".
                if (!_backgroundWorker.IsBusy)
                {
                    _backgroundWorker.RunWorkerAsync();
                }
            }
        }

        public bool UpdateEstadoVigia(int estado, int instancia)
        {

            Conexion cnn = new Conexion();
            SqlParameter outputParam = new SqlParameter()
            {
                ParameterName = "@mensaje",
                SqlDbType = SqlDbType.NVarChar,
                Size = 100,
                Direction = ParameterDirection.Output
            };
            // The output parameter is shared by reference in the list, so its Value can be read
            // after the call returns.
            cnn.ObtenerDataTable("sp_KhipuActualizarEstadoVigia",
                      Config.ConfiguracionGlobal.contraseña,
                      Config.ConfiguracionGlobal.instancia,
                      Config.ConfiguracionGlobal.bd,
                      Config.ConfiguracionGlobal.usuario,
                      new List<SqlParameter>
                      {
                                                    new SqlParameter("@estado",estado),
                                                    new SqlParameter("@instancia",instancia),
                      outputParam
                      },
                CommandType.StoredProcedure);

            if (outputParam.Value != null && outputParam.Value.ToString() == "Actualizado")
            {
                return true;
            }
            else
            {
                return false;
            }
        }




        /// <summary>
        /// Same pattern as UpdateEstadoVigia, but against the upsert procedure. It accepts either
        /// "Actualizado" or "Insertado" as success.
        /// </summary>
        public bool UpsertEstadoVigiaInicial(int estado, int instancia)
        {

            Conexion cnn = new Conexion();
            SqlParameter outputParam = new SqlParameter()
            {
                ParameterName = "@mensaje",
                SqlDbType = SqlDbType.NVarChar,
                Size = 100,
                Direction = ParameterDirection.Output
            };
            cnn.ObtenerDataTable("sp_KhipuEstadoVigiaUpsert",
                      Config.ConfiguracionGlobal.contraseña,
                      Config.ConfiguracionGlobal.instancia,
                      Config.ConfiguracionGlobal.bd,
                      Config.ConfiguracionGlobal.usuario,
                      new List<SqlParameter>
                      {
                                                    new SqlParameter("@estado",estado),
                                                    new SqlParameter("@instancia",instancia),
                      outputParam
                      },
                CommandType.StoredProcedure);

            if (outputParam.Value != null && (outputParam.Value.ToString() == "Actualizado" || outputParam.Value.ToString() == "Insertado"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Applies a state change to the button text, the detener flag and estado. Each branch is a
        /// separate if, and only the Configurando request can be refused: it returns false when the
        /// button reads "Detener". Example: Estado(Configurando) while a run is active returns
        /// false and leaves estado at Actualizando.
        /// </summary>
        private bool Estado(EnumEstado TipoAcceso)
        {
            bool retorno = false;

            if (TipoAcceso == EnumEstado.Normal)
            {
                btnPrinIniciar.Text = "Iniciar";
                detener = false;
                retorno = true;

                estado = EnumEstado.Normal;
            }
            if (TipoAcceso == EnumEstado.Configurando)
            {
                if (btnPrinIniciar.Text == "Detener")
                {
                    return retorno;
                }
                estado = EnumEstado.Configurando;
                retorno = true;
            }
            if (TipoAcceso == EnumEstado.Actualizando)
            {
                btnPrinIniciar.Enabled = true;
                btnPrinIniciar.Text = "Detener";
                detener = false;
                retorno = true;

                estado = EnumEstado.Actualizando;
            }
            if (TipoAcceso == EnumEstado.DeteniendoActualizacion)
            {
                btnPrinIniciar.Text = "Deteniendo";
                detener = true;
                retorno = true;

                estado = EnumEstado.DeteniendoActualizacion;
            }
            // Pumps pending window messages so the new button text paints before the caller goes
            // on with its work.
            Application.DoEvents();
            return retorno;
        }

        /// <summary>
        /// Toggles a compact layout. "Modo Monitor" shrinks the top panel to 90 pixels so the log
        /// gets most of the window, and the other state restores it to 400. Both paths resize the
        /// form to 1000 by 700, which is above the designer's minimum of 861 by 601.
        /// </summary>
        private void btnPrinModoMonitor_Click(object sender, EventArgs e)
        {

            if (btnPrinModoMonitor.Text == "Modo Monitor")
            {
                panel13.Height = 90;
                btnPrinModoMonitor.Text = "Modo Normal";
            }
            else
            {
                panel13.Height = 400;
                btnPrinModoMonitor.Text = "Modo Monitor";
            }
            this.Size = new Size(1000, 700);
        }

        /// <summary>
        /// Maps each progress code from the worker to a log line. Code 4 marks the start of a
        /// cycle, and codes 1 and 2 report the API result. Values such as RAM, CPU and the process
        /// summary are read when this handler runs, not when the code was reported.
        /// </summary>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Obtén el mensaje asociado al progreso
            if (_backgroundWorker != null && _backgroundWorker.IsBusy)
            {
                string message = "";

                int progress = e.ProgressPercentage;

                switch (progress)
                {
                    case 0:
                        message = $"{DateTime.Now}: Inicio de la consulta a la API.";
                        break;
                    case 1:
                        message = $"{DateTime.Now}: Consulta exitosa a la API '{api}'. Funcionamiento correcto.";
                        break;
                    case 2:
                        message = $"{DateTime.Now}: Fallo en la consulta a la API '{api}'. Se están enviando correos de aviso a: {string.Join(", ", correos)}.";
                        break;
                    case 3:
                        message = $"{DateTime.Now}: Proceso interrumpido por el usuario.";
                        break;
                    case 4:
                        message = $"{DateTime.Now}: Iniciando obtención del token.";
                        break;
                    case 5:
                        message = $"{DateTime.Now}: Alerta de alto uso de recursos. RAM utilizada: {ramUsada}%, CPU utilizada: {cpuUsada}%. Enviando correos de aviso.";
                        break;
                    case 6:
                        message = $"{DateTime.Now}: Aviso de recursos enviados con éxito a:  {string.Join(", ", correos)}.";
                        break;
                    case 7:
                        message = $"{DateTime.Now}: Token obtenido con exito.";
                        break;
                    case 8:
                        message = $"{DateTime.Now}: Error al obtener el token.";
                        break;
                    case 9:
                        message = $"{DateTime.Now}: Correos enviados a: {string.Join(", ", correos)}.";
                        break;
                    case 10:
                        message = $"{DateTime.Now}: Correos el proceso que mas consume recursos es: {processInfo}.";
                        break;

                }

                // Caps the log's growth: once the box holds more than 1000 lines, it is wiped
                // completely rather than trimmed.
                if (rtbPrinLog.Lines.Length > 1000)
                {
                    rtbPrinLog.Text = "";
                }



                rtbPrinLog.AppendText("\n");
                // Code 4 starts each cycle, so a separator line visually groups one cycle's
                // messages.
                if (progress == 4)
                {
                    rtbPrinLog.AppendText("--------------------------------------------------------------------------------------------------------\n");
                }
                rtbPrinLog.AppendText($"{message}\n");
                rtbPrinLog.ScrollToCaret();


            }
        }
        /// <summary>
        /// Worker loop. It loads the mail key and recipients once, then runs a cycle each time the
        /// clock's second is 0. Each cycle gets a token (logging only), samples resources, mails an
        /// alert above 90%, probes the API and mails on failure, then sleeps. Cancellation is
        /// checked only at the top of a cycle.
        /// </summary>
        public void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            _backgroundWorker.ReportProgress(0);
            _cancellationTokenSource = new CancellationTokenSource(); // Crear un nuevo CancellationTokenSource
            var token = _cancellationTokenSource.Token;

            // This local connection string is used for every database read in this run. The extra
            // timeout and certificate settings are appended to whatever the generator returns.
            string stringConnectionMaestros = generator.GenerarStringConnection(Config.ConfiguracionGlobal.instancia,
            Config.ConfiguracionGlobal.bd, Config.ConfiguracionGlobal.usuario, Config.ConfiguracionGlobal.contraseña) + ";Connect Timeout=400;" +
            "TrustServerCertificate=true";

            // Aliases the static list before it is filled, so the log lines that print correos
            // show the recipients loaded on the next line.
            correos = cemails;
            // The key is read once per run. A mail key changed in the database takes effect only
            // after a restart.
            var key = KeySendiblue(stringConnectionMaestros);
            obtenerCorreos(stringConnectionMaestros);

            while (true)
            {
                // Cycle work runs only when the current second is 0. At any other second the loop
                // goes straight round again.
                if (DateTime.Now.Second == 0)
                {
                    // Two stop paths: the token cancelled by the click handler, and
                    // CancellationPending from CancelAsync. Both log code 3 and reset the button
                    // text through Invoke because this code is off the UI thread.
                    if (token.IsCancellationRequested)
                    {
                        // El trabajo ha sido cancelado
                        e.Cancel = true;
                        _backgroundWorker.ReportProgress(3);
                        this.Invoke(new Action(() =>
                        {
                            btnPrinIniciar.Text = "Iniciar";
                        }));
                        return;
                    }

                    if (_backgroundWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        _backgroundWorker.ReportProgress(3);
                        this.Invoke(new Action(() =>
                        {
                            btnPrinIniciar.Text = "Iniciar";
                        }));

                        return;
                    }



                    _backgroundWorker.ReportProgress(4);

                    // Used only to log success (7) or failure (8). CheckApiAvailability requests
                    // its own token later.
                    var authToken = GetToken();

                    if (authToken == "")
                    {
                        _backgroundWorker.ReportProgress(8);
                    }
                    else
                    {
                        _backgroundWorker.ReportProgress(7);
                    }
                    GetSystemPerformance();

                    // Either reading above 90 triggers the alert. Example: CPU 40 and RAM 92.5
                    // still sends it.
                    if (cpuUsada > 90 || ramUsada > 90)
                    {
                        _backgroundWorker.ReportProgress(5);

                        ObtenerPlantilla(stringConnectionMaestros, 1);
                        // Recipients come from the parallel name and address lists. The LOGO1
                        // parameter name is paired by index with the logo address.
                        var resultEnvioCorreo = envioCorreoMasivo(new[] { "Soporte" }, cname.ToArray(), cemails.ToArray(), new[] { "LOGO1" }, new[] { rutalogoPrixus }, key, 1);

                        if (resultEnvioCorreo)
                        {
                            _backgroundWorker.ReportProgress(6);
                            // Searched only after a successful alert mail, and each matching
                            // process costs a one-second sample.
                            List<ProcessInfo> processes = GetHighCpuUsageIISProcesses();

                            // An empty result yields the fixed text "No se pudo determinar";
                            // otherwise one line per process is appended. Example: a w3wp process
                            // with Id 1234 at 45 gives "w3wp (ID: 1234, CPU Usage: 45%) " followed
                            // by a newline.
                            string procesos = processes.Count > 0 ? String.Empty : "No se pudo determinar";
                            foreach (ProcessInfo process in processes)
                            {

                                procesos += string.Format("{0} (ID: {1}, CPU Usage: {2}%) \n", process.Name, process.Id, process.CpuUsage);
                            }

                            processInfo = procesos;
                            _backgroundWorker.ReportProgress(10);

                        }




                    }
                    var apiAvailable = CheckApiAvailability();


                    if (!apiAvailable)
                    {
                        // Case 2 selects the API-failure template before mailing. Code 2 is logged
                        // whether or not the mail was sent.
                        ObtenerPlantilla(stringConnectionMaestros, 2);
                        envioCorreoMasivo(new[] { "Soporte" }, cname.ToArray(), cemails.ToArray(), new[] { "LOGO1" }, new[] { rutalogoPrixus }, key, 2);
                        _backgroundWorker.ReportProgress(2);

                    }
                    else
                    {
                        _backgroundWorker.ReportProgress(1);


                    }

                    // Sleeps until roughly ten minutes after the cycle began. Example: if the work
                    // ends at second 12, the sleep is (600 - 12) * 1000 = 588000 ms, landing on
                    // second 0 ten minutes on. If it overshoots, the loop waits for the next
                    // second 0.
                    int tiempoDeEspera = (600 - DateTime.Now.Second) * 1000;
                    Thread.Sleep(tiempoDeEspera);
                }
            }

        }



        /// <summary>
        /// Posts the configured client and user credentials as JSON and returns the bearer_token
        /// field of the reply. A WebException, from a refused or failed request, gives an empty
        /// string.
        /// </summary>
        private static string GetToken()
        {
            string url = "https://auth.monitor.example/oauth2/v2/client_credentials/get_token";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            var clienteId = Config.ConfiguracionGlobal.clienteId;
            var clientSecret = Config.ConfiguracionGlobal.clientSecret;
            var userId = Config.ConfiguracionGlobal.userId;
            var userPassword = Config.ConfiguracionGlobal.userPassword;

            // Construir la solicitud de token
            string requestData = "{\"clientId\":\"" + clienteId + "\",\"clientSecret\":\"" + clientSecret + "\",\"userId\":\"" + userId + "\",\"userPassword\":\"" + userPassword + "\"}";
            byte[] requestDataBytes = Encoding.UTF8.GetBytes(requestData);
            // ContentLength must be the byte count of the UTF-8 encoding, not the character count,
            // so non-ASCII credentials are sized correctly.
            request.ContentLength = requestDataBytes.Length;

            try
            {
                // Enviar la solicitud de token
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(requestDataBytes, 0, requestDataBytes.Length);
                }

                // Obtener la respuesta del servidor del backend
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string responseData = reader.ReadToEnd();

                        // Obtener el token de autenticación del backend
                        JObject responseObj = JObject.Parse(responseData);
                        // Only WebException is caught. A non-JSON body or a reply without
                        // bearer_token throws out of this method.
                        string authToken = responseObj["bearer_token"].ToString();

                        return authToken;
                    }
                }
            }
            catch (WebException)
            {
                // The token server refused the credentials or could not be reached.
                return "";
            }
        }

        /// <summary>
        /// Stores the machine CPU percentage and the used-RAM percentage in the static fields read
        /// by the worker and the log handler.
        /// </summary>
        private static void GetSystemPerformance()
        {
            // Consumo de CPU
            PerformanceCounter cpuCounter = new PerformanceCounter("Processor Information", "% Processor Utility", "_Total", true);
            // Rate counters need two samples. The first NextValue returns 0, and the one-second
            // pause gives the second sample an interval to measure.
            cpuCounter.NextValue(); // Es necesario llamar NextValue() para que los valores se inicialicen correctamente
            Thread.Sleep(1000); // Espera de 1 segundo para obtener un valor preciso
            var cpu = cpuCounter.NextValue();
            cpuCounter.Dispose();


            // Consumo de RAM
            PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available MBytes");
            var availableRam = ramCounter.NextValue();
            ramCounter.Dispose();
            var totalRam = GetTotalRamInMb();
            var usedRam = totalRam - availableRam;
            // Used share = (total - available) / total * 100. Example: 16384 MB total with 4096 MB
            // available gives 12288 / 16384 * 100 = 75. If the total is 0, float division gives an
            // infinity instead of throwing.
            var usageRamPercentage = (usedRam / totalRam) * 100;

            cpuUsada = cpu;
            ramUsada = usageRamPercentage;

        }

        /// <summary>
        /// Reads TotalPhysicalMemory from the first Win32_ComputerSystem row and converts bytes to
        /// megabytes. Example: 17179869184 / 1048576 = 16384. It returns 0 when WMI returns no
        /// rows.
        /// </summary>
        private static float GetTotalRamInMb()
        {
            ObjectQuery wql = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wql))
            using (ManagementObjectCollection resultados = searcher.Get())
            {
                foreach (ManagementObject mo in resultados)
                {
                    return Convert.ToSingle(mo["TotalPhysicalMemory"]) / (1024 * 1024); // Convertir Bytes a Megabytes
                }
            }
            return 0;
        }

        /// <summary>
        /// Reloads both recipient lists from the table. For each row it stores the address and the
        /// text before its first '@' as the display name; an address with no '@' is used whole. A
        /// NULL address makes GetString throw.
        /// </summary>
        private static void obtenerCorreos(string stringConnectionMaestros)
        {
            cemails.Clear();
            cname.Clear();

            using (SqlConnection connection = new SqlConnection(stringConnectionMaestros))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand("select correo from PriEnvioCorreoVigia", connection))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var correo = reader.GetString(0);
                            cemails.Add(correo);
                            cname.Add(correo.Split('@')[0]);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns true only for an HTTP 200 reply. GetResponse throws for error statuses, and any
        /// exception, including network failures, gives false. With an empty token the request is
        /// still sent with a bare "Bearer " header.
        /// </summary>
        private static bool CheckApiAvailability()
        {
            var Token = GetToken();
            // URL de la API
            string apiUrl = "https://api10.monitor.example/servicio/disponibilidad/read";

            // Crear la solicitud HTTP
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiUrl);
            request.Method = "GET";
            request.Headers["Authorization"] = "Bearer " + Token;

            try
            {
                // Enviar la solicitud y obtener la respuesta
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Verificar el código de estado de la respuesta
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // La API está disponible y funcionando correctamente
                        return true;
                    }
                    else
                    {
                        // La API no está disponible o no responde correctamente
                        return false;
                    }
                }
            }
            catch
            {
                // Error al intentar conectarse a la API
                return false;
            }
        }

        /// <summary>
        /// Returns the key column of the last row read, or null when the table is empty.
        /// </summary>
        private static string KeySendiblue(string stringConnectionMaestros)
        {
            string KeySendiblue = null;

            using (SqlConnection connection = new SqlConnection(stringConnectionMaestros))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand("select keySendinBlue from PriParametrosEmailTrans", connection))

                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                KeySendiblue = reader.GetString(0);
                            }
                        }
                    }
                }
            }

            return KeySendiblue;
        }

        /// <summary>
        /// Loads the template id for an alert type. casoUso 1 selects the 'Recursos' subject, and
        /// any other value selects 'Api10'. When several rows match, the last one read wins. Text
        /// that is not a whole number makes Convert.ToInt32 throw.
        /// </summary>
        private static void ObtenerPlantilla(string stringConnectionMaestros, int casoUso)
        {
            using (SqlConnection connection = new SqlConnection(stringConnectionMaestros))
            {
                connection.Open();

                if (casoUso == 1)
                {

                    using (SqlCommand command = new SqlCommand("select plantilla from PriPlantillaEmailTransac where [subject] = 'Recursos' and modulo = 'Vigia'", connection))
                    {
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    plantilla = Convert.ToInt32(reader.GetString(0));
                                }
                            }
                        }
                    }
                }
                else
                {
                    using (SqlCommand command = new SqlCommand("select plantilla from PriPlantillaEmailTransac where [subject] = 'Api10' and modulo = 'Vigia'", connection))
                    {
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    plantilla = Convert.ToInt32(reader.GetString(0));
                                }
                            }
                        }
                    }
                }



            }
        }

        /// <summary>
        /// Collects processes whose name starts with "w3wp" or contains "IIS" and whose sampled CPU
        /// exceeds 30. Each candidate takes one second to sample, so three candidates add about
        /// three seconds to the cycle.
        /// </summary>
        private static List<ProcessInfo> GetHighCpuUsageIISProcesses()
        {

            List<ProcessInfo> iisProcessesWithHighCpuUsage = new List<ProcessInfo>();

            // Recorrer los procesos en ejecución
            foreach (Process process in Process.GetProcesses())
            {
                // Verificar si el proceso es de IIS y cuyo nombre contiene "w3wp"
                if (process.ProcessName.StartsWith("w3wp") || process.ProcessName.Contains("IIS"))
                {
                    // Obtener el consumo de CPU del proceso
                    double cpuUsage = GetCpuUsageForProcess(process);

                    // Verificar si el consumo de CPU es mayor a 30%
                    if (cpuUsage > 30)
                    {
                        // Crear una instancia de ProcessInfo y guardar los detalles del proceso
                        ProcessInfo processInfo = new ProcessInfo
                        {
                            Id = process.Id,
                            Name = process.ProcessName,
                            CpuUsage = cpuUsage
                        };

                        // Agregar el proceso a la lista
                        iisProcessesWithHighCpuUsage.Add(processInfo);
                    }
                }
            }

            return iisProcessesWithHighCpuUsage;
        }

        // Clase para guardar la información del proceso
        public class ProcessInfo
        {
            /// <summary>
            /// Plain holder for one entry in the high-CPU process list.
            /// </summary>
            public int Id { get; set; }
            public string Name { get; set; }
            public double CpuUsage { get; set; }
        }

        /// <summary>
        /// Samples the per-process counter twice, one second apart, and returns the second value.
        /// That value is summed over cores, so it can exceed 100 on multi-core machines. Any
        /// failure returns 0, which keeps the process out of the high-CPU list.
        /// </summary>
        private static double GetCpuUsageForProcess(Process process)
        {
            try
            {
                using (PerformanceCounter cpuCounter = new PerformanceCounter("Process", "% Processor Time", process.ProcessName, true))
                {
                    cpuCounter.NextValue();
                    Thread.Sleep(1000);
                    return cpuCounter.NextValue();
                }
            }
            catch
            {
                // Si no se puede obtener el consumo de CPU para el proceso, retornar 0
                return 0;
            }
        }



        private static bool envioCorreoMasivo(string[] ptonames, string[] pccnames, string[] pccmail, string[] nombreParametros, string[] parametros, string key, int tipoEmail)
        {
            // Every alert carries this fixed blind-copy address in addition to the recipients
            // passed in.
            string[] bccmail = { "soporte@monitor.example" };

            // Single empty entries stand for "no attachment" in the arrays the mail service
            // expects.
            string[] adjuntos = { "" };
            string[] adjuntosNombre = { "" };

            var servicioCorreo = new correosMasivos();
            // Passes the current static template id as text, so ObtenerPlantilla must run before
            // this call for the right template to be used. tipoEmail is 1 for resource alerts and
            // 2 for API failures in the calls above.
            var retorno = servicioCorreo.EnviarCorreosSendinBlueMasivo(ptonames, bccmail, pccnames, pccmail, adjuntos, adjuntosNombre, nombreParametros, parametros, "", tipoEmail, key, plantilla.ToString());
            if (retorno)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
