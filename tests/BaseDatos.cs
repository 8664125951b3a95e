using System;
using System.Data;
using System.IO;
using EasySoft.LogicaDatos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogicaDatos_PV.Pruebas
{
    /// <summary>Cada prueba empieza con las bases recién creadas desde src/Esquema.sql.</summary>
    public abstract class BaseDatos
    {
        protected const string App = "PUNTOVENTA";
        protected const string Bdd = "CONPVEASY";

        protected BaseDatos()
        {
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datos");
            if (Directory.Exists(carpeta))
            {
                Directory.Delete(carpeta, true);
            }
            Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Esquema.sql")));
        }

        /// <summary>Ejecuta T-SQL en la base del punto de venta (las otras bases, como Base.dbo.tabla).</summary>
        protected static int Sql(string sql)
        {
            ADGenerico ad = new ADGenerico(App, Bdd);
            return ad.EjecutarNoQuery(ad.CrearComando(sql));
        }

        /// <summary>Lee filas de la base del punto de venta, para comprobar lo que quedó grabado.</summary>
        protected static DataTable Leer(string sql)
        {
            ADGenerico ad = new ADGenerico(App, Bdd);
            ad.ComandoSelect = ad.CrearComando(sql);
            DataTable tabla = new DataTable();
            ad.Recuperar(tabla);
            return tabla;
        }
    }
}
