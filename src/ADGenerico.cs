/*
 * Turns a configuration entry into one connection from the named provider, then runs commands,
 * fills tables and writes a DataTable's pending changes back as generated insert, update and
 * delete statements. Every command goes through Preparar, so calls made after CrearTransaccion
 * join that transaction. EjecutarNoQuery and Grabar open the connection only when it is closed and
 * close only what they opened, so a transaction's open connection survives them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using EasySoft.Excepciones;
using EasySoft.Util;

namespace EasySoft.LogicaDatos
{
    /// <summary>
    /// Acceso a datos genérico: la conexión de (aplicación, clave), los comandos,
    /// la lectura de tablas y la grabación de sus cambios, dentro o fuera de una transacción.
    /// </summary>
    public class ADGenerico
    {
        private readonly DbProviderFactory fabrica;
        private readonly IDbConnection conexion;
        private IDbTransaction transaccion;

        public IDbCommand ComandoSelect { get; set; }
        public IDbCommand ComandoUpdate { get; set; }

        public ADGenerico(String App, String BDD)
        {
            ConnectionStringSettings entrada = AccessPoint.ObtenerEntrada(App, BDD);
            fabrica = DbProviderFactories.GetFactory(entrada.ProviderName);
            conexion = fabrica.CreateConnection();
            conexion.ConnectionString = entrada.ConnectionString;
        }

        public IDbCommand CrearComando(string sql)
        {
            return CrearComando(sql, CommandType.Text);
        }

        public IDbCommand CrearComando(string sql, CommandType tipo)
        {
            IDbCommand comando = conexion.CreateCommand();
            comando.CommandText = sql;
            comando.CommandType = tipo;
            return comando;
        }

        /// <summary>Abre la conexión y empieza la transacción a la que se unen las llamadas siguientes.</summary>
        public IDbTransaction CrearTransaccion()
        {
            // The connection opened here is not closed by this class, so it stays open until
            // whoever commits or rolls back closes it; EjecutarNoQuery and Grabar find it open and
            // leave it so.
            if (conexion.State != ConnectionState.Open)
            {
                conexion.Open();
            }
            transaccion = conexion.BeginTransaction();
            return transaccion;
        }

        public void Recuperar(DataTable tabla)
        {
            DbDataAdapter adaptador = fabrica.CreateDataAdapter();
            // ComandoSelect must be set first; Fill opens a closed connection and closes it
            // afterwards, but leaves an open one, and its transaction, as they are.
            adaptador.SelectCommand = (DbCommand)Preparar(ComandoSelect);
            adaptador.Fill(tabla);
        }

        public int EjecutarNoQuery(IDbCommand comando)
        {
            bool abrio = Abrir();
            try
            {
                return Preparar(comando).ExecuteNonQuery();
            }
            finally
            {
                if (abrio) { conexion.Close(); }
            }
        }

        public void Grabar(DataTable tabla)
        {
            Grabar(tabla, true, true, true);
        }

        /// <summary>
        /// Escribe los cambios pendientes de la tabla en la tabla de la base que nombra su TableName:
        /// inserta las filas añadidas, actualiza las modificadas y borra las borradas, según la clave primaria.
        /// </summary>
        public void Grabar(DataTable tabla, bool insertar, bool actualizar, bool borrar)
        {
            bool abrio = Abrir();
            try
            {
                DataTable esquema = new DataTable();
                DbDataAdapter adaptador = fabrica.CreateDataAdapter();
                // "top 0" returns no rows, so FillSchema reads only the database table's columns
                // and primary key.
                adaptador.SelectCommand = (DbCommand)Preparar(CrearComando("select top 0 * from " + tabla.TableName));
                adaptador.FillSchema(esquema, SchemaType.Source);

                List<string> columnas = new List<string>();
                foreach (DataColumn columna in esquema.Columns)
                {
                    // Only columns present both in the database table and in the DataTable are
                    // written, under the DataTable's spelling; a database column the DataTable
                    // lacks is left out of the insert.
                    if (tabla.Columns.Contains(columna.ColumnName)) { columnas.Add(tabla.Columns[columna.ColumnName].ColumnName); }
                }
                List<string> claves = new List<string>();
                // Keys come from the DataTable's PrimaryKey when it has one, otherwise from the
                // database table's.
                foreach (DataColumn columna in (tabla.PrimaryKey.Length > 0 ? tabla.PrimaryKey : esquema.PrimaryKey))
                {
                    claves.Add(columna.ColumnName);
                }

                // Unchanged rows are not selected; each selected row yields one statement unless
                // the flag for its state is off.
                foreach (DataRow fila in tabla.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted))
                {
                    IDbCommand comando = CrearComando("");
                    List<string> partes = new List<string>();
                    if (fila.RowState == DataRowState.Added && insertar)
                    {
                        foreach (string columna in columnas)
                        {
                            partes.Add(Parametro(comando, fila[columna]));
                        }
                        comando.CommandText = "insert into " + tabla.TableName + " (" + String.Join(",", columnas) + ") values (" + String.Join(",", partes) + ")";
                    }
                    else if (fila.RowState == DataRowState.Modified && actualizar)
                    {
                        foreach (string columna in columnas)
                        {
                            // Key columns stay out of the SET list and appear only in the WHERE
                            // clause, with their original values. For a table with key id and
                            // column nombre, renaming the row with id 5 gives "update T set nombre
                            // = @p0 where id = @p1", with @p0 the new name and @p1 set to 5.
                            if (!claves.Contains(columna)) { partes.Add(columna + " = " + Parametro(comando, fila[columna])); }
                        }
                        comando.CommandText = "update " + tabla.TableName + " set " + String.Join(",", partes) + CondicionClave(comando, fila, claves);
                    }
                    else if (fila.RowState == DataRowState.Deleted && borrar)
                    {
                        // A deleted row only has its original values, which is why CondicionClave
                        // reads the Original version.
                        comando.CommandText = "delete from " + tabla.TableName + CondicionClave(comando, fila, claves);
                    }
                    else
                    {
                        continue;
                    }
                    // A statement that touches no row stops the loop with that row attached; rows
                    // written before it stay written unless a transaction around this call is
                    // rolled back.
                    if (Preparar(comando).ExecuteNonQuery() == 0)
                    {
                        throw new DBConcurrencyException("Ninguna fila de " + tabla.TableName + " coincide con la clave de la fila a grabar", null, new DataRow[] { fila });
                    }
                }
                // Reached only when every statement succeeded; after an exception the table keeps
                // its pending row states.
                tabla.AcceptChanges();
            }
            finally
            {
                if (abrio) { conexion.Close(); }
            }
        }

        private string CondicionClave(IDbCommand comando, DataRow fila, List<string> claves)
        {
            if (claves.Count == 0)
            {
                throw new EasyExcepcion("La tabla " + fila.Table.TableName + " no tiene clave primaria para grabar sus cambios", null);
            }
            List<string> condiciones = new List<string>();
            foreach (string clave in claves)
            {
                condiciones.Add(clave + " = " + Parametro(comando, fila[clave, DataRowVersion.Original]));
            }
            return " where " + String.Join(" and ", condiciones);
        }

        /// <summary>Añade el valor al comando como parámetro (@p0, @p1...) y devuelve su nombre.</summary>
        protected static string Parametro(IDbCommand comando, object valor)
        {
            IDbDataParameter parametro = comando.CreateParameter();
            // Names follow the count already on the command, so the first value added is @p0 and
            // SQL built elsewhere can refer to parameters by the order they are added.
            parametro.ParameterName = "@p" + comando.Parameters.Count;
            parametro.Value = valor ?? DBNull.Value;
            comando.Parameters.Add(parametro);
            return parametro.ParameterName;
        }

        private IDbCommand Preparar(IDbCommand comando)
        {
            // Once the transaction reports no Connection, as after a commit or rollback, commands
            // run outside it.
            comando.Transaction = (transaccion != null && transaccion.Connection != null) ? transaccion : null;
            return comando;
        }

        private bool Abrir()
        {
            // Returns true only when it opened the connection, telling the caller whether to close
            // it again.
            if (conexion.State == ConnectionState.Open) { return false; }
            conexion.Open();
            return true;
        }
    }
}
