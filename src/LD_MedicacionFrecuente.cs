/*
 * Returns, in a table named "dtdatos", the articles whose promotion and article ESTADO are both
 * 'ACTIVO', each paired with the bodegas linked to the promotion.
 */
using System.Data;
using System.Data.SqlClient;
using EasySoft.LogicaDatos;
using EasySoft.Util;
using EasySoft.Excepciones;

namespace LogicaDatos_PV
{
    public class LD_MedicacionFrecuente : ADGenerico
    {
        public LD_MedicacionFrecuente(string App, string Bdd) : base(App, Bdd) { }

        public DataTable ObtenerPromocionesMF() 
        {
            DataTable Datos = new DataTable("dtdatos");
            // The left outer join keeps promotions that have no TBL_PROMOCION_BODEGA row, with
            // ID_BODEGA null. A promotion linked to three bodegas yields three rows.
            string Sql = "select a.CODIGO,ap.ID_ARTICULOS_PROMOCION,a.DESCRIPCION,ap.FECHA_INICIO, ap.FECHA_FIN, ap.ESTADO,bp.ID_BODEGA,a.CLASE, a.LINEA from dbo.TBL_ARTICULOS_PROMOCIONES ap (nolock) inner join tbl_articulos a (nolock) on ap.CODIGO = a.CODIGO left outer join TBL_PROMOCION_BODEGA bp (nolock) on ap.ID_ARTICULOS_PROMOCION = bp.ID_ARTICULOS_PROMOCION where ap.estado = 'ACTIVO' and a.estado = 'ACTIVO'";
            ComandoSelect = CrearComando(Sql);
            Recuperar(Datos);
            return Datos;
        }
    }
}
