/*
 * Tests the article, warehouse-transfer and frequent-medication data classes against a freshly
 * built database. Each test seeds rows with raw T-SQL through the inherited Sql helper, then calls
 * LD_Articulos, LD_Bodega or LD_MedicacionFrecuente and checks the returned DataTable. Catalogo
 * supplies the classes, lines, units and three articles that most tests start from. Codigos turns
 * a result into a sorted code list, so the assertions do not depend on row order. Several tests
 * then drop a table to check that query errors surface as exceptions instead of empty results.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    public class Articulos : BaseDatos
    {
        /// <summary>
        /// Seeds three articles. A100 has 25 units, valor_POS 10 and unit 2. A200 has 7 units and
        /// is the only one with es_psicotropico 'S'. B300 has status 'I' and estado INACTIVO. Line
        /// L1 exists under both classes, so it resolves to ANALGESICOS or CREMAS depending on the
        /// class.
        /// </summary>
        private static void Catalogo()
        {
            Sql("insert into tbl_clases values ('C1', 'MEDICINAS'), ('C2', 'PERFUMERIA');" +
                "insert into tbl_lineas values ('C1', 'L1', 'ANALGESICOS'), ('C2', 'L1', 'CREMAS');" +
                "insert into tbl_unidadmedida values (1, 'UNIDAD', 'UN'), (2, 'CAJA', 'CJ');" +
                "insert into tbl_articulos (codigo, descripcion, clase, linea, existencias, valor_POS, UNIDAD_POS, status, estado, es_psicotropico) values " +
                "('A100', 'PARACETAMOL 500', 'C1', 'L1', 25, 10, 2, 'A', 'ACTIVO', 'N'), ('A200', 'IBUPROFENO 400', 'C1', 'L1', 7, 1, 1, 'A', 'ACTIVO', 'S')," +
                "('B300', 'CREMA HIDRATANTE', 'C2', 'L1', 3, 1, 1, 'I', 'INACTIVO', 'N');");
        }

        /// <summary>
        /// Sorts the values so that each test compares sets of codes rather than the order the
        /// query returned them in.
        /// </summary>
        private static string[] Codigos(DataTable tabla, string columna = "codigo")
        {
            return tabla.Rows.Cast<DataRow>().Select(f => Convert.ToString(f[columna])).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void ObtenArticulosPorCodigoNombreYBarraDeLaBodega()
        {
            Catalogo();
            // A100 is stocked only in warehouse B01 and A200 only in B02. A100 has two barcodes,
            // 7861 and 7862, which differ in their third and fifth flags.
            Sql("insert into tbl_bodegaproducto values ('S01', 'B01', 'A100'), ('S01', 'B02', 'A200');" +
                "insert into tbl_articulos_codigosbarra values ('A100', '7861', 'S', 'A', 'N'), ('A100', '7862', 'N', 'A', 'S'), ('A200', '7863', 'S', 'A', 'N');");
            LD_Articulos ld = new LD_Articulos(App, Bdd);

            // Search type 'C' filters by code. 'A' could match A100 and A200, but only A100 is in
            // B01, so the warehouse narrows the result.
            Assert.Equal(new[] { "A100" }, Codigos(ld.ObtenArticulos("C", "A", "S01", "B01")));
            Assert.Equal(new[] { "A100" }, Codigos(ld.ObtenArticulos("N", "CETAMOL", "S01", "B01")));
            Assert.Equal(new[] { "A100" }, Codigos(ld.ObtenArticulos("CB", "7861", "S01", "B01")));
            // Search type 'CB' needs the whole barcode: 786 starts all three barcodes yet matches
            // none of them.
            Assert.Empty(ld.ObtenArticulos("CB", "786", "S01", "B01").Rows);
            Assert.Equal(new[] { "A200" }, Codigos(ld.ObtenArticulos("CB", "7863", "S01", "B02")));
            Sql("drop table tbl_bodegaproducto");
            Assert.ThrowsAny<Exception>(() => ld.ObtenArticulos("C", "A", "S01", "B01"));
        }

        [Fact]
        public void ObtenerArticuloConPrecioDeLaSucursalYExistenciasDelKardex()
        {
            Catalogo();
            // Gives A100 a price of 1.50 in branch S01 and 1.75 in S02, and 3 reserved units. Its
            // kardex movements are 20, 25 and an annulled 90 in B01, and 50 in B02.
            Sql("insert into TBL_PRECIOS_SUCURSALES (SUCURSAL, COD_ARTICULO, PRECIO_ACT, DSC_APLICADO) values ('S01', 'A100', 1.50, 5), ('S02', 'A100', 1.75, 0);" +
                "insert into tbl_articulos_codigosbarra values ('A100', '7861', 'S', 'A', 'N'), ('A100', '7862', 'N', 'A', 'S');" +
                "insert into pv_articulos_reservados values ('A100', 3);" +
                "insert into tbl_movinvent (idbodega, numerosecuencialmovimiento, codigo_producto, cantidad_total, estado) values " +
                "('B01', 1, 'A100', 20, 'ACTIVO'), ('B01', 2, 'A100', 25, 'ACTIVO'), ('B01', 3, 'A100', 90, 'ANULADO'), ('B02', 4, 'A100', 50, 'ACTIVO');");
            LD_Articulos ld = new LD_Articulos(App, Bdd);

            // Code 'A10' matches only A100, so Single holds. The returned barcode is 7861, the one
            // whose third flag is 'S'.
            DataRow fila = ld.ObtenerArticulo("A10", "", "", "B01", "", "S01").Rows.Cast<DataRow>().Single();
            Assert.Equal("7861", fila["codigo_barra"]);
            Assert.Equal(1.50m, Convert.ToDecimal(fila["pvf"]));
            // The expected 22 equals 25, the active B01 movement with the highest sequence, minus
            // the 3 reserved units. The annulled 90 and the B02 movement are left out.
            Assert.Equal(22m, Convert.ToDecimal(fila["existenciak"]));
            // entero and fraccion split 22 by valor_POS 10, giving 2 whole units and 2 left over.
            Assert.Equal(2L, Convert.ToInt64(fila["entero"]));
            Assert.Equal(2L, Convert.ToInt64(fila["fraccion"]));

            // por un código de barras no principal; sin kardex en la bodega, sin existencias
            DataRow caja = ld.ObtenerArticulo("", "7862", "PARA", "B09", "N", "S02").Rows.Cast<DataRow>().Single();
            // The lookup by barcode 7862, whose fifth flag is 'S', reports es_caja 'S'. Branch S02
            // supplies the 1.75 price.
            Assert.Equal("S", caja["es_caja"]);
            Assert.Equal(1.75m, Convert.ToDecimal(caja["pvf"]));
            // Warehouse B09 has no kardex rows, so stock comes back as 0 and not as null.
            Assert.Equal(0m, Convert.ToDecimal(caja["existenciak"]));
            // A fifth argument of 'S' returns only A200, the one article whose es_psicotropico is
            // 'S'.
            Assert.Equal(new[] { "A200" }, Codigos(ld.ObtenerArticulo("", "", "", "B01", "S", "S01")));
        }

        [Fact]
        public void ObtenerArticulosConsultasYEstructuras()
        {
            Catalogo();
            LD_Articulos ld = new LD_Articulos(App, Bdd);

            // The one-argument overload takes a condition on alias a and adds the class, line and
            // unit names. B300 has class C2, line L1 and UNIDAD_POS 1, which give PERFUMERIA,
            // CREMAS and UN.
            DataRow fila = ld.ObtenerArticulos("a.codigo = 'B300'").Rows.Cast<DataRow>().Single();
            Assert.Equal("PERFUMERIA", fila["nombreclase"]);
            Assert.Equal("CREMAS", fila["nombrelinea"]);
            Assert.Equal("UN", fila["abreviatura"]);
            // In the two-argument overload, the first argument goes before the column list and the
            // second is the condition, which may be empty.
            Assert.Single(ld.ObtenerArticulos("top 1", "").Rows);
            Assert.Equal(new[] { "A100", "A200" }, Codigos(ld.ObtenerArticulos("", "clase = 'C1'")));
            Assert.Equal(new[] { "A100", "A200", "B300" }, Codigos(ld.ObtenerTodosArticulos("")));
            Assert.Equal(new[] { "A100", "A200" }, Codigos(ld.EjecutarConsulta("select codigo from tbl_articulos where existencias > 5", "c")));

            // Both schema methods return tables with the real columns but no rows; Planificacion
            // fills these to build rows for saving.
            DataTable esquema = ld.SchemaArticulos(), barras = ld.SchemaCodigosBarra();
            Assert.True(esquema.Rows.Count == 0 && esquema.Columns.Contains("valor_POS") && esquema.Columns.Contains("RESTRINGIDO_INVENTARIO"));
            Assert.True(barras.Rows.Count == 0 && barras.Columns.Contains("codigo_barra") && barras.Columns.Contains("es_principal"));
        }

        [Fact]
        public void InventarioYCatalogosDeArticulos()
        {
            Catalogo();
            Sql("insert into tbl_marcas values ('S1', 'GENERICOS');" +
                "insert into tbl_marca values ('M1', 'BAYER'), ('M2', 'PFIZER');" +
                "insert into TBL_PRECIOS_SUCURSALES (SUCURSAL, COD_ARTICULO, PRECIO_ACT, DSC_APLICADO) values ('S01', 'A100', 1.50, 0), ('S02', 'A100', 1.75, 0);" +
                "insert into MedicacionFrecuente.dbo.TBL_ARTICULOS values (1, 'A200');");
            LD_Articulos ld = new LD_Articulos(App, Bdd);

            DataTable inventario = ld.ObtenerArticulosInventario("a.clase = 'C1'");
            // Rows come back ordered by description, so IBUPROFENO comes first and Rows[1] is
            // A100.
            Assert.Equal(new[] { "IBUPROFENO 400", "PARACETAMOL 500" }, inventario.Rows.Cast<DataRow>().Select(f => (string)f["descripcion"]).ToArray());
            DataRow paracetamol = inventario.Rows[1];
            // Here the split uses existencias: 25 divided by valor_POS 10 gives 2 and 5.
            Assert.Equal(2L, Convert.ToInt64(paracetamol["entero"]));
            Assert.Equal(5L, Convert.ToInt64(paracetamol["fraccion"]));
            // A200 is both the psychotropic article and the one listed in MedicacionFrecuente, so
            // these rows do not show which of the two sets pintar.
            Assert.Equal("N", paracetamol["pintar"]);
            Assert.Equal("S", inventario.Rows[0]["pintar"]);

            Assert.Equal(new[] { "C1", "C2" }, Codigos(ld.ObtenerClases(""), "clase"));
            Assert.Equal("CREMAS", ld.ObtenerLineas("clase = 'C2'").Rows[0]["descripcion"]);
            Assert.Equal("GENERICOS", ld.ObtenerSegmentos("").Rows[0]["descripcion"]);
            Assert.Equal("PFIZER", ld.ObtenerMarcas("marca = 'M2'").Rows[0]["descripcion"]);
            Assert.Equal("CAJA", ld.ObtenerUnidadaMedida("idunidadmedida = 2").Rows[0]["descripcion"]);
            Assert.Equal(new[] { "A", "I" }, Codigos(ld.ObtenerEstadosArticulos(), "status"));
            Assert.Equal(1.75m, Convert.ToDecimal(ld.ListaPreciosArticulos("SUCURSAL = 'S02'").Rows[0]["PRECIO_ACT"]));
            // A200 is listed in MedicacionFrecuente and is left out. The filter argument is
            // appended after an existing condition, so it must start with " and ".
            Assert.Equal(new[] { "A100", "B300" }, Codigos(ld.ObtenerArticulosSinMF(""), "cod_articulos"));
            Assert.Equal(new[] { "A100" }, Codigos(ld.ObtenerArticulosSinMF(" and a.clase = 'C1'"), "cod_articulos"));
        }

        private static string[] Restringidos()
        {
            return Codigos(new LD_Articulos(App, Bdd).ObtenerTodosArticulos("RESTRINGIDO_INVENTARIO = 'S'"));
        }

        [Fact]
        public void ModificarRestringidoInventarioMarcaSoloLosDados()
        {
            Catalogo();
            DataTable dtArt = new DataTable();
            dtArt.Columns.Add("codigo");
            // Even with the trailing spaces in "A100 " and "S ", A100 ends up listed as
            // restricted; A200, which was not given, stays unmarked.
            dtArt.Rows.Add("A100 ");
            dtArt.Rows.Add("B300");

            Assert.Equal("OK", new LD_Articulos(App, Bdd).ModificarRestringidoInventario(dtArt, "S "));
            Assert.Equal(new[] { "A100", "B300" }, Restringidos());

            dtArt.Clear();
            // An empty code table gets a reply other than OK and leaves the earlier marks in
            // place.
            Assert.NotEqual("OK", new LD_Articulos(App, Bdd).ModificarRestringidoInventario(dtArt, "N"));
            Assert.Equal(new[] { "A100", "B300" }, Restringidos());
        }

        /// <summary>
        /// Builds the DataSet that ModificarArticulos receives. Table 0 holds a new A200 barcode
        /// row in the barcode schema's column order. Table 1 holds A200's loaded row with its
        /// description edited.
        /// </summary>
        private static DataSet Planificacion()
        {
            LD_Articulos ld = new LD_Articulos(App, Bdd);
            DataTable insert = ld.SchemaCodigosBarra();
            insert.Rows.Add("A200", "7869", "N", "A", "N");
            DataTable update = ld.ObtenerTodosArticulos("codigo = 'A200'");
            update.Rows[0]["descripcion"] = "IBUPROFENO 600";
            DataSet ds = new DataSet();
            ds.Tables.Add(insert);
            ds.Tables.Add(update);
            return ds;
        }

        [Fact]
        public void ModificarArticulosGrabaTodoEnUnaTransaccion()
        {
            Catalogo();
            LD_Articulos ld = new LD_Articulos(App, Bdd);

            // A single call marks the articles matching the condition as restricted, inserts the
            // barcode and applies the edit; the three assertions below check each of these.
            Assert.Equal("OK", ld.ModificarArticulos("codigo = 'A200'", "S", Planificacion()));
            Assert.Equal("IBUPROFENO 600", ld.ObtenerTodosArticulos("codigo = 'A200'").Rows[0]["descripcion"]);
            Assert.Equal(new[] { "A200" }, Restringidos());
            Assert.Equal("7869", ld.EjecutarConsulta("select codigo_barra from tbl_articulos_codigosbarra where codigo = 'A200'", "cb").Rows[0][0]);
        }

        [Fact]
        public void ModificarArticulosNoDejaNadaCuandoFallaUnaParte()
        {
            Catalogo();
            LD_Articulos ld = new LD_Articulos(App, Bdd);
            // falla la marca: no quedan ni el código de barras nuevo ni el cambio
            Assert.NotEqual("OK", ld.ModificarArticulos("columna_que_no_existe = 1", "S", Planificacion()));
            // Neither the new barcode nor the edited description survives, so the insert and the
            // edit were undone along with the failed mark.
            Assert.Empty(ld.EjecutarConsulta("select * from tbl_articulos_codigosbarra", "cb").Rows);
            Assert.Equal("IBUPROFENO 400", ld.ObtenerTodosArticulos("codigo = 'A200'").Rows[0]["descripcion"]);

            // la actualización no halla su fila: nada queda
            DataSet ds = Planificacion();
            // The row is deleted after the DataSet is built, so table 1 holds an edit for a row
            // that no longer exists.
            Sql("delete from tbl_articulos where codigo = 'A200'");
            Assert.NotEqual("OK", new LD_Articulos(App, Bdd).ModificarArticulos("codigo = 'A100'", "S", ds));
            Assert.Empty(ld.EjecutarConsulta("select * from tbl_articulos_codigosbarra", "cb").Rows);
            // The restriction on A100, which this call would have set, is also missing.
            Assert.Empty(Restringidos());
        }

        [Fact]
        public void TraspasosEntreBodegas()
        {
            // Transfers 1 and 2 come from B01 and transfer 3 from B02. The detail quantities total
            // 5 + 2 + 1 = 8.
            Sql("insert into traspasocab (num_traspaso, idbodega) values (1, 'B01'), (2, 'B01'), (3, 'B02');" +
                "insert into traspasodet values (1, 'A100', 5), (1, 'A200', 2), (2, 'A100', 1);");
            LD_Bodega bodega = new LD_Bodega(App, Bdd);

            // The first argument goes before the columns and the second after where, and the
            // second may carry its own order by. With descending order and top 1, this yields
            // transfer 2.
            DataTable cabecera = bodega.ObtenerTraspasosCabecera("top 1", "idbodega = 'B01' order by num_traspaso desc");
            Assert.Equal(2, Convert.ToInt32(cabecera.Rows.Cast<DataRow>().Single()["num_traspaso"]));
            Assert.Equal(3, bodega.ObtenerTraspasosCabecera("", "").Rows.Count);
            DataTable detalle = bodega.ObtenerTraspasosDetalle("", "num_traspaso = 1");
            Assert.Equal(new[] { "A100", "A200" }, Codigos(detalle, "codigo_producto"));
            Assert.Equal(8m, Convert.ToDecimal(bodega.EjecutarSQL("select sum(cantidad) from traspasodet").Rows[0][0]));
        }

        [Fact]
        public void PromocionesMFActivasDeArticulosActivos()
        {
            Catalogo();
            // Promotion 3 is inactive, promotion 4 belongs to the inactive article B300, and
            // promotion 2 has no warehouse rows.
            Sql("insert into TBL_ARTICULOS_PROMOCIONES (ID_ARTICULOS_PROMOCION, CODIGO, ESTADO) values (1, 'A100', 'ACTIVO'), (2, 'A200', 'ACTIVO')," +
                "(3, 'A200', 'INACTIVO'), (4, 'B300', 'ACTIVO');" +
                "insert into TBL_PROMOCION_BODEGA values (1, 'B01'), (1, 'B02'), (3, 'B01'), (4, 'B01');");

            DataTable promociones = new LD_MedicacionFrecuente(App, Bdd).ObtenerPromocionesMF();
            string[] filas = promociones.Rows.Cast<DataRow>()
                .Select(f => f["ID_ARTICULOS_PROMOCION"] + ":" + f["CODIGO"] + ":" + (f["ID_BODEGA"] is DBNull ? "-" : f["ID_BODEGA"]))
                .OrderBy(f => f).ToArray();
            // Promotion 1 gives one row per warehouse. Promotion 2 still appears, with a null
            // ID_BODEGA. Promotions 3 and 4 are excluded.
            Assert.Equal(new[] { "1:A100:B01", "1:A100:B02", "2:A200:-" }, filas);
        }
    }
}
