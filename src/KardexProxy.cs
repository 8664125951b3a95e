using System;
using System.Collections.Generic;
using System.Data;
using EasySoft.Excepciones;
using EasySoft.LogicaDatos;

namespace LogicaNegociosRecepcionProxy
{
    /// <summary>
    /// Kardex (libro de inventario): estructuras del movimiento, sus números y las tablas que lo registran,
    /// calculadas con las existencias de la base.
    /// </summary>
    public class KardexProxy : ADGenerico
    {
        public KardexProxy(String App)
            : base(App, "CONPVEASY")
        {
        }

        private DataTable Leer(string tabla, string sql, params object[] valores)
        {
            IDbCommand comando = CrearComando(sql, CommandType.Text);
            foreach (object valor in valores)
            {
                Parametro(comando, valor);
            }
            DataTable dt = new DataTable(tabla);
            ComandoSelect = comando;
            Recuperar(dt);
            return dt;
        }

        public DataTable crearCabeceraK()
        {
            return Leer("TBL_MAESTROMOVINVENT", "select top 0 * from TBL_MAESTROMOVINVENT");
        }

        public DataTable crearDetalleK()
        {
            return Leer("TBL_MOVINVENT", "select top 0 * from TBL_MOVINVENT");
        }

        // El último número dado: el llamador crea un KardexProxy por movimiento y graba los movimientos juntos al
        // final, así que los números ya dados pueden no estar aún en la tabla.
        private static long ultimoDado;

        /// <summary>
        /// El siguiente número de movimiento, único en toda la tabla: LD_Articulos.ObtenerArticulo
        /// encuentra el último movimiento de cada producto solo por este número.
        /// </summary>
        public long SacarSecuenciaMovInvent(string compania, string sucursal, string oficina, string idbodega)
        {
            long maximo = Convert.ToInt64(Leer("secuencia", "select isnull(max(numerosecuencialmovimiento), 0) as maximo from TBL_MOVINVENT").Rows[0][0]);
            ultimoDado = Math.Max(maximo, ultimoDado) + 1;
            return ultimoDado;
        }

        public long SacarNumMaestroMovInvent(string compania, string sucursal, string oficina, string idbodega, string tipo)
        {
            return Convert.ToInt64(Leer("numero", "select isnull(max(num_mov), 0) + 1 as siguiente from TBL_MAESTROMOVINVENT" +
                " where compania = @p0 and sucursal = @p1 and oficina = @p2 and idbodega = @p3 and tipo_mov = @p4", compania, sucursal, oficina, idbodega, tipo).Rows[0][0]);
        }

        /// <summary>
        /// Las tablas que registran el movimiento: [0] su cabecera, [1] sus detalles con el saldo de cada producto,
        /// [2] los artículos con sus nuevas existencias y [3] las existencias de la bodega. El tipo de movimiento
        /// (TBL_TIPOMOVINVENT.signo) dice si suma o resta. Las banderas de los llamadores no cambian el cálculo.
        /// </summary>
        public DataSet TablasKardex(DataTable dtCabecera, DataTable dtDetalle, bool esAjuste, string oficina, string idbodega, string compania, string sucursal, bool actualizaExistencias)
        {
            string tipo = dtCabecera.Rows[0]["tipo_mov"].ToString().Trim();
            DataTable tipos = Leer("TBL_TIPOMOVINVENT", "select signo from TBL_TIPOMOVINVENT where tipo_mov = @p0", tipo);
            if (tipos.Rows.Count == 0)
            {
                throw new EasyExcepcion("No existe el tipo de movimiento de inventario " + tipo, null);
            }
            decimal signo = Convert.ToDecimal(tipos.Rows[0]["signo"]);

            DataTable articulos = Leer("TBL_ARTICULOS", "select * from TBL_ARTICULOS where 1 = 0");
            articulos.PrimaryKey = new DataColumn[] { articulos.Columns["codigo"] };
            DataTable existencias = Leer("TBL_EXISTENCIAS_BODEGA", "select * from TBL_EXISTENCIAS_BODEGA where 1 = 0");
            existencias.PrimaryKey = new DataColumn[] { existencias.Columns["idbodega"], existencias.Columns["codigo"] };

            foreach (DataRow detalle in dtDetalle.Rows)
            {
                string codigo = detalle["codigo_producto"].ToString();
                DataRow articulo = articulos.Rows.Find(codigo);
                if (articulo == null)
                {
                    articulos.Merge(Leer("TBL_ARTICULOS", "select * from TBL_ARTICULOS where codigo = @p0", codigo));
                    articulo = articulos.Rows.Find(codigo);
                    if (articulo == null)
                    {
                        throw new EasyExcepcion("No existe el artículo " + codigo, null);
                    }
                }
                DataRow existencia = existencias.Rows.Find(new object[] { idbodega, codigo });
                if (existencia == null)
                {
                    existencias.Merge(Leer("TBL_EXISTENCIAS_BODEGA", "select * from TBL_EXISTENCIAS_BODEGA where idbodega = @p0 and codigo = @p1", idbodega, codigo));
                    existencia = existencias.Rows.Find(new object[] { idbodega, codigo });
                    if (existencia == null)
                    {
                        existencia = existencias.NewRow();
                        existencia["idbodega"] = idbodega;
                        existencia["codigo"] = codigo;
                        existencia["existencias"] = 0;
                        existencias.Rows.Add(existencia);
                    }
                }

                decimal cantidad = signo * Convert.ToDecimal(detalle["cantidad"]);
                decimal saldo = Convert.ToDecimal(existencia["existencias"]) + cantidad;
                decimal valorPOS = Math.Max(1, Convert.ToDecimal(articulo["valor_POS"]));
                existencia["existencias"] = saldo;
                articulo["existencias"] = Convert.ToDecimal(articulo["existencias"]) + cantidad;
                detalle["cantidad_total"] = saldo;
                detalle["saldoexistencias"] = saldo;
                detalle["entero"] = Math.Truncate(saldo / valorPOS);
                detalle["fraccion"] = saldo - Math.Truncate(saldo / valorPOS) * valorPOS;
                ultimoDado = Math.Max(ultimoDado, Convert.ToInt64(detalle["numerosecuencialmovimiento"]));
            }

            DataSet ds = new DataSet("dsKardex");
            ds.Tables.Add(dtCabecera);
            ds.Tables.Add(dtDetalle);
            ds.Tables.Add(articulos);
            ds.Tables.Add(existencias);
            return ds;
        }
    }
}
