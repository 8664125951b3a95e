/*
 * Builds SQL text for article, class, line, brand, unit-of-measure, price and stock lookups, and
 * hands it to the inherited ADGenerico members. Each method assigns ComandoSelect or ComandoUpdate
 * from CrearComando. It then calls Recuperar to fill a fresh DataTable, or EjecutarNoQuery to run
 * an update. Single values pass through EscaparTexto before they go inside quotes, but Where, TOP
 * and condition parameters are appended verbatim, so callers must supply valid SQL fragments. On
 * failure, some reads return null, one rethrows, and the rest let the exception reach the caller;
 * the two updates use a transaction and return "OK" or the error message.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;
using EasySoft.Excepciones;

namespace LogicaDatos_PV
{
    /// <summary>
    /// Every method overwrites the shared ComandoSelect or ComandoUpdate before running it, so
    /// calls on one instance must not overlap.
    /// </summary>
    public class LD_Articulos : ADGenerico
    {
        /// <summary>
        /// Passes App and BDD unchanged to the ADGenerico constructor; no other state is prepared
        /// here.
        /// </summary>
        public LD_Articulos(String App, String BDD)
            : base(App, BDD)
        {

        }
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g.
        /// O'Brien becomes O''Brien; null is returned as null, and the concatenation around it then
        /// yields an empty literal.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
        /// <summary>
        /// metodo que me ayuda a obtener un articulo o varios en base a un material o descripcion, codigo de barra
        /// </summary>
        /// <param name="tipo">C=codigo articulo,N=nombre o descripcion,CB=codigo barra</param>
        /// <param name="dato">el valor a consultar al articulo</param>
        /// <returns></returns>
        public DataTable ObtenArticulos(string tipo, string dato, string sucursal, string bodega)
        {
            // The table is named "Articulo" whatever the tipo, and is returned to the caller after
            // Recuperar fills it.
            DataTable dtArt = new DataTable("Articulo");
            try
            {
                String sql = "";
                // tipo is compared case-sensitively; a null tipo throws inside the try. Any value
                // other than C, N or CB leaves sql empty, and that empty text is still passed to
                // CrearComando.
                if (tipo.Equals("C"))
                {
                    // All three branches join each warehouse row to the article's principal
                    // barcode (es_principal='S') and filter by sucursal and bodega; only the final
                    // condition differs. Here the code matches anywhere in the article code, so
                    // "12" finds "A120".
                    sql = "SELECT * FROM dbo.tbl_articulos_codigosbarra AS acb INNER JOIN dbo.tbl_bodegaproducto AS bp WITH (nolock)" +
                       " ON  acb.codigo = bp.codigo AND  acb.es_principal='S' " +
                       "INNER JOIN dbo.tbl_articulos AS a ON bp.codigo = a.codigo " +
                       " WHERE bp.sucursal='" + EscaparTexto(sucursal) + "' AND bp.idbodega='" + EscaparTexto(bodega) + "'  AND bp.codigo like '%" + EscaparTexto(dato) + "%'";
                }
                else if (tipo.Equals("N"))
                {
                    // Same join as the C branch, but it searches the article description for dato
                    // anywhere in the text.
                    sql = "SELECT * FROM dbo.tbl_articulos_codigosbarra AS acb INNER JOIN dbo.tbl_bodegaproducto AS bp WITH (nolock)" +
                       " ON  acb.codigo = bp.codigo AND  acb.es_principal='S' " +
                       "INNER JOIN dbo.tbl_articulos AS a ON bp.codigo = a.codigo " +
                       " WHERE bp.sucursal='" + EscaparTexto(sucursal) + "' AND bp.idbodega='" + EscaparTexto(bodega) + "'  AND a.descripcion like '%" + EscaparTexto(dato) + "%'";
                }
                else if (tipo.Equals("CB"))
                {
                    // Same join, but it needs an exact match on the barcode. Because the join
                    // keeps only principal barcodes, a secondary barcode finds nothing here.
                    sql = "SELECT * FROM dbo.tbl_articulos_codigosbarra AS acb INNER JOIN dbo.tbl_bodegaproducto AS bp WITH (nolock)" +
                       " ON  acb.codigo = bp.codigo AND  acb.es_principal='S' " +
                       "INNER JOIN dbo.tbl_articulos AS a ON bp.codigo = a.codigo " +
                       " WHERE bp.sucursal='" + EscaparTexto(sucursal) + "' AND bp.idbodega='" + EscaparTexto(bodega) + "'  AND acb.codigo_barra='" + EscaparTexto(dato) + "'";
                }

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dtArt);
                return dtArt;
            }
            catch (Exception ex)
            {
                // The caller receives a plain Exception that carries only the original message,
                // not the original exception type.
                throw new Exception(ex.Message);
            }


        }
        /// <summary>
        /// Obtiene los Datos de los Articulos
        /// </summary>
        /// <returns></returns>
        public DataTable ObtenerArticulos(string Where)
        {
            try
            {
                String sql;
                // Inner joins drop articles that have no matching class, line (matched on class
                // and line together) or POS unit of measure.
                sql = "select  a.*,c.descripcion as nombreclase,l.descripcion as nombrelinea,um.idunidadmedida,um.abreviatura from " +
                      "tbl_articulos a (nolock) inner join tbl_clases c (nolock) on a.clase = c.clase inner join tbl_lineas l (nolock) on a.clase = l.clase and a.linea = l.linea " +
                      " INNER JOIN dbo.tbl_unidadmedida AS um ON  a.UNIDAD_POS=um.idunidadmedida";
                // A null Where throws here and is absorbed by the catch, so the caller gets null.
                // An empty string returns every joined row.
                if (!Where.Equals(""))
                {
                    sql = sql + " where " + Where;
                }
                DataTable Tabla = new DataTable("tbl_articulos");
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(Tabla);
                return Tabla;
            }
            catch
            {
                // Any failure, whether bad SQL in Where or a database error, comes back as null
                // rather than an exception, so callers must check for null.
                return null;
            }
        }
        public DataTable ObtenerArticulosInventario(string Where)
        {
            try
            {
                DataTable Tabla = new DataTable("tbl_articulos");
                // entero is the count of whole POS packs and fraccion the leftover units. For
                // example, existencias 25 with valor_POS 10 gives entero 2 and fraccion 25 - 2*10
                // = 5. A valor_POS of 0 makes the query fail, and the method then returns null.
                String sql = " select top 100 c.descripcion as nombreclase,a.codigo,a.descripcion,convert(INT,(a.existencias/a.valor_POS)) entero, ";
                sql += " Convert(INT,( a.existencias- convert(INT,(a.existencias/a.valor_POS))*a.valor_POS ) ) fraccion,'' entero_i,";
                // Articles sold one unit per pack (valor_POS=1) get fraccion_i '0' and pintar 'S';
                // all others get '' and 'N'. entero_i is always an empty string.
                sql += " CASE ";
                sql += " WHEN valor_POS=1 THEN '0' ";
                sql += " else '' ";
                sql += " END  fraccion_i,a.status,a.clase,a.linea,a.valor_pos,a.ppp,";
                sql += " CASE ";
                sql += " WHEN valor_POS=1 THEN 'S' ";
                sql += " else 'N' ";
                sql += " END  pintar ";
                sql += " from tbl_articulos a (nolock)   ";
                sql += " inner join tbl_clases c (nolock) on   ";
                sql += " a.clase = c.clase   ";
                sql += " inner join tbl_lineas l (nolock) on   ";
                sql += " a.clase = l.clase   ";
                sql += " and a.linea = l.linea  ";
                sql += " INNER JOIN dbo.tbl_unidadmedida AS um ON  ";
                sql += " a.UNIDAD_POS=um.idunidadmedida ";
                // The filter goes in before ORDER BY, so top 100 keeps the first 100 matching rows
                // sorted by class name and then description.
                if (!Where.Equals(""))
                {
                    sql = sql + " where " + Where;
                }
                sql += " ORDER BY nombreclase,a.descripcion  ";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(Tabla);
                return Tabla;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Obtiene los Datos de los Articulos
        /// </summary>
        /// <returns></returns>
        public DataTable ObtenerArticulos(string TOP,string Where)
        {
            try
            {
                String sql;
                // TOP is inserted as-is between select and *, e.g. "top 50", or an empty string
                // for all rows.
                sql = "select " + TOP + " * from tbl_articulos with(nolock) ";
                if (!Where.Equals(""))
                {
                    sql = sql + " where " + Where;
                }
                DataTable Tabla = new DataTable("tbl_articulos");
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(Tabla);
                return Tabla;
            }
            catch
            {
                return null;
            }
        }
        
        public DataTable ObtenerArticulosSinMF(string andcondicion)
        {
            try
            {
                String sql;
                // The left join to the MedicacionFrecuente database keeps only articles with no
                // row there (ISNULL turns the missing ID into -1). A row whose ID_ARTICULOS is
                // itself -1 is also kept.
                sql = "select  a.codigo as cod_articulos,a.descripcion as nombre_articulo,a.clase,a.linea,c.descripcion as nombreclase,l.descripcion as nombrelinea " +
                            "from tbl_articulos a (nolock) inner join tbl_clases c (nolock) on a.clase = c.clase inner join tbl_lineas l (nolock) on a.clase = l.clase and a.linea = l.linea" +
                            " LEFT JOIN MedicacionFrecuente.dbo.TBL_ARTICULOS am WITH(NOLOCK) ON a.codigo=am.CODIGO WHERE ISNULL(AM.ID_ARTICULOS,-1)=-1";
                // andcondicion is appended with no separator after the existing WHERE, so it must
                // begin with its own space and AND, e.g. " AND a.clase='01'".
                if (!andcondicion.Equals(""))
                {
                    sql += andcondicion;
                }
                DataTable Tabla = new DataTable("tbl_articulos");
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(Tabla);
                return Tabla;
            }
            catch
            {
                return null;
            }
        }    
        /// <summary>
        /// There is no try block in this method, so database or SQL errors reach the caller. A null
        /// Where throws before any query runs.
        /// </summary>
        public DataTable ObtenerClases(string Where)
        {
            String sql;
            sql = "select * from tbl_clases with (nolock)";
            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }
            DataTable Tabla = new DataTable("tbl_clases");
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }
        public DataTable ObtenerLineas(string Where)
        {
            String sql;
            sql = "select * from tbl_lineas with (nolock)";
            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }
            DataTable Tabla = new DataTable("tbl_lineas");
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }
        /// <summary>
        /// Reads tbl_marcas, while ObtenerMarcas below reads tbl_marca; each returns its own table
        /// name.
        /// </summary>
        public DataTable ObtenerSegmentos(string Where)
        {
            String sql;
            sql = "select * from tbl_marcas with (nolock)";
            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }
            DataTable Tabla = new DataTable("tbl_marcas");
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }
        public DataTable ObtenerEstadosArticulos()
        {
            DataTable Tabla = new DataTable("tbl_articulos");
            // GROUP BY returns one row per distinct status value, including one row for NULL if
            // any article has no status.
            String sql = "SELECT status FROM dbo.tbl_articulos WITH(nolock) GROUP BY status";
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }
        public string ModificarArticulos(string where,string restringido,DataSet dsPlanificacion)
        {
            // The transaction is created before the try, so a failure in CrearTransaccion reaches
            // the caller instead of coming back as a message.
            IDbTransaction transaccion = this.CrearTransaccion();
            try
            {

                // The DataSet must hold at least two tables: table 0 goes to the first Grabar call
                // and table 1 to the second. With fewer tables the index throws, the catch rolls
                // back and the error text is returned. Copy() passes detached copies, so the
                // caller's tables are not the ones handed to Grabar.
                DataTable insert = dsPlanificacion.Tables[0].Copy();
                DataTable update = dsPlanificacion.Tables[1].Copy();
                // Grabar runs only for tables that have rows; an empty table skips that step.
                if (insert.Rows.Count>0)
                {
                    this.Grabar(insert);
                }
                if (update.Rows.Count>0)
                {
                    this.Grabar(update);
                }

                // where is appended raw right after the closing quote of the value, e.g.
                // ...='S'where codigo='X', so it must be a complete condition.
                String sql = "UPDATE dbo.tbl_articulos SET RESTRINGIDO_INVENTARIO='" + EscaparTexto(restringido.Trim()) + "'";
                sql = sql + "where " + where;
                this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                this.EjecutarNoQuery(this.ComandoUpdate);
                // Commit is reached only when both saves and the update finished without throwing.
                // Any exception takes the catch path, rolls back and returns the message.
                transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (transaccion != null)
                {
                    transaccion.Rollback();
                }
                return ex.Message;
            }
        }
         
        public string ModificarRestringidoInventario(DataTable dtArt ,string restringido)
        {
            IDbTransaction transaccion = this.CrearTransaccion();
            try
            {
                String cadena = "";
                // Builds a quoted, comma-separated list of trimmed codes, e.g. rows "A1 " and
                // "B'2" give 'A1','B''2', plus a trailing comma that the next step removes.
                // Duplicate codes simply repeat in the list.
                foreach (DataRow dr in dtArt.Rows)
                {
                    cadena += "'" + EscaparTexto(dr["codigo"].ToString().Trim()) + "'" + ",";
                }
                // With no rows cadena is empty, so Substring(0, -1) throws. The catch then rolls
                // back and returns that message instead of "OK".
                cadena = cadena.Substring(0, cadena.Length - 1);

                // A missing "codigo" column or a null restringido also throws inside the try and
                // ends in the same rollback-and-message path.
                String sql = "UPDATE dbo.tbl_articulos SET RESTRINGIDO_INVENTARIO='" + EscaparTexto(restringido.Trim()) + "'";
                sql = sql + "where codigo in (" + cadena + ")"; 
                this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                this.EjecutarNoQuery(this.ComandoUpdate);
                transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (transaccion != null)
                {
                    transaccion.Rollback();
                }
                return ex.Message;
            }
        }
        /// <summary>
        /// Like ObtenerClases, this has no try block: errors propagate, and an empty Where returns
        /// the whole price table.
        /// </summary>
        public DataTable ListaPreciosArticulos(string Where)
        {
            String sql;
            sql = "select * from dbo.TBL_PRECIOS_SUCURSALES with (nolock)";
            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }
            DataTable Tabla = new DataTable("TBL_PRECIOS_SUCURSALES");
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }
        /// <summary>
        /// Same unfiltered-or-raw-Where pattern, over the unit-of-measure table.
        /// </summary>
        public DataTable ObtenerUnidadaMedida(string Where)
        {
            String sql;
            sql = "select * from dbo.tbl_unidadmedida with (nolock)";
            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }
            DataTable Tabla = new DataTable("tbl_unidadmedida");
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }
        /// <summary>
        /// Unlike ObtenerArticulos(TOP, Where), no row limit is applied, so an empty Where reads
        /// every article.
        /// </summary>
        public DataTable ObtenerTodosArticulos(string Where)
        {
            String sql;
            sql = "SELECT * FROM dbo.tbl_articulos with (nolock)";
            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }
            DataTable Tabla = new DataTable("tbl_articulos");
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }
        /// <summary>
        /// Same pattern over tbl_marca, with errors reaching the caller.
        /// </summary>
        public DataTable ObtenerMarcas(string Where)
        {
            String sql;
            sql = "SELECT * FROM dbo.tbl_marca WITH (NOLOCK)";
            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }
            DataTable Tabla = new DataTable("tbl_marca");
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }

        /// <summary>
        /// Runs the caller's full SQL text as-is and names the resulting table nombre_tabla;
        /// nothing is added or escaped.
        /// </summary>
        public DataTable EjecutarConsulta(string sql, string nombre_tabla)
        {
            DataTable Tabla = new DataTable(nombre_tabla);
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla); 
            return Tabla;
        }
        public DataTable SchemaArticulos()
        {
            DataTable Tabla = new DataTable("tbl_articulos");
            // top 0 brings back no rows, only the column layout, which the caller can use as an
            // empty template for new articles.
            String sql = "select top 0 * from tbl_articulos (nolock)";
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }

        public DataTable SchemaCodigosBarra()
        {
            DataTable Tabla = new DataTable("tbl_articulos_codigosbarra");
            // Same zero-row template technique, for the barcode table.
            String sql = "select top 0 * from tbl_articulos_codigosbarra (nolock)";
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }


        public DataTable ObtenerArticulo(string cod_articulo, string cod_barra, string Nombre, string oficina, string esPsicotropico,string Sucursal)
        {
            DataTable Tabla = new DataTable("dtDatos");
            // With no barcode given, the join keeps only each article's principal barcode, giving
            // one row per article. With a barcode, every barcode is joined so that a secondary one
            // can still match.
            string y = " AND cb.es_principal='S' ";
            if (!cod_barra.Trim().Equals(""))
            {
                y = "";
            }
            // Prices come from TBL_PRECIOS_SUCURSALES for the given Sucursal through a left join,
            // so articles without a price still appear with null values. Stock is taken from the
            // ACTIVO movement with the highest NumeroSecuencialMovimiento in bodega oficina, minus
            // any reserved quantity; with no movement it is 0. For example, existenciak 37 with
            // valor_POS 12 gives entero 3 and fraccion 1.
            String sql = "SELECT top 100 a.*,ps.DSC_APLICADO ,ps.PRECIO_ACT pvf,  isnull(cb.codigo_barra,'') as codigo_barra ,isnull(cb.estado,'') as estado, isnull(cb.es_principal,'') as es_principal," +
                         "  isnull(cb.es_caja,'') as es_caja,um.*,  cl.descripcion as nombreClase,ISNULL(kar.CANTIDAD_TOTAL - isnull(pvr.reservado,0),0) AS existenciak,  CONVERT(INT,ISNULL(CONVERT(INT,ISNULL(kar.CANTIDAD_TOTAL - isnull(pvr.reservado,0),0)/a.valor_POS),0))AS entero," +
                         "CONVERT(INT,ISNULL(kar.CANTIDAD_TOTAL - isnull(pvr.reservado,0),0)-ISNULL(CONVERT(INT,ISNULL(kar.CANTIDAD_TOTAL - isnull(pvr.reservado,0),0)/a.valor_POS)*a.valor_POS,0))AS fraccion  FROM varticulos_sinprecio a (nolock) LEFT outer join" +
                         " TBL_PRECIOS_SUCURSALES ps (nolock) on  a.codigo=ps.COD_ARTICULO AND ps.SUCURSAL='" + EscaparTexto(Sucursal) +
                         "' left outer join tbl_articulos_codigosbarra cb (nolock) on   a.codigo = cb.codigo " + y +
                         " inner join tbl_unidadmedida as um (nolock) on  a.UNIDAD_POS = um.idunidadmedida" +
                         " inner join tbl_clases as cl (nolock) on  a.clase =cl.clase left JOIN " +
                         " (SELECT k.codigo_producto AS codigo,k.CANTIDAD_TOTAL,k.entero,k.fraccion" +
                         " FROM dbo.tbl_movinvent as k WITH(NOLOCK) inner join " +
                         " (SELECT codigo_producto,max(NumeroSecuencialMovimiento) as numsec" +
                         "  FROM dbo.tbl_movinvent WITH(NOLOCK) WHERE idbodega='" + EscaparTexto(oficina)+ "'  AND Estado='ACTIVO' group by codigo_producto )V on k.NumeroSecuencialMovimiento=V.numsec) kar ON a.codigo=kar.CODIGO " +
                         " LEFT JOIN pv_articulos_reservados pvr  ON a.codigo=pvr.codigo";
            // Each non-empty filter is added with AND; the first one starts Where, so a later one
            // needs the leading " and ". Trim only decides whether a filter is empty; the
            // untrimmed value goes into the SQL. Null arguments throw, since there is no try.
            string Where="";
            if (!cod_articulo.Trim().Equals(""))
            {
                // Code, description and psychotropic flag match by prefix (value%), while the
                // barcode must match exactly.
                Where = " a.codigo like '" + EscaparTexto(cod_articulo)+ "%'";
            }
            if (!cod_barra.Trim().Equals("") && Where.Equals(""))
            {
                Where = " cb.codigo_barra = '" + EscaparTexto(cod_barra) + "'";
            }
            else if (!cod_barra.Trim().Equals(""))
            {
                Where = Where +" and cb.codigo_barra = '"+EscaparTexto(cod_barra)+"'";
            }
            if (!Nombre.Trim().Equals("") && Where.Equals(""))
            {
                Where = " a.descripcion like '" + EscaparTexto(Nombre) + "%'";
            }
            else if (!Nombre.Trim().Equals(""))
            {
                Where = Where + " and a.descripcion like '" + EscaparTexto(Nombre) + "%'";
            }
            if (!esPsicotropico.Trim().Equals("") && Where.Equals(""))
            {
                Where = " a.es_psicotropico like '" + EscaparTexto(esPsicotropico) + "%'";
            }
            else if (!esPsicotropico.Trim().Equals(""))
            {
                Where = Where + " and a.es_psicotropico like '"+EscaparTexto(esPsicotropico)+"%'";
            }
            // With all four filters empty there is no WHERE, and top 100 returns an arbitrary
            // hundred rows because there is no ORDER BY.
            if(!Where.Equals(""))
            {
                sql = sql + " where "+Where;
            }
            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(Tabla);
            return Tabla;
        }
    }
}
