/*
 * Reads convenio and promotion tables with an optional raw filter, and saves convenio data inside
 * one transaction. The readers all follow one pattern: assign ComandoSelect from CrearComando,
 * then pass Recuperar a new table named after the source table. The save methods open a
 * transaction, hand non-empty table copies to Grabar and report the outcome as a string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using EasySoft.LogicaDatos;
using EasySoft.Util;
using EasySoft.Excepciones;

namespace LogicaDatos_PV
{
    public class LD_Convenios : ADGenerico
    {
        public LD_Convenios(string App, string Bdd) : base(App, Bdd) { }

        public DataTable ObtenerPromociones(string Where)
        {
            String Sql = "select * from TBL_PROMOCIONES (nolock) ";
            // Where is appended verbatim after " where ", so "ESTADO = 'ACTIVO'" gives "select *
            // from TBL_PROMOCIONES (nolock)  where ESTADO = 'ACTIVO'". "" reads the whole table,
            // and null throws NullReferenceException.
            if (!Where.Equals(""))
            {
                Sql = Sql + " where " + Where;
            }
            DataTable Datos = new DataTable("TBL_PROMOCIONES");
            ComandoSelect = CrearComando(Sql);
            Recuperar(Datos);
            return Datos;
        }
        public DataTable ObtenerConvenioPromociones(string Where)
        {
            String Sql = "select * from CONVENIO_PROMOCION (nolock) ";
            if (!Where.Equals(""))
            {
                Sql = Sql + " where " + Where;
            }
            DataTable Datos = new DataTable("CONVENIO_PROMOCION");
            ComandoSelect = CrearComando(Sql);
            Recuperar(Datos);
            return Datos;
        }
        public DataTable ObtenerConvenioFormaPago(string Where)
        {
            String Sql = "select * from CONVENIO_FORMAPAGO (nolock) ";
            if (!Where.Equals(""))
            {
                Sql = Sql + " where " + Where;
            }
            DataTable Datos = new DataTable("CONVENIO_FORMAPAGO");
            ComandoSelect = CrearComando(Sql);
            Recuperar(Datos);
            return Datos;
        }
        public DataTable ObtenerConvenioOficinas(string Where)
        {
            String Sql = "select * from CONVENIO_OFICINA (nolock) ";
            if (!Where.Equals(""))
            {
                Sql = Sql + " where " + Where;
            }
            DataTable Datos = new DataTable("CONVENIO_OFICINA");
            ComandoSelect = CrearComando(Sql);
            Recuperar(Datos);
            return Datos;
        }
        public DataTable ObtenerConvenioMF(string Where)
        {
            String Sql = "select * from CONVENIO_MF (nolock) ";
            if (!Where.Equals(""))
            {
                Sql = Sql + " where " + Where;
            }
            DataTable Datos = new DataTable("CONVENIO_MF");
            ComandoSelect = CrearComando(Sql);
            Recuperar(Datos);
            return Datos;
        }
        public DataTable ObtenerConvenioART(string Where)
        {
            String Sql = "select * from CONVENIO_ARTICULOS (nolock) ";
            if (!Where.Equals(""))
            {
                Sql = Sql + " where " + Where;
            }
            DataTable Datos = new DataTable("CONVENIO_ARTICULOS");
            ComandoSelect = CrearComando(Sql);
            Recuperar(Datos);
            return Datos;
        }
        /// <summary>
        /// Unlike the transfer readers, Where comes first and TOP second. TOP is joined to "*" with
        /// no space, so TOP "top 5 " (with its trailing space) gives "select top 5 * from
        /// CONVENIO_FAC (nolock)".
        /// </summary>
        public DataTable ObtenerConvenio(string Where, string TOP)
        {
            String Sql = "select " + TOP + "* from CONVENIO_FAC (nolock) ";
            if (!Where.Equals(""))
            {
                Sql = Sql + " where " + Where;
            }
            DataTable Datos = new DataTable("CONVENIO_FAC");
            ComandoSelect = CrearComando(Sql);
            Recuperar(Datos);
            return Datos;
        }
        /// <summary>
        /// Expects six tables in fixed positions: convenio, forma de pago, oficina, promociones, MF
        /// and artículos. They are saved in that order and empty ones are skipped. Returns "OK"
        /// after Commit, or otherwise the exception message after Rollback, so callers must test
        /// the returned string rather than catch.
        /// </summary>
        public string GrabarConvenio(DataSet dsConvenio)
        {
            // CrearTransaccion runs before the try, so a failure here escapes as an exception
            // instead of coming back as text.
            IDbTransaction Transaccion = CrearTransaccion();
            try
            {
                // Because the tables are read inside the try, a DataSet with fewer than six tables
                // raises IndexOutOfRangeException, which is rolled back and returned as its
                // message. Grabar receives Copy() of each table, not the caller's own table.
                DataTable dtConvenio = dsConvenio.Tables[0].Copy();
                DataTable dtformapago = dsConvenio.Tables[1].Copy();
                DataTable dtOficina = dsConvenio.Tables[2].Copy();
                DataTable dtPromocione = dsConvenio.Tables[3].Copy();
                DataTable dtMF = dsConvenio.Tables[4].Copy();
                DataTable dtArt = dsConvenio.Tables[5].Copy();

                if (dtConvenio.Rows.Count > 0) this.Grabar(dtConvenio);
                if (dtformapago.Rows.Count > 0) this.Grabar(dtformapago);
                if (dtOficina.Rows.Count > 0) this.Grabar(dtOficina);
                if (dtPromocione.Rows.Count > 0) this.Grabar(dtPromocione);
                if (dtMF.Rows.Count > 0) this.Grabar(dtMF);
                if (dtArt.Rows.Count > 0) this.Grabar(dtArt);

                Transaccion.Commit();
                return "OK";
            }
            catch (Exception e)
            {
                if (Transaccion != null)
                {
                    Transaccion.Rollback();
                }
                return e.Message;
            }
        }

        /// <summary>
        /// Follows the same commit-or-rollback contract as GrabarConvenio for the single table at
        /// index 0. An empty table saves nothing, still commits and returns "OK".
        /// </summary>
        public string GrabarBarrasDescuento(DataSet ds)
        {
            IDbTransaction Transaccion = CrearTransaccion();
            try
            {
                DataTable dtBarras = ds.Tables[0].Copy();

                if (dtBarras.Rows.Count > 0) this.Grabar(dtBarras);

                Transaccion.Commit();
                return "OK";
            }
            catch (Exception e)
            {
                if (Transaccion != null)
                {
                    Transaccion.Rollback();
                }
                return e.Message;
            }
        }
    }
}
