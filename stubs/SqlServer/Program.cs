// Stand-in for SQL Server db.monitor.example,57209: a TDS 7.4 front on 127.0.0.1:57209 that hands
// each SQL batch and each stored-procedure call to MariaDB, on the database the client names and
// with the user and password it logs in with. Only what the watchdog sends is handled: PRELOGIN
// (no TLS), LOGIN7, SQL batches, and RPC by procedure name with INT and NVARCHAR parameters.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

var listener = new TcpListener(IPAddress.Loopback, 57209);
listener.Start();
Console.WriteLine("TDS en 127.0.0.1:57209, hacia MariaDB");
while (true)
{
    var cliente = listener.AcceptTcpClient();
    new Thread(() => new Sesion(cliente.GetStream()).Atender()) { IsBackground = true }.Start();
}

class Sesion
{
    // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const int TamanoPaquete = 4096;

    readonly NetworkStream red;
    MySqlConnection db;

    public Sesion(NetworkStream red) { this.red = red; }

    public void Atender()
    {
        try
        {
            byte[] datos;
            int tipo;
            while ((tipo = LeerMensaje(out datos)) >= 0)
            {
                var r = new BinaryWriter(new MemoryStream());
                try
                {
                    switch (tipo)
                    {
                        case 0x12: Prelogin(r); break;
                        case 0x10: Login(datos, r); break;
                        case 0x01: Lote(datos, r); break;
                        case 0x03: Rpc(datos, r); break;
                        // Attention only gets an acknowledgement. Each request finishes before the
                        // next message is read, so nothing is cancelled, unlike SQL Server.
                        case 0x06: Done(r, 0xFD, 0x20, 0, 0); break;
                        default: throw new NotSupportedException($"Paquete TDS 0x{tipo:X2}");
                    }
                }
                catch (Exception e) when (e is MySqlException || e is NotSupportedException)
                {
                    r = new BinaryWriter(new MemoryStream());
                    // Error numbers are 50000 plus the MariaDB error number, not SQL Server's own
                    // numbers, so SqlException.Number shows different values.
                    Error(r, e is MySqlException m ? 50000 + m.Number : 50000, e.Message);
                    Done(r, (byte)(tipo == 0x03 ? 0xFE : 0xFD), 0x02, 0, 0);
                }
                Enviar(((MemoryStream)r.BaseStream).ToArray());
            }
        }
        catch (IOException) { }
        finally
        {
            db?.Dispose();
            red.Dispose();
        }
    }

    // A message is one or more packets; the last one has the EOM bit (0x01) in its status.
    int LeerMensaje(out byte[] datos)
    {
        var mensaje = new MemoryStream();
        int tipo;
        byte estado;
        do
        {
            var cabecera = new byte[8];
            if (!LeerExacto(cabecera)) { datos = null; return -1; }
            tipo = cabecera[0];
            estado = cabecera[1];
            var cuerpo = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
            if (!LeerExacto(cuerpo)) { datos = null; return -1; }
            mensaje.Write(cuerpo);
        } while ((estado & 0x01) == 0);
        datos = mensaje.ToArray();
        return tipo;
    }

    bool LeerExacto(byte[] b)
    {
        for (int leido = 0, n; leido < b.Length; leido += n)
            if ((n = red.Read(b, leido, b.Length - leido)) == 0) return false;
        return true;
    }

    void Enviar(byte[] datos)
    {
        byte id = 1;
        for (int pos = 0; ; pos += TamanoPaquete - 8)
        {
            int n = Math.Min(TamanoPaquete - 8, datos.Length - pos);
            bool ultimo = pos + n >= datos.Length;
            red.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            red.Write(datos, pos, n);
            if (ultimo) return;
        }
    }

    static void Prelogin(BinaryWriter r)
    {
        // VERSION at offset 11 (6 bytes), ENCRYPTION at 17 (1 byte): ENCRYPT_NOT_SUP.
        r.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
    }

