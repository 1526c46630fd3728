/*
 * Signs in to the application server with the command line's user and password, then runs one SQL
 * statement with the remaining arguments as its parameter values, printing each result row
 * tab-separated or the error text.
 */
using System;
using KNmInyreBD;

namespace Example
{
    // Does the COM client's part: Example HOST PORT USER PASSWORD "SQL" [VALUE ...]
    class Program
    {
        static int Main(string[] args)
        {
            KNmInyre knm = new KNmInyre();
            knm.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            if (knm.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }

            // Element 0 is the SQL text; later elements fill its ? parameters, in order, as
            // strings.
            object[] data = new object[args.Length - 4];
            Array.Copy(args, 4, data, 0, data.Length);
            int result = knm.EjecutarSQL(data, out dataOut, out error);
            if (result == 0)
                foreach (object[] row in (object[])dataOut)
                    Console.WriteLine(string.Join("\t", row));
            else
                Console.WriteLine(error);
            knm.Dispose();
            return result == 0 ? 0 : 1;
        }
    }
}
