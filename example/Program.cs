/*
 * Drives the client from the command line: it points it at the server in args 0 and 1, logs in
 * with args 2 and 3, then runs the SQL in args 4. It prints each call's result code, error and
 * data. With a sixth argument it also prints that provider's rows from AS_GetRecords, with a Count
 * of -1, no command text and DBNull parameters.
 */
using System;
using KNmRparaBD;

namespace Example
{
    /// <summary>
    /// Does what the COM client does: Example.exe HOST PORT USER PASSWORD SQL [PROVIDER]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmRpara server = new KNmRpara();
            server.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            int res = server.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            Console.WriteLine("ProgramLogin: {0} {1} {2}", res, Text(data), error);
            res = server.EjecutarSQL(new object[] { args[4] }, out data, out error);
            Console.WriteLine("EjecutarSQL: {0} {1}\n{2}", res, error, Text(data));
            if (args.Length > 5)
            {
                int recsOut;
                object parameters = DBNull.Value;
                object ownerData = null;
                Console.WriteLine("AS_GetRecords:\n{0}", server.AS_GetRecords(args[5], -1, out recsOut, 0, null, ref parameters, ref ownerData));
            }
            server.Dispose();
        }

        private static string Text(object data)
        {
            // Arrays print one element per line. Any other value, null included, goes through
            // Convert.ToString.
            return data is object[] ? string.Join("\n", (object[])data) : Convert.ToString(data);
        }
    }
}
