// Stand-in for the application server's WCF service, which can't be had here: it answers the
// IKNmRpcosWCF contract from an in-memory SQLite database, one instance per session.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmRpcosBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class ServicioKNmRpcos : IKNmRpcosWCF
    {
        // One database for every session; each use locks it.
        static SqliteConnection conexion;
        bool sesionIniciada;
        object empresa;

        public static void CargarDatos()
        {
            if (conexion != null)
            {
                return;
            }
            conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            Ejecutar(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")));
        }

        static SqliteCommand Comando(string sql, object[] valores)
        {
            SqliteCommand comando = new SqliteCommand(sql, conexion);
            for (int i = 0; i < valores.Length; i++)
            {
                comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
            }
            return comando;
        }

        static int Ejecutar(string sql, params object[] valores)
        {
            lock (conexion)
            {
                return Comando(sql, valores).ExecuteNonQuery();
            }
        }

        static object Escalar(string sql, params object[] valores)
        {
            lock (conexion)
            {
                return Comando(sql, valores).ExecuteScalar();
            }
        }

        /// <summary>
        /// The rows of a query, each an object[] of its values; at most maximo rows when it is 0 or more.
        /// </summary>
        static object[] Filas(string sql, int maximo, params object[] valores)
        {
            List<object> filas = new List<object>();
            lock (conexion)
            {
                using (SqliteDataReader lector = Comando(sql, valores).ExecuteReader())
                {
                    while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        for (int i = 0; i < fila.Length; i++)
                        {
                            if (fila[i] is DBNull)
                            {
                                fila[i] = null;
                            }
                        }
                        filas.Add(fila);
                    }
                }
            }
            return filas.ToArray();
        }

        static string Tabla(string ProviderName)
        {
            return "\"" + ProviderName.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The parameter names @p0, @p1, ... for that many values.
        /// </summary>
        static string Marcas(int cuantos)
        {
            string[] marcas = new string[cuantos];
            for (int i = 0; i < cuantos; i++)
            {
                marcas[i] = "@p" + i;
            }
            return string.Join(", ", marcas);
        }

        static object[] Columnas(string ProviderName)
        {
            lock (conexion)
            {
                using (SqliteDataReader lector = Comando("SELECT * FROM " + Tabla(ProviderName) + " LIMIT 0", new object[0]).ExecuteReader())
                {
                    object[] columnas = new object[lector.FieldCount];
                    for (int i = 0; i < columnas.Length; i++)
                    {
                        columnas[i] = lector.GetName(i);
                    }
                    return columnas;
                }
            }
        }

        /// <summary>
        /// The provider's rows whose first column equals one of the values.
        /// </summary>
        static object[] FilasPorClave(string ProviderName, object[] valores)
        {
            return Filas("SELECT * FROM " + Tabla(ProviderName) + " WHERE \"" + Columnas(ProviderName)[0] + "\" IN (" + Marcas(valores.Length) + ")", -1, valores);
        }

        void ComprobarSesion()
        {
            if (!sesionIniciada)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ComprobarSesion();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + Marcas(fila.Length) + ")", fila);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ComprobarSesion();
            object[] filas = Filas(CommandText != "" ? CommandText : "SELECT * FROM " + Tabla(ProviderName), Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ComprobarSesion();
            return FilasPorClave(ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            ComprobarSesion();
            List<object> nombres = new List<object>();
            foreach (object[] fila in Filas("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", -1))
            {
                nombres.Add(fila[0]);
            }
            return nombres.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ComprobarSesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ComprobarSesion();
            object[] filas = FilasPorClave(ProviderName, new object[] { Row });
            return filas.Length > 0 ? filas[0] : null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ComprobarSesion();
            OwnerData = Ejecutar(CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object nombre = Escalar("SELECT NOMBRE FROM USUARIOS WHERE USUARIO = @p0 AND CLAVE = @p1", pDataIN[0], pDataIN[1]);
            if (nombre == null)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            sesionIniciada = true;
            pDataOUT = new object[] { pDataIN[0], nombre };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ComprobarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ComprobarSesion();
            if (Ejecutar("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE COD_PROG = @p0", pStCodProg) == 0)
            {
                throw new FaultException("Programa " + pStCodProg + " no existe");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ComprobarSesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                pDataOUT[i] = Escalar("SELECT PATH_PROG FROM PROGRAMAS WHERE COD_PROG = @p0", pArrPrograma[i]) ?? "";
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ComprobarSesion();
            if (empresa == null)
            {
                throw new FaultException("Empresa no asignada");
            }
            return Convert.ToInt32(Escalar("INSERT INTO RMT (COD_EMPR, DATOS) VALUES (@p0, @p1); SELECT last_insert_rowid()", empresa, string.Join("|", pDataIN)));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ComprobarSesion();
            if (Escalar("SELECT COD_EMPR FROM EMPRESAS WHERE COD_EMPR = @p0", pDataIN[0]) == null)
            {
                throw new FaultException("Empresa " + pDataIN[0] + " no existe");
            }
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ComprobarSesion();
            try
            {
                pDataOUT = Filas((string)pDataIN[0], -1);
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
    }
}
