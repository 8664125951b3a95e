/*
 * Reads promotion, condition, ticket and winner data with SQL text assembled from strings, and
 * saves the point-of-sale document flows: promotion cross-checks, sales with their inventory
 * movement, two linked documents that reference each other, customer returns and store returns.
 * The save methods copy tables out of a caller's DataSet by fixed position and save them in a set
 * order through the inherited Grabar. A master table can go through a second transaction returned
 * by ADM_MF, and both transactions are committed only after the external XML step reports success.
 * Inventory movements are built by ingresarjardex on the shared krdex proxy and turned into
 * saveable tables by TablasKardex. When a sale leaves non-virtual products below zero stock,
 * cargarDatosPlan builds the day's inventory plan through the instance fields idCodigoPlan,
 * estadoModificar and the plan tables, so ObtenerCodigo, LlenarPlan, LlenarPlanOficina and
 * LlenarPlanArticulo must run in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using EasySoft.LogicaDatos;

namespace LogicaDatos_PV
{
    /// <summary>
    /// Extends ADGenerico, which supplies CrearComando, ComandoSelect, Recuperar, Grabar and
    /// CrearTransaccion for every database call here. The fields below keep state between calls on
    /// one instance: the plan methods pass results to each other through them, and the save flows
    /// replace krdex. Two save flows running at once on the same instance would share and overwrite
    /// that state.
    /// </summary>
    public class LD_Promociones: ADGenerico
    {
        /// <summary>
        /// Inventory movement proxy for the PUNTOVENTA application; ingresarjardex takes empty
        /// header and detail structures and sequence numbers from it. guardarAperturaCaja,
        /// guardarDevolucionesClientes, GuardarDevolucionesFarmacias and GuardarDevoluciones each
        /// assign a fresh instance to this field before they build a movement.
        /// </summary>
        private LogicaNegociosRecepcionProxy.KardexProxy krdex = new LogicaNegociosRecepcionProxy.KardexProxy("PUNTOVENTA");
        /// <summary>
        /// Plan data access bound to PUNTOVENTA and CONPVEASY. ObtenerCodigo, LlenarPlan,
        /// LlenarPlanArticulo and LlenarPlanOficina use it to find today's plan, get a new plan id,
        /// load stored plan rows and read the PLANINV cause.
        /// </summary>
        private LD_PlanInventario facturaPV = new LD_PlanInventario("PUNTOVENTA", "CONPVEASY");
        /// <summary>
        /// Set by ObtenerCodigo: true when the office already has a plan today, false when a new
        /// plan id was taken. Each Llenar* step branches on it, loading stored rows to update or an
        /// empty structure to insert into, so ObtenerCodigo must run before them.
        /// </summary>
        private bool estadoModificar = false;
        private DataTable dtTBL_ARTICULOS = new DataTable("TBL_ARTICULOS");
        /// <summary>
        /// Products that went below zero stock. guardarAperturaCaja copies them in before it calls
        /// cargarDatosPlan, and LlenarPlanArticulo removes from this table every product the plan
        /// already holds, so its content changes during the chain.
        /// </summary>
        private DataTable dtArticulosPlanificacion = new DataTable("dtArticulosPlanificacion");
        /// <summary>
        /// The plan header, article, office and billing-plan tables are filled by the Llenar* steps
        /// and then saved by guardarAperturaCaja. Each run replaces them, so they only describe the
        /// last plan this instance built.
        /// </summary>
        private DataTable dtPlanInventario = new DataTable("dtPlanInventario");
        private DataTable dtPlanArticulos = new DataTable("dtPlanArticulos");
        private DataTable dtPlanOficinas = new DataTable("dtPlanOficinas");
        private DataTable dtPlanFacturacion = new DataTable("dtPlanFacturacion");
        /// <summary>
        /// Plan id as text. ObtenerCodigo sets it, and the Llenar* steps write it into ID_PLAN and
        /// into the filters that load an existing plan.
        /// </summary>
        private string idCodigoPlan = "";
        /// <summary>
		///Generador del Objeto  LD_Promociones
		/// </summary>
		/// <param name="App"> Nombre de la Aplicación</param>
		/// <param name="BDD"> Nombre de la Base de Datos</param>
		public LD_Promociones( string App, string BDD) : base (App, BDD)
		{
		}
        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal; for example
        /// d'x becomes d''x. A null value stays null, and string concatenation turns it into
        /// nothing.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
        /// <summary>
        /// Returns TBL_PROMOCION_TIPO rows. The where text is added verbatim after the WHERE
        /// keyword, so it must be a full SQL condition without that keyword; an empty string
        /// returns every row.
        /// </summary>
        public DataTable ObtenerSoloTipoPromocion(string where)
        {
            DataTable dtTipoPromocion = new DataTable("TBL_PROMOCION_TIPO");
            try
            {
                string QUERY = " SELECT * FROM TBL_PROMOCION_TIPO with (nolock) ";

                // A null where throws here. The catch below, like the same catch in the other
                // query methods, rethrows any error as a plain Exception that carries only the
                // original message, so its type and stack are not kept.
                if (!where.Equals(""))
                {
                    QUERY = QUERY + " where " + where;
                }

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTipoPromocion);

                return dtTipoPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Builds a list for a selector. The first row is fixed, with code -1 and the text
        /// [SELECCIONE UNA OPCIÓN], and the condition rows from TBL_PROMOCION_DERIVADA follow it.
        /// </summary>
        public DataTable ObtenerTipoPromocion(string where,string mostrarInic)
        {
            DataTable dtTipoPromocion = new DataTable("Promociones");
            try
            {
                string QUERY = " SELECT -1 AS CODCONDICION,'[SELECCIONE UNA OPCIÓN]' AS NOMBRECONDICION,-1 AS COD_TIPOPROMOCION " +
                               " UNION ALL "+
                               "  SELECT codcondicion,nombrecondicion,cod_tipopromocion FROM dbo.TBL_PROMOCION_DERIVADA with (NOLOCK) ";

                // In SQL a WHERE placed after UNION ALL belongs only to the second SELECT, so the
                // filter can never remove the -1 placeholder row.
                if (!where.Equals(""))
                {
                    QUERY = QUERY + " where " + where;
                }

                // GROUP BY also binds only to the second SELECT. It collapses repeated code, name
                // and type triples from TBL_PROMOCION_DERIVADA and leaves the single placeholder
                // row as it is.
                QUERY += " GROUP BY cod_tipopromocion,codcondicion,nombrecondicion";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTipoPromocion);

                return dtTipoPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Builds the payment-method list for a selector. A -1 placeholder row comes first, with a
        /// null image, state A and empty texts, followed by the TBL_FORMAPAGO rows whose
        /// vistaFacturacion is 'S'. The placeholder must list as many columns as the second SELECT,
        /// in the same order, or the UNION fails.
        /// </summary>
        public DataTable ObtenerFormasPago() 
        {
            DataTable dtFormaPago = new DataTable("TBL_FORMAPAGO");
            try
            {
                string QUERY = "";
                QUERY = "select -1 as forma_pago,'[SELECCIONE UNA OPCIÓN]'as descripcion,null as image,'A' as estado,''as abreviatura,''as GeneraArchivoTexto,''as vistaFacturacion " +
                        "union all "+
                        " select forma_pago,descripcion,image, estado,abreviatura,GeneraArchivoTexto, vistaFacturacion from TBL_FORMAPAGO (nolock) where vistaFacturacion = 'S'";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtFormaPago);

                return dtFormaPago;

                
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// TOP(0) returns no rows but still carries the TBL_PROMOCION_TIPO columns, giving the
        /// caller an empty table with the right schema.
        /// </summary>
        public DataTable ObtenerEstrTPromocion()
        {
            DataTable dtTipoPromocion = new DataTable("TBL_PROMOCION_TIPO");
            try
            {
                string QUERY = "";
                QUERY = "SELECT top(0) * FROM TBL_PROMOCION_TIPO with (nolock)";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTipoPromocion);

                return dtTipoPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns tbl_promociones rows filtered by a raw SQL condition; an empty condition returns
        /// every row.
        /// </summary>
        public DataTable ObtenerPromocion(string Where) 
        {
            DataTable dtTipoPromocion = new DataTable("tbl_promociones");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM tbl_promociones with (nolock) ";
                // Because of Trim, a Where made only of spaces counts as no filter. A null Where
                // throws and is rethrown as a plain Exception.
                if (!Where.Trim().Equals(""))
                {
                    QUERY = QUERY + " WHERE " + Where;
                }

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTipoPromocion);

                return dtTipoPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns each prize row of each promotion with its product data and the price for the
        /// given branch. PVF is the branch's PRECIO_ACT, and it stays null when the product has no
        /// TBL_PRECIOS_SUCURSALES row for that branch, because that table is outer-joined.
        /// </summary>
        public DataTable ObtenerPromocionPremios(string Where,string Sucursal) 
        {
            DataTable dtTipoPromocion = new DataTable("tbl_promociones");
            try
            {
                string QUERY = "";

                // The promotion-to-prize join matches ID_PROMOCION, FECHA_INICIO, FECHA_FIN and
                // CODCONDICION together, so a prize row attaches only to the promotion period it
                // was stored with. CANTAUX, PVP, PVF and PPP come first, followed by every column
                // of the joined tables.
                QUERY = " SELECT PP.CANTIDAD AS CANTAUX,A.PVP,PS.PRECIO_ACT AS PVF, A.PPP,*  "+
                        "  FROM dbo.TBL_PROMOCIONES AS P WITH (NOLOCK)  "+
                        " INNER JOIN dbo.TBL_PROMOCIONES_PREMIOS AS PP WITH (NOLOCK)  "+
                        "ON " +
                        " P.ID_PROMOCION = PP.ID_PROMOCION AND P.FECHA_INICIO = PP.FECHA_INICIO AND P.FECHA_FIN = PP.FECHA_FIN AND " +

                        "P.CODCONDICION = PP.CODCONDICION INNER JOIN dbo.varticulos_sinprecio AS A WITH (NOLOCK) " + 
                        "ON " +
                        "PP.CODIGO = A.codigo LEFT OUTER JOIN dbo.TBL_PRECIOS_SUCURSALES AS ps (NOLOCK) " +

                        "ON "+ 
                        
                        " pp.CODIGO=ps.COD_ARTICULO AND ps.SUCURSAL='"+Escapar(Sucursal)+"' ";


                // The filter is added after all the joins, so it can refer to the aliases P, PP, A
                // and ps.
                if (!Where.Trim().Equals(""))
                {
                    QUERY = QUERY + " WHERE " + Where;
                }

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTipoPromocion);

                return dtTipoPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// codDerivada goes unquoted after codcondicion=, so it must be numeric text. An empty
        /// value leaves an incomplete condition and the query fails.
        /// </summary>
        public DataTable ObtenerEstrDerivada(string codDerivada)
        {
            DataTable dtPromocionDerivada = new DataTable("TBL_PROMOCION_DERIVADA");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM TBL_PROMOCION_DERIVADA with (nolock) WHERE codcondicion=" + codDerivada;

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromocionDerivada);

                return dtPromocionDerivada;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Computes the next promotion-type code: it reads the row or rows holding the highest
        /// COD_TIPOPROMOCION and returns that value plus one, or 1 when the table is empty.
        /// </summary>
        public long ObtenerCodTipoProm() 
        {
            DataTable dtcodPromociones = new DataTable("TBL_PROMOCION_DERIVADA");
            try
            {
                string QUERY = "";
                QUERY = "SELECT TOP 1 WITH TIES * FROM dbo.TBL_PROMOCION_TIPO with (nolock) ORDER BY COD_TIPOPROMOCION DESC";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtcodPromociones);

                // Example: a highest code of 7 returns 8. WITH TIES may return several rows
                // sharing the top code, but they all hold the same value and only the first is
                // read. The code is parsed as a 32-bit int, so a value above int.MaxValue throws
                // OverflowException, which the catch rethrows.
                if (dtcodPromociones.Rows.Count == 0)
                    return 1;
                else
                    return Convert.ToInt32(dtcodPromociones.Rows[0]["COD_TIPOPROMOCION"].ToString())+1;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Fills new inventory movement structures for one document: one header row, and one detail
        /// row for each row of dtdet. dtdet must have codigo_producto plus either a cantidad column
        /// or the pair VALOR_CONVERTIDO and VALOR_CONVERTIDO_DEV; the precio column is optional.
        /// Nothing is saved here, because the callers pass both tables on to krdex.TablasKardex.
        /// </summary>
        private void ingresarjardex(string serie_factura, DataTable dtdet, ref DataTable dtCabMovInv, ref DataTable dtDetMovInv, string compania, string sucursal,
                                                string oficina, string idbodega, string numMovimiento, decimal TOTALFACT, DateTime fech, int codCajaRegistrador,
                                                string moneda, string centro_costo, string usuario, string numero_idcliente, string tipo_idcliente, string nombre_razon,
                                                string tipo_mov, string tipoDocumento, string TipoCausa, string textoReferencia, string numDocOficina, String observaciones, String idbodegadestino)
        {
            // The tables the caller passed by ref are replaced with empty structures from krdex,
            // so the ref arguments only carry the filled tables back.
            dtCabMovInv = krdex.crearCabeceraK();
            dtDetMovInv = krdex.crearDetalleK();

            DataRow fila = dtCabMovInv.NewRow();

            fila["compania"] = compania;
            fila["sucursal"] = sucursal;
            fila["oficina"] = oficina;

            // Argument order matters here. The callers pass their tipoDocumento in the tipo_mov
            // position and their tipo_movInv in the tipoDocumento position, so the header's
            // tipo_mov and tipo_documento columns receive those values in that order.
            fila["tipo_mov"] = tipo_mov;
            // num_mov, and num_documento further down, both take numMovimiento.
            fila["num_mov"] = numMovimiento;
            fila["fecha_mov"] = fech;
            // The reference text joins the name, the label and the serial with single spaces; for
            // example name N, label REF. FA# and serial S give N REF. FA# S. Every detail row
            // repeats the same text.
            fila["tx_referencia"] = nombre_razon+" "+textoReferencia+" "+serie_factura;

            fila["tipo_idcliente"] = tipo_idcliente;
            fila["numero_idcliente"] = numero_idcliente;
            fila["tipo_documento"] = tipoDocumento;
            fila["num_documento"] = numMovimiento;
            fila["monto"] = TOTALFACT;
            fila["idbodega"] = idbodega;
            fila["contabilizado"] = null;
            fila["fechacontabilizacion"] = DBNull.Value;
            fila["tipocomprobante"] = null;
            fila["numerocomprobante"] = DBNull.Value;
            fila["estacionid"] = codCajaRegistrador;
            fila["userid"] = usuario;
            fila["fecharegistro"] = fech;
            fila["fecha_ingreso_aduana"] = DBNull.Value;
            fila["dui"] = null;
            fila["orden_compra"] = "";
            fila["factura_exterior"] = "";
            fila["numero_referencia"] = null;
            fila["fecha_vencimiento_pago"] = DBNull.Value;
            fila["fecha_pago"] = DBNull.Value;
            fila["idbodegadestino"] = idbodegadestino;
            fila["tipo_mov_prod"] = null;
            fila["num_mov_prod"] = DBNull.Value;
            fila["excedente"] = DBNull.Value;
            fila["tipo_mov_exc"] = null;
            fila["num_mov_exc"] = DBNull.Value;
            fila["ctcosto"] = centro_costo;
            fila["cuenta_motivo"] = null;
            fila["estado"] = "A";
            fila["seriefactura"] = "";
            fila["noautorizacionsri"] = "";
            fila["tipo_doc_inv"] = "";
            fila["numero_doc_inv"] = numDocOficina;
            fila["tipo_doc_exterior"] = "";
            fila["serie_factura"] = serie_factura;
            fila["tipo_causa"] = TipoCausa;
            fila["sucursalasiento"] = sucursal;
            fila["oficinaasiento"] = oficina;
            fila["ctcostoasiento"] = centro_costo;
            fila["observaciones"] = observaciones;
            dtCabMovInv.Rows.Add(fila);

            // The starting sequence for the detail rows is taken once from krdex for this company,
            // branch, office and warehouse. Each detail row then takes the next value.
            long numSecuencial = krdex.SacarSecuenciaMovInvent(compania, sucursal, oficina, idbodega);

            long dv = 0, dev = 0;

            ////detalle-kardex
            for (int i = 0; i < dtdet.Rows.Count; i++)
            {
                fila = dtDetMovInv.NewRow();

                fila["compania"] = compania;
                fila["sucursal"] = sucursal;
                fila["oficina"] = oficina;
                fila["tipo_mov"] = tipo_mov;
                fila["num_mov"] = numMovimiento;
                fila["codigo_producto"] = dtdet.Rows[i]["codigo_producto"];
                // secuencial is the zero-based position of the row in dtdet and is kept separate
                // from numerosecuencialmovimiento.
                fila["secuencial"] = i;
                fila["fecha_mov"] = fech;
                // With a cantidad column the quantity is parsed directly. Otherwise it comes from
                // VALOR_CONVERTIDO (dv) and VALOR_CONVERTIDO_DEV (dev). long.Parse accepts only
                // whole numbers, so text such as 1.5 throws FormatException.
                if (dtdet.Columns.Contains("cantidad"))
                {
                    fila["cantidad"] = long.Parse(dtdet.Rows[i]["cantidad"].ToString());
                }
                else
                {
                    dv = long.Parse(dtdet.Rows[i]["VALOR_CONVERTIDO"].ToString());
                    dev = long.Parse(dtdet.Rows[i]["VALOR_CONVERTIDO_DEV"].ToString());
                    // dv is used only when it is larger than dev; otherwise dev is used. For
                    // example dv 5 and dev 2 give 5, dv 2 and dev 5 give 5, and dv 3 and dev 3
                    // give 3, taken from dev. The result is therefore the larger of the two.
                    if (dv - dev > 0)
                    {
                        fila["cantidad"] = dv;
                    }
                    else
                    {
                        fila["cantidad"] = dev;
                    }
                }
                if (dtdet.Columns.Contains("precio"))
                {
                    fila["precio"] = Convert.ToDecimal(dtdet.Rows[i]["precio"].ToString());
                }
                else
                {
                    // Without a precio column, each detail gets a fixed unit price of 0.01 and
                    // costo_inv becomes 0.
                    fila["precio"] = 0.01;
                }
                fila["tx_referencia"] = nombre_razon + " " + textoReferencia + " " + serie_factura;
                fila["moneda"] = moneda;
                fila["idbodega"] = idbodega;
                fila["estacionid"] = codCajaRegistrador;
                fila["userid"] = usuario;
                fila["fechaingreso"] = fech;
                fila["fob"] = DBNull.Value;
                fila["flete"] = DBNull.Value;
                fila["otros_costos_importacion"] = DBNull.Value;
                fila["costo_importacion_unitario"] = DBNull.Value;
                fila["idbodegadestino"] = null;
                fila["saldoexistencias"] = DBNull.Value;
                fila["costopromedio"] = 0;
                fila["otros_gastos_nacionalizacion"] = DBNull.Value;
                // Example: if SacarSecuenciaMovInvent returns 120 and dtdet has three rows, they
                // get 120, 121 and 122 here, while secuencial gets 0, 1 and 2.
                fila["numerosecuencialmovimiento"] = numSecuencial;
                fila["iva_unitario"] = 0;
                fila["tbl_movinvent"] = 0;
                fila["cantidad_total"] = 0;
                fila["estado"] = "ACTIVO";
                fila["ice_unitario"] = 0;
                fila["serie_factura"] = serie_factura;
                fila["tipo_causa"] = TipoCausa;
                fila["entero"] = 0;
                fila["fraccion"] = 0;

                if (dtdet.Columns.Contains("precio"))
                {
                    // costo_inv is quantity times price; for example 4 × 2.50 gives 10.00. This
                    // branch reads the cantidad column even when the quantity above came from
                    // VALOR_CONVERTIDO, so a table that has precio also needs cantidad.
                    fila["costo_inv"] = long.Parse(dtdet.Rows[i]["cantidad"].ToString()) * Convert.ToDecimal(dtdet.Rows[i]["precio"].ToString());
                }else
                    fila["costo_inv"] = 0;

                fila["costo_total"] = 0;
                fila["costo_unitario"] = 0;

                dtDetMovInv.Rows.Add(fila);

                numSecuencial += 1;
            }


        }
        /// <summary>
        /// Builds the day's inventory plan for products with negative stock by running LlenarPlan,
        /// LlenarPlanOficina and LlenarPlanArticulo in that order. Each step returns OK or an error
        /// text. The chain stops at the first text that is not OK and returns it, so OK comes back
        /// only when all three steps succeed. dtArticulosPlanificacion must be filled before this
        /// call.
        /// </summary>
        public string cargarDatosPlan(string usuario, DateTime fechaSis, string oficina,string Sucursal, string idbodega) 
        {
            try
            {
                string respuesta ="";
                // LlenarPlan takes idbodega before sucursal, the reverse of this method's
                // parameter order.
                respuesta = LlenarPlan(usuario, fechaSis, oficina, idbodega, Sucursal);

                if (respuesta.Equals("OK"))
                {
                    respuesta = LlenarPlanOficina(oficina, Sucursal, idbodega);
                    if (respuesta.Equals("OK"))
                    {
                        respuesta = LlenarPlanArticulo(oficina, idbodega, Sucursal);
                        if (respuesta.Equals("OK"))
                        {
                            return respuesta;
                        }
                    }
                }
                return respuesta;
            }
            catch (Exception ex)
            {
                // Exceptions become an error string, so callers check the returned text instead of
                // catching.
                return "Error Cargar Datos Plan:" + ex.Message;
            }
        }
        /// <summary>
        /// Chooses the plan id for the office: it reuses today's plan when one exists and asks for
        /// a new id otherwise. It sets idCodigoPlan and estadoModificar for the later steps, and
        /// returns OK or an error text.
        /// </summary>
        private string ObtenerCodigo(string oficina)
        {
            // The lookup result also replaces dtPlanFacturacion, which LlenarPlanFacturacion
            // completes later. When today's plan exists, this table already has rows and no new
            // row is added to it.
            dtPlanFacturacion = facturaPV.ObtenerPlanificacionesXDia(oficina);
            long nuevoId=-1;

            if (dtPlanFacturacion.Rows.Count == 0)
            {
                nuevoId = facturaPV.ObtenerIdPlan(oficina);
                estadoModificar = false;
            }
            else
            {
                // When the office has several plans today, only the first row's ID_PLAN is used.
                nuevoId = Convert.ToInt64(dtPlanFacturacion.Rows[0]["ID_PLAN"]);
                estadoModificar = true;
            }
            // nuevoId is -1 here only when the lookup itself returned -1. In that case
            // idCodigoPlan keeps its earlier value and the chain stops with the error text.
            if (nuevoId != -1)
            {
                idCodigoPlan = nuevoId.ToString();
            }
            else
            {
                return "Error al recuperar el codigo del Plan...";
            }
            return "OK";

        }

        /// <summary>
        /// Makes sure dtPlanFacturacion holds one billing-plan row for the current plan, marked
        /// with ORIGEN PIF, and keys the table by plan id and office.
        /// </summary>
        private void LlenarPlanFacturacion(DateTime fechaInic, DateTime fechaFin, string Estado,string oficina, string idbodega, string sucursal)
        {
            // A table with no columns is replaced by a new one with eight columns; Columns.Add
            // with only a name creates them as string columns.
            if (dtPlanFacturacion.Columns.Count==0)
            {
                dtPlanFacturacion = new DataTable("PLAN_FACTURACION");
                dtPlanFacturacion.Columns.Add("ID_PLAN");
                dtPlanFacturacion.Columns.Add("FECHA_INICIO");
                dtPlanFacturacion.Columns.Add("FECHA_FIN");
                dtPlanFacturacion.Columns.Add("ESTADO");
                dtPlanFacturacion.Columns.Add("OFICINA");
                dtPlanFacturacion.Columns.Add("SUCURSAL");
                dtPlanFacturacion.Columns.Add("IDBODEGA");
                dtPlanFacturacion.Columns.Add("ORIGEN");
            }

            DataRow fila;
            // A row is added only when the table is empty. An existing plan therefore keeps its
            // stored row unchanged, including its dates and ESTADO.
            if (dtPlanFacturacion.Rows.Count == 0)
            {
                fila = dtPlanFacturacion.NewRow();
                fila["ID_PLAN"] = idCodigoPlan;
                fila["FECHA_INICIO"] = fechaInic;
                fila["FECHA_FIN"] = fechaFin;
                fila["ESTADO"] = Estado;
                fila["OFICINA"] = oficina;
                fila["SUCURSAL"] = sucursal;
                fila["IDBODEGA"] = idbodega;
                fila["ORIGEN"] = "PIF";
                dtPlanFacturacion.Rows.Add(fila);
            }



            // Columns["oficina"] finds OFICINA because DataTable column lookup falls back to a
            // case-insensitive match. Rows that repeat the same plan id and office make this key
            // assignment throw.
            dtPlanFacturacion.PrimaryKey = new DataColumn[] { dtPlanFacturacion.Columns["ID_PLAN"], dtPlanFacturacion.Columns["oficina"] };
        }
        /// <summary>
        /// Creates or updates the plan header row in dtPlanInventario for the system date and also
        /// completes dtPlanFacturacion. Returns OK, the error text from ObtenerCodigo, or an Error
        /// LLenar Plan text when any step throws.
        /// </summary>
        private string LlenarPlan(string usuario, DateTime fechaSis, string oficina, string idbodega,string sucursal)
        {
            
            DataRow fila;
            string retorno;
            try
            {
                fila = null;
                string respuesta = ObtenerCodigo(oficina);
                if (respuesta.Equals("OK"))
                {
                    if (estadoModificar)
                    {
                        // For an existing plan, the stored rows for this plan id, office and
                        // origin PIF are loaded and the first one is edited in place. If none come
                        // back, Rows[0] throws and the method returns its error text.
                        dtPlanInventario = facturaPV.ObtenerPlanInventario(" 100 percent ", "id_plan = " + idCodigoPlan + " and oficina='" + oficina + "' and origen='PIF'");
                        fila = dtPlanInventario.Rows[0];
                    }
                    else
                    {
                        // For a new plan, the call with "0" and an empty filter is only used to
                        // get a table with the plan columns. A new row is created from it and
                        // receives the numeric plan id.
                        dtPlanInventario = facturaPV.ObtenerPlanInventario("0", "");
                        fila = dtPlanInventario.NewRow();

                        fila["ID_PLAN"] = Convert.ToInt64(idCodigoPlan);

                    }

                    // NOMBRE holds the date as yyyy/MM/dd, while FECHA_INICIO keeps the full
                    // system date and time.
                    fila["NOMBRE"] = "PLAN FACTURACION: " + fechaSis.ToString("yyyy/MM/dd");
                    fila["FECHA_INICIO"] = fechaSis;
                    // FECHA_FIN is assigned as text for 23:59:59 on the same day; the call below
                    // reads it back through Convert.ToDateTime.
                    fila["FECHA_FIN"] = fechaSis.ToString("yyyy/MM/dd 23:59:59");
                    fila["SOLICITANTE"] = usuario;
                    fila["ESTADO"] = "CREADO";
                    fila["NOCONTEO"] = 1;
                    fila["TIPO"] = "NORMAL";

                    // DESCONTABLE is copied from the first PLANINV cause row. With no such row the
                    // indexer throws and the method returns its error text.
                    fila["DESCONTABLE"] = facturaPV.ObtenerCausa(" tipo_causa='PLANINV'").Rows[0]["DESCONTABLE"];

                    // Passing the header row's own values gives a new billing-plan row the same
                    // dates and ESTADO as the header.
                    LlenarPlanFacturacion(Convert.ToDateTime(fila["FECHA_INICIO"]), Convert.ToDateTime(fila["FECHA_FIN"]), fila["ESTADO"].ToString(), oficina, idbodega, sucursal);

                    // An update records only who modified the plan and when. A new plan fills
                    // every tracking field, with empty users and a fixed placeholder date for
                    // modification, printing, recount, discount and finishing.
                    if (estadoModificar)
                    {

                        fila["USUARIO_MODIFICA"] = usuario;
                        fila["FECHA_MODIFICA"] = fechaSis;
                    }
                    else
                    {
                        fila["USUARIO"] = usuario;
                        fila["FECHA_CREACION"] = fechaSis;

                        fila["USUARIO_MODIFICA"] = "";
                        fila["FECHA_MODIFICA"] = Convert.ToDateTime("1900/01/01");
                        fila["USUARIO_IMPRESO"] = "";
                        fila["FECHA_IMPRESO"] = Convert.ToDateTime("1900/01/01");
                        fila["USUARIO_RECONTEO"] = "";
                        fila["FECHA_RECONTEO"] = Convert.ToDateTime("1900/01/01");

                        fila["USUARIO_DESCUENTO"] = "";
                        fila["FECHA_DESCUENTO"] = Convert.ToDateTime("1900/01/01");

                        fila["USUARIO_FINALIZADO"] = "";
                        fila["FECHA_FINALIZADO"] = Convert.ToDateTime("1900/01/01");

                        fila["oficina"] = oficina;
                        fila["SUCURSAL"] = sucursal;
                        fila["IDBODEGA"] = idbodega;
                        fila["NUMERO_DOCUMENTO"] = "";
                        fila["PROCESO"] = "NOPROCESADA";
                        fila["ORIGEN"] = "PIF";
                    }
                    // Only a new row is added. An updated row is already in dtPlanInventario,
                    // because it was taken from Rows[0].
                    if (!estadoModificar)
                    {
                        dtPlanInventario.Rows.Add(fila);
                    }

                    // Keys the header by plan id, office, branch, warehouse and origin; rows that
                    // repeat all five values make this assignment throw.
                    dtPlanInventario.PrimaryKey = new DataColumn[5]{dtPlanInventario.Columns["ID_PLAN"], dtPlanInventario.Columns["oficina"] ,
                                                                    dtPlanInventario.Columns["SUCURSAL"],dtPlanInventario.Columns["IDBODEGA"],
                                                                    dtPlanInventario.Columns["ORIGEN"] };

                    retorno = "OK";
                }
                else
                {
                    retorno = respuesta;
                }
            }
            catch (Exception ex)
            {
                retorno = "Error LLenar Plan:" + ex.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Adds to dtPlanArticulos the negative-stock products the plan does not yet hold. When
        /// there are no products to add, it marks every existing plan article CREADO again. Returns
        /// OK or an error text.
        /// </summary>
        private string LlenarPlanArticulo(string oficina,string idbodega,string sucursal)
        {
            string retorno;
            try
            {
                if (estadoModificar)
                {
                    // For an existing plan only its PIF rows for this office are loaded; for a new
                    // plan the "0" call gives the empty structure.
                    dtPlanArticulos = facturaPV.ObtenerPlanArticulos(" 100 percent ", "id_plan = " + idCodigoPlan + " AND oficina='" + oficina + "' and origen='PIF'");
                }
                else
                {

                    dtPlanArticulos = facturaPV.ObtenerPlanArticulos("0", "");
                }

                // The eight-column key is plan, article, class, line, office, branch, warehouse
                // and origin; duplicate rows make this assignment throw.
                dtPlanArticulos.PrimaryKey = new DataColumn[8]{dtPlanArticulos.Columns["ID_PLAN"],dtPlanArticulos.Columns["COD_ARTICULO"] ,dtPlanArticulos.Columns["CLASE"] ,
                                                            dtPlanArticulos.Columns["LINEA"],dtPlanArticulos.Columns["OFICINA"],dtPlanArticulos.Columns["SUCURSAL"],
                                                            dtPlanArticulos.Columns["IDBODEGA"],dtPlanArticulos.Columns["ORIGEN"]};
                dtTBL_ARTICULOS = new DataTable("dtTBL_ARTICULOS");

                if (dtArticulosPlanificacion.Rows.Count > 0)
                {
                    // The product table is keyed by CODIGO, CLASE and LINEA so that Rows.Find can
                    // match plan rows against it. Two products with the same three values make
                    // this assignment throw, and the method returns its error text.
                    dtArticulosPlanificacion.PrimaryKey = new DataColumn[3] { dtArticulosPlanificacion.Columns["CODIGO"], dtArticulosPlanificacion.Columns["CLASE"], dtArticulosPlanificacion.Columns["LINEA"] };

                    DataRow fila1 = null;
                    foreach (DataRow fila2 in dtPlanArticulos.Rows)
                    {

                        // Removes each product the plan already holds. For example, a plan holding
                        // A with negatives A and B leaves only B to add. The loop walks
                        // dtPlanArticulos and removes rows from the other table, so the collection
                        // being looped over does not change.
                        fila1 = dtArticulosPlanificacion.Rows.Find(new Object[3] { fila2["COD_ARTICULO"], fila2["CLASE"], fila2["LINEA"] });

                        if (fila1 != null)
                        {
                            dtArticulosPlanificacion.Rows.Remove(fila1);
                        }

                    }


                    foreach (DataRow fila3 in dtArticulosPlanificacion.Rows)
                    {
                        // Each remaining product becomes a new plan article carrying the current
                        // plan id, office, branch and warehouse. Its counts and differences are
                        // zero, its dates are the placeholder date, its state is CREADO and its
                        // process is NOPROCESADA.
                        fila1 = dtPlanArticulos.NewRow();

                        fila1["ID_PLAN"] = Convert.ToInt64(idCodigoPlan);
                        fila1["COD_ARTICULO"] = fila3["CODIGO"].ToString();
                        fila1["CLASE"] = fila3["CLASE"].ToString();
                        fila1["LINEA"] = fila3["LINEA"].ToString();
                        fila1["ESTADO"] = "CREADO";
                        fila1["CANTIDAD"] = 0;
                        fila1["CONTEO"] = 0;
                        fila1["DIFERENCIA"] = 0;
                        fila1["ENTERO"] = 0;
                        fila1["FRACCION"] = 0;

                        fila1["FECHA_RECONTEO"] = Convert.ToDateTime("1900/01/01");
                        fila1["USUARIO_RECONTEO"] = "";
                        fila1["FECHA_FINALIZADO"] = Convert.ToDateTime("1900/01/01");
                        fila1["USUARIO_FINALIZADO"] = "";

                        fila1["VALORDIFERENCIA"] = 0;
                        fila1["OFICINA"] = oficina;
                        fila1["SUCURSAL"] = sucursal;
                        fila1["IDBODEGA"] = idbodega;
                        fila1["PROCESO"] = "NOPROCESADA";
                        fila1["ORIGEN"] = "PIF";

                        dtPlanArticulos.Rows.Add(fila1);



                    }
                }
                else
                {
                    // With no negative products, the existing plan articles are reset to CREADO
                    // instead. For a new plan the table is empty, so this loop changes nothing.
                    foreach (DataRow fila3 in dtPlanArticulos.Rows)
                    {
                        fila3["ESTADO"] = "CREADO";
                    }
                }



                retorno = "OK";
            }
            catch (Exception ex)
            {
                retorno = "Error LlenarPlanArticulo: " + ex.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Makes sure the plan has an office row. For an existing plan the stored rows are loaded
        /// by OFICINA_CREACION, and a row is created only when none exist. Returns OK or an error
        /// text.
        /// </summary>
        private string LlenarPlanOficina(string oficina,string sucursal,string idbodega) 
        {
            DataRow fila;
            string retorno;
            try
            {

                if (estadoModificar)
                {
                    dtPlanOficinas = facturaPV.ObtenerPlanOficinas(" 100 percent ", "id_plan = " + idCodigoPlan + " and oficina_CREACION='" + oficina + "' and origen='PIF'");
                }
                else
                {
                    dtPlanOficinas = facturaPV.ObtenerPlanOficinas("0", "");
                }

                // Office rows are keyed by plan; by the target branch, office and warehouse; by
                // the creating branch, office and warehouse; and by origin.
                dtPlanOficinas.PrimaryKey = new DataColumn[8] { dtPlanOficinas.Columns["ID_PLAN"],dtPlanOficinas.Columns["SUCURSAL"] ,
                                                                dtPlanOficinas.Columns["OFICINA"],dtPlanOficinas.Columns["IDBODEGA"],
                                                                dtPlanOficinas.Columns["SUCURSAL_CREACION"],dtPlanOficinas.Columns["OFICINA_CREACION"],
                                                                dtPlanOficinas.Columns["IDBODEGA_CREACION"],dtPlanOficinas.Columns["ORIGEN"]};

                if (dtPlanOficinas.Rows.Count == 0)
                {
                    // The new row names the same office, branch and warehouse as both the target
                    // and the creator.
                    fila = dtPlanOficinas.NewRow();

                    fila["ID_PLAN"] = Convert.ToInt64(idCodigoPlan);
                    fila["SUCURSAL"] = sucursal;
                    fila["OFICINA"] = oficina;
                    fila["OFICINA_CREACION"] = oficina;
                    fila["IDBODEGA"] = idbodega;
                    fila["SUCURSAL_CREACION"] = sucursal;
                    fila["IDBODEGA_CREACION"] = idbodega;
                    fila["ORIGEN"] = "PIF";

                    dtPlanOficinas.Rows.Add(fila);
                }



                retorno = "OK";
            }
            catch (Exception ex)
            {
                retorno = "Error Llenar Oficinas: " + ex.Message;
            }
            return retorno;
        }
        /// <summary>
        /// Saves a full set of caller-prepared tables in a fixed order and can write the master
        /// table through a second transaction. When XML header rows exist, both transactions are
        /// committed only if generaXML succeeds. A failed master save or XML step rolls back and
        /// returns false; any exception rolls back both transactions and is rethrown as
        /// EasyExcepcion.
        /// </summary>
        public Boolean guardarCruces(DataSet Tablas, DataSet dsKardex, bool esFacturacion, string stripServer, string notacred, string ip_cliente)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            // Opened before the try, so the finally closes its connection on every path through
            // the try.
            IDbTransaction contexto = this.CrearTransaccion();
            IDbTransaction transFactAux = null;

            // Creates the PUNTOVENTA event source in the Application log on first use. The
            // WriteEntry calls below need Log.Source set to it.
            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";
            try
            {
               
                // Tables are taken by position, not by name: 0 document, 1 details, 2 promotion
                // header, 3 winners, 4 header, 5 customer sequence, 6 document sequence, 7 to 9
                // XML header, details and payments, 10 master, 11 to 15 updates, 16 and 17
                // returns, 18 retention, 19 cross sequence, 20 second winners table and 21 cross
                // data. Tablas needs at least 22 tables; fewer throw inside the try. Copy keeps
                // the row states and leaves the caller's tables untouched.
                DataTable dtFacturaGrabar = Tablas.Tables[0].Copy();
                DataTable dtDetalles = Tablas.Tables[1].Copy();
                DataTable dtHeader = Tablas.Tables[4].Copy();
                DataTable dtEncabezadoFactPromocion = Tablas.Tables[2].Copy();
                DataTable dtFacturaCab = Tablas.Tables[3].Copy();
                DataTable dtSecuencia = Tablas.Tables[6].Copy();
                DataTable dtSecuenciaCliente = Tablas.Tables[5].Copy();
                DataTable dtFacturaMaestro = Tablas.Tables[10].Copy();
                DataTable dtFacturaCabXML = Tablas.Tables[7].Copy();
                DataTable dtDetallesXML = Tablas.Tables[8].Copy();
                DataTable dtformasdepagoXML = Tablas.Tables[9].Copy();
                DataTable dtActFacturaCanjeada = Tablas.Tables[11].Copy();
                DataTable dtActualizarNotasVenta = Tablas.Tables[12].Copy();
                DataTable dtActualizarPromociones = Tablas.Tables[13].Copy();
                DataTable dtActualizarVales = Tablas.Tables[14].Copy();
                DataTable dtActualizarEstadoCalculado = Tablas.Tables[15].Copy();
                DataTable dtActRegistradorDevolucion = Tablas.Tables[16].Copy();
                DataTable dtActDevoluciones = Tablas.Tables[17].Copy();
                DataTable dtRetencion = Tablas.Tables[18].Copy();
                DataTable dtFacturaCab2 = Tablas.Tables[20].Copy();

                DataTable dtSecuenciaCrucePromGanador = Tablas.Tables[19].Copy();
                DataTable dtDatosCrucePromGanador = Tablas.Tables[21].Copy();

                Log.WriteEntry("Copiado Dataset empieza grabar ", System.Diagnostics.EventLogEntryType.Warning);
                // Tables 11 to 15 are saved only when table 11 has rows; otherwise the updates in
                // 12 to 15 are not written.
                if (dtActFacturaCanjeada.Rows.Count > 0)
                {
                    

                                      
                    if (dtActFacturaCanjeada.Rows.Count > 0)
                        this.Grabar(dtActFacturaCanjeada);

                    if (dtActualizarNotasVenta.Rows.Count > 0)
                        this.Grabar(dtActualizarNotasVenta);

                    if (dtActualizarPromociones.Rows.Count > 0)
                        this.Grabar(dtActualizarPromociones);

                    if (dtActualizarVales.Rows.Count > 0)
                        this.Grabar(dtActualizarVales);

                    if (dtActualizarEstadoCalculado.Rows.Count > 0)
                        this.Grabar(dtActualizarEstadoCalculado);


                }

                if (dtFacturaGrabar.Rows.Count > 0)
                    this.Grabar(dtFacturaGrabar);

                if (dtDetalles.Rows.Count > 0)
                    this.Grabar(dtDetalles);

                Log.WriteEntry("antes de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning);

                // For billing, only the first kardex table is saved; otherwise every non-null
                // table in dsKardex is saved in index order.
                if (dsKardex != null)
                {
                    if (esFacturacion)
                    {
                        this.Grabar(dsKardex.Tables[0]);
                    }
                    else
                    {
                        for (int i = 0; i < dsKardex.Tables.Count; i++)
                        {
                            if (dsKardex.Tables[i] != null)
                            {
                                this.Grabar(dsKardex.Tables[i]);
                            }
                        }
                    }
                }
                

                Log.WriteEntry("despues de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning);

                // Table 3 is saved under the name TBL_PROMOCIONES_GANADORES, whatever name it
                // arrived with.
                if (dtFacturaCab.Rows.Count > 0)
                {
                    dtFacturaCab.TableName = "TBL_PROMOCIONES_GANADORES";
                    this.Grabar(dtFacturaCab);
                }

                if (dtEncabezadoFactPromocion.Rows.Count > 0)
                    this.Grabar(dtEncabezadoFactPromocion);

                

                if (dtHeader.Rows.Count > 0)
                    this.Grabar(dtHeader);

                if (dtSecuenciaCliente.Rows.Count > 0)
                    this.Grabar(dtSecuenciaCliente);

                // Table 21 is saved only together with table 20, and before it.
                if (dtFacturaCab2.Rows.Count > 0)
                {
                    if (dtDatosCrucePromGanador.Rows.Count > 0)
                        this.Grabar(dtDatosCrucePromGanador);
                    if (dtFacturaCab2.Rows.Count > 0)
                        this.Grabar(dtFacturaCab2);
                }

                // Keys the sequence copy on its eight identifying columns; duplicate rows make
                // this assignment throw.
                dtSecuencia.PrimaryKey = new DataColumn[8] {dtSecuencia.Columns["Compania"] ,
                                                            dtSecuencia.Columns["Sucursal"],
                                                            dtSecuencia.Columns["Oficina"] ,
                                                            dtSecuencia.Columns["NumeroSerieSucursal"],
                                                            dtSecuencia.Columns["NumeroSerieOficina"],
                                                            dtSecuencia.Columns["tipo_doc"] ,
                                                            dtSecuencia.Columns["IdBodega"],
                                                            dtSecuencia.Columns["Numero_Autorizacion_Doc"] };


                if (dtSecuencia.Rows.Count > 0)
                {
                    // Forces the row to Modified before Grabar. SetModified only works on an
                    // Unchanged row, so an Added or Deleted row throws here and ends in the catch.
                    if (dtSecuencia.Rows[0].RowState != DataRowState.Modified)
                        dtSecuencia.Rows[0].SetModified();

                    this.Grabar(dtSecuencia);
                }

                if (dtFacturaMaestro.Rows.Count > 0)
                {
                    Log.WriteEntry("entra grabar ", System.Diagnostics.EventLogEntryType.Warning);
                    // The master table goes through ADM_MF, which hands back a transaction that
                    // this method later commits or rolls back. A null result means that save
                    // failed, so the local work is rolled back and false is returned.
                    transFactAux = new MF.LogicaNegocios.ADM_MF().Guarda_Facturas_MastroFactAuxiliar(dtFacturaMaestro);

                    if (transFactAux == null)
                    {
                        if (contexto != null) { contexto.Rollback(); }
                        return false;
                    }
                }

                // The return tables 16 to 19 are saved only when both 16 and 17 have rows.
                if (dtActRegistradorDevolucion.Rows.Count > 0 && dtActDevoluciones.Rows.Count > 0)
                {
                    if (dtActRegistradorDevolucion.Rows.Count > 0)
                        this.Grabar(dtActRegistradorDevolucion);

                    if (dtActDevoluciones.Rows.Count > 0)
                        this.Grabar(dtActDevoluciones);

                    if (dtRetencion.Rows.Count > 0)
                        this.Grabar(dtRetencion);

                    if (dtSecuenciaCrucePromGanador.Rows.Count > 0)
                        this.Grabar(dtSecuenciaCrucePromGanador);
                }
                

                // With XML header rows, the commit depends on generaXML returning true; the local
                // transaction is committed first and then the master transaction. Without XML
                // rows, both are committed directly.
                if (dtFacturaCabXML.Rows.Count > 0)
                {
                    Log.WriteEntry("antes xml", System.Diagnostics.EventLogEntryType.Warning);
                    if (generaXML(dtFacturaCabXML, dtDetallesXML, dtformasdepagoXML, stripServer, notacred, ip_cliente))
                    {
                        contexto.Commit();

                        if (transFactAux != null)
                        {
                            transFactAux.Commit();
                        }
                    }
                    else
                    {
                        if (contexto != null) { contexto.Rollback(); }
                        if (transFactAux != null) { transFactAux.Rollback(); }
                        return false;
                    }

                }
                else
                {
                    contexto.Commit();

                    if (transFactAux != null)
                    {
                        transFactAux.Commit();
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                // Both transactions are rolled back and the error is logged; the rethrown
                // exception keeps the original as its inner exception.
                if (contexto != null) { contexto.Rollback(); }
                if (transFactAux != null) { transFactAux.Rollback(); }


                Log.WriteEntry("Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar el Tipo de Promoción", ex);


            }
            finally
            {
                // Closes the connection of each transaction on every exit, including the early
                // returns of false.
                if (contexto != null)
                {
                    if (contexto.Connection != null)
                    {
                        contexto.Connection.Close();
                    }
                    contexto = null;
                }
                if (transFactAux != null)
                {
                    if (transFactAux.Connection != null)
                    {
                        transFactAux.Connection.Close();
                    }
                    transFactAux = null;
                }
            }

        }
        /// <summary>
        /// Saves tables in the same order as guardarCruces but does not save the return group 16 to
        /// 19 or dsKardex directly. It builds the inventory movement from the XML header and
        /// details instead. Products left with negative non-virtual stock trigger an inventory
        /// plan, and the commit waits for both the plan and generaXML.
        /// </summary>
        public Boolean guardarAperturaCaja(DataSet Tablas, DataSet dsKardex, bool esFacturacion, string stripServer, string notacred, string ip_cliente)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            IDbTransaction contexto = this.CrearTransaccion();
            IDbTransaction transFactAux = null;

            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";
            try
            {

                DataTable dtFacturaGrabar = Tablas.Tables[0].Copy();
                DataTable dtDetalles = Tablas.Tables[1].Copy();
                DataTable dtHeader = Tablas.Tables[4].Copy();
                DataTable dtEncabezadoFactPromocion = Tablas.Tables[2].Copy();
                DataTable dtFacturaCab = Tablas.Tables[3].Copy();
                DataTable dtSecuencia = Tablas.Tables[6].Copy();
                DataTable dtSecuenciaCliente = Tablas.Tables[5].Copy();
                DataTable dtFacturaMaestro = Tablas.Tables[10].Copy();
                DataTable dtFacturaCabXML = Tablas.Tables[7].Copy();
                DataTable dtDetallesXML = Tablas.Tables[8].Copy();
                DataTable dtformasdepagoXML = Tablas.Tables[9].Copy();
                DataTable dtActFacturaCanjeada = Tablas.Tables[11].Copy();
                DataTable dtActualizarNotasVenta = Tablas.Tables[12].Copy();
                DataTable dtActualizarPromociones = Tablas.Tables[13].Copy();
                DataTable dtActualizarVales = Tablas.Tables[14].Copy();
                DataTable dtActualizarEstadoCalculado = Tablas.Tables[15].Copy();
                DataTable dtActRegistradorDevolucion = Tablas.Tables[16].Copy();
                DataTable dtActDevoluciones = Tablas.Tables[17].Copy();
                DataTable dtRetencion = Tablas.Tables[18].Copy();
                DataTable dtSecuenciaCrucePromGanador = Tablas.Tables[19].Copy();
                DataTable dtFacturaCab2 = Tablas.Tables[20].Copy();
                DataTable dtDatosCrucePromGanador = Tablas.Tables[21].Copy();

                Log.WriteEntry("Copiado Dataset empieza grabar ", System.Diagnostics.EventLogEntryType.Warning);
                if (dtActFacturaCanjeada.Rows.Count > 0)
                {



                    if (dtActFacturaCanjeada.Rows.Count > 0)
                        this.Grabar(dtActFacturaCanjeada);

                    if (dtActualizarNotasVenta.Rows.Count > 0)
                        this.Grabar(dtActualizarNotasVenta);

                    if (dtActualizarPromociones.Rows.Count > 0)
                        this.Grabar(dtActualizarPromociones);

                    if (dtActualizarVales.Rows.Count > 0)
                        this.Grabar(dtActualizarVales);

                    if (dtActualizarEstadoCalculado.Rows.Count > 0)
                        this.Grabar(dtActualizarEstadoCalculado);


                }

                if (dtFacturaGrabar.Rows.Count > 0)
                    this.Grabar(dtFacturaGrabar);

                if (dtDetalles.Rows.Count > 0)
                    this.Grabar(dtDetalles);


                if (dtFacturaCab.Rows.Count > 0)
                {
                    dtFacturaCab.TableName = "TBL_PROMOCIONES_GANADORES";
                    this.Grabar(dtFacturaCab);
                }

                if (dtEncabezadoFactPromocion.Rows.Count > 0)
                    this.Grabar(dtEncabezadoFactPromocion);



                if (dtHeader.Rows.Count > 0)
                    this.Grabar(dtHeader);

                if (dtSecuenciaCliente.Rows.Count > 0)
                    this.Grabar(dtSecuenciaCliente);

                if (dtFacturaCab2.Rows.Count > 0)
                {
                    if (dtDatosCrucePromGanador.Rows.Count > 0)
                        this.Grabar(dtDatosCrucePromGanador);
                    if (dtFacturaCab2.Rows.Count > 0)
                        this.Grabar(dtFacturaCab2);
                }

                dtSecuencia.PrimaryKey = new DataColumn[8] {dtSecuencia.Columns["Compania"] , 
                                                            dtSecuencia.Columns["Sucursal"],
                                                            dtSecuencia.Columns["Oficina"] ,
                                                            dtSecuencia.Columns["NumeroSerieSucursal"],
                                                            dtSecuencia.Columns["NumeroSerieOficina"],
                                                            dtSecuencia.Columns["tipo_doc"] ,
                                                            dtSecuencia.Columns["IdBodega"],
                                                            dtSecuencia.Columns["Numero_Autorizacion_Doc"] };
                if (dtSecuencia.Rows.Count > 0)
                {
                    Log.WriteEntry("numSecuencial=" + dtSecuencia.Rows[0]["numero_doc"] + " estado=" + dtSecuencia.Rows[0].RowState, System.Diagnostics.EventLogEntryType.Warning);
                    
                    // AcceptChanges first makes the row Unchanged, so SetModified succeeds
                    // whatever the incoming state. An Added row therefore reaches Grabar as a
                    // Modified row.
                    dtSecuencia.Rows[0].AcceptChanges();
                    dtSecuencia.Rows[0].SetModified();

                    Log.WriteEntry("Nuevo estado: " + dtSecuencia.Rows[0].RowState, System.Diagnostics.EventLogEntryType.Warning);

                    this.Grabar(dtSecuencia);
                }
                Log.WriteEntry("antes de entrar a grabra medicacion frecuente", System.Diagnostics.EventLogEntryType.Warning);
                if (dtFacturaMaestro.Rows.Count > 0)
                {
                    Log.WriteEntry("entra grabar meidcaion", System.Diagnostics.EventLogEntryType.Warning);
                    // A master table that arrives named cambiar_nombre_tabla is renamed to the
                    // fully qualified auxiliary master table before the ADM_MF save.
                    if (dtFacturaMaestro.TableName.Equals("cambiar_nombre_tabla"))
                    {
                        dtFacturaMaestro.TableName = "EasyGestionEmpresarial.dbo.tbl_maestrofact_auxiliar";
                    }
                    transFactAux = new MF.LogicaNegocios.ADM_MF().Guarda_Facturas_MastroFactAuxiliar(dtFacturaMaestro);

                    if (transFactAux == null)
                    {
                        if (contexto != null) { contexto.Rollback(); }
                        return false;
                    }
                }

                // The kardex and plan work runs only when XML header rows exist. Without them both
                // transactions are committed at once.
                if (dtFacturaCabXML.Rows.Count > 0)
                {
                    Log.WriteEntry("Ingreso creación Objeto de kardex ", System.Diagnostics.EventLogEntryType.Warning);
                    // A fresh proxy replaces the field; ingresarjardex and TablasKardex below both
                    // use this instance.
                    krdex = new LogicaNegociosRecepcionProxy.KardexProxy("PUNTOVENTA");
                    DataTable dtCabMovInv= krdex.crearCabeceraK();
                    DataTable dtDetMovInv= krdex.crearDetalleK();

                    Log.WriteEntry("Despues de optener Estructura Kardex", System.Diagnostics.EventLogEntryType.Warning);



                    string oficina_factura = dtFacturaCabXML.Rows[0]["oficina"].ToString();
                    string bodega_factura = dtFacturaCabXML.Rows[0]["idbodega"].ToString();
                    string compania_factura = dtFacturaCabXML.Rows[0]["compania"].ToString();
                    string sucursal_factura = dtFacturaCabXML.Rows[0]["sucursal"].ToString();
                    string numero_factura = dtFacturaCabXML.Rows[0]["numero_factura"].ToString();
                    int codCajaRegistrador_factura = Convert.ToInt32(dtFacturaCabXML.Rows[0]["estacionId"]);
                    string moneda_factura = dtFacturaCabXML.Rows[0]["moneda"].ToString();
                    string centrodecosto_factura = dtFacturaCabXML.Rows[0]["centrodecosto"].ToString();
                    string userId_factura = dtFacturaCabXML.Rows[0]["userId"].ToString();
                    string numero_idcliente_factura = dtFacturaCabXML.Rows[0]["numero_idcliente"].ToString();
                    string tipo_idcliente_factura = dtFacturaCabXML.Rows[0]["tipo_idcliente"].ToString();
                    string nombrerazon_factura = dtFacturaCabXML.Rows[0]["nombrerazon"].ToString();
                    // nombrerazon is split on pipes and its third field becomes the name used in
                    // the references; for example a|b|c gives c. Fewer than three fields throw.
                    string[] temporal = nombrerazon_factura.Split('|');
                    nombrerazon_factura = temporal[2];
                    DateTime fecha_factura = Convert.ToDateTime(dtFacturaCabXML.Rows[0]["fecha_factura"].ToString());
                    string numDocOficina = "";

                    string tipo_movInv = dtFacturaCabXML.Rows[0]["tipo_documento"].ToString().Trim();
                    string tipoDocumento = "";
                    string TipoCausa = "";
                    string textoReferencia = "";
                    // Takes the first three characters of serie_factura; a shorter value makes
                    // Substring throw.
                    string nombreTransporte = dtFacturaCabXML.Rows[0]["serie_factura"].ToString().Substring(0, 3);

                    Log.WriteEntry("Despues numDocOficina", System.Diagnostics.EventLogEntryType.Warning);

                    if (dtFacturaCabXML.Rows[0]["tipo_documento"].ToString() == "D")
                    {
                        // For type D the number is company + R + serial prefix + station padded to
                        // 3 + number padded to 7, then the trimmed type and the number again.
                        // Example: company 01, prefix 001, station 5 and number 123 give
                        // 01R0010050000123D0000123. The padding replaces every space in the
                        // formatted value, and values longer than the width are not cut.
                        numDocOficina = compania_factura + "R" + nombreTransporte + string.Format("{0,3}", Convert.ToString(codCajaRegistrador_factura)).Replace(' ', '0') + string.Format("{0,7}", numero_factura).Replace(' ', '0');
                        numDocOficina += tipo_movInv + string.Format("{0,7}", numero_factura).Replace(' ', '0');

                        // The movement type comes from the first row of dsKardex table 0, or is D
                        // when that table is empty. The cause comes from dsKardex table 1, which
                        // must have a row, so dsKardex must not be null for type D.
                        if (dsKardex.Tables[0].Rows.Count > 0)
                        {
                            tipoDocumento = dsKardex.Tables[0].Rows[0]["tipo_mov"].ToString().Trim();
                        }
                        else
                        {
                            tipoDocumento = "D";
                        }

                        TipoCausa = dsKardex.Tables[1].Rows[0]["tipo_causa"].ToString().Trim();
                        textoReferencia = "REF. NOTA D# ";

                    }
                    else
                    {
                        // F and N documents use 002F or 002N followed by the full serial. Any
                        // other type leaves the number, the type and the cause empty.
                        if (tipo_movInv.Equals("F"))
                        {
                            numDocOficina = "002F" + dtFacturaCabXML.Rows[0]["serie_factura"];
                            tipoDocumento = "F"; TipoCausa = "F";
                        }
                        else if (tipo_movInv.Equals("N"))
                        {
                            numDocOficina = "002N" + dtFacturaCabXML.Rows[0]["serie_factura"];
                            tipoDocumento = "N"; TipoCausa = "N";
                        }

                        textoReferencia = "REF. FA#";



                    }

                    // Totalfactura becomes the header amount of the movement.
                    decimal TOTALFACT = Convert.ToDecimal(dtFacturaCabXML.Rows[0]["totalfactura"]);

                    string tipo_doc_codigoEstablecimiento = "";

                   

                    Log.WriteEntry("Antes de llamar funcion  ingresarjardex", System.Diagnostics.EventLogEntryType.Warning);
                    // Argument order: tipoDocumento lands in ingresarjardex's tipo_mov and
                    // tipo_movInv in its tipoDocumento. numDocOficina is passed as the serial,
                    // numero_factura as the movement number, and the empty
                    // tipo_doc_codigoEstablecimiento as the inventory document number.
                    ingresarjardex(numDocOficina, dtDetallesXML, ref dtCabMovInv, ref dtDetMovInv, compania_factura, sucursal_factura, oficina_factura, bodega_factura, numero_factura, TOTALFACT, fecha_factura, codCajaRegistrador_factura, moneda_factura, centrodecosto_factura, userId_factura, numero_idcliente_factura, tipo_idcliente_factura, nombrerazon_factura, tipoDocumento, tipo_movInv, TipoCausa, textoReferencia, tipo_doc_codigoEstablecimiento, "","");



                    Log.WriteEntry("Antes de llamar funcion TablasKardex", System.Diagnostics.EventLogEntryType.Warning);
                    // TablasKardex receives copies of the built tables, together with the office,
                    // warehouse, company and branch of the sale.
                    DataSet ds = krdex.TablasKardex(dtCabMovInv.Copy(), dtDetMovInv.Copy(), false, oficina_factura, bodega_factura, compania_factura, sucursal_factura,true);

                    object[] objkardex = null;
                    if (ds != null)
                    {
                        if (ds.Tables.Count > 0)
                        {
                            // When the result has tables, the first four are taken, so a result
                            // with one to three tables throws here. objkardex then holds four
                            // entries.
                            objkardex = new object[4] { ds.Tables[0], ds.Tables[1], ds.Tables[2], ds.Tables[3] };
                        }
                    }
                    Log.WriteEntry("Objeto Kardex" + (objkardex != null ? objkardex.Length : 0), System.Diagnostics.EventLogEntryType.Warning);
                    if (objkardex != null)
                    {
                        if (objkardex.Length != 1)
                        {
                            DataSet dsKardex2 = null;
                            DataTable dtExistencias = new DataTable("dtExistencias");
                            if (objkardex.Length > 0)
                            {
                                dsKardex2 = new DataSet("dsKardex");
                                for (int j = 0; j < objkardex.Length; j++)
                                {
                                    // Table 2 of the kardex result is kept apart as the stock
                                    // table checked for negatives; all four tables are also copied
                                    // into dsKardex2 to be saved.
                                    if (j == 2)
                                    {
                                        dtExistencias = ((DataTable)objkardex[j]).Copy();
                                    }
                                    dsKardex2.Tables.Add(((DataTable)objkardex[j]).Copy());
                                }
                            }

                            Log.WriteEntry("Antes de filtrar las existencias menor a cero", System.Diagnostics.EventLogEntryType.Warning);
                            // The filter existencias < 0 selects the products the movement left
                            // below zero, and ToTable turns the filtered view into a separate
                            // table.
                            dtExistencias.DefaultView.RowFilter = "existencias < 0";
                            DataTable dtNegativos = dtExistencias.DefaultView.ToTable();

                            Log.WriteEntry("Después de asignar DataSet y Antes de Grabar Kardex", System.Diagnostics.EventLogEntryType.Warning);

                            if (dsKardex2 != null)
                            {
                                // For billing only the first result table is saved; otherwise
                                // every result table is saved in order.
                                if (esFacturacion)
                                {
                                    this.Grabar(dsKardex2.Tables[0]);
                                }
                                else
                                {
                                    for (int i = 0; i < dsKardex2.Tables.Count; i++)
                                    {
                                        if (dsKardex2.Tables[i] != null)
                                        {
                                            this.Grabar(dsKardex2.Tables[i]);
                                        }
                                    }
                                }
                            }

                            Log.WriteEntry("despues de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning);
                            string respuestaCreaPlanInventario = "OK";

                            // The second filter runs on rows that are already negative and keeps
                            // only those with ES_VIRTUAL = 'N'.
                            dtNegativos.DefaultView.RowFilter = " ES_VIRTUAL='N'";
                            dtNegativos = dtNegativos.DefaultView.ToTable();
                            if (dtNegativos.Rows.Count > 0)
                            {

                                // The field must be set before cargarDatosPlan, because its
                                // article step reads it.
                                dtArticulosPlanificacion = dtNegativos.Copy();

                                // Returns OK or the first error text from the plan chain; it does
                                // not throw.
                                respuestaCreaPlanInventario = cargarDatosPlan(userId_factura, fecha_factura, oficina_factura,sucursal_factura, bodega_factura);

                                Log.WriteEntry("Antes de Guardar Planificaciones", System.Diagnostics.EventLogEntryType.Warning);
                                // The four plan tables are saved only when both the header and the
                                // article tables have rows.
                                if (dtPlanInventario.Rows.Count > 0 && dtPlanArticulos.Rows.Count > 0)
                                {

                                    if (dtPlanInventario.Rows.Count > 0)
                                        this.Grabar(dtPlanInventario);

                                    if (dtPlanArticulos.Rows.Count > 0)
                                        this.Grabar(dtPlanArticulos);

                                    if (dtPlanOficinas.Rows.Count > 0)
                                        this.Grabar(dtPlanOficinas);

                                    if (dtPlanFacturacion.Rows.Count > 0)
                                        this.Grabar(dtPlanFacturacion);
                                }
                                Log.WriteEntry("Despues de Guardar Planificaciones", System.Diagnostics.EventLogEntryType.Warning);
                            }

                            // A plan error rolls back the local transaction and returns false.
                            // When no product went negative the text stays OK, and the flow goes
                            // straight to generaXML.
                            if (respuestaCreaPlanInventario.Equals("OK"))
                            {
                                Log.WriteEntry("antes de llamar al Método generaXML", System.Diagnostics.EventLogEntryType.Warning);
                                if (generaXML(dtFacturaCabXML, dtDetallesXML, dtformasdepagoXML, stripServer, notacred, ip_cliente))
                                {
                                    contexto.Commit();

                                    if (transFactAux != null)
                                    {
                                        transFactAux.Commit();
                                    }
                                }
                                else
                                {
                                    if (contexto != null) { contexto.Rollback(); }
                                    if (transFactAux != null) { transFactAux.Rollback(); }
                                    return false;
                                }
                            }
                            else
                            {
                                Log.WriteEntry("Error, crear Planificaciones " + respuestaCreaPlanInventario, System.Diagnostics.EventLogEntryType.Error);
                                if (contexto != null) { contexto.Rollback(); }
                                return false;
                            }
                        }
                        else
                        {
                            Log.WriteEntry("Error, al obtener información de TablasKardex", System.Diagnostics.EventLogEntryType.Error);
                            if (contexto != null) { contexto.Rollback(); }
                            return false;
                        }

                    }
                    else
                    {
                        Log.WriteEntry("Error, TablasKardex con respuesta null", System.Diagnostics.EventLogEntryType.Error);
                        if (contexto != null) { contexto.Rollback(); }
                        return false;
                    }

                }
                else
                {
                    contexto.Commit();

                    if (transFactAux != null)
                    {
                        transFactAux.Commit();
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                if (contexto != null) { contexto.Rollback(); }
                if (transFactAux != null) { transFactAux.Rollback(); }


                Log.WriteEntry("Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar el Tipo de Promoción", ex);


            }
            finally
            {
                if (contexto != null)
                {
                    if (contexto.Connection != null)
                    {
                        contexto.Connection.Close();
                    }
                    contexto = null;
                }
                if (transFactAux != null)
                {
                    if (transFactAux.Connection != null)
                    {
                        transFactAux.Connection.Close();
                    }
                    transFactAux = null;
                }
            }

        }

        /// <summary>
        /// Saves two linked documents. It checks and advances each document's sequence number,
        /// writes each document's reference into the other's comment, and commits only if
        /// GeneraXMLNotasFacruras succeeds. The dsPuntoVenta tables are saved first. A sequence
        /// number that no longer matches the stored one rolls everything back and returns false.
        /// </summary>
        public Boolean GuardarNotaCreditoFactura(DataSet dsPuntoVenta, DataSet dsNotaCredito,DataSet dsFactura, string stripServer,string ip_cliente)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            IDbTransaction contexto = this.CrearTransaccion();

            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";

            try
            {

                DataTable dtHeader = dsPuntoVenta.Tables[0].Copy(); 
                DataTable dtActualizarPromociones = dsPuntoVenta.Tables[1].Copy(); 
                DataTable dtActualizarVales = dsPuntoVenta.Tables[2].Copy(); 
                DataTable dtActualizarEstadoCalculado = dsPuntoVenta.Tables[3].Copy(); 

                Log.WriteEntry("Copiado Dataset empieza grabar ", System.Diagnostics.EventLogEntryType.Warning);
                // Tables 1 to 3 are saved only when header table 0 has rows.
                if (dtHeader.Rows.Count > 0)
                {
                    if (dtHeader.Rows.Count > 0)
                        this.Grabar(dtHeader);

                    if (dtActualizarPromociones.Rows.Count > 0)
                        this.Grabar(dtActualizarPromociones);

                    if (dtActualizarVales.Rows.Count > 0)
                        this.Grabar(dtActualizarVales);

                    if (dtActualizarEstadoCalculado.Rows.Count > 0)
                        this.Grabar(dtActualizarEstadoCalculado);
                }

                DataTable dtSecuencia = dsNotaCredito.Tables[0].Copy();
                dtSecuencia.PrimaryKey = new DataColumn[8] {dtSecuencia.Columns["Compania"] , 
                                                            dtSecuencia.Columns["Sucursal"],
                                                            dtSecuencia.Columns["Oficina"] ,
                                                            dtSecuencia.Columns["NumeroSerieSucursal"],
                                                            dtSecuencia.Columns["NumeroSerieOficina"],
                                                            dtSecuencia.Columns["tipo_doc"] ,
                                                            dtSecuencia.Columns["IdBodega"],
                                                            dtSecuencia.Columns["Numero_Autorizacion_Doc"] };

                if (dtSecuencia.Rows.Count > 0)
                {
                    Log.WriteEntry("entra a sql secuencia nota credito", System.Diagnostics.EventLogEntryType.Warning);
                    DataTable dtsecuencia = new DataTable("dtsecuencia");                    
                    
                    // Reads the stored sequence row for the incoming row's eight identifying
                    // values, together with its number plus one as numero_docAct.
                    string sql = " select numero_doc+1 as numero_docAct,* from secuencia where compania='" + dtSecuencia.Rows[0]["Compania"].ToString() + "' " +
                                    " and Sucursal='" + dtSecuencia.Rows[0]["Sucursal"].ToString() + "' and Oficina='" + dtSecuencia.Rows[0]["Oficina"].ToString() + "' " +
                                     " and Oficina='" + dtSecuencia.Rows[0]["Oficina"].ToString() + "' and NumeroSerieSucursal='" + dtSecuencia.Rows[0]["NumeroSerieSucursal"].ToString() + "' "+
                                     " and NumeroSerieOficina='" + dtSecuencia.Rows[0]["NumeroSerieOficina"].ToString() + "'  and tipo_doc='" + dtSecuencia.Rows[0]["tipo_doc"].ToString() + "' "+
                                     " and IdBodega='" + dtSecuencia.Rows[0]["IdBodega"].ToString() + "' and Numero_Autorizacion_Doc='" + dtSecuencia.Rows[0]["Numero_Autorizacion_Doc"].ToString() + "' ";


                    ComandoSelect = this.CrearComando(sql, CommandType.Text);
                    Recuperar(dtsecuencia);
                    // If no stored row matches, Rows[0] throws here and the whole save is rolled
                    // back in the catch.
                    Log.WriteEntry("recupera secuencia- sa:" + dtsecuencia.Rows[0]["numero_docAct"].ToString() + " -se:" + dtSecuencia.Rows[0]["numero_doc"].ToString() + " - " + dtsecuencia.Rows.Count, System.Diagnostics.EventLogEntryType.Warning);
                    // The incoming number must be exactly one above the stored number, compared as
                    // text. For example, a stored 41 gives 42, so an incoming 42 is saved, while
                    // 41 or 43 stops the save. An incoming 042 would not equal 42.
                    if (dtsecuencia.Rows[0]["numero_docAct"].ToString() == dtSecuencia.Rows[0]["numero_doc"].ToString())
                    {                        
                        if (dtSecuencia.Rows[0].RowState != DataRowState.Modified)
                            dtSecuencia.Rows[0].SetModified();

                        this.Grabar(dtSecuencia);
                    }
                    else
                    {
                        Log.WriteEntry("secuencia nota de credito ya existe", System.Diagnostics.EventLogEntryType.Warning);
                        if (contexto != null) { contexto.Rollback(); }

                        return false;
                    }                   
                }

                Log.WriteEntry("graba secuencial nota credito ", System.Diagnostics.EventLogEntryType.Warning);


                // The second document's sequence goes through the same check, using dsFactura
                // table 0.
                DataTable dtSecuenciaFact = dsFactura.Tables[0].Copy();
                dtSecuenciaFact.PrimaryKey = new DataColumn[8] {dtSecuenciaFact.Columns["Compania"] , 
                                                            dtSecuenciaFact.Columns["Sucursal"],
                                                            dtSecuenciaFact.Columns["Oficina"] ,
                                                            dtSecuenciaFact.Columns["NumeroSerieSucursal"],
                                                            dtSecuenciaFact.Columns["NumeroSerieOficina"],
                                                            dtSecuenciaFact.Columns["tipo_doc"] ,
                                                            dtSecuenciaFact.Columns["IdBodega"],
                                                            dtSecuenciaFact.Columns["Numero_Autorizacion_Doc"] };

                if (dtSecuenciaFact.Rows.Count > 0)
                {
                    Log.WriteEntry("entra a sql secuencia Factura", System.Diagnostics.EventLogEntryType.Warning);
                    DataTable dtsecuenciaFactura = new DataTable("dtsecuencia");
                    
                    string sql = " select numero_doc+1 as numero_docAct,* from secuencia where compania='" + dtSecuenciaFact.Rows[0]["Compania"].ToString() + "' " +
                                    " and Sucursal='" + dtSecuenciaFact.Rows[0]["Sucursal"].ToString() + "' and Oficina='" + dtSecuenciaFact.Rows[0]["Oficina"].ToString() + "' " +
                                     " and Oficina='" + dtSecuenciaFact.Rows[0]["Oficina"].ToString() + "' and NumeroSerieSucursal='" + dtSecuenciaFact.Rows[0]["NumeroSerieSucursal"].ToString() + "' " +
                                     " and NumeroSerieOficina='" + dtSecuenciaFact.Rows[0]["NumeroSerieOficina"].ToString() + "'  and tipo_doc='" + dtSecuenciaFact.Rows[0]["tipo_doc"].ToString() + "' " +
                                     " and IdBodega='" + dtSecuenciaFact.Rows[0]["IdBodega"].ToString() + "' and Numero_Autorizacion_Doc='" + dtSecuenciaFact.Rows[0]["Numero_Autorizacion_Doc"].ToString() + "' ";



                    ComandoSelect = this.CrearComando(sql, CommandType.Text);
                    Recuperar(dtsecuenciaFactura);

                    Log.WriteEntry("recupera secuencia- sa:" + dtsecuenciaFactura.Rows[0]["numero_docAct"].ToString() + " -se:" + dtSecuenciaFact.Rows[0]["numero_doc"].ToString() + " - " + dtsecuenciaFactura.Rows.Count, System.Diagnostics.EventLogEntryType.Warning);

                    if (dtsecuenciaFactura.Rows[0]["numero_docAct"].ToString() == dtSecuenciaFact.Rows[0]["numero_doc"].ToString())
                    {
                        if (dtSecuenciaFact.Rows[0].RowState != DataRowState.Modified)
                            dtSecuenciaFact.Rows[0].SetModified();

                        // A reference is 002F + the first six serial characters + the number
                        // padded to 9; for example prefix 001002 and number 42 give
                        // 002F001002000000042. The other reference is 002R + six characters + the
                        // padded number + D + the padded number again. Both need serials of at
                        // least six characters and a row in dtSecuencia.
                        string serie_factura_canje = "002F" + dsFactura.Tables[1].Rows[0]["Serie_Factura"].ToString().Substring(0, 6) + dtSecuenciaFact.Rows[0]["numero_doc"].ToString().PadLeft(9, '0');
                        string serie_factura_NC = "002R" + dsNotaCredito.Tables[1].Rows[0]["Serie_Factura"].ToString().Substring(0, 6) + dtSecuencia.Rows[0]["numero_doc"].ToString().PadLeft(9, '0') + "D" + dtSecuencia.Rows[0]["numero_doc"].ToString().PadLeft(9, '0');

                        Log.WriteEntry("serie_factura_canje " + serie_factura_canje, System.Diagnostics.EventLogEntryType.Warning);
                        Log.WriteEntry("serie_factura_NC " + serie_factura_NC, System.Diagnostics.EventLogEntryType.Warning);
                        Log.WriteEntry("serie_factura_NC " + dsFactura.Tables[1].Rows[0]["NombreTransporte"], System.Diagnostics.EventLogEntryType.Warning);

                        // Each document's comment gets the other document's reference in place of
                        // @FACTURACANJE. These edits change the caller's DataSets, not copies, and
                        // GeneraXMLNotasFacruras reads them next, so they must happen before that
                        // call. When dtSecuenciaFact has no rows, the placeholders stay as they
                        // are.
                        dsNotaCredito.Tables[1].Rows[0]["comentario"] = dsNotaCredito.Tables[1].Rows[0]["comentario"].ToString().Replace("@FACTURACANJE", serie_factura_canje);
                        dsFactura.Tables[1].Rows[0]["comentario"] = dsFactura.Tables[1].Rows[0]["comentario"].ToString().Replace("@FACTURACANJE", serie_factura_NC); 

                        this.Grabar(dtSecuenciaFact);
                    }
                    else
                    {
                        Log.WriteEntry("secuencia Factura ya existe", System.Diagnostics.EventLogEntryType.Warning);
                        if (contexto != null) { contexto.Rollback(); }

                        return false;
                    }
                }

                Log.WriteEntry("graba secuencial Factura ", System.Diagnostics.EventLogEntryType.Warning);

                Log.WriteEntry("antes xml", System.Diagnostics.EventLogEntryType.Warning);
               
                // The commit waits for the external send of both documents; false rolls back every
                // sequence and table saved above.
                if (GeneraXMLNotasFacruras(dsNotaCredito, dsFactura, stripServer, ip_cliente))
                {
                    contexto.Commit();
                }
                else
                {
                    if (contexto != null) { contexto.Rollback(); }

                    return false;
                }
                


                return true;

            }
            catch (Exception ex)
            {
                if (contexto != null) { contexto.Rollback(); }

                Log.WriteEntry("Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar el Tipo de Promoción", ex);


            }
            finally
            {
                if (contexto != null)
                {
                    if (contexto.Connection != null)
                    {
                        contexto.Connection.Close();
                    }
                    contexto = null;
                }
            }
        }
        /// <summary>
        /// Saves the same tables as guardarCruces, except the return group 16 to 19 and dsKardex.
        /// It adds the sequence-number check used for the linked documents, then sends the XML. It
        /// needs XML header rows: without them it rolls back and returns false.
        /// </summary>
        public Boolean guardarDevolucionesClientes(DataSet Tablas, DataSet dsKardex, bool esFacturacion, string stripServer, string notacred, string ip_cliente)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            IDbTransaction contexto = this.CrearTransaccion();
            IDbTransaction transFactAux = null;

            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";
            try
            {

                DataTable dtFacturaGrabar = Tablas.Tables[0].Copy();
                DataTable dtDetalles = Tablas.Tables[1].Copy();
                DataTable dtHeader = Tablas.Tables[4].Copy();
                DataTable dtEncabezadoFactPromocion = Tablas.Tables[2].Copy();
                DataTable dtFacturaCab = Tablas.Tables[3].Copy();
                DataTable dtSecuencia = Tablas.Tables[6].Copy();
                DataTable dtSecuenciaCliente = Tablas.Tables[5].Copy();
                DataTable dtFacturaMaestro = Tablas.Tables[10].Copy();
                DataTable dtFacturaCabXML = Tablas.Tables[7].Copy();
                DataTable dtDetallesXML = Tablas.Tables[8].Copy();
                DataTable dtformasdepagoXML = Tablas.Tables[9].Copy();
                DataTable dtActFacturaCanjeada = Tablas.Tables[11].Copy();
                DataTable dtActualizarNotasVenta = Tablas.Tables[12].Copy();
                DataTable dtActualizarPromociones = Tablas.Tables[13].Copy();
                DataTable dtActualizarVales = Tablas.Tables[14].Copy();
                DataTable dtActualizarEstadoCalculado = Tablas.Tables[15].Copy();
                DataTable dtActRegistradorDevolucion = Tablas.Tables[16].Copy();
                DataTable dtActDevoluciones = Tablas.Tables[17].Copy();
                DataTable dtRetencion = Tablas.Tables[18].Copy();
                DataTable dtSecuenciaCrucePromGanador = Tablas.Tables[19].Copy();
                DataTable dtFacturaCab2 = Tablas.Tables[20].Copy();
                DataTable dtDatosCrucePromGanador = Tablas.Tables[21].Copy();

                Log.WriteEntry("Copiado Dataset empieza grabar ", System.Diagnostics.EventLogEntryType.Warning);
                if (dtActFacturaCanjeada.Rows.Count > 0)
                {



                    if (dtActFacturaCanjeada.Rows.Count > 0)
                        this.Grabar(dtActFacturaCanjeada);

                    if (dtActualizarNotasVenta.Rows.Count > 0)
                        this.Grabar(dtActualizarNotasVenta);

                    if (dtActualizarPromociones.Rows.Count > 0)
                        this.Grabar(dtActualizarPromociones);

                    if (dtActualizarVales.Rows.Count > 0)
                        this.Grabar(dtActualizarVales);

                    if (dtActualizarEstadoCalculado.Rows.Count > 0)
                        this.Grabar(dtActualizarEstadoCalculado);


                }

                if (dtFacturaGrabar.Rows.Count > 0)
                    this.Grabar(dtFacturaGrabar);

                if (dtDetalles.Rows.Count > 0)
                    this.Grabar(dtDetalles);


                if (dtFacturaCab.Rows.Count > 0)
                {
                    dtFacturaCab.TableName = "TBL_PROMOCIONES_GANADORES";
                    this.Grabar(dtFacturaCab);
                }

                if (dtEncabezadoFactPromocion.Rows.Count > 0)
                    this.Grabar(dtEncabezadoFactPromocion);



                if (dtHeader.Rows.Count > 0)
                    this.Grabar(dtHeader);

                if (dtSecuenciaCliente.Rows.Count > 0)
                    this.Grabar(dtSecuenciaCliente);

                if (dtFacturaCab2.Rows.Count > 0)
                {
                    if (dtDatosCrucePromGanador.Rows.Count > 0)
                        this.Grabar(dtDatosCrucePromGanador);
                    if (dtFacturaCab2.Rows.Count > 0)
                        this.Grabar(dtFacturaCab2);
                }

                dtSecuencia.PrimaryKey = new DataColumn[8] {dtSecuencia.Columns["Compania"] , 
                                                            dtSecuencia.Columns["Sucursal"],
                                                            dtSecuencia.Columns["Oficina"] ,
                                                            dtSecuencia.Columns["NumeroSerieSucursal"],
                                                            dtSecuencia.Columns["NumeroSerieOficina"],
                                                            dtSecuencia.Columns["tipo_doc"] ,
                                                            dtSecuencia.Columns["IdBodega"],
                                                            dtSecuencia.Columns["Numero_Autorizacion_Doc"] };


                if (dtSecuencia.Rows.Count > 0)
                {

                    Log.WriteEntry("entra a sql secuencia", System.Diagnostics.EventLogEntryType.Warning);
                    DataTable dtsecuencia = new DataTable("dtsecuencia");
                  
                    string sql = " select numero_doc+1 as numero_docAct,* from secuencia where compania='" + dtSecuencia.Rows[0]["Compania"].ToString() + "' " +
                                    " and Sucursal='" + dtSecuencia.Rows[0]["Sucursal"].ToString() + "' and Oficina='" + dtSecuencia.Rows[0]["Oficina"].ToString() + "' " +
                                     " and Oficina='" + dtSecuencia.Rows[0]["Oficina"].ToString() + "' and NumeroSerieSucursal='" + dtSecuencia.Rows[0]["NumeroSerieSucursal"].ToString() + "' "+
                                     " and NumeroSerieOficina='" + dtSecuencia.Rows[0]["NumeroSerieOficina"].ToString() + "'  and tipo_doc='" + dtSecuencia.Rows[0]["tipo_doc"].ToString() + "' "+
                                     " and IdBodega='" + dtSecuencia.Rows[0]["IdBodega"].ToString() + "' and Numero_Autorizacion_Doc='" + dtSecuencia.Rows[0]["Numero_Autorizacion_Doc"].ToString() + "' ";

                    ComandoSelect = this.CrearComando(sql, CommandType.Text);
                    Recuperar(dtsecuencia);
                    Log.WriteEntry("recupera secuencia- sa:" + dtsecuencia.Rows[0]["numero_docAct"].ToString() + " -se:" + dtSecuencia.Rows[0]["numero_doc"].ToString() + " - " + dtsecuencia.Rows.Count, System.Diagnostics.EventLogEntryType.Warning);

                    // Same rule as for the linked documents: the incoming numero_doc must equal
                    // the stored value plus one, compared as text, or the save stops and returns
                    // false.
                    if (dtsecuencia.Rows[0]["numero_docAct"].ToString()==dtSecuencia.Rows[0]["numero_doc"].ToString())
                    {
                        if (dtSecuencia.Rows[0].RowState!=DataRowState.Modified)
                            dtSecuencia.Rows[0].SetModified();
                        
                        this.Grabar(dtSecuencia);
                    }
                    else
                    {
                        Log.WriteEntry("secuencia ya existe", System.Diagnostics.EventLogEntryType.Warning);
                        if (contexto != null) { contexto.Rollback(); }
                        if (transFactAux != null) { transFactAux.Rollback(); }

                        return false;
                    }

                }



                if (dtFacturaMaestro.Rows.Count > 0)
                {
                    Log.WriteEntry("entra grabar ", System.Diagnostics.EventLogEntryType.Warning);
                    // As in guardarCruces, a null transaction from ADM_MF means the master save
                    // failed.
                    transFactAux = new MF.LogicaNegocios.ADM_MF().Guarda_Facturas_MastroFactAuxiliar(dtFacturaMaestro);

                    if (transFactAux == null)
                    {
                        if (contexto != null) { contexto.Rollback(); }

                        return false;
                    }
                }

                // Reading the header values below can throw, for example with fewer than three
                // pipe fields in nombrerazon, a serial shorter than three characters, or no
                // dsKardex table 1 row for type D. Any such error ends in the catch.
                if (dtFacturaCabXML.Rows.Count > 0)
                {
                    Log.WriteEntry("Ingreso creación Objeto de kardex ", System.Diagnostics.EventLogEntryType.Warning);
                    krdex = new LogicaNegociosRecepcionProxy.KardexProxy("PUNTOVENTA");
                    DataTable dtCabMovInv= krdex.crearCabeceraK();
                    DataTable dtDetMovInv= krdex.crearDetalleK();

                    string oficina_factura = dtFacturaCabXML.Rows[0]["oficina"].ToString();
                    string bodega_factura = dtFacturaCabXML.Rows[0]["idbodega"].ToString();
                    string compania_factura = dtFacturaCabXML.Rows[0]["compania"].ToString();
                    string sucursal_factura = dtFacturaCabXML.Rows[0]["sucursal"].ToString();
                    string numero_factura = dtFacturaCabXML.Rows[0]["numero_factura"].ToString();
                    int codCajaRegistrador_factura = Convert.ToInt32(dtFacturaCabXML.Rows[0]["estacionId"]);
                    string moneda_factura = dtFacturaCabXML.Rows[0]["moneda"].ToString();
                    string centrodecosto_factura = dtFacturaCabXML.Rows[0]["centrodecosto"].ToString();
                    string userId_factura = dtFacturaCabXML.Rows[0]["userId"].ToString();
                    string numero_idcliente_factura = dtFacturaCabXML.Rows[0]["numero_idcliente"].ToString();
                    string tipo_idcliente_factura = dtFacturaCabXML.Rows[0]["tipo_idcliente"].ToString();
                    string nombrerazon_factura = dtFacturaCabXML.Rows[0]["nombrerazon"].ToString();
                    string[] temporal = nombrerazon_factura.Split('|');
                    nombrerazon_factura = temporal[2];
                    DateTime fecha_factura = Convert.ToDateTime(dtFacturaCabXML.Rows[0]["fecha_factura"].ToString());
                    string numDocOficina = "";

                    string tipo_movInv = dtFacturaCabXML.Rows[0]["tipo_documento"].ToString();
                    string tipoDocumento = "";
                    string TipoCausa = "";
                    string nombreTransporte = dtFacturaCabXML.Rows[0]["serie_factura"].ToString().Substring(0, 3);

                    // For type D the number is built the same way as in guardarAperturaCaja; other
                    // types use 002F followed by the trimmed serial.
                    if (dtFacturaCabXML.Rows[0]["tipo_documento"].ToString() == "D")
                    {
                        numDocOficina = compania_factura + "R" + nombreTransporte + string.Format("{0,3}", Convert.ToString(codCajaRegistrador_factura)).Replace(' ', '0') + string.Format("{0,7}", numero_factura).Replace(' ', '0');
                        numDocOficina += tipo_movInv + string.Format("{0,7}", numero_factura).Replace(' ', '0');

                        if (dsKardex.Tables[0].Rows.Count > 0)
                        {
                            tipoDocumento = dsKardex.Tables[0].Rows[0]["tipo_mov"].ToString().Trim();
                        }

                        TipoCausa = dsKardex.Tables[1].Rows[0]["tipo_causa"].ToString().Trim();

                    }
                    else
                    {
                        numDocOficina = "002F" + dtFacturaCabXML.Rows[0]["serie_factura"].ToString().Trim();
                    }

                    decimal TOTALFACT = Convert.ToDecimal(dtFacturaCabXML.Rows[0]["totalfactura"]);

                    Log.WriteEntry("Antes de llamar funcion  ingresarjardex", System.Diagnostics.EventLogEntryType.Warning);
                    Log.WriteEntry("Antes de llamar funcion TablasKardex", System.Diagnostics.EventLogEntryType.Warning);

                    Log.WriteEntry("despues de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning);
                    Log.WriteEntry("antes de llamar al Método generaXML", System.Diagnostics.EventLogEntryType.Warning);
                    // The commit depends only on generaXML. The local transaction is committed
                    // before the master transaction.
                    if (generaXML(dtFacturaCabXML, dtDetallesXML, dtformasdepagoXML, stripServer, notacred, ip_cliente))
                    {
                        contexto.Commit();

                        if (transFactAux != null)
                        {
                            transFactAux.Commit();
                        }
                    }
                    else
                    {
                        if (contexto != null) { contexto.Rollback(); }
                        if (transFactAux != null) { transFactAux.Rollback(); }
                        return false;
                    }

                }
                else
                {
                    // Without XML header rows this method treats the call as failed, while
                    // guardarCruces commits in that case.
                    Log.WriteEntry("Error, no tiene datos en Maestro Fact", System.Diagnostics.EventLogEntryType.Error);
                    if (contexto != null) { contexto.Rollback(); }
                    if (transFactAux != null) { transFactAux.Rollback(); }
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                if (contexto != null) { contexto.Rollback(); }
                if (transFactAux != null) { transFactAux.Rollback(); }


                Log.WriteEntry("Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar el Tipo de Promoción", ex);


            }
            finally
            {
                if (contexto != null)
                {
                    if (contexto.Connection != null)
                    {
                        contexto.Connection.Close();
                    }
                    contexto = null;
                }
                if (transFactAux != null)
                {
                    if (transFactAux.Connection != null)
                    {
                        transFactAux.Connection.Close();
                    }
                    transFactAux = null;
                }
            }

        }
        /// <summary>
        /// Builds one inventory movement for each row of table 2, merges all kardex results, and
        /// saves them together with the four return tables. When the first header's warehouse is
        /// 001 it also adds a print copy. Returns an empty dtDatos table on success or null when a
        /// kardex result has no tables; exceptions roll back and are rethrown.
        /// </summary>
        public DataTable GuardarDevolucionesFarmacias(DataSet Tablas)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            IDbTransaction contexto = this.CrearTransaccion();
            
            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";


            try
            {
                DataTable dtEncabezado = Tablas.Tables[0].Copy();
                DataTable dtDetalles = Tablas.Tables[1].Copy();
                DataTable dtCabMovInv = Tablas.Tables[2].Copy();
                DataTable dtEncabezado2 = Tablas.Tables[3].Copy();
                DataTable dtDetalles2 = Tablas.Tables[4].Copy();


                // Tables 3 and 4 take the names of tables 0 and 1, so the two header tables and
                // the two detail tables are saved under the same names.
                dtEncabezado2.TableName = dtEncabezado.TableName;
                dtDetalles2.TableName = dtDetalles.TableName;

                DataSet ds = null, dsAux = null;
                string idbodegremoto = "";
                
                for (int i = 0; i < dtCabMovInv.Rows.Count; i++)
                {
                    Log.WriteEntry("Ingreso creación Objeto de kardex ", System.Diagnostics.EventLogEntryType.Warning);
                    krdex = new LogicaNegociosRecepcionProxy.KardexProxy("PUNTOVENTA");
                    DataTable dtCabMovInv2 = krdex.crearCabeceraK();
                    DataTable dtDetMovInv2 = krdex.crearDetalleK();

                    string oficina_factura = dtCabMovInv.Rows[i]["oficina"].ToString();
                    string bodega_factura = dtCabMovInv.Rows[i]["idbodega"].ToString();
                    // The warehouse of the last movement row whose office is 001 is remembered;
                    // the save step below compares it with 001.
                    if (oficina_factura == "001")
                        idbodegremoto = bodega_factura;
                    string compania_factura = dtCabMovInv.Rows[i]["compania"].ToString();
                    string sucursal_factura = dtCabMovInv.Rows[i]["sucursal"].ToString();
                    int codCajaRegistrador_factura = Convert.ToInt32(dtCabMovInv.Rows[i]["codCajaRegistrador"]);
                    string moneda_factura = dtCabMovInv.Rows[i]["moneda"].ToString();
                    string centrodecosto_factura = dtCabMovInv.Rows[i]["centrodecosto"].ToString();
                    string userId_factura = dtCabMovInv.Rows[i]["userId"].ToString();
                    string numero_idcliente_factura = dtCabMovInv.Rows[i]["numero_idcliente"].ToString();
                    string tipo_idcliente_factura = dtCabMovInv.Rows[i]["tipo_idcliente"].ToString();
                    string nombrerazon_factura = dtCabMovInv.Rows[i]["nombrerazon"].ToString();
                    // The movement date defaults to now and is replaced by the row's fecha when
                    // that is not empty; DateTime.Parse follows the current culture.
                    DateTime fecha_factura = DateTime.Now;
                    if (!dtCabMovInv.Rows[i]["fecha"].ToString().Equals(""))
                    {
                        fecha_factura = DateTime.Parse(dtCabMovInv.Rows[i]["fecha"].ToString());
                    }
                    string numDocOficina = "";

                    string tipo_movInv = "A";
                    string tipoDocumento = dtCabMovInv.Rows[i]["Tipo_Mov"].ToString();
                    string TipoCausa = dtCabMovInv.Rows[i]["Tipo_Causa"].ToString();
                    string textoReferencia = dtCabMovInv.Rows[i]["Texto_Referencia"].ToString();

                    // The document number is company + movement type + branch + office + return id
                    // padded to 7; for example return id 58 ends the number with 0000058.
                    numDocOficina = compania_factura + tipoDocumento + sucursal_factura + oficina_factura + dtCabMovInv.Rows[i]["iddevolucion"].ToString().Trim().PadLeft(7, '0');
                    string numDocOficinaInv = dtCabMovInv.Rows[i]["numDocOficina"].ToString();

                    // Each row gets its own movement number from the proxy for its company,
                    // branch, office, warehouse and type.
                    long numMovimiento = krdex.SacarNumMaestroMovInvent(compania_factura, sucursal_factura, oficina_factura, bodega_factura, tipoDocumento);
                    string observaciones = "";

                    Log.WriteEntry("Antes de llamar funcion  ingresarjardex", System.Diagnostics.EventLogEntryType.Warning);

                    // Details are the rows of table 4 whose iddevoluciones equals this return id.
                    // When none match, the whole of table 1 is used instead.
                    DataView dv = new DataView(dtDetalles2);
                    dv.RowFilter = "iddevoluciones=" + dtCabMovInv.Rows[i]["iddevolucion"].ToString().Trim();

                    DataTable dtTmp;
                    if (dv.ToTable().Rows.Count > 0)
                    {
                        dtTmp = dv.ToTable();
                    }
                    else
                    {
                        dtTmp = dtDetalles;
                    }
                    // The movement total is 0, and the first row of table 3 gives the destination
                    // warehouse for every movement.
                    ingresarjardex(numDocOficina, dtTmp, ref dtCabMovInv2, ref dtDetMovInv2, compania_factura, sucursal_factura, oficina_factura, bodega_factura, numMovimiento.ToString(), 0, fecha_factura, codCajaRegistrador_factura, moneda_factura, centrodecosto_factura, userId_factura, numero_idcliente_factura, tipo_idcliente_factura, nombrerazon_factura, tipoDocumento, tipo_movInv, TipoCausa, textoReferencia, numDocOficinaInv, observaciones, dtEncabezado2.Rows[0]["idbodega"].ToString());
                    Log.WriteEntry("Antes de llamar funcion TablasKardex", System.Diagnostics.EventLogEntryType.Warning);

                    // Gathers the results. Before each new TablasKardex call, the previous result
                    // moves into dsAux after absorbing what dsAux held. With three rows, the loop
                    // ends with ds holding result 3 and dsAux holding result 2 merged with result
                    // 1; the merge after the loop brings all three together.
                    if (ds != null)
                    {
                        if (dsAux != null) { ds.Merge(dsAux); }
                        dsAux = ds;
                    }
                    ds = krdex.TablasKardex(dtCabMovInv2.Copy(), dtDetMovInv2.Copy(), false, oficina_factura, bodega_factura, compania_factura, sucursal_factura, true);
                    Log.WriteEntry("Objeto Kardex" + ds.Tables.Count, System.Diagnostics.EventLogEntryType.Warning);


                    if (ds != null)
                    {
                        if (ds.Tables.Count > 0)
                        {
                            Log.WriteEntry("Después de asignar DataSet y Antes de Grabar Kardex" + ds.Tables.Count, System.Diagnostics.EventLogEntryType.Warning);
                        }
                        else
                        {
                            // A result with no tables rolls back and returns null.
                            Log.WriteEntry("Error, al obtener información de TablasKardex", System.Diagnostics.EventLogEntryType.Error);
                            if (contexto != null) { contexto.Rollback(); }

                            return null;
                        }

                    }
                }

                if (ds != null)
                {
                    if (ds.Tables.Count > 0)
                    {
                        Log.WriteEntry("antes de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning);
                        // Only the first four tables are merged, so each result needs at least
                        // four tables.
                        if (dsAux != null)
                        {
                            ds.Tables[0].Merge(dsAux.Tables[0].Copy());
                            ds.Tables[1].Merge(dsAux.Tables[1].Copy());
                            ds.Tables[2].Merge(dsAux.Tables[2].Copy());
                            ds.Tables[3].Merge(dsAux.Tables[3].Copy());
                        }

                        for (int i = 0; i < ds.Tables.Count; i++)
                        {
                            if (ds.Tables[i] != null)
                            {
                                // When the remembered warehouse is 001, every table is saved;
                                // otherwise table 2 is skipped.
                                if (idbodegremoto=="001")
                                {
                                    this.Grabar(ds.Tables[i].Copy());
                                }
                                else
                                {
                                    if (i != 2) //No guarda info para matriz solo siendo remoto
                                    {
                                        this.Grabar(ds.Tables[i].Copy());
                                    }
                                }
                                
                            }

                        }
                        Log.WriteEntry("despues de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning);

                    }
                }

                if (dtEncabezado.Rows.Count > 0)
                {
                    this.Grabar(dtEncabezado);
                }

                if (dtDetalles.Rows.Count > 0)
                {
                    this.Grabar(dtDetalles);
                }

                if (dtEncabezado2.Rows.Count > 0)
                {
                    this.Grabar(dtEncabezado2);
                }

                if (dtDetalles2.Rows.Count > 0)
                {
                    DataTable dtDetalleImpresion = dtDetalles2.Copy();

                    this.Grabar(dtDetalles2);

                    // When the first header's warehouse is 001, the details are also saved under
                    // DEVCLI_IMPRESION. AcceptChanges makes every row Unchanged, which SetAdded
                    // requires, and each row is then marked Added.
                    if (dtEncabezado.Rows[0]["idbodega"].ToString().Trim() == "001")
                    {

                        Log.WriteEntry("antes de enviar a grabar impresion ", System.Diagnostics.EventLogEntryType.Warning);

                        dtDetalleImpresion.TableName = "DEVCLI_IMPRESION";

                        dtDetalleImpresion.AcceptChanges();

                        foreach (DataRow dRow in dtDetalleImpresion.Rows)
                        {
                            dRow.SetAdded();
                        }

                        Log.WriteEntry("despues de cambiar al estado: aniadido en " + dtDetalleImpresion.Rows.Count, System.Diagnostics.EventLogEntryType.Warning);


                        this.Grabar(dtDetalleImpresion);
                    }
                }

                contexto.Commit();
                Log.WriteEntry("devoluciones de farmacias grabado ok", System.Diagnostics.EventLogEntryType.Warning);
                // An empty dtDatos table tells the caller the save succeeded.
                return new DataTable("dtDatos");

            }
            catch (Exception ex)
            {
                if (contexto != null) { contexto.Rollback(); }
                Log.WriteEntry("Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar el Tipo de Promoción", ex);

            }
            finally
            {
                if (contexto != null)
                {
                    if (contexto.Connection != null)
                    {
                        contexto.Connection.Close();
                    }
                    contexto = null;
                }
            }


        }

        /// <summary>
        /// Builds one movement from the first row of table 2 and refuses to save if it would leave
        /// any product below zero. Otherwise it saves the kardex, the header and the details, and
        /// commits the master table through its own transaction. Returns an empty dtDatos table on
        /// success, the negative-stock rows on refusal, or null when the kardex or master step
        /// fails.
        /// </summary>
        public DataTable GuardarDevoluciones(DataSet Tablas)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            IDbTransaction contexto = this.CrearTransaccion();
            IDbTransaction transFactAux = null;

            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";
            try
            {
                DataTable dtHeader = Tablas.Tables[0].Copy();
                DataTable dtDetalles = Tablas.Tables[1].Copy();
                DataTable dtCabMovInv = Tablas.Tables[2].Copy();
                DataTable dtFacturaMaestro = Tablas.Tables[3].Copy();


                Log.WriteEntry("Ingreso creación Objeto de kardex ", System.Diagnostics.EventLogEntryType.Warning);
                krdex = new LogicaNegociosRecepcionProxy.KardexProxy("PUNTOVENTA");
                DataTable dtCabMovInv2 = krdex.crearCabeceraK();
                DataTable dtDetMovInv2 = krdex.crearDetalleK();

                
                // Every movement value is taken from the first row of table 2; the rest of its
                // rows are not read.
                string oficina_factura = dtCabMovInv.Rows[0]["oficina"].ToString();
                string bodega_factura = dtCabMovInv.Rows[0]["idbodega"].ToString();
                string compania_factura = dtCabMovInv.Rows[0]["compania"].ToString();
                string sucursal_factura = dtCabMovInv.Rows[0]["sucursal"].ToString();
                int codCajaRegistrador_factura = Convert.ToInt32(dtCabMovInv.Rows[0]["codCajaRegistrador"]);
                string moneda_factura = dtCabMovInv.Rows[0]["moneda"].ToString().Trim();
                string centrodecosto_factura = dtCabMovInv.Rows[0]["centrodecosto"].ToString().Trim();
                string userId_factura = dtCabMovInv.Rows[0]["userId"].ToString().Trim();
                string numero_idcliente_factura = dtCabMovInv.Rows[0]["numero_idcliente"].ToString().Trim();
                string tipo_idcliente_factura = dtCabMovInv.Rows[0]["tipo_idcliente"].ToString().Trim();
                string nombrerazon_factura = dtCabMovInv.Rows[0]["nombrerazon"].ToString().Trim();
                // The movement date is the current time.
                DateTime fecha_factura = DateTime.Now;

                
                string tipo_movInv = "A";
                string tipoDocumento = dtCabMovInv.Rows[0]["Tipo_Mov"].ToString().Trim();
                string TipoCausa = dtCabMovInv.Rows[0]["Tipo_Causa"].ToString().Trim();
                string textoReferencia = dtCabMovInv.Rows[0]["Texto_Referencia"].ToString().Trim();

                // The document number is company + type + branch + office + the header's
                // IDDEVOLUCIONES padded to 7.
                string numDocOficina = "" + compania_factura + tipoDocumento + sucursal_factura + oficina_factura + dtHeader.Rows[0]["IDDEVOLUCIONES"].ToString().Trim().PadLeft(7, '0');
                string numDocOficinaInv = dtCabMovInv.Rows[0]["numDocOficina"].ToString();

                long numMovimiento = krdex.SacarNumMaestroMovInvent(compania_factura, sucursal_factura, oficina_factura, bodega_factura, tipoDocumento);
                string observaciones = dtCabMovInv.Rows[0]["observaciones"].ToString();
                DataTable detalles = dtDetalles.Copy();
                // Renaming valor_convertido to cantidad in a copy makes ingresarjardex read the
                // quantities directly. dtDetalles keeps its own column names for its save.
                detalles.Columns["valor_convertido"].ColumnName = "cantidad";
                Log.WriteEntry("Antes de llamar funcion  ingresarjardex", System.Diagnostics.EventLogEntryType.Warning);
                ingresarjardex(numDocOficina, detalles, ref dtCabMovInv2, ref dtDetMovInv2, compania_factura, sucursal_factura, oficina_factura, bodega_factura, numMovimiento.ToString(), 0, fecha_factura, codCajaRegistrador_factura, moneda_factura, centrodecosto_factura, userId_factura, numero_idcliente_factura, tipo_idcliente_factura, nombrerazon_factura, tipoDocumento, tipo_movInv,TipoCausa,textoReferencia, numDocOficinaInv, observaciones,"");
                Log.WriteEntry("Antes de llamar funcion TablasKardex", System.Diagnostics.EventLogEntryType.Warning);

                DataSet ds = krdex.TablasKardex(dtCabMovInv2.Copy(), dtDetMovInv2.Copy(), false, oficina_factura, bodega_factura, compania_factura, sucursal_factura, true);
                Log.WriteEntry("Objeto Kardex" + ds.Tables.Count, System.Diagnostics.EventLogEntryType.Warning);
                
                if (ds != null)
                {
                    if (ds.Tables.Count > 0)
                    {
                        DataTable dtExistencias = new DataTable("dtExistencias");
                        for (int j = 0; j < ds.Tables.Count; j++)
                        {
                            // The stock table is result table 3. With fewer than four tables,
                            // dtExistencias stays a new table with no columns.
                            if (j == 3)
                            {
                                dtExistencias = ds.Tables[j].Copy();
                            }
                        }

                        Log.WriteEntry("Antes de filtrar las existencias menor a cero", System.Diagnostics.EventLogEntryType.Warning);
                        dtExistencias.DefaultView.RowFilter = "existencias < 0";
                        DataTable dtNegativos = dtExistencias.DefaultView.ToTable();

                        Log.WriteEntry("Después de asignar DataSet y Antes de Grabar Kardex" + ds.Tables.Count, System.Diagnostics.EventLogEntryType.Warning);
                        // Any negative product rolls back and returns those rows, so nothing is
                        // saved and the caller receives the products concerned.
                        if (dtNegativos.Rows.Count==0)
                        {
                            for (int i = 0; i < ds.Tables.Count; i++)
                            {
                                if (ds.Tables[i] != null)
                                {
                                    Log.WriteEntry(i.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                                    this.Grabar(ds.Tables[i].Copy());

                                }

                            }
                            Log.WriteEntry("despues de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning);
                        }
                        else
                        {
                            Log.WriteEntry("Tiene Negativos", System.Diagnostics.EventLogEntryType.Warning);

                            if (contexto != null) { contexto.Rollback(); }
                            return dtNegativos;
                        }
                    }
                    else
                    {
                    Log.WriteEntry("Error, al obtener información de TablasKardex", System.Diagnostics.EventLogEntryType.Error);
                        if (contexto != null) { contexto.Rollback(); }
                        return null;
                    }
                }

                if (dtHeader.Rows.Count > 0)
                {
                    this.Grabar(dtHeader);
                }

                if (dtDetalles.Rows.Count > 0)
                {
                    this.Grabar(dtDetalles);
                }

                if (dtFacturaMaestro.Rows.Count > 0)
                {
                    Log.WriteEntry("entra grabar Conexion a Matriz", System.Diagnostics.EventLogEntryType.Warning);
                    transFactAux = new MF.LogicaNegocios.ADM_MF().Guarda_Facturas_MastroFactAuxiliar(dtFacturaMaestro);

                    if (transFactAux == null)
                    {
                        if (contexto != null) { contexto.Rollback(); }
                        return null;
                    }
                    // The master transaction is committed right after its save, before the local
                    // commit.
                    transFactAux.Commit();
                }
   
                contexto.Commit();

                return new DataTable("dtDatos");

            }
            catch (Exception ex)
            {
                if (contexto != null) { contexto.Rollback(); }
                if (transFactAux != null) { transFactAux.Rollback(); }
                Log.WriteEntry("Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar el Tipo de Promoción", ex);


            }
            finally
            {
                if (contexto != null)
                {
                    if (contexto.Connection != null)
                    {
                        contexto.Connection.Close();
                    }
                    contexto = null;
                }
                if (transFactAux != null)
                {
                    if (transFactAux.Connection != null)
                    {
                        transFactAux.Connection.Close();
                    }
                    transFactAux = null;
                }
            }

        }

        /// <summary>
        /// Turns the header, detail and payment tables into a document with SchemaUNAMaestroFactura
        /// and sends it with GrabarFactura. The call counts as successful when the first
        /// pipe-separated field of the reply is 0000. Any exception triggers one full retry of
        /// building and sending, and a second exception returns false.
        /// </summary>
        public Boolean generaXML(DataTable dtCabeceraXML, DataTable dtDetalles, DataTable dtFormasPagoXML, string stripServer, string notacred, string ip_cliente)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            LogicaNegociosSchema.LN_Facturacion lnfacturacion = new LogicaNegociosSchema.LN_Facturacion();

            string factura = "";
            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";

            try
            {
                factura = lnfacturacion.SchemaUNAMaestroFactura(dtCabeceraXML, dtDetalles, dtFormasPagoXML);
                string notacredito = notacred;
                string xmlEnviado = lnfacturacion.GrabarFactura(factura, stripServer, notacredito, ip_cliente);
                Log.WriteEntry("Valor Factura: " + xmlEnviado, System.Diagnostics.EventLogEntryType.Warning);
                string[] resp = xmlEnviado.Split('|');
                // Example: the reply 0000|text gives true; any other first field gives false.
                if (resp[0].Equals("0000"))
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                try
                {
                    Log.WriteEntry("Error1: " + ex.Message + " Stack:"+ex.StackTrace, System.Diagnostics.EventLogEntryType.Warning);
                    factura = lnfacturacion.SchemaUNAMaestroFactura(dtCabeceraXML, dtDetalles, dtFormasPagoXML);
                    string notacredito = notacred;
                    string xmlEnviado = lnfacturacion.GrabarFactura(factura, stripServer, notacredito, ip_cliente);
                    Log.WriteEntry("Valor Factura: " + xmlEnviado, System.Diagnostics.EventLogEntryType.Warning);
                    string[] resp = xmlEnviado.Split('|');
                    if (resp[0].Equals("0000"))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception ex1)
                {
                    Log.WriteEntry("Error2: " + ex1.Message + " Stack:" + ex.StackTrace, System.Diagnostics.EventLogEntryType.Warning);
                    return false;
                }
            }    
        }

        /// <summary>
        /// Returns the argument array that LN_Facturacion builds from tables 1 to 3 of the DataSet;
        /// table 0 is not read.
        /// </summary>
        public object[] retornarXmls(DataSet dsDatosTablas)
        {
            LogicaNegociosSchema.LN_Facturacion lnfacturacion = new LogicaNegociosSchema.LN_Facturacion();
            DataTable dtCabeceraXML = dsDatosTablas.Tables[1].Copy();
            DataTable dtDetalles = dsDatosTablas.Tables[2].Copy();
            DataTable dtFormasPagoXML = dsDatosTablas.Tables[3].Copy();
            return lnfacturacion.ObtenerArgumentosFactura(dtCabeceraXML, dtDetalles, dtFormasPagoXML);
        }


        /// <summary>
        /// Builds one document from tables 1 to 3 of each DataSet, sends both in a single
        /// GrabarNotaCreditoFactura call, and decides success from the first pipe-separated field
        /// of the reply. An exception leads to one retry of building and sending; a second
        /// exception returns false.
        /// </summary>
        public Boolean GeneraXMLNotasFacruras(DataSet dsNotasCredito, DataSet dsFactura, string stripServer, string ip_cliente)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            LogicaNegociosSchema.LN_Facturacion lnfacturacion = new LogicaNegociosSchema.LN_Facturacion();

            string xmlNotaCredito = "";
            string xmlFactura = "";
            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";

            try
            {
                xmlNotaCredito = lnfacturacion.SchemaUNAMaestroFactura(dsNotasCredito.Tables[1].Copy(), dsNotasCredito.Tables[2].Copy(), dsNotasCredito.Tables[3].Copy());
                xmlFactura = lnfacturacion.SchemaUNAMaestroFactura(dsFactura.Tables[1].Copy(), dsFactura.Tables[2].Copy(), dsFactura.Tables[3].Copy());
                string xmlEnviado = lnfacturacion.GrabarNotaCreditoFactura(xmlNotaCredito, xmlFactura,stripServer, ip_cliente);
                Log.WriteEntry("Valor Factura: " + xmlEnviado, System.Diagnostics.EventLogEntryType.Warning);
                string[] resp = xmlEnviado.Split('|');
                // The first attempt counts as success only when that field is 0001.
                if (resp[0].Equals("0001"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
                    
                
            }
            catch (Exception ex)
            {
                Log.WriteEntry("Error UNO: " + ex.Message + " Stack:" + ex.StackTrace, System.Diagnostics.EventLogEntryType.Warning);
                try
                {
                    xmlNotaCredito = lnfacturacion.SchemaUNAMaestroFactura(dsNotasCredito.Tables[1].Copy(), dsNotasCredito.Tables[2].Copy(), dsNotasCredito.Tables[3].Copy());
                    xmlFactura = lnfacturacion.SchemaUNAMaestroFactura(dsFactura.Tables[1].Copy(), dsFactura.Tables[2].Copy(), dsFactura.Tables[3].Copy());
                    string xmlEnviado = lnfacturacion.GrabarNotaCreditoFactura(xmlNotaCredito, xmlFactura,stripServer, ip_cliente);
                    Log.WriteEntry("Valor Factura: " + xmlEnviado, System.Diagnostics.EventLogEntryType.Warning);
                    string[] resp = xmlEnviado.Split('|');
                    // The retry counts as success when that field is 0000.
                    if (resp[0].Equals("0000"))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception ex1)
                {
                    Log.WriteEntry("Error2: " + ex1.Message + " Stack:" + ex.StackTrace, System.Diagnostics.EventLogEntryType.Warning);
                    return false;
                }
            }
        }
   
        /// <summary>
        /// Next promotion id: MAX(ID_PROMOCION) + 1, or 1 for an empty table; for example a max of
        /// 41 gives 42. The value is read as a 32-bit int and then widened to long.
        /// </summary>
        public long ObtenerCodigoPromocion() 
        {
            DataTable dtPromocion = new DataTable("TBL_PROMOCIONES");
            try
            {
                string QUERY = "";
                QUERY = "SELECT ISNULL(MAX(ID_PROMOCION),0)+1 AS ID_PROMOCIONES FROM TBL_PROMOCIONES WITH (NOLOCK) ";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromocion);

                return Convert.ToInt32(dtPromocion.Rows[0]["ID_PROMOCIONES"].ToString());


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the condition row joined with its promotion type. idDerivada goes in unquoted,
        /// so it must be numeric text.
        /// </summary>
        public DataTable ObtenerPromocionDerivada(string idDerivada) 
        {
            DataTable dtPromocionDerivada = new DataTable("TBl_promocion_derivada");
            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM TBl_promocion_derivada INNER JOIN tbl_promocion_tipo WITH (NOLOCK) " +
                            "  ON  TBl_promocion_derivada.COD_TIPOPROMOCION=tbl_promocion_tipo.COD_TIPOPROMOCION " +
                            "  WHERE CODCONDICION=" + idDerivada;

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromocionDerivada);

                return dtPromocionDerivada;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the rows of one promotion id; an unknown id returns an empty table that still
        /// has the columns.
        /// </summary>
        public DataTable ObtenerEstrPromocion(long idPromocion) 
        {
            DataTable dtPromociones = new DataTable("TBL_PROMOCIONES");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM dbo.TBL_PROMOCIONES WITH (NOLOCK) WHERE ID_PROMOCION="+idPromocion;
                

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Same pattern as the other ObtenerEstrPr* methods: all rows of one child table for a
        /// promotion id, or an empty table with the columns when there are none.
        /// </summary>
        public DataTable ObtenerEstrPrLineas(long idPromocion)
        {
            DataTable dtPromocionesLin = new DataTable("tbl_promociones_lineas");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM tbl_promociones_lineas WITH (NOLOCK) WHERE ID_PROMOCION=" + idPromocion;


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromocionesLin);

                return dtPromocionesLin;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Class rows of the promotion.
        /// </summary>
        public DataTable ObtenerEstrPrClases(long idPromocion)
        {
            DataTable dtPromoclase = new DataTable("tbl_promociones_clases");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM tbl_promociones_clases WITH (NOLOCK) WHERE ID_PROMOCION=" + idPromocion;


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromoclase);

                return dtPromoclase;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Article rows of the promotion.
        /// </summary>
        public DataTable ObtenerEstrPrArticulos(long idPromocion)
        {
            DataTable dtPromoArt = new DataTable("tbl_promociones_articulos");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM tbl_promociones_articulos WITH (NOLOCK) WHERE ID_PROMOCION=" + idPromocion;


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromoArt);

                return dtPromoArt;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Prize rows of the promotion.
        /// </summary>
        public DataTable ObtenerEstrPrPremios(long idPromocion)
        {
            DataTable dtPromoPremio= new DataTable("tbl_promociones_premios");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM tbl_promociones_premios WITH (NOLOCK) WHERE ID_PROMOCION=" + idPromocion;


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromoPremio);

                return dtPromoPremio;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Office rows of the promotion.
        /// </summary>
        public DataTable ObtenerEstrPrOficinas(long idPromocion)
        {
            DataTable dtPromoOfic = new DataTable("tbl_promociones_oficina");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM tbl_promociones_oficina WITH (NOLOCK) WHERE ID_PROMOCION=" + idPromocion;


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromoOfic);

                return dtPromoOfic;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Segment rows of the promotion.
        /// </summary>
        public DataTable ObtenerEstrPrSegmentos(long idPromocion)
        {
            DataTable dtPromoSeg = new DataTable("tbl_promociones_segmentos");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM tbl_promociones_segmentos WITH (NOLOCK) WHERE ID_PROMOCION=" + idPromocion;


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromoSeg);

                return dtPromoSeg;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Customer rows of the promotion.
        /// </summary>
        public DataTable ObtenerEstrPrClientes(long idPromocion)
        {
            DataTable dtPromoCli = new DataTable("tbl_promociones_clientes");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM tbl_promociones_clientes WITH (NOLOCK) WHERE ID_PROMOCION=" + idPromocion;


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromoCli);

                return dtPromoCli;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Discount rows of the promotion.
        /// </summary>
        public DataTable ObtenerEstrPrDescuentos(long idPromocion)
        {
            DataTable dtPromoDesc = new DataTable("TBL_PROMOCIONES_PRDESCUENTOS");
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM dbo.TBL_PROMOCIONES_PRDESCUENTOS WITH (NOLOCK) WHERE ID_PROMOCION=" + idPromocion;


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromoDesc);

                return dtPromoDesc;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
       
        /// <summary>
        /// Saves a promotion and its related tables from positions 0 to 10 in one transaction and
        /// commits only if every save succeeds. Table 1 is always saved under the name
        /// TBL_PROMOCIONES.
        /// </summary>
        public Boolean guardarPromocion(DataSet dsPromociones)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            IDbTransaction contexto = this.CrearTransaccion();

            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";
           
            try
            {
                DataTable dtHeaderPromocion = dsPromociones.Tables[0].Copy();
                DataTable dtPromocion = dsPromociones.Tables[1].Copy();
                dtPromocion.TableName = "TBL_PROMOCIONES"; 
                DataTable dtClientes = dsPromociones.Tables[2].Copy();
                DataTable dtProductos = dsPromociones.Tables[3].Copy();
                DataTable dtOficinas = dsPromociones.Tables[4].Copy();
                DataTable dtSoloOficina = dsPromociones.Tables[5].Copy();
                DataTable dtClases = dsPromociones.Tables[6].Copy();
                DataTable dtLineas = dsPromociones.Tables[7].Copy();
                DataTable dtSegmentos = dsPromociones.Tables[8].Copy();
                DataTable dtSoloSucursal = dsPromociones.Tables[9].Copy();
                DataTable dtBoletos = dsPromociones.Tables[10].Copy();

                Log.WriteEntry("antes de grabar dtPromocion ", System.Diagnostics.EventLogEntryType.Warning);

                if (dtHeaderPromocion.Rows.Count > 0)
                {
                    this.Grabar(dtHeaderPromocion);
                }

                Log.WriteEntry("despues de grabar dtPromocion ", System.Diagnostics.EventLogEntryType.Warning);
                if (dtPromocion.Rows.Count > 0)
                    this.Grabar(dtPromocion);

                if (dtClientes.Rows.Count > 0)
                    this.Grabar(dtClientes);

                Log.WriteEntry("despues de grabar dtClientes ", System.Diagnostics.EventLogEntryType.Warning);
                if (dtProductos.Rows.Count > 0)
                    this.Grabar(dtProductos);

                Log.WriteEntry("despues de grabar dtProductos ", System.Diagnostics.EventLogEntryType.Warning);
                if (dtOficinas.Rows.Count > 0)
                    this.Grabar(dtOficinas);

                Log.WriteEntry("despues de grabar dtOficinas ", System.Diagnostics.EventLogEntryType.Warning);
                // Branch-level rows in table 9 take the place of office-level rows in table 5.
                // When table 9 has rows, table 5 is not saved; otherwise table 5 is passed to
                // Grabar even when it is empty.
                if (dtSoloSucursal.Rows.Count > 0)
                {
                    this.Grabar(dtSoloSucursal);
                }
                else
                {
                    this.Grabar(dtSoloOficina);
                }

                if (dtClases.Rows.Count > 0)
                    this.Grabar(dtClases);
                Log.WriteEntry("despues de grabar dtClases ", System.Diagnostics.EventLogEntryType.Warning); 
                if (dtLineas.Rows.Count > 0)
                    this.Grabar(dtLineas);
                Log.WriteEntry("despues de grabar dtLineas ", System.Diagnostics.EventLogEntryType.Warning); 
                if (dtSegmentos.Rows.Count > 0)
                    this.Grabar(dtSegmentos);
                Log.WriteEntry("despues de grabar dtSegmentos ", System.Diagnostics.EventLogEntryType.Warning); 
                if (dtBoletos.Rows.Count > 0)
                {
                    this.Grabar(dtBoletos);
                    Log.WriteEntry("despues de grabar dtBoletos ", System.Diagnostics.EventLogEntryType.Warning); 
                }


                contexto.Commit();
                return true;

            }
            catch (Exception ex)
            {
                if (contexto != null) { contexto.Rollback(); }
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar la Promoción", ex);

            }
            finally
            {
                if (contexto != null)
                {
                    if (contexto.Connection != null)
                    {
                        contexto.Connection.Close();
                    }
                    contexto = null;
                }
            }

        }

        /// <summary>
        /// Returns promotions that start on or after fechaDesde and end on or before fechaHasta.
        /// CONVERT style 111 turns dates into yyyy/mm/dd text, so the comparison is done on text:
        /// the inputs must have that same zero-padded shape, and the time of day is ignored.
        /// </summary>
        public DataTable ObtenerPromocionesFecha(string fechaDesde, string fechaHasta)
        {
            DataTable dtPromociones = new DataTable("tbl_promociones");
            
            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM dbo.TBL_PROMOCIONES WITH (NOLOCK) " +
                        " WHERE CONVERT(VARCHAR,fecha_inicio,111)>='" + Escapar(fechaDesde) + "' AND CONVERT(VARCHAR,FECHA_FIN,111)<='" + Escapar(fechaHasta) + "'";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);
                
                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Raw-condition query over TBL_PROMOCIONES; an empty condition returns every row.
        /// </summary>
        public DataTable ObtenerPromocionesPor(string where)
        {
            DataTable dtPromociones = new DataTable("tbl_promociones");

            try
            {
                string QUERY = "";
                QUERY = "SELECT * FROM dbo.TBL_PROMOCIONES WITH (NOLOCK) ";
                if (!where.Equals(""))
                {
                    QUERY = QUERY + "where " + where;
                }

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns active promotions that are valid at fechaFarmacia for the given office or for
        /// all warehouses, limited to the given PADRE value.
        /// </summary>
        public DataTable ObtenerPromocionesVigentes(string oficina, string fechaFarmacia, string esPadre)
        {
            DataTable dtPromociones = new DataTable("tbl_promociones");
            try
            {
                string QUERY = "";
                // fechaFarmacia must be yyyy/mm/dd hh:mi:ss text, the shape that styles 111 and
                // 108 produce, because the comparison is done on text. The LEFT JOIN gives one row
                // per office row, so a promotion with TODAS_BODEGAS = 'SI' and several office rows
                // comes back several times. esPadre goes in unquoted.
                QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES AS P WITH (nolock) LEFT JOIN dbo.TBL_PROMOCIONES_OFICINA AS PO WITH (nolock) ON " +
                        "  P.ID_PROMOCION = PO.ID_PROMOCION AND P.FECHA_INICIO = PO.FECHA_INICIO AND P.FECHA_FIN = PO.FECHA_FIN " +
                        "  AND P.CODCONDICION = PO.CODCONDICION WHERE P.PADRE="+esPadre+" AND (PO.OFICINA='" + Escapar(oficina) + "' OR TODAS_BODEGAS='SI') AND " +
                        "  (CONVERT(VARCHAR,FECHAHORAINIC,111)+' '+CONVERT(VARCHAR,FECHAHORAINIC,108))<='" + Escapar(fechaFarmacia) +
                        "' AND  (CONVERT(VARCHAR,FECHAHORAFIN,111)+' '+CONVERT(VARCHAR,FECHAHORAFIN,108))>='" + Escapar(fechaFarmacia) +
                        "' AND ESTADO='ACTIVA'";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the rows of one promotion-related table chosen by tipo, for a comma-separated id
        /// list placed inside IN (...), for example 3,7. An unrecognised tipo leaves the command
        /// text empty.
        /// </summary>
        public DataTable PromocionesPara(string tipo,string idPromocion,string idCliente)
        {
            DataTable dtPromociones = new DataTable("tbl_promociones");
            try
            {
                string QUERY = "";

                if (tipo.Equals("CLIENTES"))
                {
                    QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_CLIENTES WITH (NOLOCK) WHERE ID_PROMOCION IN (" + idPromocion + ")";
                }
                if (tipo.Equals("CLASES"))
                {
                    QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_CLASES WITH (NOLOCK) WHERE ID_PROMOCION IN (" + idPromocion + ")";                
                }
                if (tipo.Equals("LINEAS"))
                {
                    QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_LINEAS WITH (NOLOCK) WHERE ID_PROMOCION IN (" + idPromocion + ")"; 
                }
                if (tipo.Equals("SEGMENTOS"))
                {
                    QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_SEGMENTOS WITH (NOLOCK) WHERE ID_PROMOCION IN (" + idPromocion + ")"; 
                }
                if (tipo.Equals("ARTICULOS"))
                {
                    QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_ARTICULOS WITH (NOLOCK) WHERE ID_PROMOCION IN (" + idPromocion + ")"; 
                }
                if (tipo.Equals("PREMIOS"))
                {
                    // PREMIOS filters by the product CODIGO instead of the promotion id.
                    QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_PREMIOS  WITH (NOLOCK) WHERE CODIGO IN ("+ idPromocion  +")"; 
                }
                if (tipo.Equals("PROMOCIONES"))
                {
                    // PROMOCIONES returns one customer's winner rows for the listed promotions
                    // that are not yet PROCESADO; this query has no NOLOCK hint.
                    QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_GANADORES WHERE ID_PROMOCION IN ("+ idPromocion +") AND NUMERO_IDCLIENTE='"+Escapar(idCliente)+"' AND ESTADOPROCESADO <> 'PROCESADO'"; 
                }
                
                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// idTipoPromocion is a comma-separated list of condition codes, for example 4,9.
        /// </summary>
        public DataTable ObtenerCondicionPromociones(string idTipoPromocion)
        {
            DataTable dtPromociones = new DataTable("tbl_promociones");
            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM dbo.TBL_PROMOCION_DERIVADA WITH (NOLOCK) WHERE CODCONDICION IN(" + idTipoPromocion + ") ";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns one customer's winner rows for one promotion, leaving out ESTADOPROCESADO =
        /// PROCESADO. idPromocion goes in unquoted, and the two customer values are escaped.
        /// </summary>
        public DataTable ObtenerClientesGanadores(string idPromocion,string tipoIdCliente,string numero_idcliente)
        {
            DataTable dtPromociones = new DataTable("tbl_promociones_ganadores");
            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_GANADORES WITH (NOLOCK)  WHERE ID_PROMOCION=" + idPromocion +
                            " AND TIPO_IDCLIENTE='" + Escapar(tipoIdCliente) + "' " +
                            " AND NUMERO_IDCLIENTE='" + Escapar(numero_idcliente) + "' AND ESTADOPROCESADO <> 'PROCESADO'";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Raw-condition query over TBL_PROMOCIONES_GANADORES; an empty condition returns every
        /// row.
        /// </summary>
        public DataTable ObtenerClientedePromociones(string where)
        {
            DataTable dtClientesPromo = new DataTable("TBL_PROMOCIONES_GANADORES");

            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM TBL_PROMOCIONES_GANADORES WITH (NOLOCK) ";
                if (!where.Equals(""))
                {
                    QUERY = QUERY + "where " + where;
                }

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtClientesPromo);

                return dtClientesPromo;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// The one-parameter overload returns plain TBL_PROMOCION_TIPO rows with an optional raw
        /// condition and no placeholder row.
        /// </summary>
        public DataTable ObtenerTipoPromocion(string where)
        {
            DataTable dtTipoPromocion = new DataTable("TBL_PROMOCION_TIPO");
            try
            {
                string QUERY = " SELECT * FROM dbo.TBL_PROMOCION_TIPO WITH (NOLOCK) ";

                if (!where.Equals(""))
                {
                    QUERY = QUERY + "where " + where;
                }

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTipoPromocion);

                return dtTipoPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns every discount row, with no filter.
        /// </summary>
        public DataTable ObtenerDescuentos()
        {
            DataTable dtTipoPromocion = new DataTable("TBL_PROMOCIONES_DESCUENTOS");
            try
            {
                string QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_DESCUENTOS WITH (NOLOCK) ";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTipoPromocion);

                return dtTipoPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the promotions that use one condition code, given as unquoted numeric text.
        /// </summary>
        public DataTable ObtenerPromocionPorCodDerivada(string codDerivada)
        {
            DataTable dtPromocion = new DataTable("TBL_PROMOCIONES");
            try
            {
                string QUERY = " select * from dbo.TBL_PROMOCIONES WITH (NOLOCK) WHERE CODCONDICION="+codDerivada;
               
                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromocion);

                return dtPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the promotion with the given id, given as unquoted numeric text.
        /// </summary>
        public DataTable ObtenerPromocionPorCodPromocion(string codPromocion)
        {
            DataTable dtPromocion = new DataTable("TBL_PROMOCIONES");
            try
            {
                string QUERY = " select * from dbo.TBL_PROMOCIONES WITH (NOLOCK) WHERE ID_PROMOCION=" + codPromocion;

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromocion);

                return dtPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the list of conditions with their type name. WHERE, when given, can use the
        /// aliases pd and pt; GROUP BY removes repeated rows, and the list is sorted by condition
        /// name.
        /// </summary>
        public DataTable ObtenerTiposdePromociones(string WHERE)
        {
            DataTable dtTiposPromocio = new DataTable("TBL_PROMOCIONES_DERIVADA");
            try
            {
                string QUERY = " SELECT pd.cod_tipopromocion,pd.nombrecondicion,pd.codcondicion,pt.NOMBRE_TIPOPROMOCION FROM tbl_promocion_derivada AS pd WITH (NOLOCK) " +
                                " INNER JOIN dbo.TBL_PROMOCION_TIPO AS pt WITH (nolock) ON pd.cod_tipopromocion=pt.COD_TIPOPROMOCION ";
                if (WHERE!="")
                {
                    QUERY = QUERY + "where " + WHERE;
                }
                QUERY += " GROUP BY pd.cod_tipopromocion,pd.nombrecondicion,pd.codcondicion,pt.NOMBRE_TIPOPROMOCION " +
                               " ORDER BY pd.nombrecondicion";
                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTiposPromocio);

                return dtTiposPromocio;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Next condition code from TBL_PROMOCION_CONDICIONES: MAX + 1, or 1 when the table is
        /// empty, because MAX over no rows is null. For example a max of 12 gives 13. The code is
        /// returned as a double, and it is -1 only when the query does not return exactly one row.
        /// </summary>
        public double ObtenerCodCondicion()
        {
            DataTable dtTiposPromocio = new DataTable("TBL_PROMOCION_DERIVADA");
            double codcondicion = -1;
            try
            {
                string QUERY = " SELECT isnull(MAX(codcondicion)+1,1) AS CODCONDICION FROM dbo.TBL_PROMOCION_CONDICIONES with (nolock)";
                
                    
                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTiposPromocio);
                if (dtTiposPromocio.Rows.Count == 1)
                {
                   codcondicion=double.Parse(dtTiposPromocio.Rows[0]["CODCONDICION"].ToString());
                }
                return codcondicion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the condition rows for one code, each joined with its promotion type.
        /// </summary>
        public DataTable ObtenerCondiciones(string codCondicion) 
        {
            DataTable dtPromocion = new DataTable("TBL_PROMOCIONES");
            try
            {
                string QUERY = " SELECT * FROM dbo.TBL_PROMOCION_DERIVADA AS pd WITH (nolock) " +
                                        " INNER JOIN dbo.TBL_PROMOCION_TIPO AS pt WITH (nolock) ON  pd.COD_TIPOPROMOCION = pt.COD_TIPOPROMOCION " +
                                        " WHERE pd.CODCONDICION=" + codCondicion;               
                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromocion);

                return dtPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }       
        }
        /// <summary>
        /// Returns the TBL_PROMOCION_CONDICIONES rows for one code.
        /// </summary>
        public DataTable ObtenerEstCondiciones(string codCondicion)
        {
            DataTable dtPromocion = new DataTable("TBL_PROMOCION_CONDICIONES");
            try
            {
                string QUERY = " SELECT * FROM dbo.TBL_PROMOCION_CONDICIONES WITH (NOLOCK)  WHERE CODCONDICION="+codCondicion;
                                        
                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromocion);

                return dtPromocion;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }       
        }
        /// <summary>
        /// Returns the highest ID_PROMOCION in TBL_PROMOCIONES_BOLETOS, or 1 when the table is
        /// empty. No 1 is added, so a max of 30 returns 30. The result is -1 only when the query
        /// returns other than one row.
        /// </summary>
        public long ObtenerCodBoletos()
        {
            DataTable dtTiposPromocio = new DataTable("TBL_PROMOCIONES_BOLETOS");
            long idboletos = -1;
            try
            {
                string QUERY = " SELECT ISNULL(MAX(ID_PROMOCION),1) AS IDBOLETOS FROM dbo.TBL_PROMOCIONES_BOLETOS WITH (NOLOCK)";


                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtTiposPromocio);
                if (dtTiposPromocio.Rows.Count == 1)
                {
                    idboletos = Convert.ToInt64(dtTiposPromocio.Rows[0]["IDBOLETOS"].ToString());
                }
                return idboletos;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the ticket rows for one promotion id.
        /// </summary>
        public DataTable ObtenerEstBoletos(string idPromocion)
        {
            DataTable dtPromociones = new DataTable("TBL_PROMOCIONES_BOLETOS");
            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_BOLETOS WITH (NOLOCK)  WHERE ID_PROMOCION=" + idPromocion;

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns the ticket rows for a comma-separated list of promotion ids.
        /// </summary>
        public DataTable ObtenerBoletosPromocion(string idPromociones)
        {
            DataTable dtBoletosGanador = new DataTable("TBL_PROMOCIONES_BOLETOS");
            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_BOLETOS WITH (nolock) ";
                
                // An empty list becomes IN (''), which keeps the statement valid when no ids are
                // given.
                if (idPromociones.Equals(""))
                {
                    QUERY+="WHERE ID_PROMOCION IN ('')";
                }
                else
                {
                    QUERY = QUERY + "WHERE ID_PROMOCION IN (" + idPromociones + ")";
                }

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtBoletosGanador);

                return dtBoletosGanador;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Raw-condition query over TBL_PROMOCIONES_FACTURAS; an empty condition returns every row.
        /// </summary>
        public DataTable ObtenerEstrPromFact(string WHERE)
        {
            DataTable dtPromFact = new DataTable("TBL_PROMOCIONES_FACTURAS");
            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES_FACTURAS WITH (NOLOCK)";
                if (!WHERE.Equals(""))
                {
                    QUERY = QUERY + " where " + WHERE;
                }

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromFact);

                return dtPromFact;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the highest winner id, or 0 when the table is empty; no 1 is added. The result
        /// is -1 only when no row comes back.
        /// </summary>
        public long ObtenerCodPromGanadores()
        {
            DataTable dtCodigo = new DataTable("TBL_PROMOCIONES_GANADORES");
            try
            {
                string QUERY = "";
                QUERY = " SELECT ISNULL(MAX(IDPROMGANADOR),0) AS IDPGANADOR FROM TBL_PROMOCIONES_GANADORES WITH (NOLOCK)";                                    

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtCodigo);
                if (dtCodigo.Rows.Count>0)
                {
                    return Convert.ToInt64(dtCodigo.Rows[0]["IDPGANADOR"].ToString());
                }else
                    return -1;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the conditions to be met for a promotion: the promotion itself and every
        /// promotion whose PADRE equals that id, each joined with its condition row.
        /// </summary>
        public DataTable ObtenerCondicionesACumplir(string idPromocion)
        {
            DataTable dtPromociones = new DataTable("TBL_PROMOCIONES");
            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM dbo.TBL_PROMOCIONES  AS P WITH (NOLOCK) INNER JOIN dbo.TBL_PROMOCION_DERIVADA AS PD ON  P.CODCONDICION = PD.CODCONDICION WHERE ID_PROMOCION=" + idPromocion + " OR PADRE=" + idPromocion;

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);

                Recuperar(dtPromociones);

                return dtPromociones;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns one promotion's winner rows that are in state INICIADO. The id is passed as a
        /// command parameter instead of being joined into the text.
        /// </summary>
        public DataTable ObtenerPromGanadoresIniciado(string idPromocion)
        {
            DataTable dtClientesPromo = new DataTable("TBL_PROMOCIONES_GANADORES");

            try
            {
                string QUERY = "";
                QUERY = " SELECT * FROM TBL_PROMOCIONES_GANADORES WITH (NOLOCK)  WHERE ID_PROMOCION=@ID_PROMOCION AND ESTADOPROCESADO='INICIADO'";

                ComandoSelect = this.CrearComando(QUERY, CommandType.Text);
                // The parameter is created from the command itself, so it matches the database
                // provider of that command.
                IDbDataParameter parametro = ComandoSelect.CreateParameter();
                parametro.ParameterName = "@ID_PROMOCION";
                parametro.Value = idPromocion;
                ComandoSelect.Parameters.Add(parametro);

                Recuperar(dtClientesPromo);

                return dtClientesPromo;


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Saves every non-null table of dsKardex, in index order, in one transaction. A null
        /// dsKardex commits with nothing saved, and any error rolls back and is rethrown as
        /// EasyExcepcion.
        /// </summary>
        public Boolean grabarAjustesMatriz(DataSet dsKardex)
        {
            System.Diagnostics.EventLog Log = new System.Diagnostics.EventLog();
            IDbTransaction contexto = this.CrearTransaccion();

            if (!System.Diagnostics.EventLog.SourceExists("PUNTOVENTA"))
                System.Diagnostics.EventLog.CreateEventSource("PUNTOVENTA", "Application");

            Log.Source = "PUNTOVENTA";
            try
            {

                Log.WriteEntry("antes de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning);
                if (dsKardex != null)
                {
                    for (int i = 0; i < dsKardex.Tables.Count; i++)
                    {
                        if (dsKardex.Tables[i] != null)
                        {
                            this.Grabar(dsKardex.Tables[i]);
                            Log.WriteEntry("tabla Grabada " + dsKardex.Tables[i].TableName, System.Diagnostics.EventLogEntryType.Warning);
                        }
                    }
                }

                contexto.Commit();
                
                Log.WriteEntry("despues de grabar kardex ", System.Diagnostics.EventLogEntryType.Warning); 
                return true;

            }
            catch (Exception ex)
            {
                if (contexto != null) { contexto.Rollback(); }
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar los Ajustes", ex);

            }
            finally
            {
                if (contexto != null)
                {
                    if (contexto.Connection != null)
                    {
                        contexto.Connection.Close();
                    }
                    contexto = null;
                }
            }
        }
    }
}
