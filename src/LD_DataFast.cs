/*
 * Reads point-of-sale parameter rows from the database and saves edits to them. Each read method
 * builds a text SQL query, assigns it to the inherited ComandoSelect, fills a named DataTable
 * through Recuperar and returns it, or returns null if anything throws. Filter values go through
 * Escapar before they are concatenated into quoted literals. GrabarCambios writes two tables from
 * one DataSet inside a transaction it opens, then closes that transaction's connection.
 */
using System;
using System.Data;
using EasySoft.Excepciones;
using EasySoft.LogicaDatos;

namespace LogicaDatos_PV
{
    public class LD_DataFast : ADGenerico
    {
        #region constructors
        public LD_DataFast(string aplicacion, string basedatos) :
            base(aplicacion, basedatos)
        {
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, so O'Neil
        /// becomes O''Neil. Null is returned as null, and concatenating null yields an empty
        /// string, so the literal becomes ''.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        public DataTable ObtenerCajasporOficina(string compania,string sucursal,string oficina)
        {
          DataTable dtTemp = new DataTable("DF_PARAMETROSCOMPANIA");
            // Any failure, including a query error, is swallowed and reported as null, so callers
            // must tell null apart from an empty table.
            try
            {
                string sql = " SELECT DISTINCT(numeroserieoficina) FROM dbo.Secuencia WITH(NOLOCK)  WHERE Compania= '" + Escapar(compania) + "' AND Sucursal='" + Escapar(sucursal) + "' AND  Oficina='" + Escapar(oficina) + "' ";
                this.ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dtTemp);
                return dtTemp;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// obtenencion de datos para componente mid
        /// </summary>
        public DataTable ObtenerDatosMid(string compania, string oficina)
        {
            DataTable dtTemp = new DataTable("DF_PARAMETROSCOMPANIA");
            try
            {
                string sql = " select * from DF_PARAMETROSCOMPANIA with (nolock) where Compania='" + Escapar(compania) + "' and oficina ='" + Escapar(oficina) + "' ";
                this.ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dtTemp);
                return dtTemp;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public DataTable ObtenerDatosTid(string oficina)
        {
            DataTable dtTemp = new DataTable("DF_PARAMETROSCAJA");
            try
            {
                string sql = " select * from DF_PARAMETROSCAJA with (nolock) where oficina ='" + Escapar(oficina) + "' ";
                this.ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dtTemp);
                return dtTemp;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public DataTable ObtenerRespuestas()
        {
            DataTable dtTemp = new DataTable("DF_RESPUESTAS");
            try
            {
                string sql = " select * from DF_RESPUESTAS with (nolock)  ";
                this.ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dtTemp);
                return dtTemp;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// grabar cambios parametrizacion df
        /// </summary>
        public bool GrabarCambios(DataSet dsMidTid)
        {
            // This call is outside the try, so an exception here reaches the caller instead of
            // returning false.
            IDbTransaction tr = CrearTransaccion();
            try
            {

                // Expects at least two tables in this order; a missing table throws and ends in a
                // rollback and false.
                DataTable Mid = dsMidTid.Tables[0].Copy();
                DataTable Tid = dsMidTid.Tables[1].Copy();

                // Commit is reached only after both writes succeed; any exception rolls back and
                // returns false.
                Grabar(Mid, false, true, false);
                Grabar(Tid, false, true, false);

                tr.Commit();
                return true;
            }
            catch (Exception)
            {
                if (tr != null)
                    tr.Rollback();
                return false;
            }
            finally
            {
                // Runs after both commit and rollback, closing the transaction's connection either
                // way.
                if (tr != null)
                {
                    if (tr.Connection != null)
                        tr.Connection.Close();
                    tr = null;
                }
            }


        }

    }
}
