/*
 * Builds a SQL Server connection string that uses SQL authentication from an instance, database,
 * user and password. The builder quotes values where needed, so a password containing ';' or '='
 * stays a single value.
 */
using System.Data.SqlClient;

namespace VigiaApi
{
    public class StringConnectionGenerator
    {
        public string GenerarStringConnection(string instancia, string bd, string usuario, string contraseña)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = instancia,
                InitialCatalog = bd,
                UserID = usuario,
                Password = contraseña
            };
            return builder.ConnectionString;
        }
    }
}
