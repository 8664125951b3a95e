/*
 * Tests LD_Devoluciones against a freshly built database. DosDevoluciones seeds two returns with
 * their details and one catalogued article. The tests then read codes, headers, details, searches,
 * discount lines and agreement percentages, and finally drop the tables to confirm that each query
 * throws.
 */
using System;
using System.Data;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    public class Devoluciones : BaseDatos
    {
        /// <summary>
        /// Return 7 has cause VEN, DESCONTABLE S and the catalogued article A1. Return 8 has cause
        /// DAN, DESCONTABLE N and article A2, which has no row in tbl_articulos.
        /// </summary>
        private static void DosDevoluciones()
        {
            Sql("insert into PV_CAB_DEVFARMACIAS (IDDEVOLUCIONES, SECUENCIA, TIPO_MOVIMIENTO, FECHA_DEVOLUCION, COD_CAUSA, DESCONTABLE) values" +
                " (7, 1, 'DEV', '2026-03-10 18:30:00', 'VEN', 'S'), (8, 1, 'DEV', '2026-03-11 09:00:00', 'DAN', 'N');" +
                "insert into PV_DET_DEVFARMACIAS (IDDEVOLUCIONES, SECUENCIA, CODIGO_PRODUCTO, CANTIDAD, VALORDIFERENCIA) values (7, 1, 'A1', 2, 1.5), (8, 1, 'A2', 1, 0);" +
                "insert into tbl_clases values ('C1', 'ANALGESICOS'); insert into tbl_lineas values ('C1', 'L1', 'ORALES');" +
                "insert into tbl_articulos (codigo, descripcion, clase, linea) values ('A1', 'PARACETAMOL', 'C1', 'L1');");
        }

        [Fact]
        public void CodigoCabeceraYDetalleDeDevolucion()
        {
            LD_Devoluciones devoluciones = new LD_Devoluciones(App, Bdd);
            // With no returns the next code is 1, typed as a long. After ids 7 and 8 it becomes 9,
            // the highest id plus one.
            Assert.Equal(1L, devoluciones.ObtenerCodDevolucion().Rows[0]["CODDEVOLUCION"]);
            DosDevoluciones();
            Assert.Equal(9L, devoluciones.ObtenerCodDevolucion().Rows[0]["CODDEVOLUCION"]);

            Assert.Equal("VEN", devoluciones.ObtenerCabDevolucion("7").Rows[0]["COD_CAUSA"]);
            // An id with a leading space still matches, while a non-numeric id such as 12a gives
            // an empty table rather than an error.
            Assert.Equal("A2", devoluciones.ObtenerDetDevolucion(" 8").Rows[0]["CODIGO_PRODUCTO"]);
            Assert.Empty(devoluciones.ObtenerCabDevolucion("12a").Rows);
            Assert.Empty(devoluciones.ObtenerDetDevolucion("12a").Rows);
        }

        [Fact]
        public void DatosDevolucionPorDocumentoFechaCausaYTodos()
        {
            DosDevoluciones();
            LD_Devoluciones devoluciones = new LD_Devoluciones(App, Bdd);
            Assert.Equal(8, devoluciones.ObtenerDatosDevolucion("NUM_DOCUMENTO", "8", "", "", "", "DEV").Rows[0]["IDDEVOLUCIONES"]);
            // The end date has no time part, yet return 7, stamped 18:30 on that day, is included;
            // return 8, on the next day, is not.
            DataTable porFecha = devoluciones.ObtenerDatosDevolucion("FECHA", "", "2026/03/01", "2026/03/10", "", "DEV");
            Assert.Equal(7, ((DataRow)Assert.Single(porFecha.Rows))["IDDEVOLUCIONES"]);
            Assert.Equal(8, ((DataRow)Assert.Single(devoluciones.ObtenerDatosDevolucion("CAUSA", "", "", "", "DAN", "DEV").Rows))["IDDEVOLUCIONES"]);
            Assert.Equal(2, devoluciones.ObtenerDatosDevolucion("TODOS", "", "", "", "", "DEV").Rows.Count);
            // The last argument filters by movement type, and no TRA returns exist.
            Assert.Empty(devoluciones.ObtenerDatosDevolucion("TODOS", "", "", "", "", "TRA").Rows);
        }

        [Fact]
        public void ValorDescuentoYPorcentajeDeFactura()
        {
            DosDevoluciones();
            Sql("insert into CONVENIO_FACTURAS values ('001-002-0000015', 'CV1', 10)");
            LD_Devoluciones devoluciones = new LD_Devoluciones(App, Bdd);

            // Return 7 comes back with its article's description, class name, line name and
            // DESCONTABLE S. Return 8 gives no row; its article is absent from tbl_articulos and
            // its DESCONTABLE is N.
            DataRow linea = (DataRow)Assert.Single(devoluciones.ObtenerValorDescuento("7", 1).Rows);
            Assert.Equal("PARACETAMOL", linea["DESCRIPCION"]);
            Assert.Equal("ANALGESICOS", linea["NOMBRECLASE"]);
            Assert.Equal("ORALES", linea["NOMBRELINEA"]);
            Assert.Equal("S", linea["DESCONTABLE"]);
            Assert.Empty(devoluciones.ObtenerValorDescuento("8", 1).Rows);

            Assert.Equal(10m, devoluciones.ObtenerPorcentajeFactura("001-002-0000015").Rows[0]["PORCENTAJE"]);

            // Una consulta que falla lanza su error en vez de devolver una tabla vacía.
            Sql("drop table PV_CAB_DEVFARMACIAS; drop table PV_DET_DEVFARMACIAS; drop table CONVENIO_FACTURAS;");
            Assert.ThrowsAny<Exception>(() => devoluciones.ObtenerCodDevolucion());
            Assert.ThrowsAny<Exception>(() => devoluciones.ObtenerCabDevolucion("7"));
            Assert.ThrowsAny<Exception>(() => devoluciones.ObtenerDetDevolucion("7"));
            Assert.ThrowsAny<Exception>(() => devoluciones.ObtenerDatosDevolucion("TODOS", "", "", "", "", "DEV"));
            Assert.ThrowsAny<Exception>(() => devoluciones.ObtenerValorDescuento("7", 1));
            Assert.ThrowsAny<Exception>(() => devoluciones.ObtenerPorcentajeFactura("001-002-0000015"));
        }
    }
}
