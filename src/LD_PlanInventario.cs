/*
 * Reads inventory-plan tables through ADGenerico, each method setting ComandoSelect and filling a
 * new DataTable named after the source table. Obtener puts the caller's TOP and Where text
 * straight into the SQL, while the office-filtered queries pass the office as the command's only
 * parameter.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;

namespace LogicaDatos_PV
{
    /// <summary>
    /// Planes de conteo de inventario: el plan, sus artículos, sus oficinas y el plan del día de facturación.
    /// </summary>
    public class LD_PlanInventario : ADGenerico
    {
        public LD_PlanInventario(String App, String BDD)
            : base(App, BDD)
        {
        }

        private IDbCommand ComandoPorOficina(string sql, string oficina)
        {
            IDbCommand comando = CrearComando(sql, CommandType.Text);
            // The command is new, so Parametro names this value @p0, the name the SQL strings
            // below use.
            Parametro(comando, oficina);
            return comando;
        }

        private DataTable Obtener(string tabla, string TOP, string Where)
        {
            string sql = "select top " + TOP + " * from " + tabla + " (nolock) ";
            // Where must not be null; an empty string leaves the query unfiltered, and
            // ObtenerCausa's "100 percent" takes every row.
            if (!Where.Equals(""))
            {
                sql = sql + " where " + Where;
            }
            DataTable dt = new DataTable(tabla);
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;
        }

        public DataTable ObtenerPlanificacionesXDia(string oficina)
        {
            DataTable dt = new DataTable("PLAN_FACTURACION");
            // Both sides are formatted with style 111 (yyyy/mm/dd), so a plan starting at any time
            // today matches.
            ComandoSelect = ComandoPorOficina("select * from PLAN_FACTURACION (nolock) where oficina = @p0" +
                " and convert(varchar, fecha_inicio, 111) = convert(varchar, getdate(), 111)", oficina);
            Recuperar(dt);
            return dt;
        }

        public long ObtenerIdPlan(string oficina)
        {
            DataTable dt = new DataTable("PLAN_INVENTARIO");
            // The next plan number for the office: 1 when it has none, 8 when its highest is 7.
            ComandoSelect = ComandoPorOficina("select isnull(max(id_plan), 0) + 1 as id_plan from PLAN_INVENTARIO (nolock) where oficina = @p0", oficina);
            Recuperar(dt);
            return Convert.ToInt64(dt.Rows[0]["id_plan"]);
        }

        public DataTable ObtenerPlanInventario(string TOP, string Where)
        {
            return Obtener("PLAN_INVENTARIO", TOP, Where);
        }

        public DataTable ObtenerPlanArticulos(string TOP, string Where)
        {
            return Obtener("PLAN_ARTICULOS", TOP, Where);
        }

        public DataTable ObtenerPlanOficinas(string TOP, string Where)
        {
            return Obtener("PLAN_OFICINAS", TOP, Where);
        }

        public DataTable ObtenerCausa(string Where)
        {
            return Obtener("TBL_CAUSAS", "100 percent", Where);
        }
    }
}
