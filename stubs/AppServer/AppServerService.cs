// Stand-in for the real application server: one in-memory SQLite database, shared by all sessions
// for the life of the process, stands in for its database. A provider name is a table name, and a
// set of rows travels as one text (a row set): a line of column names, then a line per row, fields
// separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KNmRparaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmRparaWCF
    {
        private static readonly SqliteConnection database = OpenDatabase();
        /// <summary>
        /// One instance per session keeps the session's user and company.
        /// </summary>
        private string user = "";
        private string company = "";

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            new SqliteCommand("create table salidas (programa, usuario)", connection).ExecuteNonQuery();
            return connection;
        }

        private void Log(string operation, params object[] input)
        {
            Console.WriteLine("{0} {1} {2}", operation, user, string.Join(" ", input.Select(value => value is object[] ? "{" + string.Join(", ", (object[])value) + "}" : Convert.ToString(value))));
        }

        /// <summary>
        /// Binds values, in order, to the ? parameters of sql; values beyond them are left out.
        /// </summary>
        private static SqliteCommand Command(string sql, object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, database);
            int count = Math.Min(sql.Count(c => c == '?'), values == null ? 0 : values.Length);
            for (int i = 0; i < count; i++)
            {
                command.Parameters.Add(new SqliteParameter { Value = values[i] });
            }
            return command;
        }

        private static int Execute(string sql, params object[] values)
        {
            lock (database)
            {
                return Command(sql, values).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The row set's lines, at most count rows (all when count is negative), or the rows
        /// affected for a statement without columns.
        /// </summary>
        private static object[] Query(string sql, object[] values, int count)
        {
            lock (database)
            {
                using (SqliteDataReader reader = Command(sql, values).ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        return new object[] { reader.RecordsAffected };
                    }
                    List<object> lines = new List<object>();
                    lines.Add(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
                    while ((count < 0 || lines.Count <= count) && reader.Read())
                    {
                        lines.Add(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                    }
                    return lines.ToArray();
                }
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN[0]);
            pDataOUT = new object[0];
            pStError = Convert.ToString(pDataIN[0]) == "" ? "Falta el usuario" : Convert.ToString(pDataIN[1]) == "" ? "Falta la clave" : "";
            if (pStError != "")
            {
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user, DateTime.Now };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            Execute("insert into salidas (programa, usuario) values (?, ?)", pStCodProg, user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(Path.Combine(Environment.CurrentDirectory, program + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            try
            {
                pDataOUT = Query(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join("\t", Query("select name from sqlite_master where type = 'table'", null, -1).Skip(1));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, CommandText, Params);
            object[] lines = Query(CommandText == "" ? "select * from " + ProviderName : CommandText, Params, Count);
            RecsOut = lines.Length - 1;
            return string.Join("\n", lines);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta);
            string[] lines = Convert.ToString(Delta).Split('\n');
            string[] columns = lines[0].Split('\t');
            string sql = "insert into " + ProviderName + " (" + string.Join(",", columns) + ") values (" + string.Join(",", columns.Select(column => "?")) + ")";
            List<string> errors = new List<string>();
            foreach (string row in lines.Skip(1))
            {
                try
                {
                    Execute(sql, row.Split('\t'));
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            Params = Execute(CommandText, Params == null || Convert.ToString(Params) == "" ? null : new object[] { Params });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            return Query("select * from " + ProviderName + " limit 0", null, -1)[0];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            return string.Join("\n", Query("select * from " + ProviderName + " where rowid = ?", new object[] { Row }, -1));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return string.Join("\t", Data);
        }
    }
}
