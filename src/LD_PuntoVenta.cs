/*
 * Data access for a point-of-sale cash-register module. Each query method builds SQL text, sets it
 * as ComandoSelect through the inherited CrearComando, and lets Recuperar fill a named DataTable.
 * The save methods write caller-prepared DataTables through Grabar between CrearTransaccion and
 * Commit. Most time filters rebuild a column as 'yyyy/mm/dd hh:mi:ss' text with CONVERT styles 111
 * and 108 and compare it as a string, so callers must pass bounds in that layout. Failures reach
 * callers as a rethrown Exception, a null table, or false or an error message, depending on the
 * method.
 */
#region NameSpaces...
using System;
using System.Data;
using EasySoft.LogicaDatos;
#endregion
namespace LogicaDatos_PV
{
    /// <summary>
    /// Derives from ADGenerico and uses only its inherited members (CrearComando, ComandoSelect,
    /// Recuperar, Grabar, CrearTransaccion, Parametro). The class keeps no state of its own. Each
    /// query overwrites ComandoSelect, so one instance runs one query at a time.
    /// </summary>
    public class LD_PuntoVenta:ADGenerico 
    {
        /// <summary>
        /// Both arguments go straight to the base constructor; this class does nothing more with
        /// them.
        /// </summary>
        public LD_PuntoVenta(String App, string BDD) : base(App, BDD) { }
        #region EstructurasTablasCompletas

