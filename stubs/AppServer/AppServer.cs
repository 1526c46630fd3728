// Stand-in for the application server, a host program that is not rebuilt here. It serves the
// contract IKNmInyreWCF over net.tcp on this machine so that KNmInyre can run against it, keeping
// its data in one in-memory SQLite database shared by all sessions for the life of the process.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using KNmInyreBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
        IncludeExceptionDetailInFaults = true)]
    public class KNmInyreWCF : IKNmInyreWCF
    {
        static readonly SqliteConnection db = Open();
        string user = "";
        string company = "";

        static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        public static ServiceHost Host(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmInyreWCF));
            host.AddServiceEndpoint(typeof(IKNmInyreWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmInyreWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Host(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        // Runs sql with values as its positional (?) parameters; read gets the open reader.
        static T Run<T>(string sql, IEnumerable<object> values, Func<SqliteCommand, T> read)
        {
            lock (db)
            {
                try
                {
                    using (SqliteCommand command = new SqliteCommand(sql, db))
                    {
                        if (values != null)
                            foreach (object value in values)
                                command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                        return read(command);
                    }
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        static List<object[]> Rows(SqliteCommand command, int count)
        {
            List<object[]> rows = new List<object[]>();
            using (IDataReader reader = command.ExecuteReader())
                while ((count <= 0 || rows.Count < count) && reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    for (int i = 0; i < row.Length; i++)
                        if (row[i] is DBNull)
                            row[i] = null;
                    rows.Add(row);
                }
            return rows;
        }

        // Rows as one string: a line per row, fields separated by tabs.
        static string Lines(List<object[]> rows)
        {
            List<string> lines = new List<string>();
            foreach (object[] row in rows)
                lines.Add(string.Join("\t", Array.ConvertAll(row, v => Convert.ToString(v, CultureInfo.InvariantCulture))));
            return string.Join("\n", lines);
        }

        static string Table(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        static string[] Columns(string provider)
        {
            return Run("SELECT * FROM " + Table(provider) + " LIMIT 0", null, command =>
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    string[] names = new string[reader.FieldCount];
                    for (int i = 0; i < names.Length; i++)
                        names[i] = reader.GetName(i);
                    return names;
                }
            });
        }

        static object[] Tail(object[] data)
        {
            object[] rest = new object[Math.Max(0, data.Length - 1)];
            Array.Copy(data, 1, rest, 0, rest.Length);
            return rest;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = new object[0];
            pStError = name == "" ? "Falta el usuario" : password == "" ? "Falta la clave" : "";
            if (pStError != "")
                return 1;
            user = name;
            pDataOUT = new object[] { user };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            List<object> data = new List<object> { user, company };
            data.AddRange(pDataIN);
            pDataOUT = data.ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("CREATE TABLE IF NOT EXISTS SALIDAS (PROGRAMA TEXT, USUARIO TEXT, FECHA TEXT); " +
                "INSERT INTO SALIDAS VALUES (?, ?, ?)",
                new object[] { pStCodProg, user, DateTime.Now.ToString("s") }, command => command.ExecuteNonQuery());
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, program => (object)(program + ".exe " + pStParams));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                // Each row goes in as object, so the array is an object[] and not an object[][],
                // which Mono's WCF fails to send.
                pDataOUT = Run(Convert.ToString(pDataIN[0]), Tail(pDataIN), command => Rows(command, 0)).ConvertAll(row => (object)row).ToArray();
                pStError = "";
                return 0;
            }
            catch (FaultException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            List<object[]> rows = Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, command => Rows(command, 0));
            return string.Join(",", rows.ConvertAll(row => (string)row[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Table(ProviderName) : CommandText;
            object[] values = Params != null && !(Params.Length == 1 && "".Equals(Params[0])) ? Params : null;
            List<object[]> rows = Run(sql, values, command => Rows(command, Count));
            RecsOut = rows.Count;
            return Lines(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<string> errors = new List<string>();
            foreach (string line in Convert.ToString(Delta).Split('\n'))
            {
                if (line.Trim() == "")
                    continue;
                string[] fields = line.TrimEnd('\r').Split('\t');
                string marks = string.Join(", ", Array.ConvertAll(fields, field => "?"));
                try
                {
                    Run("INSERT INTO " + Table(ProviderName) + " VALUES (" + marks + ")", fields, command => command.ExecuteNonQuery());
                }
                catch (FaultException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            List<object[]> rows = Run(Convert.ToString(Data[0]), Tail(Data), command => Rows(command, 1));
            return rows.Count > 0 && rows[0].Length > 0 ? rows[0][0] : null;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columns(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string sql = "SELECT * FROM " + Table(ProviderName) + " WHERE " + Table(Columns(ProviderName)[0]) + " = ?";
            return Lines(Run(sql, new object[] { Row }, command => Rows(command, 1)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] values = Params as object[] ?? (Params == null ? null : new object[] { Params });
            Params = Run(CommandText, values, command => command.ExecuteNonQuery());
        }
    }
}
