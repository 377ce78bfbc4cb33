/*
 * Drives real Vigia windows end to end and checks their log text and the emails they record. One
 * hidden host form owns a background STA thread running a message loop, and every control read or
 * click is marshalled onto it through Invoke. Tests click buttons, then poll the log box until a
 * given line appears, because a round only begins at the next second zero. The API 10 state is
 * switched by the api10.down file in stubs/run, and sent emails are read from correos.jsonl there.
 * Each test counts the emails first so it only checks the new ones. Tests run one at a time
 * because they share the UI thread, those files and static configuration.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VigiaApi.Tests
{
    /// <summary>
    /// Runs against the stand-ins that stubs/setup.sh starts. Each window is made by Program as
    /// at start, on one UI thread that runs the message loop; a round waits for second zero.
    /// </summary>
    public class VigiaTests
    {
        /// <summary>
        /// A static initializer runs once, before first use, so every test and every Vigia window
        /// shares this single UI thread.
        /// </summary>
        private static readonly Form ui = IniciarHiloUi();
        private static readonly string run = Path.Combine(Raiz(), "stubs", "run");

        [Fact]
        public void VentanaAbreConIconoPestanaBotonesYLog()
        {
            Vigia vigia = AbrirVigia();
            EnUi(() =>
            {
                Assert.Equal("VIGIA APIS", vigia.Text);
                Assert.NotNull(vigia.Icon);
                Assert.Equal("Principal", ((TabControl)Control(vigia, "tcPrincipal")).TabPages[0].Text);
                Assert.Equal("Iniciar", Control(vigia, "btnPrinIniciar").Text);
                Assert.Equal("Modo Monitor", Control(vigia, "btnPrinModoMonitor").Text);
                Assert.True(Control(vigia, "rtbPrinLog").Visible);
            });
        }

        [Fact]
        public void ModoMonitorYModoNormal()
        {
            Vigia vigia = AbrirVigia();
            EnUi(() =>
            {
                ((Button)Control(vigia, "btnPrinModoMonitor")).PerformClick();
                // Monitor mode shrinks panel13 from 400 to 90 while the form keeps its 1000x700
                // size.
                Assert.Equal(90, Control(vigia, "panel13").Height);
                Assert.Equal("Modo Normal", Control(vigia, "btnPrinModoMonitor").Text);
                Assert.Equal(new Size(1000, 700), vigia.Size);

                ((Button)Control(vigia, "btnPrinModoMonitor")).PerformClick();
                Assert.Equal(400, Control(vigia, "panel13").Height);
                Assert.Equal("Modo Monitor", Control(vigia, "btnPrinModoMonitor").Text);
                Assert.Equal(new Size(1000, 700), vigia.Size);
            });
        }

        [Fact]
        public void RondaConApi10Arriba()
        {
            // With no marker file present, API 10 answers normally.
            File.Delete(Path.Combine(run, "api10.down"));
            int correosAntes = Correos().Length;
            Vigia vigia = AbrirVigia();
            Clic(vigia, "btnPrinIniciar");

            string log = EsperarLog(vigia, "Consulta exitosa a la API 'API 10'");

            // Each expected line becomes its index in the log, and -1 means the line is missing.
            int[] orden = new[] { "Inicio de la consulta a la API.", "Iniciando obtención del token.", "Token obtenido con exito.",
                "Alerta de alto uso de recursos.", "Aviso de recursos enviados con éxito a:  operaciones@monitor.example, sistemas@monitor.example.",
                "Correos el proceso que mas consume recursos es: No se pudo determinar.", "Consulta exitosa a la API 'API 10'. Funcionamiento correcto." }
                .Select(linea => log.IndexOf(linea)).ToArray();
            Assert.DoesNotContain(-1, orden);
            // The indexes equal their sorted copy only if the lines appeared in the order listed.
            Assert.Equal(orden.OrderBy(i => i), orden);
            JObject correo = Assert.Single(Correos().Skip(correosAntes));
            Assert.Equal(7, (int)correo["templateId"]);
        }

        [Fact]
        public void RondaConApi10AbajoEnviaCorreoApi10()
        {
            // The marker file makes API 10 fail. The finally block removes it so later tests see
            // API 10 up again.
            File.WriteAllText(Path.Combine(run, "api10.down"), "");
            try
            {
                int correosAntes = Correos().Length;
                Vigia vigia = AbrirVigia();
                Clic(vigia, "btnPrinIniciar");

                string log = EsperarLog(vigia, "Fallo en la consulta a la API 'API 10'");

                Assert.Contains("Fallo en la consulta a la API 'API 10'. Se están enviando correos de aviso a: operaciones@monitor.example, sistemas@monitor.example.", log);
                // Other new emails may exist, but exactly one must use template 8.
                JObject correo = Correos().Skip(correosAntes).Single(c => (int)c["templateId"] == 8);
                Assert.Equal("Soporte", (string)correo["to"][0]["email"]);
                Assert.Equal(new[] { "operaciones@monitor.example", "sistemas@monitor.example" }, correo["cc"].Select(c => (string)c["email"]));
                Assert.Equal(new[] { "operaciones", "sistemas" }, correo["cc"].Select(c => (string)c["name"]));
                Assert.Equal("soporte@monitor.example", (string)correo["bcc"][0]["email"]);
                Assert.Equal("https://assets.monitor.example/email/logo.png", (string)correo["params"]["LOGO1"]);
            }
            finally
            {
                File.Delete(Path.Combine(run, "api10.down"));
            }
        }

        [Fact]
        public void RondaConTokenRechazadoSigueYEnviaCorreoApi10()
        {
            int correosAntes = Correos().Length;
            Vigia vigia = AbrirVigia();
            // This static setting affects every later window in the process, so the token request
            // in this round is rejected.
            Models.Config.ConfiguracionGlobal.clientSecret = "SECRETO_RECHAZADO";
            Clic(vigia, "btnPrinIniciar");

            string log = EsperarLog(vigia, "Fallo en la consulta a la API 'API 10'");

            Assert.Contains("Error al obtener el token.", log);
            // Despite the token error, the round still reaches the API check and sends one
            // template 8 email.
            Assert.Single(Correos().Skip(correosAntes), c => (int)c["templateId"] == 8);
        }

        [Fact]
        public void DetenerParaEnElSegundoCeroEIgnoraClicsMientrasDetiene()
        {
            // Far enough from second zero that no round starts before Detener is clicked.
            while (DateTime.Now.Second < 2 || DateTime.Now.Second > 50) Thread.Sleep(200);
            Vigia vigia = AbrirVigia();
            Clic(vigia, "btnPrinIniciar");
            // The first click switches the label at once, before any round runs.
            Assert.Equal("Detener", EnUi(() => Control(vigia, "btnPrinIniciar").Text));
            // The worker makes the token source that Detener cancels only once it has started.
            EsperarLog(vigia, "Inicio de la consulta a la API.");
            Clic(vigia, "btnPrinIniciar");
            Assert.Equal("Deteniendo", EnUi(() => Control(vigia, "btnPrinIniciar").Text));
            // A third click while stopping must leave the state unchanged.
            Clic(vigia, "btnPrinIniciar");
            Assert.Equal("Deteniendo", EnUi(() => Control(vigia, "btnPrinIniciar").Text));

            string log = EsperarLog(vigia, "Proceso interrumpido por el usuario.");

            // Cancellation lands while waiting for second zero, so the token step is never
            // reached.
            Assert.DoesNotContain("Iniciando obtención del token.", log);
            Esperar(() => EnUi(() => Control(vigia, "btnPrinIniciar").Text) == "Iniciar");
        }

        [Fact]
        public void UpsertEstadoVigiaInicialInsertaYActualiza()
        {
            Vigia vigia = AbrirVigia();
            // Masking keeps the low 20 bits, so the value falls in 0 to 1048575. Both calls use
            // that instance, so the first inserts and the second updates it.
            int instancia = Environment.TickCount & 0xFFFFF;

            Assert.True(vigia.UpsertEstadoVigiaInicial(1, instancia));
            Assert.True(vigia.UpsertEstadoVigiaInicial(2, instancia));
        }

        [Fact]
        public void UpdateEstadoVigiaSoloConFilaDeLaInstancia()
        {
            Vigia vigia = AbrirVigia();
            // Adding 0x100000 moves the value to 1048576 to 2097151, so it never matches an
            // instance made by the upsert test.
            int instancia = (Environment.TickCount & 0xFFFFF) + 0x100000;

            // No row exists yet for this instance, so the update reports false.
            Assert.False(vigia.UpdateEstadoVigia(1, instancia));
            vigia.UpsertEstadoVigiaInicial(1, instancia);
            Assert.True(vigia.UpdateEstadoVigia(0, instancia));
        }

        [Fact]
        public void CorreoRechazadoPorLaClaveDevuelveFalse()
        {
            var correos = new correosMasivos();

            // A rejected key must make the send return false rather than throw.
            Assert.False(correos.EnviarCorreosSendinBlueMasivo(new[] { "Soporte" }, new[] { "soporte@monitor.example" }, new string[0], new string[0],
                new[] { "" }, new[] { "" }, new[] { "LOGO1" }, new[] { "logo.png" }, "", 1, "CLAVE_RECHAZADA", "7"));
        }

        private static Form IniciarHiloUi()
        {
            Form anfitrion = null;
            var listo = new ManualResetEventSlim();
            var hilo = new Thread(() =>
            {
                anfitrion = new Form();
                // Reading Handle creates the window on this thread, and Invoke needs that handle.
                // It must happen before listo is set.
                IntPtr handle = anfitrion.Handle;
                listo.Set();
                // With no main form, the loop runs until the process ends. IsBackground lets the
                // test run exit anyway.
                Application.Run();
            })
            { IsBackground = true };
            // WinForms needs an STA thread, and the apartment can only be set before Start.
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            listo.Wait();
            return anfitrion;
        }

        /// <summary>
        /// Invoke returns object, so the result is cast back to T.
        /// </summary>
        private static T EnUi<T>(Func<T> accion) => (T)ui.Invoke(accion);

        private static void EnUi(Action accion) => ui.Invoke(accion);

        private static Vigia AbrirVigia() => EnUi(() =>
        {
            // Creating and showing the window inside Invoke makes the UI thread own the form and
            // its controls.
            Vigia vigia = Program.CrearVigia();
            vigia.Show();
            return vigia;
        });

        /// <summary>
        /// The search includes nested controls. Single throws if the name is absent or repeated.
        /// </summary>
        private static Control Control(Form form, string nombre) => form.Controls.Find(nombre, true).Single();

        private static void Clic(Form form, string boton) => EnUi(() => ((Button)Control(form, boton)).PerformClick());

        private static string EsperarLog(Form form, string texto)
        {
            string log = null;
            // Each poll stores the text it read, so the caller gets the exact log that contained
            // the line.
            Esperar(() => (log = EnUi(() => Control(form, "rtbPrinLog").Text)).Contains(texto));
            return log;
        }

        // A round starts at the next second zero and takes a few seconds.
        private static void Esperar(Func<bool> condicion)
        {
            // 75 seconds covers up to 60 seconds waiting for second zero plus the few seconds a
            // round takes.
            DateTime limite = DateTime.Now.AddSeconds(75);
            while (!condicion())
            {
                // The limit is checked only after the condition fails, so a late success still
                // passes.
                Assert.True(DateTime.Now < limite, "Tiempo de espera agotado");
                Thread.Sleep(250);
            }
        }

        private static JObject[] Correos()
        {
            string archivo = Path.Combine(run, "correos.jsonl");
            // A missing file counts as no emails. Each line is parsed as its own JSON object.
            return File.Exists(archivo) ? File.ReadAllLines(archivo).Select(JObject.Parse).ToArray() : new JObject[0];
        }

        private static string Raiz()
        {
            // The loop climbs parent folders from the test binaries until one contains stubs.
            // TrimEnd drops the trailing slash, otherwise GetDirectoryName would return the same
            // folder.
            string carpeta = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(carpeta, "stubs"))) carpeta = Path.GetDirectoryName(carpeta.TrimEnd('/'));
            return carpeta;
        }
    }
}
