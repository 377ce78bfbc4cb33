namespace VigiaApi.Models
{
    /// <summary>
    /// Connection data for the watchdog's own database and the token server's credentials. Program
    /// fills ConfiguracionGlobal from appsettings.json at start.
    /// </summary>
    public class Config
    {
        public static Config ConfiguracionGlobal { get; set; }

        public string instancia { get; set; }
        public string bd { get; set; }
        public string usuario { get; set; }
        public string contraseña { get; set; }
        public string clienteId { get; set; }
        public string clientSecret { get; set; }
        public string userId { get; set; }
        public string userPassword { get; set; }
    }
}
