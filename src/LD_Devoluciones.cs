/*
 * Reads records from PV_CAB_DEVFARMACIAS (headers), PV_DET_DEVFARMACIAS (detail lines, optionally
 * joined with article, class and line names) and CONVENIO_FACTURAS. Each public method builds SQL
 * text, assigns the command from CrearComando to the inherited ComandoSelect, hands a new
 * DataTable to Recuperar and returns that same table. Before being concatenated into the SQL, text
 * values pass through EscaparTexto and numeric ids through ValorNumerico.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;
using EasySoft.Excepciones;

namespace LogicaDatos_PV
{
    #region Devoluciones
    public class LD_Devoluciones : ADGenerico
    {

        public LD_Devoluciones(string App, string BDD)
            : base(App, BDD)
        {
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil
        /// becomes O''Neil. A null returns null, which C# concatenation turns into an empty literal
        /// ''.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Lets an id into SQL only as digits. long.TryParse accepts surrounding whitespace and a
        /// sign, so " 042" becomes "42", while "12a", "" or null become the word NULL. Comparing a
        /// column with NULL matches no rows under SQL Server's default ANSI_NULLS setting, so a bad
        /// id yields an empty table rather than a syntax error.
        /// </summary>
        private static string ValorNumerico(string valor)
        {
            long numero;
            if (valor != null && long.TryParse(valor, out numero))
            {
                return numero.ToString();
            }
            return "NULL";
        }

        /// <summary>
        /// Returns a one-row table whose CODDEVOLUCION is the highest IDDEVOLUCIONES plus one.
        /// ISNULL turns the MAX of an empty table into 0, so the first code is 1. A highest id of
        /// 57 gives 58.
        /// </summary>
        public DataTable ObtenerCodDevolucion()
        {
            DataTable dtDevolucion = new DataTable("PV_CAB_DEVFARMACIAS");

            try
            {
                string strSQL = "";

                strSQL = "SELECT ISNULL(MAX(IDDEVOLUCIONES),0)+1 AS CODDEVOLUCION FROM dbo.PV_CAB_DEVFARMACIAS WITH (NOLOCK) ";

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtDevolucion);
                return dtDevolucion;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the message; the original type,
                // stack trace and inner exception are not kept.
                throw new Exception(ex.Message);

            }
        }
        public DataTable ObtenerCabDevolucion(string idDevolucion)
        {
            DataTable dtDevolucion = new DataTable("PV_CAB_DEVFARMACIAS");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.PV_CAB_DEVFARMACIAS WITH (NOLOCK) WHERE IDDEVOLUCIONES=" + ValorNumerico(idDevolucion);

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtDevolucion);
                return dtDevolucion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public DataTable ObtenerDetDevolucion(string idDevolucion)
        {
            DataTable dtDevolucion = new DataTable("PV_DET_DEVFARMACIAS");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.PV_DET_DEVFARMACIAS WITH (NOLOCK) WHERE IDDEVOLUCIONES=" + ValorNumerico(idDevolucion);

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtDevolucion);
                return dtDevolucion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public DataTable ObtenerDatosDevolucion(string tipo,string numDocumento,string fechaInic,string fechaFin,string causa, string TipoMov)
        {
            DataTable dtDevolucion = new DataTable("PV_DET_DEVFARMACIAS");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.PV_CAB_DEVFARMACIAS WITH (NOLOCK) ";

                if (tipo.Equals("NUM_DOCUMENTO"))
                {
                    strSQL +="WHERE TIPO_MOVIMIENTO like '"+EscaparTexto(TipoMov.Trim())+"' AND IDDEVOLUCIONES=" + ValorNumerico(numDocumento.Trim());
                }

                if (tipo.Equals("FECHA"))
                {
                    // Both sides become style 111 text (yyyy/mm/dd), which drops the time and
                    // sorts in date order. As a result, BETWEEN includes the whole days from
                    // fechaInic through fechaFin. Either bound must convert to DATETIME or the
                    // query fails.
                    strSQL +=" WHERE TIPO_MOVIMIENTO like '"+EscaparTexto(TipoMov.Trim())+"' AND  CONVERT(varchar,CONVERT(DATETIME,FECHA_DEVOLUCION),111)   BETWEEN  "
						  +"CONVERT(varchar,CONVERT(DATETIME,'"+EscaparTexto(fechaInic)+"'),111)  AND  CONVERT(varchar,CONVERT(DATETIME,'"+EscaparTexto(fechaFin)+"'),111)";
                }

                if (tipo.Equals("CAUSA"))
                {
                    strSQL += "WHERE TIPO_MOVIMIENTO like '" + EscaparTexto(TipoMov.Trim()) + "' AND COD_CAUSA='" + EscaparTexto(causa.Trim()) + "'";
                }

                if (tipo.Equals("TODOS"))
                {
                    strSQL = strSQL + "WHERE TIPO_MOVIMIENTO like '" + EscaparTexto(TipoMov.Trim()) + "'";
                }
                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtDevolucion);
                return dtDevolucion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }

        /// <summary>
        /// Detail lines for one id and sequence, with article, class and line names and the
        /// header's DESCONTABLE. Lines match tbl_lineas on both linea and clase. Inner joins drop
        /// any detail whose article, class, line or header row is missing.
        /// </summary>
        public DataTable ObtenerValorDescuento(string idDevolucion, int secuencia)
        {
            DataTable dtDevolucion = new DataTable("PV_DET_DEVFARMACIAS");

            try
            {
                string strSQL = "";

                strSQL = "select pa.*,ar.DESCRIPCION,cla.DESCRIPCION as NOMBRECLASE,lin.DESCRIPCION as NOMBRELINEA, pa.VALORDIFERENCIA,p.DESCONTABLE ";
                strSQL += " from dbo.PV_DET_DEVFARMACIAS pa with(nolock)  ";
                strSQL += " inner join tbl_articulos ar (nolock)  ";
                strSQL += " on pa.CODIGO_PRODUCTO = ar.codigo  ";
                strSQL += " inner join tbl_clases cla with(nolock) ";
                strSQL += " on ar.clase = cla.clase  ";
                strSQL += " inner join tbl_lineas lin with(nolock)  ";
                strSQL += " on ar.linea = lin.linea and ar.clase = lin.clase  ";
				strSQL += " INNER JOIN dbo.PV_CAB_DEVFARMACIAS  p  ";
				strSQL += " ON pa.IDDEVOLUCIONES=p.IDDEVOLUCIONES AND p.secuencia="+secuencia;
                strSQL += " WHERE pa. IDDEVOLUCIONES =" + ValorNumerico(idDevolucion.Trim())+" AND pa.secuencia="+secuencia;

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtDevolucion);
                return dtDevolucion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }

        /// <summary>
        /// Unlike the other reads, this one has no NOLOCK hint, so it uses the session's default
        /// locking.
        /// </summary>
        public DataTable ObtenerPorcentajeFactura(string serie_factura)
        {
            DataTable dtDevolucion = new DataTable("CONVENIO_FACTURAS");

            try
            {
                string strSQL = "";

                strSQL = "SELECT * FROM dbo.CONVENIO_FACTURAS WHERE Serie_Factura='" + EscaparTexto(serie_factura)+"'";

                this.ComandoSelect = CrearComando(strSQL, CommandType.Text);
                Recuperar(dtDevolucion);
                return dtDevolucion;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);

            }
        }


    }
    #endregion

}
