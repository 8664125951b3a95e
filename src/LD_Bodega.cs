/*
 * Reads transfer header rows, transfer detail rows or the result of any SQL text into DataTables.
 * Each method builds its statement, sets ComandoSelect from CrearComando, passes a new named table
 * to Recuperar and returns that same table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using EasySoft.LogicaDatos;
using EasySoft.Util;
using EasySoft.Excepciones;

namespace LogicaDatos_PV
{
    public class LD_Bodega : ADGenerico
    {
        public LD_Bodega(string App, string Clave) : base(App, Clave) { }

        public DataTable EjecutarSQL(string sql)
        {
            DataTable Datos = new DataTable("tbl_DatosSQL");
            this.ComandoSelect = CrearComando(sql);
            Recuperar(Datos);
            return Datos;
        }
        public DataTable ObtenerTraspasosCabecera(string TOP, string Where)
        {
            // TOP goes between "select" and "*", so TOP "top 10" with Where "x = 1" gives "select
            // top 10 * from traspasocab (nolock) Where x = 1". An empty TOP only leaves two
            // spaces.
            string Sql = "select " + TOP + " * from traspasocab (nolock) ";
            // Only the empty string skips the filter; a null Where throws NullReferenceException
            // here.
            if (!Where.Equals(""))
                Sql = Sql + "Where " + Where;
            this.ComandoSelect = CrearComando(Sql);
            DataTable Datos = new DataTable("TRASPASOCAB");
            Recuperar(Datos);
            return Datos;
        }

        public DataTable ObtenerTraspasosDetalle(string TOP, string Where)
        {
            string Sql = "select " + TOP + " * from traspasodet (nolock) ";
            if (!Where.Equals(""))
                Sql = Sql + "Where " + Where;
            this.ComandoSelect = CrearComando(Sql);
            DataTable Datos = new DataTable("TRASPASODET");
            Recuperar(Datos);
            return Datos;
        }
    }
}
