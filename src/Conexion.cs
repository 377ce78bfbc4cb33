using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace VigiaApi
{
    public class Conexion
    {
        /// <summary>
        /// Runs the command on the given server and returns its rows. Output parameters carry
        /// their values back to the caller's SqlParameter objects.
        /// </summary>
        public DataTable ObtenerDataTable(string comando, string contraseña, string instancia, string bd, string usuario, List<SqlParameter> parametros, CommandType tipoComando)
        {
            DataTable dt = new DataTable();
            string stringConnection = new StringConnectionGenerator().GenerarStringConnection(instancia, bd, usuario, contraseña);

            using (SqlConnection connection = new SqlConnection(stringConnection))
            {
                using (SqlCommand command = new SqlCommand(comando, connection))
                {
                    command.CommandType = tipoComando;
                    command.Parameters.AddRange(parametros.ToArray());

                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dt);
                    }
                }
            }

            return dt;
        }
    }
}
