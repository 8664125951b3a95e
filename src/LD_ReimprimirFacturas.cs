/*
 * Reads the stored data needed to reprint an invoice, keyed by invoice series: frequent-medication
 * data, header, detail lines, payment forms and discounts, each from its own PV_REIMPR_* table,
 * plus headers selected by a date-time range. Each public method builds SQL text, sets the
 * inherited ComandoSelect from CrearComando, passes a new DataTable to Recuperar and returns it.
 * Text arguments are quote-escaped by EscaparTexto before concatenation, and any failure is
 * rethrown as a plain Exception holding only the message.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;
using EasySoft.Excepciones;

namespace LogicaDatos_PV
{
    #region Reimprimir Factura
    public class LD_ReimprimirFacturas : ADGenerico
    {

        public LD_ReimprimirFacturas(string App, string BDD)
            : base(App, BDD)
        {
        }

        /// <summary>
        /// Doubles single quotes for a SQL literal: O'Neil becomes O''Neil. A null stays null and
        /// concatenates as an empty literal ''.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        public DataTable ObtenerEstrMedicacionFrecuente(string serieFactura)
        {
            DataTable dtReimpresion = new DataTable("PV_REIMPR_MEDFRECUENTE");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.PV_REIMPR_MEDFRECUENTE WITH (NOLOCK) WHERE SERIE_FACTURA='" + EscaparTexto(serieFactura) + "'";

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtReimpresion);
                return dtReimpresion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        /// <summary>
        /// Joins the reprint header to tbl_maestrofact on the series and keeps only rows whose
        /// master status is 'A'. An invoice whose master row has another status, or is missing,
        /// returns an empty table, even though its details, payments and discounts are still
        /// returned by the other methods.
        /// </summary>
        public DataTable ObtenerEstrCabeceraFact(string serieFactura)
        {
         
            DataTable dtReimpresion = new DataTable("PV_REIMPR_CABECERA");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.PV_REIMPR_CABECERA AS RC WITH (NOLOCK)  INNER JOIN dbo.tbl_maestrofact AS MF WITH (nolock)   ON RC.SERIE_FACTURA=MF.Serie_Factura  WHERE MF.estatus='A' AND RC.SERIE_FACTURA='" + EscaparTexto(serieFactura) + "'";

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtReimpresion);
                return dtReimpresion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        /// <summary>
        /// Builds the text "yyyy/mm/dd hh:mi:ss" from fecha_Factura (styles 111 and 108) and
        /// compares it as a string with both bounds, inclusive. Callers must therefore pass bounds
        /// in that same format. A bound holding only "yyyy/mm/dd" sorts before every time on that
        /// day, so used as fechaHasta it excludes that whole day. Like the header query, only
        /// invoices with master status 'A' appear.
        /// </summary>
        public DataTable ObtenerEstrPorFechas(string fechaDesde,string fechaHasta)
        {
            DataTable dtReimpresion = new DataTable("PV_REIMPR_CABECERA");

            try
            {
               string strSQL = "";
                strSQL = "select * from pv_reimpr_cabecera AS RC with (nolock) INNER JOIN dbo.tbl_maestrofact AS MF WITH (nolock) on  RC.SERIE_FACTURA=MF.Serie_Factura where  CONVERT(varchar,CONVERT(DATETIME, RC.fecha_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,RC.fecha_Factura),108) >= '" + EscaparTexto(fechaDesde) + "' AND   CONVERT(varchar,CONVERT(DATETIME, RC.fecha_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,RC.fecha_Factura),108) <= '" + EscaparTexto(fechaHasta) + "'";

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtReimpresion);
                return dtReimpresion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        /// <summary>
        /// Returns every detail row stored for the series, with no status filter.
        /// </summary>
        public DataTable ObtenerEstrDetallesFact(string serieFactura)
        {
            DataTable dtReimpresion = new DataTable("PV_REIMPR_DETALLES");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.PV_REIMPR_DETALLES WITH (NOLOCK) WHERE SERIE_FACTURA='"+EscaparTexto(serieFactura)+"'";

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtReimpresion);
                return dtReimpresion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        public DataTable ObtenerEstrFormaPago(string serieFactura)
        {
            DataTable dtReimpresion = new DataTable("PV_REIMPR_FORMAPAGO");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.PV_REIMPR_FORMAPAGO WITH (NOLOCK) WHERE SERIE_FACTURA='" + EscaparTexto(serieFactura) + "'";

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtReimpresion);
                return dtReimpresion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
        public DataTable ObtenerEstrDescuentos(string serieFactura)
        {
            DataTable dtReimpresion = new DataTable("PV_REIMPR_DSCTOS");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.PV_REIMPR_DSCTOS WITH (NOLOCK) WHERE SERIE_FACTURA='" + EscaparTexto(serieFactura) + "'";

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtReimpresion);
                return dtReimpresion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }
    }
    #endregion

}
