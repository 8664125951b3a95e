/*
 * Exercises LD_Promociones against rows that each test seeds through Sql, then reads back through
 * the data-layer methods. One group of tests covers lookups of promotion types, derived
 * conditions, payment forms and discounts, plus the next-code queries on empty tables. Another
 * saves a parent/child promotion pair built by Definicion through guardarPromocion, including a
 * failing save. The last reads a hand-seeded set of promotions, winners and tickets as the point
 * of sale would. Definicion fetches empty structures from ld itself and packs them in the fixed
 * order guardarPromocion receives, so it depends on those structure methods returning the right
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EasySoft.Excepciones;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    public class Promociones : BaseDatos
    {
        private static readonly DateTime Inicio = new DateTime(2024, 1, 1), Fin = new DateTime(2024, 12, 31);

        /// <summary>
        /// Seeds two types and two derived conditions, 10 under type 1 and 11 under type 2, but a
        /// condition row for 10 only; Definicion points the parent at 10 and the child at 11.
        /// </summary>
        private static void TiposYCondiciones()
        {
            Sql("insert into TBL_PROMOCION_TIPO values (1, 'DESCUENTO'), (2, 'REGALO');" +
                "insert into TBL_PROMOCION_DERIVADA values (10, 'DOS POR UNO', 1), (11, 'COMPRA 100', 2);" +
                "insert into TBL_PROMOCION_CONDICIONES values (10, 'DOS POR UNO');");
        }

        /// <summary>
        /// Values come back boxed in row order, so expected arrays must use the stored type: 10L,
        /// 2m or 11d do not equal a plain int.
        /// </summary>
        private static List<object> Columna(DataTable tabla, string columna)
        {
            return tabla.Rows.Cast<DataRow>().Select(f => f[columna]).ToList();
        }

        [Fact]
        public void TiposCondicionesFormasDePagoYDescuentos()
        {
            TiposYCondiciones();
            Sql("insert into TBL_FORMAPAGO values (1, 'EFECTIVO', null, 'A', 'EF', 'N', 'S'), (2, 'CHEQUE', null, 'A', 'CH', 'N', 'N');" +
                "insert into TBL_PROMOCIONES_DESCUENTOS values (1, 15);");
            LD_Promociones ld = new LD_Promociones(App, Bdd);

            Assert.Equal(new object[] { "REGALO" }, Columna(ld.ObtenerSoloTipoPromocion("COD_TIPOPROMOCION = 2"), "NOMBRE_TIPOPROMOCION"));
            // With "S" a placeholder row comes first, so the real condition 10 sits at index 1,
            // which the next assertions read.
            DataTable opciones = ld.ObtenerTipoPromocion("cod_tipopromocion = 1", "S");
            Assert.Equal(new object[] { "[SELECCIONE UNA OPCIÓN]", "DOS POR UNO" }, Columna(opciones, "NOMBRECONDICION"));
            Assert.Equal(10L, Convert.ToInt64(opciones.Rows[1]["CODCONDICION"]));
            // With an empty filter and no flag both derived conditions come back and no
            // placeholder is added.
            Assert.Equal(2, ld.ObtenerTipoPromocion("").Rows.Count);
            // The structure query returns no rows but keeps the column layout.
            DataTable estructura = ld.ObtenerEstrTPromocion();
            Assert.Empty(estructura.Rows);
            Assert.True(estructura.Columns.Contains("NOMBRE_TIPOPROMOCION"));
            Assert.Equal("COMPRA 100", ld.ObtenerEstrDerivada("11").Rows[0]["NOMBRECONDICION"]);
            Assert.Equal(3, ld.ObtenerCodTipoProm());
            Assert.Equal("DESCUENTO", ld.ObtenerPromocionDerivada("10").Rows[0]["NOMBRE_TIPOPROMOCION"]);
            Assert.Equal(2, ld.ObtenerCondicionPromociones("10,11").Rows.Count);
            DataTable tipos = ld.ObtenerTiposdePromociones("");
            // The expected order is COMPRA 100 then DOS POR UNO, each row carrying its own type
            // name.
            Assert.Equal(new object[] { "COMPRA 100", "DOS POR UNO" }, Columna(tipos, "nombrecondicion"));
            Assert.Equal(new object[] { "REGALO", "DESCUENTO" }, Columna(tipos, "NOMBRE_TIPOPROMOCION"));
            // The filter text uses the pd alias; with type 1 only DOS POR UNO remains.
            Assert.Single(ld.ObtenerTiposdePromociones("pd.cod_tipopromocion = 1").Rows);
            Assert.Equal(11d, ld.ObtenerCodCondicion());
            Assert.Equal("REGALO", ld.ObtenerCondiciones("11").Rows[0]["NOMBRE_TIPOPROMOCION"]);
            Assert.Equal("DOS POR UNO", ld.ObtenerEstCondiciones("10").Rows[0]["NOMBRECONDICION"]);
            // Only EFECTIVO follows the placeholder; CHEQUE, which differs in code and in its last
            // column, is left out.
            Assert.Equal(new object[] { "[SELECCIONE UNA OPCIÓN]", "EFECTIVO" }, Columna(ld.ObtenerFormasPago(), "descripcion"));
            Assert.Equal(15m, ld.ObtenerDescuentos().Rows[0]["PORCENTAJE"]);
        }

        [Fact]
        public void CodigosSiguientesSobreTablasVacias()
        {
            LD_Promociones ld = new LD_Promociones(App, Bdd);
            Assert.Equal(1, ld.ObtenerCodTipoProm());
            Assert.Equal(1d, ld.ObtenerCodCondicion());
            Assert.Equal(1, ld.ObtenerCodigoPromocion());
            Assert.Equal(1, ld.ObtenerCodBoletos());
            Assert.Equal(0, ld.ObtenerCodPromGanadores());
        }

        /// <summary>Las once tablas de guardarPromocion: la promoción 1 (condición 10) y su hija 2 (condición 11).</summary>
        private static DataSet Definicion(LD_Promociones ld, long id, string[] oficinas, string[] sucursal, int[] boletos)
        {
            DataTable cabecera = ld.ObtenerEstrPromocion(id), hija = ld.ObtenerEstrPromocion(id + 1);
            cabecera.Rows.Add(id, Inicio, Fin, 10, 0, "NO", Inicio, Fin, "ACTIVA");
            hija.Rows.Add(id + 1, Inicio, Fin, 11, id, "NO", Inicio, Fin, "ACTIVA");
            DataTable clientes = ld.ObtenerEstrPrClientes(id), articulos = ld.ObtenerEstrPrArticulos(id), clases = ld.ObtenerEstrPrClases(id);
            DataTable lineas = ld.ObtenerEstrPrLineas(id), segmentos = ld.ObtenerEstrPrSegmentos(id), boleto = ld.ObtenerEstBoletos(id.ToString());
            // Office and branch rows share one structure, so both come from ObtenerEstrPrOficinas;
            // only their position in the DataSet sets them apart.
            DataTable soloOficina = ld.ObtenerEstrPrOficinas(id), soloSucursal = ld.ObtenerEstrPrOficinas(id);
            clientes.Rows.Add(id, "C", "0102030405");
            articulos.Rows.Add(id, "A1");
            clases.Rows.Add(id, "MED");
            lineas.Rows.Add(id, "MED", "GEN");
            segmentos.Rows.Add(id, "S1");
            // Each code becomes one row; an empty array leaves that table empty.
            foreach (string o in oficinas) { soloOficina.Rows.Add(id, Inicio, Fin, 10, o); }
            foreach (string o in sucursal) { soloSucursal.Rows.Add(id, Inicio, Fin, 10, o); }
            // Ticket numbers are added as given, so {7, 7} yields a duplicate pair, which the
            // rollback test relies on.
            foreach (int b in boletos) { boleto.Rows.Add(id, b); }
            DataSet ds = new DataSet();
            // The fifth table is a fresh empty office structure; guardarPromocion gets eleven
            // tables in this order, with office rows sixth and branch rows tenth.
            foreach (DataTable t in new[] { cabecera, hija, clientes, articulos, ld.ObtenerEstrPrOficinas(id), soloOficina, clases, lineas, segmentos, soloSucursal, boleto })
            {
                t.Namespace = "t" + ds.Tables.Count; // tablas del mismo nombre en el DataSet
                ds.Tables.Add(t);
            }
            return ds;
        }

        [Fact]
        public void DefinirGuardarYLeerUnaPromocion()
        {
            TiposYCondiciones();
            LD_Promociones ld = new LD_Promociones(App, Bdd);
            // On an empty table the first promotion code is 1, and the parent is saved with it.
            long id = ld.ObtenerCodigoPromocion();
            Assert.Equal(1, id);
            Assert.True(ld.guardarPromocion(Definicion(ld, id, new[] { "010" }, new string[0], new[] { 7 })));

            ld = new LD_Promociones(App, Bdd);
            // Parent 1 and child 2 were saved, so the next code is 3.
            Assert.Equal(3, ld.ObtenerCodigoPromocion());
            Assert.Equal("ACTIVA", ld.ObtenerPromocion("ID_PROMOCION = 1").Rows[0]["ESTADO"]);
            // Both rows span 2024-01-01 to 2024-12-31; the full-year window is expected to find
            // both and a window starting 2024/02/01 none.
            Assert.Equal(2, ld.ObtenerPromocionesFecha("2024/01/01", "2024/12/31").Rows.Count);
            Assert.Empty(ld.ObtenerPromocionesFecha("2024/02/01", "2024/12/31").Rows);
            Assert.Equal(new object[] { 2 }, Columna(ld.ObtenerPromocionesPor("PADRE = 1"), "ID_PROMOCION"));
            Assert.Equal(new object[] { 2 }, Columna(ld.ObtenerPromocionPorCodDerivada("11"), "ID_PROMOCION"));
            Assert.Equal(Fin, ld.ObtenerPromocionPorCodPromocion("1").Rows[0]["FECHA_FIN"]);
            // Promotion 1's conditions include the parent's 10 and the child's 11; the names are
            // sorted because the test does not fix their order.
            Assert.Equal(new object[] { "COMPRA 100", "DOS POR UNO" }, Columna(ld.ObtenerCondicionesACumplir("1"), "NOMBRECONDICION").OrderBy(n => n));
            Assert.Equal("0102030405", ld.ObtenerEstrPrClientes(1).Rows[0]["NUMERO_IDCLIENTE"]);
            Assert.Equal("A1", ld.ObtenerEstrPrArticulos(1).Rows[0]["CODIGO"]);
            Assert.Equal("MED", ld.ObtenerEstrPrClases(1).Rows[0]["CLASE"]);
            Assert.Equal("GEN", ld.ObtenerEstrPrLineas(1).Rows[0]["LINEA"]);
            Assert.Equal("S1", ld.ObtenerEstrPrSegmentos(1).Rows[0]["SEGMENTO"]);
            // Only office 010 is stored, since the branch array was empty.
            Assert.Equal(new object[] { "010" }, Columna(ld.ObtenerEstrPrOficinas(1), "OFICINA"));
            Assert.Equal(new object[] { 7 }, Columna(ld.ObtenerEstBoletos("1"), "NUMERO_BOLETO"));
            // Prizes and prize discounts are not part of the save, so they are inserted directly
            // before being read.
            Sql("insert into TBL_PROMOCIONES_PREMIOS values (1, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, 'A1', 2);" +
                "insert into TBL_PROMOCIONES_PRDESCUENTOS values (1, 5);");
            Assert.Equal(2m, ld.ObtenerEstrPrPremios(1).Rows[0]["CANTIDAD"]);
            Assert.Equal(5, ld.ObtenerEstrPrDescuentos(1).Rows[0]["IDDESCUENTO"]);
        }

        [Fact]
        public void ConFilasDeSucursalSeGuardanEsasYNoLaOficina()
        {
            TiposYCondiciones();
            LD_Promociones ld = new LD_Promociones(App, Bdd);
            // Branch rows 010 and 020 are expected to be stored as the offices, and the office row
            // 030 dropped.
            Assert.True(ld.guardarPromocion(Definicion(ld, 1, new[] { "030" }, new[] { "010", "020" }, new int[0])));
            Assert.Equal(new object[] { "010", "020" }, Columna(new LD_Promociones(App, Bdd).ObtenerEstrPrOficinas(1), "OFICINA"));
        }

        [Fact]
        public void UnaTablaQueFallaNoDejaNadaDeLaPromocion()
        {
            TiposYCondiciones();
            LD_Promociones ld = new LD_Promociones(App, Bdd);
            // Duplicate ticket 7 makes one insert fail; the save throws EasyExcepcion with a fixed
            // message instead of returning false.
            EasyExcepcion error = Assert.Throws<EasyExcepcion>(() => ld.guardarPromocion(Definicion(ld, 1, new[] { "010" }, new string[0], new[] { 7, 7 })));
            Assert.Equal("Error al Guardar la Promoción", error.Message);
            ld = new LD_Promociones(App, Bdd);
            // Header, clients and offices all stay empty, so rows written before the failing table
            // are not kept.
            Assert.Empty(ld.ObtenerPromocionesPor("").Rows);
            Assert.Empty(ld.ObtenerEstrPrClientes(1).Rows);
            Assert.Empty(ld.ObtenerEstrPrOficinas(1).Rows);
        }

        [Fact]
        public void PromocionesEnCaja()
        {
            // Promotion 1 runs June 1-30 08:00-20:00 at 010; 2 is marked SI for June 15
            // 09:00-11:00 with no office row; 3 ran in May at 010; 4 runs in June at 020.
            Sql("insert into TBL_PROMOCIONES values " +
                "(1, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, 0, 'NO', '2024-06-01 08:00:00', '2024-06-30 20:00:00', 'ACTIVA')," +
                "(2, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, 0, 'SI', '2024-06-15 09:00:00', '2024-06-15 11:00:00', 'ACTIVA')," +
                "(3, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, 0, 'NO', '2024-05-01 08:00:00', '2024-05-31 20:00:00', 'ACTIVA')," +
                "(4, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, 0, 'NO', '2024-06-01 08:00:00', '2024-06-30 20:00:00', 'ACTIVA');" +
                "insert into TBL_PROMOCIONES_OFICINA values (1, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, '010')," +
                "(3, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, '010'), (4, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, '020');" +
                "insert into TBL_PROMOCIONES_PREMIOS values (1, '2024-01-01 00:00:00', '2024-12-31 00:00:00', 10, 'A1', 2);" +
                "insert into tbl_articulos (codigo, descripcion, PVP, PPP) values ('A1', 'PARACETAMOL', 1.5, 0.9);" +
                "insert into TBL_PRECIOS_SUCURSALES (COD_ARTICULO, SUCURSAL, PRECIO_ACT) values ('A1', '01', 1.25), ('A1', '02', 1.4);" +
                "insert into TBL_PROMOCIONES_CLIENTES values (1, 'C', '0102'); insert into TBL_PROMOCIONES_CLASES values (1, 'MED');" +
                "insert into TBL_PROMOCIONES_LINEAS values (2, 'MED', 'GEN'); insert into TBL_PROMOCIONES_SEGMENTOS values (3, 'S1');" +
                "insert into TBL_PROMOCIONES_ARTICULOS values (1, 'A1'), (2, 'A2'), (3, 'A3');" +
                "insert into TBL_PROMOCIONES_GANADORES (IDPROMGANADOR, ID_PROMOCION, TIPO_IDCLIENTE, NUMERO_IDCLIENTE, ESTADOPROCESADO) values (1, 1, 'C', '0102', 'PENDIENTE'), (2, 1, 'C', '0102', 'PROCESADO'), (3, 2, 'C', '0102', 'INICIADO'), (4, 1, 'C', '0999', 'INICIADO');" +
                "insert into TBL_PROMOCIONES_BOLETOS values (1, 1), (1, 2), (2, 1); insert into TBL_PROMOCIONES_FACTURAS (ID_PROMOCION, SERIE_FACTURA) values (1, '001-001-1');");
            LD_Promociones ld = new LD_Promociones(App, Bdd);

            // At 010 on June 15 10:00 the test expects 1 and 2: 3 is outside its May window, 4
            // belongs to 020, and 2 comes back despite having no office row.
            Assert.Equal(new object[] { 1, 2 }, Columna(ld.ObtenerPromocionesVigentes("010", "2024/06/15 10:00:00", "0"), "ID_PROMOCION").OrderBy(i => i));
            // At 12:00 promotion 2's 09:00-11:00 window has closed, and at 020 only 4 remains.
            Assert.Equal(new object[] { 4 }, Columna(ld.ObtenerPromocionesVigentes("020", "2024/06/15 12:00:00", "0"), "ID_PROMOCION"));
            // The first argument picks the linked table and the second lists promotion ids;
            // segments exist only for promotion 3, hence the empty result for 1,2.
            Assert.Equal("0102", ld.PromocionesPara("CLIENTES", "1,2", "").Rows[0]["NUMERO_IDCLIENTE"]);
            Assert.Equal("MED", ld.PromocionesPara("CLASES", "1", "").Rows[0]["CLASE"]);
            Assert.Equal("GEN", ld.PromocionesPara("LINEAS", "1,2", "").Rows[0]["LINEA"]);
            Assert.Empty(ld.PromocionesPara("SEGMENTOS", "1,2", "").Rows);
            Assert.Equal(new object[] { "A1", "A2" }, Columna(ld.PromocionesPara("ARTICULOS", "1,2", ""), "CODIGO"));
            // For PREMIOS the list holds quoted article codes instead of promotion ids.
            Assert.Equal(2m, ld.PromocionesPara("PREMIOS", "'A1'", "").Rows[0]["CANTIDAD"]);
            // For client 0102 over promotions 1 and 2 the test expects winners 1 (PENDIENTE) and 3
            // (INICIADO); 2 is PROCESADO and 4 belongs to client 0999.
            Assert.Equal(new object[] { 1L, 3L }, Columna(ld.PromocionesPara("PROMOCIONES", "1,2", "0102"), "IDPROMGANADOR").OrderBy(i => i));

            // CANTAUX is the prize quantity 2, PVF the branch 01 price 1.25 and PVP the article's
            // 1.5.
            DataTable premios = ld.ObtenerPromocionPremios("P.ID_PROMOCION = 1", "01");
            Assert.Equal(2m, premios.Rows[0]["CANTAUX"]);
            Assert.Equal(1.25m, premios.Rows[0]["PVF"]);
            Assert.Equal(1.5m, premios.Rows[0]["PVP"]);

            Assert.Equal(new object[] { 1L }, Columna(ld.ObtenerClientesGanadores("1", "C", "0102"), "IDPROMGANADOR"));
            Assert.Equal(3, ld.ObtenerClientedePromociones("ESTADOPROCESADO <> 'PROCESADO'").Rows.Count);
            // Four winners exist, so this returns 4, not 5; on empty tables it returns 0.
            Assert.Equal(4, ld.ObtenerCodPromGanadores());
            // INICIADO winners per promotion: 3 for promotion 2, and 4 for promotion 1, whose
            // other winners are PENDIENTE or PROCESADO.
            Assert.Equal(new object[] { 3L }, Columna(ld.ObtenerPromGanadoresIniciado("2"), "IDPROMGANADOR"));
            Assert.Equal(new object[] { 4L }, Columna(ld.ObtenerPromGanadoresIniciado("1"), "IDPROMGANADOR"));

            // Tickets (1,1), (1,2) and (2,1) give 2 here, against 1 on empty tables.
            Assert.Equal(2, ld.ObtenerCodBoletos());
            Assert.Equal(2, ld.ObtenerEstBoletos("1").Rows.Count);
            // All three tickets of promotions 1 and 2 come back; an empty list returns no rows
            // rather than all.
            Assert.Equal(3, ld.ObtenerBoletosPromocion("1,2").Rows.Count);
            Assert.Empty(ld.ObtenerBoletosPromocion("").Rows);
            Assert.Equal("001-001-1", ld.ObtenerEstrPromFact("ID_PROMOCION = 1").Rows[0]["SERIE_FACTURA"]);
        }
    }
}
