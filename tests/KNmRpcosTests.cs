using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRpcosBD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmRpcosBD.Tests
{
    /// <summary>
    /// Every test goes through KNmRpcos as a desktop program does, against the stand-in server
    /// opened in this process; the restart tests close its host and open it again.
    /// </summary>
    public class KNmRpcosTests
    {
        const int Puerto = 18523;
        /// <summary>
        /// Opened when the class is first used; every test needs this host open, and the restart
        /// tests replace it.
        /// </summary>
        static ServiceHost host = AppServer.Program.Abrir(Puerto);

        /// <summary>
        /// Fails the test unless the login returns 0; the caller owns the returned object and must
        /// dispose it.
        /// </summary>
        static KNmRpcos Conectar(string usuario, string clave)
        {
            KNmRpcos rpcos = new KNmRpcos();
            rpcos.Set_Appserver("localhost", Puerto.ToString());
            Object datos;
            string error;
            Assert.Equal(0, rpcos.ProgramLogin(new object[] { usuario, clave }, out datos, out error));
            return rpcos;
        }

        /// <summary>
        /// Closing the host drops the server side of every open session. The database survives
        /// because CargarDatos skips loading once a connection exists.
        /// </summary>
        static void Reiniciar()
        {
            host.Close();
            host = AppServer.Program.Abrir(Puerto);
        }

        /// <summary>
        /// Fails the test unless EjecutarSQL returns 0. A statement with no result set, such as an
        /// UPDATE, gives an empty array.
        /// </summary>
        static object[] Filas(KNmRpcos rpcos, string sql)
        {
            Object filas;
            string error;
            Assert.Equal(0, rpcos.EjecutarSQL(new object[] { sql }, out filas, out error));
            return (object[])filas;
        }

        [Fact]
        public void ServerDateIsNow()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                // The server runs in this process, so its clock is this clock; the one-minute
                // margin only absorbs call time.
                Assert.InRange(rpcos.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ProgramLoginReturnsUserOrServerError()
        {
            using (KNmRpcos rpcos = new KNmRpcos())
            {
                rpcos.Set_Appserver("localhost", Puerto.ToString());
                Object datos;
                string error;
                // The same object can log in again after a rejected login. The rejection is a
                // return code plus the server's text, not an exception.
                Assert.Equal(1, rpcos.ProgramLogin(new object[] { "admin", "mala" }, out datos, out error));
                Assert.Equal("Usuario o clave no válidos", error);
                Assert.Equal(0, rpcos.ProgramLogin(new object[] { "admin", "admin" }, out datos, out error));
                // On success the server returns the user code followed by that user's NOMBRE.
                Assert.Equal(new object[] { "admin", "Administrador" }, (object[])datos);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void GenericSendsItemsAndDBNullAsOneEmptyItem()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                Object salida;
                Assert.Equal(3, rpcos.Generic(new object[] { "a", 7, 2.5 }, out salida));
                Assert.Equal(new object[] { "a", 7, 2.5 }, (object[])salida);
                // DBNull.Value in place of an array is expected to reach the server as a one-item
                // array holding "", so the count is 1.
                Assert.Equal(1, rpcos.Generic(DBNull.Value, out salida));
                Assert.Equal(new object[] { "" }, (object[])salida);
                // Any other non-array input is expected to fail with a cast error before anything
                // is sent.
                Assert.Throws<InvalidCastException>(() => rpcos.Generic("a", out salida));
            }
        }

        [Fact]
        public void ActualizarSalidasCountsOneExit()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                string consulta = "SELECT SALIDAS FROM PROGRAMAS WHERE COD_PROG = 'NM002'";
                // SQLite integers come back as Int64, hence the cast to long. The value is read
                // first because other tests share the same row.
                long antes = (long)((object[])Filas(rpcos, consulta)[0])[0];
                rpcos.ActualizarSalidas("NM002");
                Assert.Equal(antes + 1, (long)((object[])Filas(rpcos, consulta)[0])[0]);
                // An unknown code updates no row, so the server throws a FaultException; it
                // reaches the caller as a COMException with the same text.
                Assert.Equal("Programa XX9 no existe", Assert.Throws<COMException>(() => rpcos.ActualizarSalidas("XX9")).Message);
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesPathsOrEmpty()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                Object rutas;
                rpcos.BuscarPathProgramaArreglo(new object[] { "NM001", "NADA", "RH010" }, "", "", "", out rutas);
                // Each result keeps the position of its code, and an unknown code gives "" rather
                // than shortening the array.
                Assert.Equal(new object[] { @"C:\Programas\NM001.exe", "", @"C:\Programas\RH010.exe" }, (object[])rutas);
            }
        }

        [Fact]
        public void GenerarRMTUsesTheAssignedCompany()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                Assert.Equal("Empresa 99 no existe", Assert.Throws<COMException>(() => rpcos.AsignaEmpresa(new object[] { 99 })).Message);
                rpcos.AsignaEmpresa(new object[] { 2 });
                int numero = rpcos.GenerarRMT(new object[] { "x", 5 });
                // GenerarRMT returns the new row's rowid. The row holds the assigned company 2,
                // read back as Int64, and the items joined with "|", so {"x", 5} becomes "x|5".
                Assert.Equal(new object[] { 2L, "x|5" }, (object[])Filas(rpcos, "SELECT COD_EMPR, DATOS FROM RMT WHERE NUMERO = " + numero)[0]);
            }
        }

        [Fact]
        public void EjecutarSQLReturnsRowsOrTheDatabaseError()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                object[] filas = Filas(rpcos, "SELECT COD_EMPR, NOM_EMPR FROM EMPRESAS WHERE COD_EMPR <= 2 ORDER BY COD_EMPR DESC");
                // DESC puts company 2 first; both keys arrive as Int64.
                Assert.Equal(new object[] { 2L, "Empresa Dos" }, (object[])filas[0]);
                Assert.Equal(new object[] { 1L, "Empresa Uno" }, (object[])filas[1]);
                Object salida;
                string error;
                // A malformed statement is reported through the return code 1 and SQLite's
                // message, with no exception.
                Assert.Equal(1, rpcos.EjecutarSQL(new object[] { "SELEC 1" }, out salida, out error));
                Assert.Contains("syntax error", error);
            }
        }

        [Fact]
        public void ProviderCallsReadTheProvidersTables()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                // Provider names are the database's table names, sorted by name.
                Assert.Equal(new object[] { "EMPRESAS", "PROGRAMAS", "RMT", "USUARIOS" }, (object[])rpcos.AS_GetProviderNames());
                Object propios = null;
                Assert.Equal(new object[] { "COD_PROG", "PATH_PROG", "SALIDAS" }, (object[])rpcos.AS_GetParams("PROGRAMAS", ref propios));
                // The rows come in the order the IN query yields them, not in the order of the
                // keys, so company 1 is first even though 2 was asked first.
                object[] filas = (object[])rpcos.AS_DataRequest("EMPRESAS", new object[] { 2, 1 });
                Assert.Equal(2, filas.Length);
                Assert.Equal("Empresa Uno", ((object[])filas[0])[1]);
                // Rows match on the table's first column; index 1 of a PROGRAMAS row is PATH_PROG.
                Assert.Equal(@"C:\Programas\RH010.exe", ((object[])rpcos.AS_RowRequest("PROGRAMAS", "RH010", 0, ref propios))[1]);
                Assert.Null(rpcos.AS_RowRequest("PROGRAMAS", "NADA", 0, ref propios));

                int leidas;
                Object parametros = DBNull.Value;
                // With no command text the whole table is read, capped at Count rows, and RecsOut
                // reports how many were returned.
                filas = (object[])rpcos.AS_GetRecords("PROGRAMAS", 2, out leidas, 0, null, ref parametros, ref propios);
                Assert.Equal(2, filas.Length);
                Assert.Equal(2, leidas);
                // The server never touches Params, yet DBNull.Value comes back as "", the same
                // mapping Generic shows.
                Assert.Equal("", parametros);
                // A query on a missing table raises SqliteException on the server, which arrives
                // here as a COMException with SQLite's message.
                Assert.Contains("no such table", Assert.Throws<COMException>(() => rpcos.AS_GetRecords("NADA", -1, out leidas, 0, null, ref parametros, ref propios)).Message);
            }
        }

        [Fact]
        public void ProviderCallsChangeTheProvidersTables()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                int errores;
                Object propios = null;
                // When every row inserts, the server returns null, and the caller sees
                // DBNull.Value.
                Assert.Equal(DBNull.Value, rpcos.AS_ApplyUpdates("EMPRESAS", new object[] { new object[] { 20, "Veinte" } }, -1, out errores, ref propios));
                Assert.Equal(0, errores);
                // Row 21 inserts; row 20 hits the key added above. The failure is collected rather
                // than stopping the loop, so ErrorCount is 1.
                object[] fallos = (object[])rpcos.AS_ApplyUpdates("EMPRESAS", new object[] { new object[] { 21, "Veintiuno" }, new object[] { 20, "Otra" } }, -1, out errores, ref propios);
                Assert.Equal(1, errores);
                Assert.Contains("UNIQUE", (string)fallos[0]);

                Object parametros = null;
                rpcos.AS_Execute("EMPRESAS", "UPDATE EMPRESAS SET NOM_EMPR = 'Cambiada' WHERE COD_EMPR IN (20, 21)", ref parametros, ref propios);
                // OwnerData receives the count of rows the statement changed. The count is 2
                // because row 21 did go in despite row 20 failing.
                Assert.Equal(2, propios);
                int leidas;
                object[] filas = (object[])rpcos.AS_GetRecords("EMPRESAS", -1, out leidas, 0, "SELECT NOM_EMPR FROM EMPRESAS WHERE COD_EMPR >= 20", ref parametros, ref propios);
                Assert.Equal(new object[] { new object[] { "Cambiada" }, new object[] { "Cambiada" } }, filas);

                // Mono reports the dropped session as a timeout, after which the changes are not sent again.
                Reiniciar();
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => rpcos.AS_ApplyUpdates("EMPRESAS", new object[] { new object[] { 22, "Veintidos" } }, -1, out errores, ref propios)).Message);
            }
        }

        [Fact]
        public void CallAfterDisposeThrowsCOMException()
        {
            KNmRpcos rpcos = Conectar("admin", "admin");
            rpcos.Dispose();
            // A disposed wrapper still throws COMException, the same type as every other failure.
            Assert.Throws<COMException>(() => rpcos.BuscarFechaServidor());
        }

        [Fact]
        public void EjecutarSQLAndGetRecordsReconnectAndLogInAgain()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                Reiniciar();
                Object salida;
                string error;
                // The first call after a restart fails with the timeout.
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => rpcos.EjecutarSQL(new object[] { "UPDATE PROGRAMAS SET SALIDAS = 0" }, out salida, out error)).Message);
                // The next call succeeds because the wrapper has logged in again with the stored
                // user, and the data is unchanged.
                Assert.Equal(new object[] { "Administrador" }, (object[])Filas(rpcos, "SELECT NOMBRE FROM USUARIOS WHERE USUARIO = 'admin'")[0]);
                Reiniciar();
                int leidas;
                Object parametros = DBNull.Value, propios = null;
                // After this restart, AS_GetRecords is expected to return its one row without
                // throwing first.
                rpcos.AS_GetRecords("USUARIOS", 1, out leidas, 0, "", ref parametros, ref propios);
                Assert.Equal(1, leidas);
            }
        }

        [Fact]
        public void GenericDoesNotReconnect()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                Reiniciar();
                Object salida;
                // Generic also fails with the timeout after a restart.
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => rpcos.Generic(new object[] { 1 }, out salida)).Message);
            }
        }

        [Fact]
        public void ReconnectWithAChangedPasswordThrowsTheLoginError()
        {
            using (KNmRpcos rpcos = Conectar("ana", "clave1"))
            {
                // An UPDATE through EjecutarSQL returns no rows, so the Filas helper accepts it.
                // The new password then outlives the restart, since the database survives it.
                Filas(rpcos, "UPDATE USUARIOS SET CLAVE = 'clave2' WHERE USUARIO = 'ana'");
                Reiniciar();
                Object salida;
                string error;
                // The automatic login after the restart still uses clave1, so the server's
                // rejection text surfaces as the COMException message.
                Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => rpcos.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error)).Message);
            }
        }

        [Fact]
        public void ProgramLoginWithTheServerGoneReturnsZeroAndTheError()
        {
            using (KNmRpcos rpcos = Conectar("admin", "admin"))
            {
                host.Close();
                try
                {
                    Object datos;
                    string error;
                    // With no server reachable, the login is expected to return 0 and report the
                    // problem only through a non-empty error.
                    Assert.Equal(0, rpcos.ProgramLogin(new object[] { "admin", "admin" }, out datos, out error));
                    Assert.NotEqual("", error);
                }
                finally
                {
                    // Reopened in finally so the later tests find a server even if an assertion
                    // above fails.
                    host = AppServer.Program.Abrir(Puerto);
                }
            }
        }
    }
}
