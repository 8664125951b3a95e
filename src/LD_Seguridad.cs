/*
 * Data-access classes that share one generic base and follow one pattern: build SQL text, assign
 * it to the inherited ComandoSelect, pass a named DataTable to Recuperar and return that table.
 * Optional filter text is appended after " where " only when it is not empty, and TOP text is
 * placed as is after "select". Saves open a transaction with CrearTransaccion, pass copied tables
 * to Grabar, then commit, or roll back on error. Each method reports failure its own way: null, a
 * message string, a two-element array, a thrown exception or an error row in the result table.
 */
using System;
using System.Data;
using System.Diagnostics;
using EasySoft.LogicaDatos;
using EasySoft.Util;


namespace LogicaDatos_PV{
    /// <summary>
    /// Reads office, company, branch and access data, and splits connection parameters into their
    /// parts.
    /// </summary>
    public class LD_Seguridad : ADGenerico
    {

        #region Conexion
        public LD_Seguridad(String App, String clave)
            : base(App, clave)
        {
        }

        /// <summary>
        /// Runs any query text; the result table takes the caller's name, so it can be added to a
        /// DataSet under that name.
        /// </summary>
        public DataTable EjecutarSQL(string sql, string NameTable)
        {

            DataTable dt = new DataTable(NameTable);
            // ComandoSelect is instance state that every query method reassigns, so it has to be
            // set right before each Recuperar call.
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;

        }
        #endregion

        #region Funciones para obtener Datos del VEHICULO Y EMPRESA
        /// <summary>
        /// Each inner join drops any office that lacks a matching branch, country or city row.
        /// Passing "" returns all user and office rows; a null filter throws on Equals.
        /// </summary>
        public DataTable ObtenerDatosOficina(string where)
        {           
                     
            string sql = "select ub.usuario, ofi.sucursal, ofi.oficina , ofi.nombre,ub.IdBodega, suc.nombre as nombresucursal, " +
                "ofi.establecimiento_SRI, ofi.direccion1,ofi.correo_electronico, " +
                " ofi.estado, ofi.es_franquicia, ofi.tipo_idfranquiciado, ofi.numero_idfranquiciado, " +
                " ofi.tipo_idfranquiciado_real, ofi.numero_idfranquiciado_real , ofi.telefono1,ofi.telefono2,p.descripcion as nombrepais, c.descripcion as nombreciudad,ofi.nombre_comercial " +
                "from EasyGestionEmpresarial.dbo.tbl_UsuariosBodega ub (nolock) " +
                " inner join EasyGestionEmpresarial.dbo.oficina ofi (nolock) on " +
                " ub.Oficina = ofi.oficina" +
                " inner join EasyGestionEmpresarial.dbo.sucursal suc (nolock) on ofi.sucursal = suc.sucursal" +
                " inner join EasyGestionEmpresarial.dbo.tbl_pais p (nolock) on ofi.pais = p.idpais" +
                " inner join EasyGestionEmpresarial.dbo.tbl_ciudad c (nolock) on ofi.canton = c.ciudad ";
            
            // A filter of only spaces is not treated as empty and still adds " where ", leaving no
            // condition after it.
            if (!where.Equals(""))
            {
                sql = sql + " where " + where;
            }

            DataTable dt = new DataTable("tbl_DatosOficina");

            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;


        }

        /// <summary>
        /// Returns company settings with the country and city names; the same inner-join and filter
        /// rules as ObtenerDatosOficina apply.
        /// </summary>
        public DataTable ObtenerDatosCompania(string where)
        {
                      
            string sql = "select compania, nombre_compania,direccionempresa1,iva,ice,rucempresa, telefonoempresa,pais,a.provincia,c.ciudad,p.descripcion as nombrePais, c.descripcion as nombreCiudad, " +
              "codigo_moneda, a.autorizacionsri, a.fecfinautorizacion,  a.resolucion_contrib_especial,a.tiene_iva_inspublica,VALOR_GENERAFACTURA from EasyGestionEmpresarial.dbo.tbl_ambiente a (nolock) " +
              "inner join EasyGestionEmpresarial.dbo.tbl_pais p (nolock) on a.pais = p.idpais " +
              "inner join EasyGestionEmpresarial.dbo.tbl_ciudad c (nolock) on a.ciudad = c.ciudad ";
            
            if (!where.Equals(""))
            {
                sql = sql + " where " + where;
            }


            DataTable dt = new DataTable("tbl_DatosCompania");

            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;

        }

