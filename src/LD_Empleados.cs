/*
 * Queries employee rows, either alone or joined with their cost centre, and appends a
 * caller-supplied filter. Both methods build the SQL, set ComandoSelect, fill a DataTable named
 * Datos through Recuperar, and let any exception propagate to the caller.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;
using EasySoft.Util;

namespace LogicaDatos_PV
{
    public class LD_Empleados : ADGenerico
    {
        #region Consturctor
        public LD_Empleados(string App,string BDD):
            base(App,BDD)
        {}
        #endregion
        #region Consulta Empleados
        
        /// <summary>
        /// Recupera empleados con el respectivo centro de costo
        /// </summary>
        /// <param name="Where">filtros</param>
        public DataTable ObtenerEmpleadosCentroCosto(string Where)
        {
            // The inner join drops employees whose cost centre code has no match, and the CASE
            // turns ACTIVO 0 or 1 into text, leaving any other value NULL.
            string sql = "select CEDULA,NIT,NOMBRES,APELLIDOS,Case when ACTIVO = 0 then 'INACTIVO' when ACTIVO = 1 then 'ACTIVO' end as ACTIVO, cc.CODIGO_CENTRO_COSTO,CODIGO_CARGO,FECHA_INGRESO,FECHA_FINIQUITO, DESCRIPCION,CODIGO_OFICINA from dbo.EMPLEADOS emp (nolock) inner join dbo.CENTROS_COSTOS cc (nolock) on emp.CODIGO_CENTRO_COSTO = cc.CODIGO_CENTRO_COSTO ";
            // Where is raw SQL placed after the WHERE keyword; an empty string means no filter,
            // and null throws NullReferenceException from Equals.
            if (!Where.Equals(""))
                sql += " WHERE " + Where;
           
            DataTable dt = new DataTable("Datos");
            this.ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;
        }


        /// <summary>
        /// Recupera empleados
        /// </summary>
        /// <param name="Where">filtros</param>
        public DataTable ObtenerEmpleados(string Where)
        {
            string sql = "select * from dbo.EMPLEADOS (nolock) ";
            // Same filter rule as above, so passing "" returns every employee row.
            if (!Where.Equals(""))
                sql += " WHERE " + Where;
           
            DataTable dt = new DataTable("Datos");
            this.ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;
        }
        
        #endregion

    }
}
