// Plays the desktop program's part: Ejemplo.exe host port usuario clave [sql]
using System;
using KNmRpcosBD;

namespace Ejemplo
{
    public static class Programa
    {
        public static int Main(string[] args)
        {
            KNmRpcos rpcos = new KNmRpcos();
            rpcos.Set_Appserver(args[0], args[1]);
            Object datos;
            string error;
            // ProgramLogin can return 0 and still carry an error text, as the tests show when the
            // server is unreachable, so both the code and the error are checked.
            if (rpcos.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1 || error != "")
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine(rpcos.BuscarFechaServidor());
            if (args.Length > 4)
            {
                Object filas;
                // SQL errors come back as a nonzero code and a message, not as an exception.
                if (rpcos.EjecutarSQL(new object[] { args[4] }, out filas, out error) != 0)
                {
                    Console.WriteLine(error);
                }
                else
                {
                    // Each row is an object[] of one row's column values, printed tab-separated.
                    foreach (object[] fila in (object[])filas)
                    {
                        Console.WriteLine(string.Join("\t", fila));
                    }
                }
            }
            rpcos.Dispose();
            return 0;
        }
    }
}