        /// <summary>
        /// TOP is placed between select and *, so "top 10" gives "select top 10 * from ...sucursal
        /// with(nolock) "; pass "" to get all rows.
        /// </summary>
        public DataTable ObtenerSucursales(string TOP, string Where)
        {           

            string sql = "select " + TOP + " * from EasyGestionEmpresarial.dbo.sucursal with(nolock) ";

            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }

            DataTable dt = new DataTable("sucursal");

            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;


        }
        /// <summary>
        /// Same pattern as ObtenerSucursales, but reads offices into a table named "oficina".
        /// </summary>
        public DataTable ObtenerOficinas(string TOP, string Where)
        {
           
            string sql = "select " + TOP + " * from EasyGestionEmpresarial.dbo.oficina with(nolock) ";

            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }

            DataTable dt = new DataTable("oficina");

            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;

        }
        #endregion

        /// <summary>
        /// Doubles single quotes, so O'Neil becomes O''Neil inside a quoted literal. Null stays
        /// null, and joining null into a string adds nothing, which turns the literal into ''.
        /// </summary>
        private static string EscaparComillas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Loads four tables for one application: Aplicaciones, Modulos and Transacciones filtered
        /// by aplicacion, and Atribuciones filtered by both aplicacion and nombrecorto = usuario.
        /// Any exception, including one from the event log write, makes the method return null, so
        /// callers must check for it.
        /// </summary>
        public DataSet ObtenerAccesos(string Aplicacion, string usuario)

        {
            string sql;

            try
            {
                sql = "select * from dbo.Aplicaciones (nolock) where aplicacion = '" + EscaparComillas(Aplicacion) + "'";
                DataTable Aplicaciones = new DataTable("Aplicaciones");
                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(Aplicaciones);

                sql = "select * from dbo.Modulos (nolock) where aplicacion = '" + EscaparComillas(Aplicacion) + "'";
                DataTable Modulos = new DataTable("Modulos");
                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(Modulos);

                sql = "select * from dbo.Transacciones (nolock) where aplicacion = '" + EscaparComillas(Aplicacion) + "'";
                DataTable Transacciones = new DataTable("Transacciones");
                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(Transacciones);

                sql = "select * from dbo.Atribuciones (nolock) where aplicacion = '" + EscaparComillas(Aplicacion) + "' and nombrecorto = '" + EscaparComillas(usuario) + "'";
                DataTable Atribuciones = new DataTable("Atribuciones");
                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(Atribuciones);

                // By this point sql has been reassigned three times, so the log entry records only
                // the Atribuciones query.
                EventLog EventoLog = new EventLog("Application");
                EventoLog.Source = "Application";
                EventoLog.WriteEntry(sql, EventLogEntryType.Information);

                DataSet dsDatos = new DataSet("Accesos");
                // The copies are added in a fixed order and keep their table names, so callers can
                // index them by position (0 to 3) or by name.
                dsDatos.Tables.Add(Aplicaciones.Copy());
                dsDatos.Tables.Add(Modulos.Copy());
                dsDatos.Tables.Add(Transacciones.Copy());
                dsDatos.Tables.Add(Atribuciones.Copy());

                return dsDatos;

            }

            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Whatever the query is, the result table is always named "Usuarios".
        /// </summary>
        public DataTable EjecutarSQL(string sql)
        {

            DataTable dt = new DataTable("Usuarios");
            ComandoSelect = CrearComando(sql, CommandType.Text);

            Recuperar(dt);

            return dt;

        }
        
        /// <summary>
        /// Splits the connection string from AccessPoint.GetParametro on ';' and returns {server,
        /// user, password, database}. Any key that is absent stays "". On failure it returns a
        /// two-element array instead, {"001", message}, so callers can tell the two results apart
        /// by length.
        /// </summary>
        public object[] DatosBDD_LOGIN_PASSWORD(String App, String Clave)
        {

            try
            {

                String ParConexStr = AccessPoint.GetParametro(App, Clave);

                String vstrServidor = "";
                String vstrPass = "";
                String vstrUser = "";
                String vstrDB = "";

                string[] strParametros = ParConexStr.Split(new char[] { ';' });

                for (int i = 0; i < strParametros.Length; i++)
                {
                    // Keys are matched by substring on the upper-cased segment, so case does not
                    // matter. Split('=')[1] keeps only the text between the first and second '=',
                    // and values are not trimmed. Example: "Data Source=srv;User
                    // ID=u;Password=p;Initial Catalog=db" gives {"srv","u","p","db"}. A segment
                    // that contains a key but no '=' throws, and the catch block handles it.
                    if (strParametros[i].ToUpper().IndexOf("PASSWORD") != -1)
                    {
                        vstrPass = strParametros[i].Split(new char[] { '=' })[1];
                    }
                    else if (strParametros[i].ToUpper().IndexOf("USER ID") != -1)
                    {
                        vstrUser = strParametros[i].Split(new char[] { '=' })[1];
                    }
                    else if (strParametros[i].ToUpper().IndexOf("DATA SOURCE") != -1)
                    {
                        vstrServidor = strParametros[i].Split(new char[] { '=' })[1];
                    }
                    else if (strParametros[i].ToUpper().IndexOf("INITIAL CATALOG") != -1)
                    {
                        vstrDB = strParametros[i].Split(new char[] { '=' })[1];
                    }
                }
                object[] objetos = new object[4] { vstrServidor, vstrUser, vstrPass, vstrDB };
                return objetos;

            }
            catch (Exception ex)
            {

                object[] objetos = new object[2] { "001", ex.Message };
                return objetos;

            }

        }
    }
    /// <summary>
    /// Gives the column layout of CM_LOG and saves log rows.
    /// </summary>
    public class LD_LOGS : ADGenerico
    {

        #region Conexion
        public LD_LOGS(String App, String BDD)
            : base(App,BDD)
        {
        }


        /// <summary>
        /// TOP 0 returns only the columns of CM_LOG. Callers fill rows into that layout and pass
        /// them to GrabarLog.
        /// </summary>
        public DataTable ObtenerEstrLog()
        {
            DataTable dt = new DataTable("CM_LOG");

            try
            {
                string sql = "SELECT TOP 0 * FROM CM_LOG with (nolock)";

                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                // Only the message is carried over; the original exception type and inner details
                // are not kept.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Saves a copy of the DataSet's first table only; any other tables are ignored. Returns
        /// true after commit. On failure it rolls back and throws EasyExcepcion wrapping the
        /// original error.
        /// </summary>
        public bool GrabarLog(DataSet dsCMLog)
        {
            // This call sits outside the try, so an exception from it reaches the caller
            // unwrapped, with no rollback or close.
            IDbTransaction trx = CrearTransaccion();
            try
            {

                DataTable dtLog = dsCMLog.Tables[0].Copy();
                Grabar(dtLog);
                trx.Commit();
                return true;
            }
            catch (Exception ex)
            {
                if (trx != null)
                { trx.Rollback(); }
                throw new EasySoft.Excepciones.EasyExcepcion("Error al Guardar Log Impresión", ex);
            }
            finally
            {
                // Runs after both the commit and the rollback-then-throw path, so the connection
                // is closed either way.
                if (trx != null)
                {
                    if (trx.Connection != null)
                    { trx.Connection.Close(); }
                    trx = null;
                }
            }
        }


        #endregion

    }
    
    /// <summary>
    /// Bank and bank-account lookups, plus a general query runner, using the same filter pattern.
    /// </summary>
    public class LD_CONTABILIDAD : ADGenerico
    {

        #region Conexion
        public LD_CONTABILIDAD(String App, String Bdd)
            : base(App, Bdd)
        {
        }

        public DataTable EjecutarSQL(string sql)
        {
            DataTable dt = new DataTable("dtDatos");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;

        }
        #endregion

        #region "--bancos--"
        /// <summary>
        /// The filter is given without the keyword: passing "x = 1" produces "select * from
        /// BCO_BANCO (nolock)  where x = 1".
        /// </summary>
        public DataTable ObtenerBancos(string where)
        {
            string sql = "select * from BCO_BANCO (nolock) ";
            DataTable dt = new DataTable("dtDatos");

            if (!where.Equals(""))
            {
                sql = sql + " where " + where;
            }
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;


        }

        /// <summary>
        /// This table is also named "dtDatos", like the one from ObtenerBancos, so both cannot go
        /// into one DataSet without renaming one, since DataSet table names must be unique.
        /// </summary>
        public DataTable ObtenerCuentas(string where)
        {
            string sql = "select * from BCO_CUENTA (nolock) ";
            DataTable dt = new DataTable("dtDatos");

            if (!where.Equals(""))
            {
                sql = sql + " where " + where;
            }
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;

        }
        #endregion

    }

    /// <summary>
    /// Client lookups, empty table layouts for building new rows, and saving clients with their
    /// addresses.
    /// </summary>
    public class LD_CLIENTE : ADGenerico
    {

        #region Conexion
        public LD_CLIENTE(String aplicacion, String basedatos)
            : base(aplicacion, basedatos)
        {
        }

        public DataTable EjecutarConsulta(string sql)
        {
            DataTable dt = new DataTable("dtdatos");
            ComandoSelect = CrearComando(sql, CommandType.Text);

            Recuperar(dt);

            return dt;
        }
        /// <summary>
        /// Returns an empty table with the tbl_clientes columns, for building the rows
        /// GrabarCliente expects at Tables[0].
        /// </summary>
        public DataTable SchemaClientes()
        {

            DataTable dt = new DataTable("dtdatos");

            string sql = "select top 0 * from tbl_clientes (nolock)";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;

        }
        /// <summary>
        /// Returns an empty table with the tbl_direcciones columns, for the rows GrabarCliente
        /// expects at Tables[1].
        /// </summary>
        public DataTable SchemaDirecciones()
        {

            DataTable dt = new DataTable("dtdatos");
            string sql = "select top 0 * from tbl_direcciones (nolock)";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;

        }
        /// <summary>
        /// Needs at least two tables: clients at index 0 and addresses at index 1. With fewer,
        /// indexing throws, and the catch rolls back and returns the message. Returns "OK" on
        /// success or the exception text on failure, never throwing past the catch.
        /// </summary>
        public string GrabarCliente(DataSet ds)
        {

            IDbTransaction trx = CrearTransaccion();
            try
            {


                DataTable clientes = ds.Tables[0].Copy();
                DataTable direcciones = ds.Tables[1].Copy();
                // Clients are saved before addresses in the same transaction, so a failure in
                // either rolls back both. An empty table is skipped.
                if (clientes.Rows.Count > 0)
                {
                    Grabar(clientes);
                }


                if (direcciones.Rows.Count > 0)
                {
                    Grabar(direcciones);
                }
                trx.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                if (trx != null)
                {
                    trx.Rollback();
                }
                return ex.Message;
            }
        }
        #endregion

        #region "--Buscar Datos de Tipo de Cliente  --"

        /// <summary>
        /// A placeholder row ('-1', '[SELECCIONE UNA OPCIÓN]', 0) comes first. UNION ALL with
        /// SELECT * works only if tbl_clasecliente has three matching columns. Any error returns
        /// null.
        /// </summary>
        public DataTable ObtenerTipoCliente(String where)
        {
            try
            {
                DataTable dt = new DataTable("tbl_clasecliente");
                String sql = "SELECT '-1' AS idClaseCliente,'[SELECCIONE UNA OPCIÓN]' AS DESCRIPCION,0 AS DESCUENTO " +
                 " UNION ALL " +
                 " SELECT * FROM dbo.tbl_clasecliente WITH (NOLOCK)";

                if (!where.Equals(""))
                {
                    where = "where " + where;
                }
                // The appended WHERE binds only to the second SELECT, so the placeholder row is
                // returned whatever the filter.
                ComandoSelect = CrearComando(sql + " " + where, CommandType.Text);
                Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region "--Buscar Datos de Cliente--"
        /// <summary>
        /// Each empty argument is skipped, and the rest are joined with AND. tipo_id and
        /// TipoCliente must match exactly, numero_id matches as a prefix and Nombre matches
        /// anywhere in nombre_razon. The left join gives one row per address, so TOP 100 counts
        /// joined rows, and clients with no address come back with null address columns.
        /// </summary>
        public DataTable ObtenerCliente(string tipo_id, String numero_id, string Nombre, String TipoCliente)
        {
            DataTable dt = new DataTable("dtDatos");
            try
            {
                string sql = "select top 100 c.*,d.id_direccion,d.direccion,d.num_fono1 from tbl_clientes c (nolock) " +
                " left outer join tbl_direcciones d (nolock) on " +
                " c.tipo_idcliente = d.tipo_idcliente " +
                " and c.numero_idcliente = d.numero_idcliente ";

                String where = "";

                if (!(tipo_id.Equals("")))
                {
                    where = " c.tipo_idcliente = '" + tipo_id.Replace("'", "''") + "'";
                }

                // Each criterion checks whether where is still empty to decide between starting
                // the clause and adding " and ". Example: tipo_id "C" and numero_id "09" give "
                // c.tipo_idcliente = 'C' and c.numero_idcliente like '09%'".
                if ((!numero_id.Equals("")) && (where.Equals("")))
                {
                    where = " c.numero_idcliente like '" + numero_id.Replace("'", "''") + "%'";
                }
                else if (!numero_id.Equals(""))
                {
                    where = where + " and c.numero_idcliente like '" + numero_id.Replace("'", "''") + "%'";
                }

                if ((!Nombre.Equals("")) && (where.Equals("")))
                {

                    where = " c.nombre_razon like '%" + Nombre.Replace("'", "''") + "%'";
                }
                else if (!Nombre.Equals(""))
                {
                    where = where + " and c.nombre_razon like '%" + Nombre.Replace("'", "''") + "%'";
                }

                if ((!TipoCliente.Equals("")) && (where.Equals("")))
                {
                    where = " c.tipo_cliente = '" + TipoCliente.Replace("'", "''") + "'";
                }
                else if (!TipoCliente.Equals(""))
                {
                    where = where + " and c.tipo_cliente = '" + TipoCliente.Replace("'", "''") + "'";
                }

                if (!where.Equals(""))
                {
                    sql = sql + " where " + where + " order by c.nombre_razon";
                }
                else
                {
                    // The assignment inside the parentheses changes where, but where is not read
                    // after this.
                    sql = sql + (where = " order by c.nombre_razon");
                }

                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dt);

                // When no rows are found, idError and Error columns are added next to the query
                // columns, with a single row ("-1", message) whose other columns are null. Callers
                // can check for the idError column.
                if (dt.Rows.Count <= 0)
                {
                    dt.Columns.Add("idError");
                    dt.Columns.Add("Error");

                    DataRow fila = dt.Rows.Add();
                    fila["idError"] = "-1";
                    fila["Error"] = "No Existen Datos que Mostrar";
                    dt.TableName = "dtDatos";
                }

            }
            catch (Exception ex)
            {

                // Rows.Add fills columns by position, so "-2" and the message land in idError and
                // Error only if the table had no columns before these two were added.
                dt.Columns.Add("idError");
                dt.Columns.Add("Error");

                dt.Rows.Add("-2", ex.Message);
                dt.TableName = "dtDatos";
            }

            return dt;
        }

        #endregion
    }

}
