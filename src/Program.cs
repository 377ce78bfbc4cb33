/*
 * Starts the Windows Forms application. It loads appsettings.json from the program's folder,
 * copies the ConfiguracionGlobal section into the static Config.ConfiguracionGlobal, and runs a
 * Vigia window built from that configuration and a StringConnectionGenerator.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Windows.Forms;
using VigiaApi.Models;

namespace VigiaApi
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CrearVigia());
        }

        /// <summary>
        /// Reads appsettings.json beside the program, fills Config.ConfiguracionGlobal and
        /// creates the main window.
        /// </summary>
        public static Vigia CrearVigia()
        {
            // AddJsonFile is not marked optional, so a missing appsettings.json throws before any
            // window opens. A missing key only leaves its field null.
            IConfiguration configuration = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();

            Config.ConfiguracionGlobal = new Config
            {
                instancia = configuration["ConfiguracionGlobal:instancia"],
                bd = configuration["ConfiguracionGlobal:bd"],
                usuario = configuration["ConfiguracionGlobal:usuario"],
                contraseña = configuration["ConfiguracionGlobal:contraseña"],
                clienteId = configuration["ConfiguracionGlobal:clienteId"],
                clientSecret = configuration["ConfiguracionGlobal:clientSecret"],
                userId = configuration["ConfiguracionGlobal:userId"],
                userPassword = configuration["ConfiguracionGlobal:userPassword"]
            };

            // Vigia also receives the whole IConfiguration, so it can read keys beyond the eight
            // copied above.
            return new Vigia(configuration, new StringConnectionGenerator());
        }
    }
}