    void Login(byte[] d, BinaryWriter r)
    {
        string Campo(int pos) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, pos), BitConverter.ToUInt16(d, pos + 2) * 2);
        string usuario = Campo(40), bd = Campo(68);
        // LOGIN7 password: each byte had its nibbles swapped and was then XORed with 0xA5.
        var clave = new byte[BitConverter.ToUInt16(d, 46) * 2];
        for (int i = 0; i < clave.Length; i++)
        {
            int b = d[BitConverter.ToUInt16(d, 44) + i] ^ 0xA5;
            clave[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }
        try
        {
            db = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = "/run/mysqld/mysqld.sock",
                ConnectionProtocol = MySqlConnectionProtocol.UnixSocket,
                UserID = usuario,
                Password = Encoding.Unicode.GetString(clave),
                Database = bd,
                AllowUserVariables = true
            }.ConnectionString);
            db.Open();
            new MySqlCommand("SET sql_mode='MSSQL'", db).ExecuteNonQuery();
        }
        catch (MySqlException)
        {
            db = null;
            Error(r, 18456, $"Login failed for user '{usuario}'.", 14);
            Done(r, 0xFD, 0x02, 0, 0);
            return;
        }
        Token(r, 0xE3, t => { t.Write((byte)1); BVarChar(t, bd); BVarChar(t, ""); });
        Token(r, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
        // The packet size is fixed at 4096 whatever LOGIN7 asks for, whereas SQL Server uses the
        // size the client requests.
        Token(r, 0xE3, t => { t.Write((byte)4); BVarChar(t, TamanoPaquete.ToString()); BVarChar(t, TamanoPaquete.ToString()); });
        Token(r, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 0x04 }); BVarChar(t, "Maestros MariaDB"); t.Write(new byte[] { 16, 0, 0, 0 }); });
        Done(r, 0xFD, 0, 0, 0);
    }

    void Lote(byte[] d, BinaryWriter r)
    {
        int inicio = BitConverter.ToInt32(d, 0); // ALL_HEADERS
        using var cmd = new MySqlCommand(Encoding.Unicode.GetString(d, inicio, d.Length - inicio), db);
        using var lector = cmd.ExecuteReader();
        EscribirResultados(lector, r, 0xFD);
        Done(r, 0xFD, (ushort)(lector.RecordsAffected >= 0 ? 0x10 : 0), 0xC1, Math.Max(lector.RecordsAffected, 0));
    }

    void Rpc(byte[] d, BinaryWriter r)
    {
        int pos = BitConverter.ToInt32(d, 0); // ALL_HEADERS
        int largo = BitConverter.ToUInt16(d, pos);
        // Calls by ProcID, which SqlClient uses for sp_executesql with parameterized text
        // commands, fail in this stub. SQL Server accepts them.
        if (largo == 0xFFFF) throw new NotSupportedException("RPC por ProcID");
        string procedimiento = Encoding.Unicode.GetString(d, pos + 2, largo * 2);
        pos += 2 + largo * 2 + 2; // name, OptionFlags

        using var cmd = new MySqlCommand("", db);
        var argumentos = new List<string>();
        var salidas = new List<(int orden, string nombre, byte[] tipo)>();
        for (int i = 0; pos < d.Length; i++)
        {
            string nombre = Encoding.Unicode.GetString(d, pos + 1, d[pos] * 2);
            pos += 1 + d[pos] * 2;
            bool salida = (d[pos++] & 0x01) != 0;
            int inicioTipo = pos;
            object valor;
            byte[] tipo; // TYPE_INFO as sent, written back in RETURNVALUE
            switch (d[pos])
            {
                case 0x26: // INTN
                    pos += 2;
                    tipo = d[inicioTipo..pos];
                    int n = d[pos++];
                    valor = n == 0 ? null : n switch { 1 => d[pos], 2 => BitConverter.ToInt16(d, pos), 4 => BitConverter.ToInt32(d, pos), _ => (object)BitConverter.ToInt64(d, pos) };
                    pos += n;
                    break;
                case 0xE7: // NVARCHAR
                    pos += 1 + 2 + 5;
                    tipo = d[inicioTipo..pos];
                    int bytes = BitConverter.ToUInt16(d, pos);
                    valor = bytes == 0xFFFF ? null : Encoding.Unicode.GetString(d, pos + 2, bytes);
                    pos += 2 + (bytes == 0xFFFF ? 0 : bytes);
                    break;
                default:
                    // Only INTN and NVARCHAR parameters are read. Types such as bit or datetime
                    // are refused, where SQL Server accepts them.
                    throw new NotSupportedException($"Tipo TDS 0x{d[pos]:X2} en {nombre}");
            }
            cmd.Parameters.AddWithValue("@p" + i, valor ?? DBNull.Value);
            if (salida)
            {
                // OUT parameters go through session variables, set first to the value sent.
                cmd.CommandText += $"SET @_s{i} = @p{i}; ";
                argumentos.Add("@_s" + i);
                salidas.Add((i, nombre, tipo));
            }
            else
            {
                argumentos.Add("@p" + i);
            }
        }
        cmd.CommandText += $"CALL {procedimiento}({string.Join(", ", argumentos)})";
        using (var lector = cmd.ExecuteReader())
            EscribirResultados(lector, r, 0xFF);

        r.Write((byte)0x79); // RETURNSTATUS
        // The return status is always 0, unlike SQL Server, which sends the procedure's RETURN
        // value.
        r.Write(0);
        if (salidas.Count > 0)
        {
            using var leerSalidas = new MySqlCommand("SELECT " + string.Join(", ", salidas.Select(s => "@_s" + s.orden)), db);
            using var lector = leerSalidas.ExecuteReader();
            lector.Read();
            for (int k = 0; k < salidas.Count; k++)
            {
                var s = salidas[k];
                object valor = lector.IsDBNull(k) ? null : lector.GetValue(k);
                r.Write((byte)0xAC); // RETURNVALUE
                r.Write((ushort)s.orden);
                BVarChar(r, s.nombre);
                r.Write((byte)0x01);
                r.Write(0);
                r.Write((ushort)0);
                r.Write(s.tipo);
                if (s.tipo[0] == 0x26)
                {
                    r.Write((byte)(valor == null ? 0 : s.tipo[1]));
                    if (valor != null) r.Write(BitConverter.GetBytes(Convert.ToInt64(valor)), 0, s.tipo[1]);
                }
                else
                {
                    Texto(r, valor);
                }
            }
        }
        Done(r, 0xFE, 0, 0xE0, 0);
    }

    // Each result set goes back as NVARCHAR columns, its rows, and a DONE (or DONEINPROC) with the count.
    static void EscribirResultados(MySqlDataReader lector, BinaryWriter r, byte done)
    {
        do
        {
            if (lector.FieldCount == 0) continue;
            r.Write((byte)0x81); // COLMETADATA
            r.Write((ushort)lector.FieldCount);
            for (int c = 0; c < lector.FieldCount; c++)
            {
                r.Write(0);
                r.Write((ushort)0x0001);
                // Every column goes out as NVARCHAR(4000) holding invariant-culture text, so a
                // DataTable filled from this stub has string columns where SQL Server would give
                // int, datetime and other types.
                r.Write((byte)0xE7);
                r.Write((ushort)8000);
                r.Write(Collation);
                BVarChar(r, lector.GetName(c));
            }
            long filas = 0;
            while (lector.Read())
            {
                r.Write((byte)0xD1); // ROW
                for (int c = 0; c < lector.FieldCount; c++)
                    Texto(r, lector.IsDBNull(c) ? null : lector.GetValue(c));
                filas++;
            }
            Done(r, done, 0x11, 0xC1, filas);
        } while (lector.NextResult());
    }

    static void Texto(BinaryWriter r, object valor)
    {
        if (valor == null) { r.Write((ushort)0xFFFF); return; }
        string texto = valor is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(valor, CultureInfo.InvariantCulture);
        byte[] bytes = Encoding.Unicode.GetBytes(texto);
        r.Write((ushort)bytes.Length);
        r.Write(bytes);
    }

    static void Error(BinaryWriter r, int numero, string mensaje, byte clase = 16)
    {
        Token(r, 0xAA, t =>
        {
            t.Write(numero);
            t.Write((byte)1);
            t.Write(clase);
            t.Write((ushort)mensaje.Length);
            t.Write(Encoding.Unicode.GetBytes(mensaje));
            // The server name is fixed and the line number is always 1, whereas SQL Server reports
            // its own name and the failing line.
            BVarChar(t, "db.monitor.example");
            BVarChar(t, "");
            t.Write(1);
        });
    }

    static void Done(BinaryWriter r, byte token, ushort estado, ushort comando, long filas)
    {
        r.Write(token);
        r.Write(estado);
        r.Write(comando);
        r.Write(filas);
    }

    // A token with a two-byte length before its body.
    static void Token(BinaryWriter r, byte token, Action<BinaryWriter> cuerpo)
    {
        var buffer = new MemoryStream();
        cuerpo(new BinaryWriter(buffer));
        r.Write(token);
        r.Write((ushort)buffer.Length);
        r.Write(buffer.ToArray());
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }
}
