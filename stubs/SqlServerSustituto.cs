// STAND-IN for Microsoft SQL Server (no server can be had here): a small ADO.NET provider that hands the
// T-SQL of LogicaDatos_PV to SQLite (Mono.Data.Sqlite) after rewriting, outside string literals, the T-SQL
// forms that the library uses. "Data Source" names the folder that stands for the server (relative to the
// application's folder) and "Initial Catalog" the database: one SQLite file per database in that folder,
// the other databases attached under their own names. Dates are stored as 'yyyy-MM-dd HH:mm:ss' text.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerSustituto
{
    public sealed class SustitutoFactory : DbProviderFactory
    {
        public static readonly SustitutoFactory Instance = new SustitutoFactory();

        public override DbConnection CreateConnection() { return new SustitutoConexion(); }
        public override DbDataAdapter CreateDataAdapter() { return new SustitutoAdaptador(); }
    }

    public sealed class SustitutoConexion : DbConnection
    {
        private string cadena = "";
        private string carpeta = "";
        private string baseDatos = "";
        internal SqliteConnection Interna;

        static SustitutoConexion()
        {
            SqliteFunction.RegisterFunction(typeof(FuncionConvert));
        }

        public override string ConnectionString
        {
            get { return cadena; }
            set
            {
                cadena = value ?? "";
                DbConnectionStringBuilder partes = new DbConnectionStringBuilder { ConnectionString = cadena };
                carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Convert.ToString(partes["Data Source"]));
                baseDatos = Convert.ToString(partes["Initial Catalog"]);
            }
        }

        public override string Database { get { return baseDatos; } }
        public override string DataSource { get { return carpeta; } }
        public override string ServerVersion { get { return "SQLite " + SqliteConnection.SQLiteVersion; } }
        public override ConnectionState State { get { return Interna == null ? ConnectionState.Closed : Interna.State; } }

        internal static string Archivo(string carpeta, string baseDatos)
        {
            return Path.Combine(carpeta, baseDatos + ".db");
        }

        public override void Open()
        {
            Directory.CreateDirectory(carpeta);
            Interna = new SqliteConnection("Data Source=" + Archivo(carpeta, baseDatos) + ";Journal Mode=WAL");
            Interna.Open();
            Ejecutar("PRAGMA busy_timeout = 10000;");
            foreach (string archivo in Directory.GetFiles(carpeta, "*.db"))
            {
                string nombre = Path.GetFileNameWithoutExtension(archivo);
                if (!nombre.Equals(baseDatos, StringComparison.OrdinalIgnoreCase))
                {
                    Ejecutar("ATTACH DATABASE '" + archivo.Replace("'", "''") + "' AS [" + nombre + "]; PRAGMA [" + nombre + "].journal_mode = WAL;");
                }
            }
        }

        private void Ejecutar(string sql)
        {
            using (SqliteCommand comando = Interna.CreateCommand())
            {
                comando.CommandText = sql;
                comando.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            if (Interna != null)
            {
                Interna.Close();
                Interna = null;
            }
        }

        /// <summary>
        /// Only records the name for the next Open; an open connection keeps its current file,
        /// whereas SqlConnection switches the open connection to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { baseDatos = databaseName; }

        /// <summary>
        /// The requested isolation level is ignored and ReadCommitted is always asked of SQLite,
        /// whereas SqlConnection begins the transaction at the level passed.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // Deferred (BEGIN): SQLite then locks only the databases the transaction writes, as SQL Server locks only
            // what it touches; BEGIN IMMEDIATE would lock every attached database against the caller's other connections.
            return new SustitutoTransaccion(this, Interna.BeginTransaction(IsolationLevel.ReadCommitted));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SustitutoComando { Connection = this };
        }
    }

    public sealed class SustitutoTransaccion : DbTransaction
    {
        private SustitutoConexion conexion;
        internal readonly SqliteTransaction Interna;

        internal SustitutoTransaccion(SustitutoConexion conexion, SqliteTransaction interna)
        {
            this.conexion = conexion;
            Interna = interna;
        }

        protected override DbConnection DbConnection { get { return conexion; } }
        public override IsolationLevel IsolationLevel { get { return Interna.IsolationLevel; } }

        public override void Commit()
        {
            Interna.Commit();
            conexion = null;
        }

        public override void Rollback()
        {
            Interna.Rollback();
            conexion = null;
        }
    }

    public sealed class SustitutoComando : DbCommand
    {
        private readonly SqliteCommand interna = new SqliteCommand();
        private SustitutoConexion conexion;
        private SustitutoTransaccion transaccion;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return interna.CommandTimeout; } set { interna.CommandTimeout = value; } }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return interna.Parameters; } }
        protected override DbConnection DbConnection { get { return conexion; } set { conexion = (SustitutoConexion)value; } }
        protected override DbTransaction DbTransaction { get { return transaccion; } set { transaccion = (SustitutoTransaccion)value; } }

        protected override DbParameter CreateDbParameter() { return interna.CreateParameter(); }

        private SqliteCommand Preparar()
        {
            interna.Connection = conexion.Interna;
            interna.Transaction = transaccion == null ? null : transaccion.Interna;
            interna.CommandText = TSql.Reescribir(CommandText, conexion.DataSource);
            foreach (SqliteParameter parametro in interna.Parameters)
            {
                if (parametro.Value is DateTime)
                {
                    parametro.Value = ((DateTime)parametro.Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                else if (parametro.Value is bool)
                {
                    parametro.Value = (bool)parametro.Value ? 1 : 0;
                }
            }
            return interna;
        }

        public override int ExecuteNonQuery() { return Preparar().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Preparar().ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Preparar().ExecuteReader(behavior); }
        /// <summary>
        /// Does nothing, where SqlCommand.Prepare creates a prepared statement on the server.
        /// </summary>
        public override void Prepare() { }
        public override void Cancel() { interna.Cancel(); }
    }

    public sealed class SustitutoAdaptador : DbDataAdapter
    {
        // SQL Server gives a column with no declared type (an expression, a UNION's column) the widest type of its
        // rows, SQLite the first row's: such a column that holds a fraction in any row is made decimal before the fill.
        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            bool abrir = command.Connection.State != ConnectionState.Open;
            if (abrir) { command.Connection.Open(); }
            try
            {
                if (dataTables.Length == 1 && dataTables[0].Columns.Count == 0)
                {
                    Columnas(dataTables[0], command);
                }
                return base.Fill(dataTables, startRecord, maxRecords, command, behavior);
            }
            finally
            {
                if (abrir) { command.Connection.Close(); }
            }
        }

        private static void Columnas(DataTable tabla, IDbCommand command)
        {
            using (IDataReader lector = command.ExecuteReader())
            {
                Type[] tipos = new Type[lector.FieldCount];
                bool fraccion = false;
                while (lector.Read())
                {
                    for (int i = 0; i < tipos.Length; i++)
                    {
                        object valor = lector.GetValue(i);
                        tipos[i] = tipos[i] ?? lector.GetFieldType(i);
                        if (lector.GetDataTypeName(i) == "" && valor is double && (double)valor % 1 != 0)
                        {
                            tipos[i] = typeof(decimal);
                            fraccion = true;
                        }
                    }
                }
                for (int i = 0; fraccion && i < tipos.Length; i++)
                {
                    string nombre = lector.GetName(i);
                    for (int n = 1; tabla.Columns.Contains(nombre); n++) { nombre = lector.GetName(i) + n; }
                    tabla.Columns.Add(nombre, tipos[i]);
                }
            }
        }
    }

    /// <summary>Rewrites the T-SQL forms that the library uses into SQLite's, outside string literals.</summary>
    public static class TSql
    {
        private static readonly Regex Literal = new Regex("'(?:[^']|'')*'");
        private static readonly Regex Top = new Regex(@"\bTOP\s*\(?\s*(\d+)(?:\s*\))?(\s+PERCENT)?(\s+WITH\s+TIES)?", RegexOptions.IgnoreCase);

        public static string Reescribir(string sql, string carpeta)
        {
            List<string> literales = new List<string>();
            string codigo = Literal.Replace(sql, m => { literales.Add(m.Value); return "\u0001" + (literales.Count - 1) + "\u0002"; });

            codigo = Regex.Replace(codigo, @"(\bWITH\s*)?\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
            codigo = Regex.Replace(codigo, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            codigo = Regex.Replace(codigo, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            codigo = Regex.Replace(codigo, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            codigo = Regex.Replace(codigo, @"\+(?=\s*\u0001)|(?<=\u0002\s*)\+", "||");
            codigo = Regex.Replace(codigo, @"\bCONVERT\s*\(\s*(\w+)\s*(\(\s*\d+\s*\))?\s*,", "CONVERT('$1',", RegexOptions.IgnoreCase);
            codigo = Regex.Replace(codigo, @"\bCREATE\s+DATABASE\s+(\w+)", m => "ATTACH DATABASE '" + SustitutoConexion.Archivo(carpeta, m.Groups[1].Value).Replace("'", "''") + "' AS " + m.Groups[1].Value, RegexOptions.IgnoreCase);

            Match top = Top.Match(codigo);
            if (top.Success)
            {
                // Only TOP 100 PERCENT drops the limit; any other PERCENT value becomes a row
                // count (TOP 10 PERCENT gives LIMIT 10) and WITH TIES is dropped, whereas SQL
                // Server returns that share of the rows and includes ties. Only the first TOP in
                // the text is rewritten.
                bool todo = top.Groups[2].Success && top.Groups[1].Value == "100";
                codigo = codigo.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';');
                if (!todo) { codigo += " LIMIT " + top.Groups[1].Value; }
            }

            return Regex.Replace(codigo, "\u0001(\\d+)\u0002", m => literales[int.Parse(m.Groups[1].Value)]);
        }
    }

    /// <summary>T-SQL's CONVERT(tipo, valor[, estilo]) for varchar, datetime and int, styles 111 and 108.</summary>
    [SqliteFunction(Name = "CONVERT", Arguments = -1, FuncType = FunctionType.Scalar)]
    public sealed class FuncionConvert : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string tipo = Convert.ToString(args[0]).ToLowerInvariant();
            object valor = args[1];
            if (valor == null || valor is DBNull) { return null; }
            int estilo = args.Length > 2 ? Convert.ToInt32(args[2]) : 0;
            DateTime fecha = DateTime.MinValue;
            bool esFecha = valor is string && DateTime.TryParse((string)valor, CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha);
            if (tipo.Contains("date"))
            {
                return esFecha ? fecha.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : null;
            }
            if (tipo.Contains("char"))
            {
                // Styles other than 111 and 108 fall through to the value's plain text, whereas
                // SQL Server formats dates by each style; a value converted to a datetime type
                // comes back as yyyy-MM-dd HH:mm:ss text, not a date.
                if (esFecha && estilo == 111) { return fecha.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture); }
                if (esFecha && estilo == 108) { return fecha.ToString("HH:mm:ss", CultureInfo.InvariantCulture); }
                return Convert.ToString(valor, CultureInfo.InvariantCulture);
            }
            double numero;
            // Text that is not a number gives null here, whereas SQL Server raises a conversion
            // error.
            if (!double.TryParse(Convert.ToString(valor, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out numero)) { return null; }
            return tipo.Contains("int") ? (object)(long)Math.Truncate(numero) : numero;
        }
    }
}