        /// <summary>
        /// Returns every row and column of PV_DENOMINACIONES in a table named "Denominacion", with
        /// no filter.
        /// </summary>
        public DataTable ObtenerDenominacion()
        {
            DataTable dt = new DataTable("Denominacion");
            try
            {
                String sql = "";
                sql = "SELECT * FROM PV_DENOMINACIONES with (nolock)";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                // Like most methods here, a failure is rethrown as a plain Exception that carries
                // only the original message. Callers cannot tell a SQL error from a connection
                // error by its type.
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region ProcesosOK-Inventario

        /// <summary>
        /// Finds the active 'APERTURA_CAJA' rows for one user on one register in a branch and
        /// office, ordered by IDAPERTURACAJA so the oldest opening comes first. An empty table
        /// means that user has no open register with that code.
        /// </summary>
        public DataTable EstadoCaja(String oficina, String sucursal, String fecha, String usuario,int codCaja)
        {
            DataTable dt = new DataTable("PV_APERTURACAJA");
            String sql = "";
            try
            {
                // codCaja is placed into the SQL as a number without quotes, while the other
                // values are wrapped in single quotes.
                sql = " SELECT * FROM dbo.PV_APERTURACAJA WITH (nolock)  WHERE SUCURSAL='" + sucursal + "'" +
                      " AND OFICINA='" + oficina + "' AND usuariocreacion='" + usuario + "' AND   CODCAJAREG=" + codCaja.ToString() + 
                      " AND TIPO ='APERTURA_CAJA' AND ESTADO='ACTIVO' ORDER BY IDAPERTURACAJA";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// Lists the cash advances ('AVANCE_EFECTIVO') and closings ('CIERRE_CAJA') a user recorded
        /// in a branch and office. Only rows whose ESTADO is 'ACTIVO' or 'CONCILIADO' are included,
        /// in IDAPERTURACAJA order. Unlike EstadoCaja, no register code limits the result.
        /// </summary>
        public DataTable ObtenerAvances(String oficina, String sucursal, String fecha, String usuario,int codCaja)
        {
            DataTable dt = new DataTable("PV_APERTURACAJA");
            String sql = "";
            try
            {
                sql = " SELECT * FROM dbo.PV_APERTURACAJA WITH (nolock)  WHERE SUCURSAL='" + sucursal + "'" +
                      " AND OFICINA='" + oficina + "' AND USUARIOCREACION='" + usuario + "' AND  (TIPO ='AVANCE_EFECTIVO' OR TIPO='CIERRE_CAJA') AND (ESTADO='ACTIVO' OR ESTADO='CONCILIADO') ORDER BY IDAPERTURACAJA";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// Returns the PV_DETALLES_APERTURA_CAJA lines that belong to one opening, advance or
        /// closing header, matched by IDAPERTURACAJA.
        /// </summary>
        public DataTable ObtenerDetallesAvances(Int64 IDAPERTURACAJA)
        {
            DataTable dt = new DataTable("PV_DETALLES_APERTURA_CAJA");
            String sql = "";
            try
            {
                sql = " SELECT * FROM dbo.PV_DETALLES_APERTURA_CAJA WITH (NOLOCK)  WHERE IDAPERTURACAJA="+IDAPERTURACAJA;
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// Returns the PV_APERTURACAJA header with the given IDAPERTURACAJA. The result holds one
        /// row when the id exists and none otherwise.
        /// </summary>
        public DataTable ObtenerCabecera(Int64 IDAPERTURACAJA)
        {
            DataTable dt = new DataTable("PV_APERTURACAJA");
            String sql = "";
            try
            {
                sql = " SELECT * FROM dbo.PV_APERTURACAJA WITH (NOLOCK)  WHERE IDAPERTURACAJA=" + IDAPERTURACAJA;
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Joins the invoice master to its payment breakdown on series, office, branch and document
        /// type. Each invoice appears once per matching tbl_desglosecanc row, so an invoice paid in
        /// two ways yields two rows.
        /// </summary>
        public DataTable ObtenerVentasDiarias(String fechaInic, String fechaFin, String sucursal, String oficina, String usuario)
        {
            DataTable dt = new DataTable("PV_DETALLES_APERTURA_CAJA");
            String sql = "";
            try
            {

               // The invoice timestamp is rebuilt as style 111 plus a space plus style 108, for
               // example 'yyyy/mm/dd 14:05:09', and compared as text. fechaInic and fechaFin must
               // use the same zero-padded layout, and both ends are inclusive.
               sql = " SELECT * FROM dbo.tbl_maestrofact AS MF WITH (nolock) INNER JOIN dbo.tbl_desglosecanc AS DC WITH (NOLOCK) " +
                     " ON  MF.Serie_Factura = DC.Serie_Factura AND MF.Oficina = DC.Oficina AND MF.Sucursal = DC.Sucursal" +
                     " AND MF.tipo_documento = DC.tipo_documento " +
                     " AND CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '"
                     + fechaInic + "' AND  CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '"
                     + fechaFin + "' " +
                     " AND MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "'  " +
                     " AND UserId='" + usuario + "'";
                 
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// Gives one row per invoice payment line with the invoice number and series, the
        /// payment-form code and its description, the amount and the card. Rows are filtered by the
        /// time window, branch, office and user, and sorted by invoice number.
        /// </summary>
        public DataTable ObtenerFacturasFPago(String fechaInic, String fechaFin, String sucursal, String oficina,int estacionID, String usuario)
        {
            DataTable dt = new DataTable("PV_FACTURAS_FORMASPAGO");
            String sql = "";
            try
            {
                // The time-window conditions sit in the ON clause of the tbl_formapago inner join.
                // For inner joins this filters rows exactly as a WHERE clause would.
                sql = " SELECT mf.numero_factura,mf.Serie_Factura, dc.forma_pago,dc.valor,FP.descripcion,DC.tarjeta FROM  dbo.tbl_maestrofact AS MF " +
                " WITH (nolock) INNER JOIN dbo.tbl_desglosecanc AS DC WITH (nolock) ON   MF.Serie_Factura = DC.Serie_Factura " +
                " AND MF.Oficina = DC.Oficina AND MF.Sucursal = DC.Sucursal AND MF.tipo_documento = DC.tipo_documento "+
                " INNER JOIN dbo.tbl_formapago AS FP WITH (nolock) ON DC.forma_pago=FP.forma_pago AND  CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '" +
                " + CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '"
                + fechaInic + "' AND  CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '"
                + fechaFin + "' " + " AND MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "' AND MF.UserId='" + usuario + "'  ORDER BY NUMERO_FACTURA";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// estacionID chooses between two shapes of card-sales data. The same time, branch and
        /// office filters apply to both.
        /// </summary>
        public DataTable ObtenerVentasTarjetas(String fechaInic, String fechaFin, String sucursal, String oficina, int estacionID, String usuario)
        {
            DataTable dt = new DataTable("PV_DETALLES_APERTURA_CAJA");
            String sql = "";
            try
            {
                // Any value other than -1 gives one total per card and payment form for the given
                // user, summed with SUM(DC.VALOR) and grouped by card, name and form.
                if (estacionID != -1)
                {
                    sql = " SELECT T.TARJETA, T.NOMBRE,SUM(DC.VALOR) AS VALOR,DC.FORMA_PAGO " +
                   " FROM dbo.tbl_maestrofact AS MF WITH (nolock) INNER JOIN dbo.tbl_desglosecanc AS DC WITH (NOLOCK) " +
                   " ON  MF.Serie_Factura = DC.Serie_Factura AND MF.Oficina = DC.Oficina AND MF.Sucursal = DC.Sucursal" +
                   " AND MF.tipo_documento = DC.tipo_documento " +
                   " INNER JOIN dbo.tbl_tarjetas  AS T WITH (nolock) ON  T.FORMA_PAGO=DC.FORMA_PAGO AND T.TARJETA=DC.TARJETA AND " +
                   " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '"
                   + fechaInic + "' AND  CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '"
                   + fechaFin + "' " +
                   " AND MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "'  " +
                   " AND UserId='" + usuario + "'  GROUP BY T.TARJETA,T.NOMBRE,DC.FORMA_PAGO";
                } else
                {
                    // With estacionID -1 the rows are not summed and the user is ignored. Each
                    // card payment line of every user comes back with its invoice series and
                    // FECHA_FACTURA.
                    sql = " SELECT T.TARJETA, T.NOMBRE,DC.VALOR,DC.FORMA_PAGO,DC.SERIE_FACTURA,MF.FECHA_FACTURA " +
                   " FROM dbo.tbl_maestrofact AS MF WITH (nolock) INNER JOIN dbo.tbl_desglosecanc AS DC WITH (NOLOCK) " +
                   " ON  MF.Serie_Factura = DC.Serie_Factura AND MF.Oficina = DC.Oficina AND MF.Sucursal = DC.Sucursal" +
                   " AND MF.tipo_documento = DC.tipo_documento " +
                   " INNER JOIN dbo.tbl_tarjetas  AS T WITH (nolock) ON  T.FORMA_PAGO=DC.FORMA_PAGO AND T.TARJETA=DC.TARJETA AND " +
                   " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '"
                   + fechaInic + "' AND  CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '"
                   + fechaFin + "' " +
                   " AND MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "' ";

                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Same two-shape pattern as ObtenerVentasTarjetas, but for the payment forms listed in
        /// formapago, joined to tbl_formapago for their descriptions. The forma_pago code is also
        /// returned as TARJETA, so the result has the same columns as the card query.
        /// </summary>
        public DataTable ObtenerVentasConvSeg(String fechaInic, String fechaFin, String sucursal, String oficina,int estacionID, String usuario, String formapago)
        {
            DataTable dt = new DataTable("PV_DETALLES_APERTURA_CAJA");
            String sql = "";
            try
            {
                if (estacionID != -1)
                {
                  // Rows are not grouped in either branch. This branch keeps one row per payment
                  // line for the given user.
                  sql = "  SELECT dc.forma_pago AS TARJETA,FP.descripcion,DC.valor,DC.forma_pago " +
                  " FROM dbo.tbl_maestrofact AS MF WITH (nolock) INNER JOIN " +
                  " dbo.tbl_desglosecanc AS DC WITH (NOLOCK) ON " +
                  " MF.Serie_Factura = DC.Serie_Factura AND " +
                  " MF.Oficina = DC.Oficina AND MF.Sucursal = DC.Sucursal" +
                  " AND MF.tipo_documento = DC.tipo_documento " +
                  " INNER JOIN " +
                  " dbo.tbl_formapago AS FP ON DC.forma_pago=FP.forma_pago AND " +
                  " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+ " +
                  " CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '" + fechaInic + "'" +
                  " AND  " +
                  " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+ " +
                  " CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '" + fechaFin + "' " +
                  " AND  MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "'  " +
                  " AND USERId='" + usuario + "' AND DC.forma_pago IN (" + formapago + ")";
                } else
                {
                    // The -1 branch drops the user filter and adds the invoice series and date to
                    // each row.
                    sql = "  SELECT dc.forma_pago AS TARJETA,FP.descripcion,DC.valor,DC.forma_pago,DC.SERIE_FACTURA,MF.FECHA_FACTURA " +
                  " FROM dbo.tbl_maestrofact AS MF WITH (nolock) INNER JOIN " +
                  " dbo.tbl_desglosecanc AS DC WITH (NOLOCK) ON " +
                  " MF.Serie_Factura = DC.Serie_Factura AND " +
                  " MF.Oficina = DC.Oficina AND MF.Sucursal = DC.Sucursal" +
                  " AND MF.tipo_documento = DC.tipo_documento " +
                  " INNER JOIN " +
                  " dbo.tbl_formapago AS FP ON DC.forma_pago=FP.forma_pago AND " +
                  " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+ " +
                  " CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '" + fechaInic + "'" +
                  " AND  " +
                  " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+ " +
                  " CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '" + fechaFin + "' " +
                  " AND  MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "' " +
                  " AND DC.forma_pago IN (" + formapago + ")";
                }

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns all PV_APERTURACAJA rows whose FECHAHORACERRADA falls in the inclusive text
        /// window for a branch and office, across every user and TIPO. Rows with a NULL
        /// FECHAHORACERRADA give a NULL comparison, so they never match.
        /// </summary>
        public DataTable ObtenerCabAvances(String fechaInic, String fechaFin, String sucursal, String oficina)
        {
            DataTable dt = new DataTable("PV_DETALLES_APERTURA_CAJA");
            String sql = "";
            try
            {

                sql = " SELECT * FROM dbo.PV_APERTURACAJA WITH (NOLOCK) WHERE " +
                      "  CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108) >= '"
                      + fechaInic + "' AND  CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108) <= '"
                      + fechaFin + "' " +
                      " AND  SUCURSAL='" + sucursal + "' AND OFICINA='" + oficina + "'";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// Same invoice-payment join and time window as ObtenerVentasDiarias, but for every user of
        /// the branch and office. It returns every column of both tables.
        /// </summary>
        public DataTable ObtenerResumenDiarioVentas(String fechaInic, String fechaFin, String sucursal, String oficina)
        {
            DataTable dt = new DataTable("PV_DETALLES_APERTURA_CAJA");
            String sql = "";
            try
            {
            sql = " SELECT * FROM dbo.tbl_maestrofact AS MF WITH (nolock) INNER JOIN dbo.tbl_desglosecanc AS DC WITH (NOLOCK) " +
                 " ON  MF.Serie_Factura = DC.Serie_Factura AND MF.Oficina = DC.Oficina AND MF.Sucursal = DC.Sucursal" +
                 " AND MF.tipo_documento = DC.tipo_documento AND " +
                 " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '"
                 + fechaInic + "' AND  CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '"
                 + fechaFin + "' " +
                 " AND MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "' ";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns invoice detail lines for the product codes in prods, inside the time window and
        /// office, with a signed amount in TOTALCARGA.
        /// </summary>
        public DataTable ObtenerVentasPines(String fechaInic, String fechaFin, String sucursal, String oficina,String prods, String usuario)
        {
            DataTable dt = new DataTable("PV_DETALLES_APERTURA_CAJA");
            String sql = "";
            try
            {
                // An empty usuario means all users. Any other value adds MF.USERID to the filter.
                if(usuario.Equals(""))
                { 
                // TOTALCARGA is cantidad*precio + Total_Iva_Item, negated when the detail's
                // tipo_documento is 'D'. For example 2 * 3.50 + 0.84 = 7.84, and a 'D' line gives
                // -7.84, so summing the column nets those lines off. Master and detail are joined
                // on Serie_Factura alone.
                sql = " SELECT  DF.codigo_producto,RTRIM(A.descripcion) AS DESCRIPCION, DF.cantidad,DF.precio,DF.precio_total,DF.Total_Iva_Item,DF.descuento, "+
                      " CASE WHEN df.tipo_documento = 'D' THEN ((DF.cantidad*DF.precio)+DF.Total_Iva_Item) *-1 "+
                      " ELSE ((DF.cantidad*DF.precio)+DF.Total_Iva_Item) END AS TOTALCARGA, MF.tipo_documento  "+
                      " FROM dbo.tbl_maestrofact AS MF WITH (nolock) "+
                      " INNER JOIN dbo.tbl_detallefact AS DF WITH (NOLOCK) " +
                      " ON  MF.Serie_Factura = DF.Serie_Factura INNER JOIN " +
                      " dbo.tbl_articulos AS A WITH (NOLOCK) ON  DF.codigo_producto=A.CODIGO AND " +
                      " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '"
                   + fechaInic + "' AND  CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '"
                   + fechaFin + "' " +
                      " AND MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "' " +    
                      "  WHERE DF.CODIGO_PRODUCTO IN (" + prods + ")";
                } else
                {
                    sql = " SELECT  DF.codigo_producto,RTRIM(A.descripcion) AS DESCRIPCION, DF.cantidad,DF.precio,DF.precio_total,DF.Total_Iva_Item,DF.descuento, " +
                   " CASE WHEN df.tipo_documento = 'D' THEN ((DF.cantidad*DF.precio)+DF.Total_Iva_Item) *-1 " +
                   " ELSE ((DF.cantidad*DF.precio)+DF.Total_Iva_Item) END AS TOTALCARGA, MF.tipo_documento  " +
                   " FROM dbo.tbl_maestrofact AS MF WITH (nolock) " +
                   " INNER JOIN dbo.tbl_detallefact AS DF WITH (NOLOCK) " +
                   " ON  MF.Serie_Factura = DF.Serie_Factura INNER JOIN " +
                   " dbo.tbl_articulos AS A WITH (NOLOCK) ON  DF.codigo_producto=A.CODIGO AND " +
                   " CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) >= '"
                + fechaInic + "' AND  CONVERT(varchar,CONVERT(DATETIME, MF.fechaHora_Factura),111)+' '+CONVERT(varchar,CONVERT(DATETIME,MF.fechaHora_Factura),108) <= '"
                + fechaFin + "' " +
                   " AND MF.Sucursal='" + sucursal + "'  AND MF.Oficina='" + oficina + "'  AND MF.USERID='" +usuario+ "' " +
                   "  WHERE DF.CODIGO_PRODUCTO IN (" + prods + ")";
                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            
        }
        /// <summary>
        /// Loads the whole pv_prods_pines table. Its product codes can be joined into the prods
        /// list that ObtenerVentasPines expects.
        /// </summary>
        public DataTable ObtenerProdsPines()
        {
            DataTable dt = new DataTable("pv_prods_pines");
            String sql = "";
            try
            {
                sql = " SELECT * FROM pv_prods_pines WITH (NOLOCK)";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Chooses one query by the TIPO code and renames the result table to the base table it
        /// reads. The if blocks test distinct literals, so at most one matches. oficina, sucursal,
        /// fecha and usuario are used differently per code, and some codes ignore them.
        /// </summary>
        public DataTable ObtenerEstructura(String TIPO, String oficina, String sucursal, String fecha,String usuario)
        {
            DataTable dt = new DataTable("dtdatos");
            String sql = "";
            try
            {
                // "C": active register openings of a user in an office and branch, with no
                // register-code filter.
                if (TIPO.Equals("C"))
                {
                    dt.TableName = "PV_APERTURACAJA";
                    sql = " SELECT * FROM dbo.PV_APERTURACAJA with (nolock)  WHERE OFICINA='" + oficina + "' AND SUCURSAL='"+sucursal+"'" +
                          " AND USUARIOCREACION='"+usuario+"' AND TIPO='APERTURA_CAJA' AND ESTADO='ACTIVO'";
                }
                // "TCIERRES": builds a drop-down list of the user's closed registers on one day. A
                // first row, FECHA '-1' with a prompt text, is added with UNION ALL ahead of the
                // real rows.
                if (TIPO.Equals("TCIERRES"))
                {
                    dt.TableName = "PV_APERTURACAJA";
                    // FECHA is the closing timestamp text. FECHACAJA is 'C-' + CODCAJAREG + '-' +
                    // that timestamp, so register 3 shows as 'C-3-yyyy/mm/dd hh:mi:ss'. fecha must
                    // be 'yyyy/mm/dd', because ' 00:00:00' and ' 23:59:59' are appended to make
                    // the day's bounds.
                    sql = " SELECT '-1' AS FECHA,'[SELECCIONE UNA OPCIÓN]' AS FECHACAJA" +
                          "  UNION ALL"+
                          "  SELECT CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108) AS FECHA," +
                          "'C-'+CONVERT(varchar,CODCAJAREG)+'-'+(CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108))" +
                          " AS FECHACAJA" +
                          "  FROM dbo.PV_APERTURACAJA with (nolock)  WHERE OFICINA='" + oficina + "' AND SUCURSAL='" + sucursal + "'" +
                          " AND  USUARIOCREACION='" + usuario + "' AND TIPO='CIERRE_CAJA' AND ESTADO='CERRADA' AND " +
                          " CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108) >='" + fecha + " 00:00:00' AND " +
                          " CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108) <='" + fecha + " 23:59:59'";
                }
                // "TCABCIERRES": headers whose closing timestamp text equals fecha exactly. This
                // fits a FECHA value taken from the "TCIERRES" list, and it matches across all
                // offices and users.
                if (TIPO.Equals("TCABCIERRES"))
                {
                    dt.TableName = "PV_APERTURACAJA";
                    sql = " SELECT * FROM dbo.PV_APERTURACAJA WITH (NOLOCK)  WHERE " +
                          " CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108)='" + fecha + "'";
                }
                // "TDETCIERRES": the usuario argument carries a comma-separated list of
                // IDAPERTURACAJA ids, not a user. Detail lines come back joined to their headers.
                if (TIPO.Equals("TDETCIERRES"))
                {
                    dt.TableName = "PV_APERTURACAJA";
                    sql = " SELECT * FROM dbo.PV_DETALLES_APERTURA_CAJA DA (NOLOCK) INNER JOIN dbo.PV_APERTURACAJA  AS A(NOLOCK) ON DA.IDAPERTURACAJA=A.IDAPERTURACAJA WHERE DA.IDAPERTURACAJA IN ("+usuario+")";
                }

                // "D": active advance and closing detail lines of a user in an office and branch.
                if (TIPO.Equals("D"))
                {
                    dt.TableName = "PV_DETALLES_APERTURA_CAJA";
                    sql = " SELECT * FROM dbo.PV_DETALLES_APERTURA_CAJA with (nolock) WHERE OFICINA='" + oficina + "' AND SUCURSAL='" + sucursal + "'" +
                          " AND USUARIOCREACION='" + usuario + "' AND (TIPO='AVANCE_EFECTIVO' OR  TIPO='CIERRE_CAJA') AND ESTADO='ACTIVO'";
                }
                // "CCIERRE": openings of the user whose ESTADO is 'CONCILIADO' rather than
                // 'ACTIVO'.
                if (TIPO.Equals("CCIERRE"))
                {
                    dt.TableName = "PV_APERTURACAJA";
                    sql = " SELECT * FROM dbo.PV_APERTURACAJA with (nolock)  WHERE OFICINA='" + oficina + "' AND SUCURSAL='"+sucursal+"'" +
                         " AND USUARIOCREACION='"+usuario+"' AND TIPO='APERTURA_CAJA' AND ESTADO='CONCILIADO'";
                }
                // "DCIERRE" and "DAVANCES" use the same TIPO and ESTADO filter. They read the
                // detail table and the header table respectively.
                if (TIPO.Equals("DCIERRE"))
                {
                    dt.TableName = "PV_DETALLES_APERTURA_CAJA";
                    sql = " SELECT * FROM dbo.PV_DETALLES_APERTURA_CAJA with (nolock) WHERE OFICINA='" + oficina + "' AND SUCURSAL='" + sucursal + "'" +
                          " AND USUARIOCREACION='" + usuario + "' AND (TIPO='AVANCE_EFECTIVO' OR  TIPO='CIERRE_CAJA') AND ESTADO='CONCILIADO'";
                }
                if (TIPO.Equals("DAVANCES"))
                {
                    dt.TableName = "PV_APERTURACAJA";
                    sql = " SELECT * FROM dbo.PV_APERTURACAJA with (nolock) WHERE OFICINA='" + oficina + "' AND SUCURSAL='" + sucursal + "'" +
                          " AND USUARIOCREACION='" + usuario + "' AND (TIPO='AVANCE_EFECTIVO' OR  TIPO='CIERRE_CAJA') AND ESTADO='CONCILIADO'";
                }
                // "CCAB" and "CDET": every 'CONCILIADO' header or detail row of the user, whatever
                // its TIPO.
                if (TIPO.Equals("CCAB"))
                {
                    dt.TableName = "PV_APERTURACAJA";
                    sql = " SELECT * FROM dbo.PV_APERTURACAJA with (nolock) WHERE OFICINA='" + oficina + "' AND SUCURSAL='" + sucursal + "'" +
                          " AND USUARIOCREACION='" + usuario + "' AND ESTADO='CONCILIADO'";
                }
                if (TIPO.Equals("CDET"))
                {
                    dt.TableName = "PV_DETALLES_APERTURA_CAJA";
                    sql = " SELECT * FROM dbo.PV_DETALLES_APERTURA_CAJA with (nolock) WHERE OFICINA='" + oficina + "' AND SUCURSAL='" + sucursal + "'" +
                          " AND USUARIOCREACION='" + usuario + "' AND ESTADO='CONCILIADO'";
                }
                // When TIPO matches none of the codes, sql is still the empty string set at the
                // start, and that is what gets passed to CrearComando.
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Computes the next IDAPERTURACAJA as the current maximum plus one. This is a plain read,
        /// not a reservation, so two callers that read the same maximum get the same number.
        /// </summary>
        public Int64 ObtenerCodigo()
        {
            DataTable dt = new DataTable("PV_DETALLES_APERTURA_CAJA");
            String sql = "";
            try
            {
                sql = " SELECT MAX(IDAPERTURACAJA) as CODIGO FROM dbo.PV_APERTURACAJA with (nolock)";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                if (dt.Rows.Count > 0)
                {
                    // With no rows in PV_APERTURACAJA, MAX returns NULL, its ToString() is empty,
                    // and the method returns 1 as the first id.
                    if (dt.Rows[0]["CODIGO"].ToString().Equals(""))
                    {
                        return 1;
                    }
                    // Example: a maximum of 41 returns 42. The value goes through Convert.ToInt32
                    // before it is widened back to Int64.
                    return (Convert.ToInt32(dt.Rows[0]["CODIGO"].ToString())) + 1;
                }
                else
                {
                    // -1 is returned only when Recuperar yields no row at all.
                    return -1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
       /// <summary>
       /// Uses only the first table of the DataSet. Its copy is handed to Grabar after
       /// CrearTransaccion and before Commit. What happens to each row is decided by Grabar from
       /// the table as prepared by the caller.
       /// </summary>
       public bool borrarDetallesAperturaCaja(DataSet ds) 
       {
           IDbTransaction myTransaction = CrearTransaccion();
            try
            {
                // Copy() gives Grabar a separate table, so the caller's DataSet object is never
                // the one Grabar works on.
                DataTable dtAperturaCaja = ds.Tables[0].Copy();

                if (dtAperturaCaja.Rows.Count > 0)
                {
                    this.Grabar(dtAperturaCaja);
                }

                myTransaction.Commit();
                return true;
            }
            catch (Exception)
            {
                if (myTransaction != null)
                {
                    myTransaction.Rollback();
                }
                return false;
            }
            finally
            {
                // The connection is closed whatever the outcome, so every call needs a new
                // CrearTransaccion.
                if (myTransaction != null)
                {
                    if (myTransaction.Connection != null)
                    {
                        myTransaction.Connection.Close();
                    }
                    myTransaction = null;
                }
            }
        }
       /// <summary>
       /// Saves the opening, advance or closing data in one transaction. The DataSet needs at least
       /// five tables in fixed positions: header, header details, closing, closing details, and
       /// advances to cancel. A missing position throws inside the try, so the method returns
       /// false.
       /// </summary>
       public bool guardarAperturaCaja(DataSet dsAperturaCaja) 
       {
           IDbTransaction myTransaction = CrearTransaccion();
            try
            {
                DataTable dtAperturaCaja = dsAperturaCaja.Tables[0].Copy();
                DataTable dtDetallesApertura = dsAperturaCaja.Tables[1].Copy();
                DataTable dtCierreCaja = dsAperturaCaja.Tables[2].Copy();
                DataTable dtDetallesCierre = dsAperturaCaja.Tables[3].Copy();
                DataTable dtAnularAvances = dsAperturaCaja.Tables[4].Copy();
                
                // With an empty closing table only the header, its details and the cancellations
                // are written. Tables[3] is then ignored even if it has rows.
                if (dtCierreCaja.Rows.Count == 0)
                {
                    if (dtAperturaCaja.Rows.Count > 0)
                    {
                        this.Grabar(dtAperturaCaja);
                    }
                    if (dtDetallesApertura.Rows.Count > 0)
                    {
                        this.Grabar(dtDetallesApertura);
                    }
                    if (dtAnularAvances.Rows.Count > 0)
                    {
                        this.Grabar(dtAnularAvances);
                    }
                }
                else
                {
                        // In the closing case both header tables are written before any detail
                        // table, and the cancellations come last. Empty tables are skipped so
                        // Grabar only sees tables with rows.
                        if (dtAperturaCaja.Rows.Count > 0)
                        {
                            this.Grabar(dtAperturaCaja);
                        }
                        if (dtCierreCaja.Rows.Count > 0)
                        {
                            this.Grabar(dtCierreCaja);
                        }
                        if (dtDetallesApertura.Rows.Count > 0)
                        {
                            this.Grabar(dtDetallesApertura);
                        }
                        if (dtDetallesCierre.Rows.Count > 0)
                        {
                            this.Grabar(dtDetallesCierre);
                        }
                        if (dtAnularAvances.Rows.Count > 0)
                        {
                            this.Grabar(dtAnularAvances);
                        }
                }
                // Commit is reached only after every Grabar call succeeded. An exception from any
                // of them rolls back all earlier writes of this call.
                myTransaction.Commit();
                return true;
            }
            catch (Exception)
            {
                if (myTransaction != null)
                {
                    myTransaction.Rollback();
                }
                return false;
            }
            finally
            {
                if (myTransaction != null)
                {
                    if (myTransaction.Connection != null)
                    {
                        myTransaction.Connection.Close();
                    }
                    myTransaction = null;
                }
            }
        }
        /// <summary>
        /// Lists the agreements (CONVENIO_FAC) with their payment forms that are assigned to one
        /// office through CONVENIO_OFICINA. Inner joins drop any agreement not linked to that
        /// office.
        /// </summary>
        public DataTable ObtenerFormasPago(String Oficina)
        {
            try
            {
                DataTable dt = new DataTable("tbl_FormasPago");
                String sql = "SELECT * FROM dbo.CONVENIO_FAC AS cf WITH (nolock) INNER JOIN dbo.CONVENIO_FORMAPAGO AS cfp WITH (nolock) ON " +
                            " cf.ID_CONVENIO = cfp.ID_CONVENIO INNER JOIN dbo.CONVENIO_OFICINA AS CO ON cfp.ID_CONVENIO = CO.ID_CONVENIO " +
                            " WHERE CO.OFICINA='" + Oficina + "'";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Lists payment forms with their cards and any matching agreements. The oficina filter
        /// goes into the join condition, and Where becomes an optional WHERE clause.
        /// </summary>
        public DataTable ObtenerFormasPago(String Where, String Oficina)
        {
            
            try
            {
                DataTable dt = new DataTable("tbl_FormasPago");
                // An agreement matches a card by payment form and card code, or matches the
                // payment form directly when its abbreviation is 'CTA'. Because all joins are LEFT
                // OUTER, payment forms without cards or agreements still appear with NULL columns.
                String sql = "select c.*,fp.descripcion,fp.Estado as estadofp,fp.forma_pago as idformapago ,fp.abreviatura,vistaFacturacion, t.nombre,t.porcentaje_comision , t.codigo_alterno,t.plazo_vencimiento, t.tarjeta as idtarjeta , co.oficina, tipo_idemisor, numero_idemisor from tbl_formapago fp (nolock)  left outer join tbl_tarjetas t (nolock) on fp.forma_pago = t.forma_pago left outer join CONVENIO_FAC c (nolock) on (t.FORMA_PAGO = c.forma_pago and t.tarjeta = c.tarjeta ) or(fp.FORMA_PAGO = c.forma_pago and abreviatura = 'CTA') left outer join dbo.CONVENIO_OFICINA co (nolock) on c.id_convenio = co.id_convenio @OFICINA ";
                if (Oficina.Equals(""))
                {
                    sql = sql.Replace("@OFICINA", "");
                   
                }
                else
                {
                    // The office condition replaces the @OFICINA marker at the end of the last
                    // join's ON clause. So it only limits which CONVENIO_OFICINA rows attach; it
                    // does not remove payment-form rows from the result.
                    sql = sql.Replace("@OFICINA", " AND co.oficina = '" + Oficina + "'");
                   
                }
                if (!Where.Equals(""))
                {
                    // Where is added after the keyword, so the caller passes only the conditions,
                    // for example "fp.Estado = 'A'". An empty string leaves the result unfiltered.
                    sql = sql + " where " + Where;
                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Returns active discount barcodes (id_conv_barra other than 0) that are assigned to one
        /// office and branch, together with their agreement id. FECHA_INICIO and FECHA_FIN come
        /// back as 'yyyy/mm/dd' text.
        /// </summary>
        public DataTable ObtenerBarrasDesc(String Oficina, String Sucursal)
        {
            
            try
            {
                DataTable dt = new DataTable("CONVENIO_FAC_COD_BARRA");
                String sql = "SELECT cfb.id_conv_barra,cfb.cod_barra,cfb."+
                             "descripcion,cfb.porc_desc,cf.ID_CONVENIO,cfb.valida_empleado,"+
                             " cbo.ID_CONV_BARRA,cbo.OFICINA,cbo.SUCURSAL,"+
                             " CONVERT(varchar,CONVERT(DATETIME, CBO.FECHA_INICIO),111) AS FECHA_INICIO,"+
                             " CONVERT(varchar,CONVERT(DATETIME, CBO.FECHA_FIN),111) AS FECHA_FIN "+
                             " FROM dbo.CONVENIO_FAC cf WITH(NOLOCK) INNER JOIN dbo.CONVENIO_FAC_COD_BARRA cfb WITH(nolock) "+
                             " ON cf.id_conv_barra = cfb.id_conv_barra "+
                             " INNER JOIN dbo.CONVENIOS_COD_BARRA_OFICINAS AS CBO WITH(nolock) ON "+
                             " cfb.id_conv_barra = CBO.ID_CONV_BARRA "+
                             "WHERE cfb.estado='ACTIVO' AND cfb.id_conv_barra!=0 "+
                             " AND (((ES_INDEFINIDO  = 'S') or (convert(varchar,FECHA_INICIO_CONVENIO,111) <= convert(varchar,GETDATE(),111) "+
                             " and convert(varchar,FECHA_FIN_CONVENIO,111) >= convert(varchar,GETDATE(),111)))"+
                             " or (cf.FORMA_PAGO is null)) "+
                             " AND CBO.Oficina='" + Oficina + "' AND CBO.Sucursal='"+Sucursal+"'";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same filters as ObtenerBarrasDesc, and it adds the agreement's name, extra discount and
        /// commission.
        /// </summary>
        public DataTable ObtenerBarrasDescSinCon(String oficina,String Sucursal)
        {
            
            try
            {
                DataTable dt = new DataTable("CONVENIO_FAC_COD_BARRA");
                String sql = "SELECT cfb.id_conv_barra,cfb.cod_barra,cfb." +
                     "descripcion,cfb.porc_desc,cf.ID_CONVENIO,cfb.valida_empleado,cf.NOMBRE_CONVENIO,cf.DESCUENTO_ADICIONAL,cf.porc_comision," +
                     " cbo.ID_CONV_BARRA,cbo.OFICINA,cbo.SUCURSAL,"+
                     " CONVERT(varchar,CONVERT(DATETIME, CBO.FECHA_INICIO),111) AS FECHA_INICIO," +
                     " CONVERT(varchar,CONVERT(DATETIME, CBO.FECHA_FIN),111) AS FECHA_FIN" +
                     " FROM dbo.CONVENIO_FAC cf WITH(NOLOCK) RIGHT JOIN dbo.CONVENIO_FAC_COD_BARRA cfb WITH(nolock) "+
                     " ON cf.id_conv_barra = cfb.id_conv_barra "+
                     " inner join dbo.CONVENIOS_COD_BARRA_OFICINAS AS CBO WITH(nolock) ON " +
                     " cfb.id_conv_barra = CBO.ID_CONV_BARRA WHERE cfb.estado='ACTIVO' AND cfb.id_conv_barra!=0 "+
                     " AND (((ES_INDEFINIDO  = 'S') or (convert(varchar,FECHA_INICIO_CONVENIO,111) <= convert(varchar,GETDATE(),111) " +
                     " and convert(varchar,FECHA_FIN_CONVENIO,111) >= convert(varchar,GETDATE(),111))) or (cf.FORMA_PAGO is null)) "+
                     " AND  CBO.Oficina='" + oficina + "' AND CBO.Sucursal='"+Sucursal+"'";
                     
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// TOP(0) reads no rows but gives the PV_DEPOSITOSCAJA column layout. The caller fills the
        /// empty table and later passes it in the first position of guardarDepositos.
        /// </summary>
        public DataTable ObtenerEstrDepositos()
        {
            try
            {
                DataTable dt = new DataTable("PV_DEPOSITOSCAJA");
                String sql = "select top(0) * from PV_DEPOSITOSCAJA with (nolock) ";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the deposit data in one transaction, in a fixed order: deposits, movement
        /// headers, movement details, then movements. The DataSet needs four tables in those
        /// positions, and empty ones are skipped.
        /// </summary>
        public bool guardarDepositos(DataSet dsGuardaDepositos)
        {
             IDbTransaction myTransaction = CrearTransaccion();
            try
            {
                DataTable dtDepositos = dsGuardaDepositos.Tables[0].Copy();
                DataTable dtCabMovimientos = dsGuardaDepositos.Tables[1].Copy();
                DataTable dtDetMovimientos = dsGuardaDepositos.Tables[2].Copy();
                DataTable dtMovimientos = dsGuardaDepositos.Tables[3].Copy();
                
                if (dtDepositos.Rows.Count > 0)
                {
                    this.Grabar(dtDepositos);
                }
                if (dtCabMovimientos.Rows.Count > 0)
                {
                    this.Grabar(dtCabMovimientos);
                }
                if (dtDetMovimientos.Rows.Count > 0)
                {
                    this.Grabar(dtDetMovimientos);
                }
                if (dtMovimientos.Rows.Count > 0)
                {
                    this.Grabar(dtMovimientos);
                }
                
                // Commit happens only after all four writes succeed. Otherwise the catch rolls
                // back and returns false, and finally closes the connection either way.
                myTransaction.Commit();
                return true;
            }
            catch (Exception)
            {
                if (myTransaction != null)
                {
                    myTransaction.Rollback();
                }
                return false;
            }
            finally
            {
                if (myTransaction != null)
                {
                    if (myTransaction.Connection != null)
                    {
                        myTransaction.Connection.Close();
                    }
                    myTransaction = null;
                }
            }
        }
        /// <summary>
        /// Returns the cash-difference rows of one user and register for the opening day. fecha
        /// must be 'yyyy/mm/dd', because FECHA_APERTURA is compared through CONVERT style 111 with
        /// no time part.
        /// </summary>
        public DataTable ObtenerEstrDifCajas(String sucursal, String oficina, String fecha, String usuario,int codcaja)
        {
            
            try
            {
                DataTable dt = new DataTable("PV_DIFERENCIASCAJA");
                String sql = "SELECT * FROM dbo.PV_DIFERENCIASCAJA WITH (NOLOCK)  WHERE SUCURSAL='" + sucursal + "' AND OFICINA='"
                             + oficina + "' AND CONVERT(VARCHAR,FECHA_APERTURA,111)='" + fecha + "'  AND USUARIOCREACION='" + usuario + "' AND CODCAJAREG="+codcaja;
                     
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the difference-margin settings for offices. With a branch, it reads one office of
        /// that branch. With an empty branch, oficina is used as a comma-separated list inside IN
        /// (...).
        /// </summary>
        public DataTable ObtenerMargenPorFarmacia(String sucursal,String oficina)
        {
            try
            {
                DataTable dt = new DataTable("PV_OFICINA_MARGENDIFERENCIAS");

                String sql = "";
                if (!sucursal.Equals(""))
                {
                    sql = "SELECT * FROM dbo.PV_OFICINA_MARGENDIFERENCIAS WITH (NOLOCK)  WHERE OFICINA='"+oficina+"' AND SUCURSAL='"+sucursal+"'";
                }
                else
                {
                    sql = "SELECT * FROM dbo.PV_OFICINA_MARGENDIFERENCIAS WITH (NOLOCK)  WHERE OFICINA in(" + oficina + ")";
                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Same branch-or-list rule as ObtenerMargenPorFarmacia, applied to the PV_IMPRIMIROFICINAS
        /// settings.
        /// </summary>
        public DataTable ObtenerReimprFacts(String sucursal, String oficina)
        {
            
            try
            {
                DataTable dt = new DataTable("PV_IMPRIMIROFICINAS");

                String sql = "";
                if (!sucursal.Equals(""))
                {
                    sql = "SELECT * FROM dbo.PV_IMPRIMIROFICINAS WITH (NOLOCK)  WHERE OFICINA='" + oficina + "' AND SUCURSAL='" + sucursal + "'";
                }
                else
                {
                    sql = "SELECT * FROM dbo.PV_IMPRIMIROFICINAS WITH (NOLOCK)  WHERE OFICINA in(" + oficina + ")";
                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reports whether the user has an active 'APERTURA_CAJA' row on the given register and
        /// office. It returns the text "CAJA_ABIERTA" when at least one row exists and
        /// "CAJA_CERRADA" otherwise. There is no try/catch, so query errors reach the caller
        /// unchanged.
        /// </summary>
        public string esCajaAbierta(String oficina, String fecha, int idCajaReg, string usuario)
        {
            
            DataTable dt = new DataTable("PV_APERTURACAJA");

            string sql = "SELECT * FROM dbo.PV_APERTURACAJA WITH (NOLOCK)  WHERE USUARIOCREACION='" + usuario + "' AND TIPO='APERTURA_CAJA' " +
                         " AND ESTADO='ACTIVO' AND CODCAJAREG=" + idCajaReg + " AND OFICINA='" + oficina + "' AND ESTADO='ACTIVO'";
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(dt);

            if (dt.Rows.Count > 0)
            {
                return "CAJA_ABIERTA";
            }
            else
            {
                return "CAJA_CERRADA";
            }

        }
        /// <summary>
        /// Sums the cash advances ('AVANCE_EFECTIVO') a user recorded on one register and office on
        /// the day fecha, in 'yyyy/mm/dd' form, whatever their ESTADO.
        /// </summary>
        public decimal valEfectivo(String oficina, String fecha, int idCajaReg, string usuario)
        {
            
            DataTable dt = new DataTable("PV_APERTURACAJA");

            string sql = "SELECT SUM(VALORAPERTURA) AS TOTALAVANCES FROM dbo.PV_APERTURACAJA WITH (NOLOCK)  WHERE CONVERT(VARCHAR,FECHA_APERTURA,111)='" + fecha + "'" +
                      " AND TIPO='AVANCE_EFECTIVO' AND  USUARIOCREACION='" + usuario + "' AND CODCAJAREG=" + idCajaReg + " AND OFICINA='" + oficina + "'";
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(dt);

            if (dt.Rows.Count > 0)
            {
                // A day with no advances makes SUM return NULL, which becomes "" and then 0. Two
                // advances of 50 and 25.50 return 75.50.
                return Convert.ToDecimal(dt.Rows[0]["TOTALAVANCES"].ToString().Equals("") ? "0" : dt.Rows[0]["TOTALAVANCES"].ToString());
            }
            else
            {
                // -1 is returned only when Recuperar yields no row at all, which callers can tell
                // apart from a zero total.
                return -1;
            }

        }
        /// <summary>
        /// Returns every active detail line (advances and closings alike) of a user on one register
        /// in an office and branch. fecha is accepted but plays no part in the query.
        /// </summary>
        public DataTable obtenerTodosDetalles(String oficina, String fecha, int idCajaReg, string usuario,string sucursal)
        {
            DataTable dt;
            
            try
            {
                dt = new DataTable("PV_DETALLES_APERTURA_CAJA");

                string sql = "SELECT * FROM dbo.PV_DETALLES_APERTURA_CAJA with (nolock)  WHERE OFICINA='" + oficina + "'" +
                             " AND SUCURSAL='" + sucursal + "' AND USUARIOCREACION='" + usuario + "' AND CODCAJAREG=" + idCajaReg + " AND ESTADO='ACTIVO'";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the PV_FACTURACIONVENTAS rows of one user on one station. idCajaReg is matched
        /// against ESTACIONID here, whereas other methods match it against CODCAJAREG.
        /// </summary>
        public DataTable obtenerValorFactura(String oficina,  int idCajaReg, string usuario,string sucursal)
        {
            DataTable dt;
            
            try
            {
                dt = new DataTable("PV_FACTURACIONVENTAS");

                string sql = " SELECT * FROM dbo.PV_FACTURACIONVENTAS WITH (NOLOCK)  WHERE Sucursal='"+sucursal+"'" +
                             " AND Oficina='" + oficina + "'  AND ESTACIONID=" + idCajaReg + " AND UserId='" + usuario + "'";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a user list for a drop-down from the registers closed inside a text time window.
        /// A prompt row with '-1' in every key column comes first.
        /// </summary>
        public DataTable obtenerUsuariosOficina(String fechaDesde,String fechaHasta)
        {
            DataTable dt;
            String sql;
            try
            {
                dt = new DataTable("tbl_UsuariosBodega");
                // DISTINCT applies only to the second SELECT, giving one row per user, branch and
                // office. compania is a fixed literal, and idbodega repeats the office code.
                sql = " SELECT  '[SELECCIONE UNA OPCION]' AS usuario,'-1' AS sucursal,'-1' AS oficina,'-1' AS compania,'-1' AS idbodega " +
                     " UNION ALL"+
                     " SELECT  DISTINCT USUARIOCREACION AS usuario,sucursal,oficina,'002' AS compania,OFICINA AS idbodega " +
                      " FROM dbo.PV_APERTURACAJA WITH (NOLOCK) WHERE "+
                      "  CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108)>='" + fechaDesde + "' AND  " +
                      "  CONVERT(varchar,CONVERT(DATETIME, FECHAHORACERRADA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAHORACERRADA),108)<='" + fechaHasta + "'"; 

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the minimum-advance amounts whose date range includes fechaOficina, limited to
        /// those detailed for one branch and office. Only ESTADO 'ACTIVO' rows are returned.
        /// </summary>
        public DataTable obtenerAvancesOficina(String oficina, String sucursal,String fechaOficina)
        {
            DataTable dt;
            String sql;
            try
            {
                dt = new DataTable("tbl_UsuariosBodega");
                // Both range ends are inclusive 'yyyy/mm/dd' comparisons. An amount whose FECHAFIN
                // equals fechaOficina still applies on that day.
                sql = " SELECT     *FROM         PV_MINAVANCESVALORES AS MAV WITH (nolock) INNER JOIN dbo.PV_MINAVANCESDETALLES AS MVD " +
                      " WITH (nolock) ON  MAV.IDMINAVANCES = MVD.IDMINAVANCES AND MVD.SUCURSAL='"+sucursal+"' AND MVD.OFICINA='"+oficina+
                      "'  WHERE    ( (CONVERT(VARCHAR,MAV.FECHAINICIO,111) <= '"+fechaOficina+"') AND (CONVERT(VARCHAR,MAV.FECHAFIN,111) >= '"+fechaOficina+"'))" +
                      " AND MAV.ESTADO='ACTIVO'";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;

            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Finds minimum-advance rows whose FECHAFIN is strictly before fechaFin ('yyyy/mm/dd') and
        /// that are not yet marked 'CADUCADO'. An amount ending on fechaFin itself is not included.
        /// </summary>
        public DataTable obtenerAvancesCaducados(String fechaFin)
        {
            try
            {
                DataTable dt = new DataTable("PV_MINAVANCESVALORES");

                String sql = "  SELECT * FROM PV_MINAVANCESVALORES AS MAV WITH (nolock) WHERE (CONVERT(VARCHAR,MAV.FECHAFIN,111) < '" + fechaFin + "') AND ESTADO<>'CADUCADO'";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);

                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the whole numfacturas table as it stands, with no filter.
        /// </summary>
        public DataTable obtenerNumeroFactura()
        {
            try
            {
                DataTable dt = new DataTable("numfacturas");
                String sql = "  SELECT * FROM numfacturas with (nolock)";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Lists invoices with their customer, totals and a text Estatus ('ACTIVA' for estatus 'A',
        /// 'ANULADA' for any other value). Where adds an optional WHERE clause, and no try/catch
        /// wraps the query.
        /// </summary>
        public DataTable ObtenerFacturas(String Where)
        {
            DataTable dt = new DataTable("tbl_Facturas");
            // ANULAR comes from a LEFT JOIN to an active invoice whose numero_devolucion equals
            // this invoice's number in the same office and branch. It is 'SI' when no such return
            // exists, and otherwise the return's Serie_Factura. Several returns for one invoice
            // repeat its row.
            String sql = "select mf.tipo_documento, mf.numero_factura,mf.tipo_idcliente, mf.numero_idcliente,mf.fecha_factura,mf.totalfactura,mf.serie_factura, cli.nombre_razon,case when mf.estatus = 'A' then 'ACTIVA' else 'ANULADA' end as Estatus, mf.estacionid, mf.userid, mf.subtotal, mf.subtotal_noiva, mf.valoriva, mf.descuento_factura, mf.comentario ,mf.subtotalventa,mf.descuento,mf.totalfactura,ISNULL(mfd.Serie_Factura,'SI') ANULAR from tbl_maestrofact mf (nolock) inner join tbl_clientes cli (nolock) on mf.numero_idcliente = cli.numero_idcliente left JOIN dbo.tbl_maestrofact mfd WITH(NOLOCK)   ON mf.numero_factura=mfd.numero_devolucion and mfd.estatus='A'  AND mf.oficina=mfd.oficina AND mf.sucursal=mfd.Sucursal";
            if (!Where.Equals(""))
            {
                sql = sql + " WHERE " + Where;
            }
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }
        /// <summary>
        /// Returns the user's 'ACTIVO' register rows that were opened at or before fecha_factura.
        /// This is the only query in the class that binds its values as parameters.
        /// </summary>
        public DataTable SacaCajasActivasUsuario(String usuario, String fecha_factura)
        {
            DataTable dt = new DataTable("tbl_Facturas");
            string sql = " SELECT * FROM dbo.PV_APERTURACAJA WHERE USUARIOCREACION=@p0 AND ESTADO='ACTIVO' ";
            // Rebuilding FECHAHORAAPERTURA from styles 111 and 108 drops fractional seconds before
            // the comparison, so an opening at 08:15:30.250 counts as 08:15:30. @p1 is read with
            // style 111 and trimmed the same way.
            sql += " AND CONVERT( DATETIME, CONVERT(VARCHAR,FECHAHORAAPERTURA,111)+ ' '+ CONVERT(VARCHAR,FECHAHORAAPERTURA,108) ) <= ";
            sql +=  " CONVERT(DATETIME,CONVERT(VARCHAR,CONVERT(DATETIME,@p1,111),111)+' '+CONVERT(VARCHAR,CONVERT(DATETIME,@p1,111),108) ) ";         
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            // The two Parametro calls follow the order of @p0 and @p1 in the text. The user name
            // is trimmed, so stray spaces from the caller do not stop the match.
            Parametro(this.ComandoSelect, usuario.Trim());
            Parametro(this.ComandoSelect, fecha_factura);
            this.Recuperar(dt);
            return dt;
        }

        /// <summary>
        /// Lists invoice lines with article data. PRECIOTOTAL is cantidad*precio + total_iva_item.
        /// The quantity is also split into whole packs of valor_pos units (entero) and the units
        /// left over (fraccion).
        /// </summary>
        public DataTable ObtenerDetalleFacturas(String Where)
        {
            DataTable dt = new DataTable("tbl_DetalleFacturas");
            // Example: cantidad 25 with valor_pos 10 gives entero = CONVERT(INT, 2.5) = 2 and
            // fraccion = 25 - 2*10 = 5. A valor_pos of 0 makes the division fail, and with no
            // try/catch that error reaches the caller.
            String sql = "select art.codigo,serie_factura,secuencial,df.cantidad,df.precio,df.descuento, df.precio_total,df.valor_iva,total_iva_item,df.tipoproducto,art.DESCRIPCION, (df.cantidad*df.precio+total_iva_item) AS PRECIOTOTAL, art.valor_pos,CONVERT(INT, df.cantidad / art.valor_pos) entero,df.cantidad - (CONVERT(INT,df.cantidad/art.valor_pos)*art.valor_pos) fraccion from tbl_detallefact df (nolock) inner join tbl_articulos art (nolock) on df.codigo_producto = art.codigo";
            if (!Where.Equals(""))
            {
                sql = sql + " WHERE " + Where;
            }
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }
        /// <summary>
        /// codigos is placed inside IN (...) unchanged, so it must already be a comma-separated
        /// list of article codes.
        /// </summary>
        public DataTable ObtenerArticulos(String codigos)
        {
            DataTable dt = new DataTable("tbl_articulos");
            String sql = "SELECT * FROM dbo.tbl_articulos WITH(nolock) WHERE codigo IN (" + codigos + ") ";
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }
        /// <summary>
        /// Returns one row whose CODMEDICOS column holds the highest ID_MEDICOS plus one, or 1 when
        /// the table is empty (ISNULL turns the NULL maximum into 0). For example a maximum of 17
        /// gives 18. Like ObtenerCodigo, the number is read, not reserved.
        /// </summary>
        public DataTable ObtenerCODMedicos()
        {
            DataTable dt = new DataTable("PV_FACTURAS_MEDICOS");
            try
            {
                String sql = "SELECT ISNULL(MAX(ID_MEDICOS),0)+1 AS CODMEDICOS FROM dbo.PV_FACTURAS_MEDICOS WITH (NOLOCK) ";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// TOP 0 gives an empty table with the PV_FACTURAS_MEDICOS columns, ready for the caller to
        /// add new rows.
        /// </summary>
        public DataTable ObtenerEstrMedicos()
        {
            DataTable dt = new DataTable("PV_FACTURAS_MEDICOS");
            try
            {
                String sql = "SELECT TOP 0 * FROM dbo.PV_FACTURAS_MEDICOS WITH (NOLOCK) ";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Finds the active ('Activa') number-sequence rows for a company, branch, office, document
        /// type and estacionId, matched against NumeroSerieOficina. Only rows whose authorization
        /// expiry text is on or after Fecha are returned, so Fecha must be 'yyyy/mm/dd hh:mi:ss'.
        /// </summary>
        public DataTable ObtenerSecuencialFarm(String Compania, String Sucursal, String Oficina, String estacionId, String Fecha, String TipoDoc)
        {
            DataTable dt = new DataTable("Secuencia");
            String sql;
            try
            {
                sql = "SELECT * FROM dbo.Secuencia WITH (NOLOCK)  WHERE Compania='" + Compania + "' AND Sucursal='" + Sucursal + "' AND Oficina='" + Oficina + "'" +
                      " AND NumeroSerieOficina='" + estacionId + "' AND  tipo_doc='" + TipoDoc + "' AND CONVERT(varchar,CONVERT(DATETIME, Caducidad_Autorizacion_Doc),111)+" +
                      "' '+CONVERT(varchar,CONVERT(DATETIME,Caducidad_Autorizacion_Doc),108)>='" + Fecha + "'" +
                      " AND ESTADO_AUTORIZACION='Activa'";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lists physician-invoice rows inside an inclusive text time window for one TIPOMEDICO.
        /// The two if levels yield four query variants, and estacionId is not used in any of them.
        /// </summary>
        public DataTable ObtenerFacturasPsicotropicos(String FechaDesde, String fechaHasta, String estacionId,String tipoMedico,String usuario)
        {
            DataTable dt = new DataTable("PV_FACTURAS_MEDICOS");
            String sql;
            try
            {
                sql = "";
                // A non-empty usuario adds a USUARIOCREACION filter; an empty one covers all
                // users.
                if (!usuario.Equals(""))
                {
                    // Only the type "MED. FRECUENTE" is further limited to TIPO_FACTURA 'CANJE'.
                    // Every other type returns all of its invoice kinds.
                    if (!tipoMedico.Equals("MED. FRECUENTE"))
                    {
                        sql = "SELECT * FROM dbo.PV_FACTURAS_MEDICOS WITH (NOLOCK) WHERE  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)>='" +
                              FechaDesde + "' AND  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)<= '"
                              + fechaHasta + "'  AND TIPOMEDICO='" + tipoMedico + "' AND USUARIOCREACION='" + usuario + "'";
                    }
                    else
                    {
                        sql = "SELECT * FROM dbo.PV_FACTURAS_MEDICOS WITH (NOLOCK) WHERE  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)>='" +
                         FechaDesde + "' AND  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)<= '"
                         + fechaHasta + "'  AND TIPOMEDICO='" + tipoMedico + "' AND TIPO_FACTURA='CANJE' AND USUARIOCREACION='" + usuario + "'";
                    }
                }
                else
                {
                    if (!tipoMedico.Equals("MED. FRECUENTE"))
                    {

                        sql = "SELECT * FROM dbo.PV_FACTURAS_MEDICOS WITH (NOLOCK) WHERE  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)>='" +
                              FechaDesde + "' AND  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)<= '"
                              + fechaHasta + "'  AND TIPOMEDICO='" + tipoMedico + "'";

                    }
                    else
                    {

                        sql = "SELECT * FROM dbo.PV_FACTURAS_MEDICOS WITH (NOLOCK) WHERE  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)>='" +
                          FechaDesde + "' AND  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)<= '"
                          + fechaHasta + "'  AND TIPOMEDICO='" + tipoMedico + "' AND TIPO_FACTURA='CANJE'";

                    }

                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Lists promotion-invoice rows in an inclusive text time window. A non-empty usuario is
        /// matched against USUARIOFACTURA, and an empty one covers all users. estacionId is not
        /// used.
        /// </summary>
        public DataTable ObtenerFacturasPromociones(String FechaDesde, String fechaHasta, String estacionId, String usuario)
        {
            DataTable dt = new DataTable("Secuencia");
            String sql;
            try
            {
                sql = "";
                if (!usuario.Equals(""))
                {
                    sql = " SELECT * FROM dbo.TBL_PROMOCIONES_FACTURAS WITH (NOLOCK) WHERE  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)>='" +
                          FechaDesde + "' AND  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)<= '"
                          + fechaHasta + "'  AND USUARIOFACTURA='" + usuario + "'";

                }
                else
                {
                    sql = " SELECT * FROM dbo.TBL_PROMOCIONES_FACTURAS WITH (NOLOCK) WHERE  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)>='" +
                          FechaDesde + "' AND  CONVERT(varchar,CONVERT(DATETIME, FECHAFACTURA),111)+' '+CONVERT(varchar,CONVERT(DATETIME,FECHAFACTURA),108)<= '"
                          + fechaHasta + "' ";
                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Lists payment forms with their cards through a LEFT OUTER JOIN, so forms without cards
        /// appear once with NULL card columns. Unlike ObtenerFormasPago, no agreement tables are
        /// joined.
        /// </summary>
        public DataTable ObtenerFPagoSinConvenios(String where) 
        {
            DataTable dt = new DataTable("tbl_formapago");
            try
            {
                String sql = "select fp.descripcion,fp.Estado as estadofp,fp.forma_pago as idformapago ,fp.abreviatura,vistaFacturacion,  t.nombre,t.porcentaje_comision , t.codigo_alterno,t.plazo_vencimiento, t.tarjeta as idtarjeta  , tipo_idemisor, numero_idemisor  from tbl_formapago fp (nolock)   left outer join tbl_tarjetas t (nolock) on  fp.forma_pago = t.forma_pago ";
                if (!where.Equals(""))
                {
                    // where is added after the keyword, so the caller supplies only the
                    // conditions. An empty string returns every payment form.
                    sql = sql + "where " + where;
                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);

                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
           
        }

        /// <summary>
        /// Reads prescription headers from PV_CABECERA_SALDOS, with optional caller-written
        /// conditions added after "where ".
        /// </summary>
        public DataTable ObtenerCabReceta(String where)
        {
            DataTable dt = new DataTable("PV_CABECERA_SALDOS");
            try
            {
                String sql = "SELECT * FROM dbo.PV_CABECERA_SALDOS WITH (NOLOCK) ";
                if (!where.Equals(""))
                {
                    sql = sql + "where " + where;
                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);

                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads prescription balance lines from PV_SALDOS_RECETA, with the same optional where
        /// rule as ObtenerCabReceta.
        /// </summary>
        public DataTable ObtenerDetReceta(String where)
        {
            DataTable dt = new DataTable("PV_SALDOS_RECETA");
            try
            {
                String sql = "SELECT * FROM PV_SALDOS_RECETA WITH (NOLOCK) ";
                if (!where.Equals(""))
                {
                    sql = sql + "where " + where;
                }
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);

                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns NUM_DSCTO, the highest ID_PLAN of type 'DC' for one branch and office plus one.
        /// There is no ISNULL, so when no plan exists yet the single row holds DBNull and the
        /// caller must handle that.
        /// </summary>
        public DataTable ObtenerMaxCabeceraDcto(String sucursal, String oficina)
        {
            DataTable dt = new DataTable("PV_SALDOS_RECETA");
            try
            {
                String sql = "select MAX(ID_PLAN)+1 AS NUM_DSCTO from dbo.PLAN_DESCUENTOCAB with (nolock) "+
                             " where sucursal='"+sucursal+"' and oficina='"+oficina+"'"+
                             "and tipo='DC'";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dt);

                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Saves discounts, gifts and a third table in one main transaction. The third table goes
        /// to a second database when it is named "C_MOVIMIENTOS". The result is "OK" on success or
        /// the exception message on failure, so callers compare the returned text.
        /// </summary>
        public String guardarDescuentosCaja(DataSet dsDescuentoCaja)
        {
            IDbTransaction myTransaction = CrearTransaccion();
            IDbTransaction myTransaccion2 = null;
            // The main connection is kept in its own variable so finally can still close it.
            IDbConnection conexion = myTransaction.Connection, conexion2 = null;
                try
                {

                    DataTable dtDescuentos = dsDescuentoCaja.Tables[0].Copy();
                    DataTable dtRegalos = dsDescuentoCaja.Tables[1].Copy();
                    DataTable dtConveDesc = dsDescuentoCaja.Tables[2].Copy();


                    // A third table that arrives named "CONVENIOS_COD_BARRA_OFICINASAUX" is
                    // renamed to "CONVENIOS_COD_BARRA_OFICINAS" before Grabar receives it, so
                    // Grabar sees the second name.
                    if (dtConveDesc.TableName.Equals("CONVENIOS_COD_BARRA_OFICINASAUX"))
                    {
                        dtConveDesc.TableName = "CONVENIOS_COD_BARRA_OFICINAS";
                    }

                    if (dtDescuentos.Rows.Count > 0)
                    {
                        this.Grabar(dtDescuentos);
                    }
                    if (dtRegalos.Rows.Count > 0)
                    {
                        this.Grabar(dtRegalos);
                    }
                    //Para guardar los movimientos bancarios por afectación de devoluciones y recibos anulados
                    //mediante depósitos transferencias
                    if (dtConveDesc.Rows.Count > 0 && dtConveDesc.TableName.Equals("C_MOVIMIENTOS"))
                    {
                        // Bank movements are written by a separate LD_AperturaCierreCaja built for
                        // "PUNTOVENTA" and "BDDEASYPAGOS". Its grabarTransaccion returns a
                        // transaction that stays open; this method keeps it and commits or rolls
                        // it back itself.
                        myTransaccion2 = new LD_AperturaCierreCaja("PUNTOVENTA", "BDDEASYPAGOS").grabarTransaccion( dtConveDesc);
                        conexion2 = myTransaccion2.Connection;
                        
                    }else if(dtConveDesc.Rows.Count > 0)
                    {
                        this.Grabar(dtConveDesc);

                    }

                    // The main transaction commits first, and the bank-movement transaction is
                    // committed only after that.
                    myTransaction.Commit();
                    if (dtConveDesc.Rows.Count > 0 && dtConveDesc.TableName.Equals("C_MOVIMIENTOS"))
                    {
                        myTransaccion2.Commit();
                    }
                    return "OK";
                }
                catch (Exception ex)
                {
                    // Each transaction is rolled back only while it still has a connection. The
                    // second one is null unless the C_MOVIMIENTOS path was taken.
                    if (myTransaction != null && myTransaction.Connection != null)
                    {
                        myTransaction.Rollback();
                    }
                    if (myTransaccion2 != null && myTransaccion2.Connection != null)
                    {
                        myTransaccion2.Rollback();
                    }

                    return ex.Message;
                }
                finally
                {
                    // Both connections are closed whatever the outcome. conexion2 is set only on
                    // the C_MOVIMIENTOS path.
                    conexion.Close();
                    if (conexion2 != null)
                    {
                        conexion2.Close();
                    }
                }
            
        }

        /// <summary>
        /// Finds prescription lines that still have a balance, for client ids containing cedula and
        /// descriptions containing Articulo, with an entry date in an inclusive range. An empty
        /// cedula or Articulo turns its LIKE pattern into '%%', which matches every non-NULL value.
        /// </summary>
        public DataTable ObtenerArticulosReceta(String cedula, String fechaInic, String fechaFin,String Articulo)
        {
            DataTable dt = new DataTable("PV_CABECERA_SALDOS");
            try
            {
                String sql = "SELECT CS.SERIE_RECETA,SC.CODIGO,SC.DESCRIPCION,CS.FECHA_INGRESO,CS.NUMERO_IDCLIENTE FROM dbo.PV_CABECERA_SALDOS AS CS WITH (NOLOCK) " +
                             " INNER JOIN PV_SALDOS_RECETA AS SC WITH (NOLOCK) ON " +
                             " CS.SERIE_RECETA = SC.SERIE_RECETA and CS.NUMERO_IDCLIENTE=SC.NUMERO_IDCLIENTE"+
                             " WHERE CS.NUMERO_IDCLIENTE like '%' + @p0 + '%' " +
                             "AND SC.DESCRIPCION LIKE '%' + @p1 + '%' " +
                             " AND  CONVERT(VARCHAR,FECHA_INGRESO,111) BETWEEN @p2 AND @p3 AND (SC.ENTEROS_SALDOS<>0 OR sc.FRACCION_SALDOS<>0)";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                // The Parametro calls follow @p0 to @p3: cedula, then Articulo, then the two
                // dates.
                Parametro(this.ComandoSelect, cedula);
                Parametro(this.ComandoSelect, Articulo);
                Parametro(this.ComandoSelect, fechaInic);
                Parametro(this.ComandoSelect, fechaFin);
                this.Recuperar(dt);

                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        #endregion
    }
}
