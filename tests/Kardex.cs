/*
 * Integration tests for the inventory side of LD_Promociones: kardex rows, stock in tbl_articulos
 * and TBL_EXISTENCIAS_BODEGA, counting plans opened by negative stock, and pharmacy returns. The
 * constructor seeds movement types, three articles with their warehouse stock and one counting
 * cause. Documento builds the 22-table input for guardarAperturaCaja, while Farmacia and
 * Devolucion build the smaller sets read by GuardarDevolucionesFarmacias and GuardarDevoluciones.
 * Each test traces balances from the seeded stock, such as A1 at 5 in B10 and 40 in warehouse 001,
 * and reads results back with Leer and Valor.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    /// <summary>
    /// A new instance per test reseeds the tables before each test.
    /// </summary>
    public class Kardex : BaseDatos
    {
        public Kardex()
        {
            // Each movement type carries 1 or -1; the tests show F and DFS lowering stock and D
            // and DFI raising it. A1 starts at 5, A2 at 1, and virtual V1 at 0 with no warehouse
            // row; class and line are copied into counting plans.
            Sql("insert into TBL_TIPOMOVINVENT values ('F', 'FACTURA', -1), ('D', 'DEVOLUCION CLIENTE', 1), ('DFS', 'SALIDA DEVOLUCION', -1), ('DFI', 'INGRESO DEVOLUCION', 1);" +
                "insert into tbl_articulos (codigo, descripcion, clase, linea, existencias, valor_POS, ES_VIRTUAL) values" +
                " ('A1', 'PARACETAMOL', 'C1', 'L1', 5, 10, 'N'), ('A2', 'IBUPROFENO', 'C1', 'L2', 1, 1, 'N'), ('V1', 'RECARGA', 'C9', 'L9', 0, 1, 'S');" +
                "insert into TBL_EXISTENCIAS_BODEGA values ('B10', 'A1', 5), ('B10', 'A2', 1), ('001', 'A1', 40);" +
                "insert into TBL_CAUSAS values ('PI', 'PLAN DE FACTURACION', 'PLANINV', 'S');");
        }

        private static DataTable Tabla(string nombre, string columnas, params object[][] filas)
        {
            DataTable tabla = new DataTable(nombre);
            // Names are trimmed; columns are string-typed, so numbers are passed as text such as
            // "2".
            foreach (string columna in columnas.Split(',')) { tabla.Columns.Add(columna.Trim()); }
            // Each object array becomes one row; with none, the table has columns and no rows.
            foreach (object[] fila in filas) { tabla.Rows.Add(fila); }
            return tabla;
        }

        private static decimal Valor(string sql)
        {
            // Converts the first cell to decimal, used for counts and stock alike.
            return Convert.ToDecimal(Leer(sql).Rows[0][0]);
        }

        /// <summary>Las 22 tablas que guardarAperturaCaja recibe; la cabecera [7] y los detalles [8] del documento.</summary>
        private static DataSet Documento(string tipo, string numero, params object[][] detalles)
        {
            DataSet ds = new DataSet();
            // Every slot is filled so tables 6 to 9 land at the indexes the method reads; the rest
            // are empty tables named t plus the index.
            for (int i = 0; i < 22; i++)
            {
                // The sequence slot has columns but no rows and no numero_doc, and the saves below
                // still succeed.
                if (i == 6) { ds.Tables.Add(Tabla("TBL_SECUENCIAS", "Compania,Sucursal,Oficina,NumeroSerieSucursal,NumeroSerieOficina,tipo_doc,IdBodega,Numero_Autorizacion_Doc")); }
                else if (i == 7)
                {
                    // serie_factura is 001002 followed by the number, so document 100 has
                    // 001002100; userId ana becomes the counting plan's user.
                    ds.Tables.Add(Tabla("cabecera", "compania,sucursal,oficina,idbodega,numero_factura,estacionId,moneda,centrodecosto,userId,numero_idcliente,tipo_idcliente,nombrerazon,fecha_factura,tipo_documento,serie_factura,totalfactura",
                        new object[] { "001", "01", "010", "B10", numero, "3", "USD", "CC1", "ana", "1712345678", "C", "C|1712345678|JUAN PEREZ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tipo, "001002" + numero, "9.50" }));
                }
                else if (i == 8) { ds.Tables.Add(Tabla("detalles", "codigo_producto,cantidad,precio", detalles)); }
                else if (i == 9) { ds.Tables.Add(Tabla("formaspago", "forma_pago,valor", new object[] { "EF", "9.50" })); }
                else { ds.Tables.Add(new DataTable("t" + i)); }
            }
            return ds;
        }

        [Fact]
        public void FacturaGuardaKardexConSaldoYBajaExistencias()
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);

            // Invoice 100 with two A1 lines (2 and 1) and one line for virtual V1.
            Assert.True(promociones.guardarAperturaCaja(Documento("F", "100", new object[] { "A1", "2", "1.50" }, new object[] { "A1", "1", "1.50" },
                new object[] { "V1", "1", "5.00" }), new DataSet(), false, "servidor", "", "10.0.0.1"));

            DataTable cabecera = Leer("select * from TBL_MAESTROMOVINVENT");
            Assert.Single(cabecera.Rows);
            Assert.Equal("F", cabecera.Rows[0]["tipo_mov"]);
            Assert.Equal(100L, cabecera.Rows[0]["num_mov"]);
            // The kardex serie is 002, then the type F, then the document serie 001002100.
            Assert.Equal("002F001002100", cabecera.Rows[0]["serie_factura"]);
            DataTable detalles = Leer("select codigo_producto, cantidad, saldoexistencias, numerosecuencialmovimiento from TBL_MOVINVENT order by numerosecuencialmovimiento");
            // Balances chain line by line: A1 goes 5 - 2 = 3, then 3 - 1 = 2, and movement numbers
            // run 1, 2, 3.
            Assert.Equal(new object[] { "A1", 2m, 3m, 1L }, detalles.Rows[0].ItemArray);
            Assert.Equal(new object[] { "A1", 1m, 2m, 2L }, detalles.Rows[1].ItemArray);
            // V1 starts at 0, so its balance becomes -1.
            Assert.Equal(new object[] { "V1", 1m, -1m, 3L }, detalles.Rows[2].ItemArray);
            Assert.Equal(2m, Valor("select existencias from tbl_articulos where codigo = 'A1'"));
            Assert.Equal(2m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = 'B10' and codigo = 'A1'"));
            // V1 had no B10 row; one is expected afterwards at -1.
            Assert.Equal(-1m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = 'B10' and codigo = 'V1'"));
            // Un artículo virtual bajo cero no abre plan de conteo.
            Assert.Equal(0m, Valor("select count(*) from PLAN_INVENTARIO"));
        }

        [Fact]
        public void NegativoAbrePlanDelDiaYOtraFacturaLoAmplia()
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);

            // A2 at 1 sold 3 leaves -2, which opens the plan.
            Assert.True(promociones.guardarAperturaCaja(Documento("F", "101", new object[] { "A2", "3", "2.00" }), new DataSet(), false, "servidor", "", "10.0.0.1"));
            // A1 at 5 sold 6 leaves -1 and is added to the same plan instead of opening a second.
            Assert.True(promociones.guardarAperturaCaja(Documento("F", "102", new object[] { "A1", "6", "1.50" }), new DataSet(), false, "servidor", "", "10.0.0.1"));

            DataTable plan = Leer("select ID_PLAN, OFICINA, IDBODEGA, ORIGEN, DESCONTABLE, USUARIO, USUARIO_MODIFICA from PLAN_INVENTARIO");
            Assert.Single(plan.Rows);
            // Plan 1 for office 010 and warehouse B10, origin PIF, discountable S, with ana as
            // creator and modifier.
            Assert.Equal(new object[] { 1L, "010", "B10", "PIF", "S", "ana", "ana" }, plan.Rows[0].ItemArray);
            DataTable articulos = Leer("select ID_PLAN, COD_ARTICULO, CLASE, LINEA from PLAN_ARTICULOS order by COD_ARTICULO");
            Assert.Equal(2, articulos.Rows.Count);
            // Each plan article keeps the class and line seeded for it.
            Assert.Equal(new object[] { 1L, "A1", "C1", "L1" }, articulos.Rows[0].ItemArray);
            Assert.Equal(new object[] { 1L, "A2", "C1", "L2" }, articulos.Rows[1].ItemArray);
            Assert.Equal(new object[] { 1L, "01", "010", "B10", "010" }, Leer("select ID_PLAN, SUCURSAL, OFICINA, IDBODEGA, OFICINA_CREACION from PLAN_OFICINAS").Rows[0].ItemArray);
            DataTable facturacion = Leer("select ID_PLAN, OFICINA, ESTADO from PLAN_FACTURACION");
            Assert.Single(facturacion.Rows);
            // A single billing row in state CREADO for plan 1.
            Assert.Equal(new object[] { 1L, "010", "CREADO" }, facturacion.Rows[0].ItemArray);
            Assert.Equal(-2m, Valor("select existencias from tbl_articulos where codigo = 'A2'"));
        }

        [Fact]
        public void DocumentoRechazadoNoDejaNadaYDevolucionRepone()
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);

            // Sin detalles, el servicio rechaza el documento: nada de lo grabado queda.
            Assert.False(promociones.guardarAperturaCaja(Documento("F", "103"), new DataSet(), false, "servidor", "", "10.0.0.1"));
            Assert.Equal(0m, Valor("select count(*) from TBL_MAESTROMOVINVENT"));

            DataSet kardex = new DataSet();
            // This kardex set only supplies the type D and the cause DEV, and both end up on the
            // header.
            kardex.Tables.Add(Tabla("cabecera", "tipo_mov", new object[] { "D" }));
            kardex.Tables.Add(Tabla("detalle", "tipo_causa", new object[] { "DEV" }));
            // A customer return, number 104, of 2 A1 units.
            Assert.True(promociones.guardarAperturaCaja(Documento("D", "104", new object[] { "A1", "2", "1.50" }), kardex, false, "servidor", "", "10.0.0.1"));

            DataTable cabecera = Leer("select tipo_mov, tipo_causa, num_mov from TBL_MAESTROMOVINVENT");
            Assert.Equal(new object[] { "D", "DEV", 104L }, cabecera.Rows[0].ItemArray);
            // 5 + 2 = 7 in the kardex balance, the article and the warehouse.
            Assert.Equal(7m, Valor("select saldoexistencias from TBL_MOVINVENT where codigo_producto = 'A1'"));
            Assert.Equal(7m, Valor("select existencias from tbl_articulos where codigo = 'A1'"));
            Assert.Equal(7m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = 'B10' and codigo = 'A1'"));
        }

        [Fact]
        public void NumeroDeMovimientoUnicoEnTodoElKardex()
        {
            // ObtenerArticulo halla el último movimiento de la bodega solo por su número.
            Sql("insert into tbl_clases values ('C1', 'MEDICINAS'); insert into tbl_unidadmedida values (1, 'UNIDAD', 'UN'); update tbl_articulos set UNIDAD_POS = 1;" +
                "insert into TBL_MOVINVENT (compania, sucursal, oficina, idbodega, numerosecuencialmovimiento, codigo_producto, cantidad_total, estado) values ('001', '01', '020', 'B20', 1, 'A1', 40, 'ACTIVO');");
            // Before this sale, number 1 is already held by a B20 movement in office 020 with a
            // total of 40.
            Assert.True(new LD_Promociones(App, Bdd).guardarAperturaCaja(Documento("F", "100", new object[] { "A1", "2", "1.50" }), new DataSet(), false, "servidor", "", "10.0.0.1"));

            // The new B10 line must get a number other than that 1.
            Assert.NotEqual(1m, Valor("select numerosecuencialmovimiento from TBL_MOVINVENT where idbodega = 'B10'"));
            DataTable articulo = new LD_Articulos(App, Bdd).ObtenerArticulo("A1", "", "", "B10", "", "01");
            Assert.Single(articulo.Rows);
            // 3 is B10's 5 - 2, not the B20 row's 40.
            Assert.Equal(3m, Convert.ToDecimal(articulo.Rows[0]["existenciak"]));
        }

        private static DataTable Movimientos(params object[][] filas)
        {
            return Tabla("movimientos", "compania,sucursal,oficina,idbodega,codCajaRegistrador,moneda,centrodecosto,userId,numero_idcliente,tipo_idcliente,nombrerazon,fecha,Tipo_Mov,Tipo_Causa,Texto_Referencia,iddevolucion,numDocOficina,observaciones", filas);
        }

        /// <summary>
        /// Column lists shared by the return headers and detail lines of Farmacia and its two extra
        /// tables.
        /// </summary>
        private const string CabDev = "IDDEVOLUCIONES,SECUENCIA,TIPO_MOVIMIENTO,OFICINA,IDBODEGA,USUARIO", DetDev = "IDDEVOLUCIONES,SECUENCIA,CODIGO_PRODUCTO,CANTIDAD";

        /// <summary>
        /// Salida5 takes return 5 out of B10 in office 010 as DFS; Ingreso6 brings return 6 into
        /// warehouse 001 in office 001 as DFI.
        /// </summary>
        private static readonly object[] Salida5 = { "001", "01", "010", "B10", "3", "USD", "CC1", "ana", "", "", "FARMACIA CENTRO", "", "DFS", "DV", "DEV. A MATRIZ", "5", "D5", "" },
            Ingreso6 = { "001", "00", "001", "001", "3", "USD", "CC0", "ana", "", "", "FARMACIA CENTRO", "", "DFI", "DV", "DEV. DE FARMACIA", "6", "D6", "" };

        /// <summary>La devolución 5 (sale A1 x3 de B10), sus movimientos, y las devoluciones ids2 con sus líneas.</summary>
        private static DataSet Farmacia(object[][] movimientos, string[] ids2, params object[][] lineas2)
        {
            // Slots: 0 and 1 return 5 with its A1 x3 line, 2 the movements, 3 one DFI header into
            // office and warehouse 001 per id in ids2, 4 their lines.
            DataSet ds = new DataSet();
            ds.Tables.Add(Tabla("PV_CAB_DEVFARMACIAS", CabDev, new object[] { "5", "1", "DFS", "010", "001", "ana" }));
            ds.Tables.Add(Tabla("PV_DET_DEVFARMACIAS", DetDev, new object[] { "5", "1", "A1", "3" }));
            ds.Tables.Add(Movimientos(movimientos));
            ds.Tables.Add(Tabla("cab2", CabDev, Array.ConvertAll(ids2, id => new object[] { id, "1", "DFI", "001", "001", "ana" })));
            ds.Tables.Add(Tabla("det2", DetDev, lineas2));
            return ds;
        }

        [Fact]
        public void DevolucionDeFarmaciaAMatrizGuardaDosMovimientos()
        {
            DataSet ds = Farmacia(new[] { Salida5, Ingreso6 }, new[] { "6" }, new object[] { "6", "1", "A1", "3" });

            // An empty table named dtDatos is the success answer.
            DataTable respuesta = new LD_Promociones(App, Bdd).GuardarDevolucionesFarmacias(ds);

            Assert.Equal("dtDatos", respuesta.TableName);
            Assert.Empty(respuesta.Rows);
            DataTable cabeceras = Leer("select oficina, idbodega, tipo_mov, num_mov, idbodegadestino from TBL_MAESTROMOVINVENT order by oficina desc");
            // Each side gets its own movement number 1, and both record 001 as destination.
            Assert.Equal(new object[] { "010", "B10", "DFS", 1L, "001" }, cabeceras.Rows[0].ItemArray);
            Assert.Equal(new object[] { "001", "001", "DFI", 1L, "001" }, cabeceras.Rows[1].ItemArray);
            DataTable detalles = Leer("select idbodega, cantidad, saldoexistencias from TBL_MOVINVENT order by idbodega desc");
            // B10 goes 5 - 3 = 2 and warehouse 001 goes 40 + 3 = 43.
            Assert.Equal(new object[] { "B10", 3m, 2m }, detalles.Rows[0].ItemArray);
            Assert.Equal(new object[] { "001", 3m, 43m }, detalles.Rows[1].ItemArray);
            Assert.Equal(2m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = 'B10' and codigo = 'A1'"));
            Assert.Equal(43m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = '001' and codigo = 'A1'"));
            // The article total is 2, the B10 balance, not 5 - 3 + 3.
            Assert.Equal(2m, Valor("select existencias from tbl_articulos where codigo = 'A1'"));
            // Returns 5 and 6 are stored with one line each, and return 6 is added to
            // DEVCLI_IMPRESION.
            Assert.Equal(2m, Valor("select count(*) from PV_CAB_DEVFARMACIAS"));
            Assert.Equal(2m, Valor("select count(*) from PV_DET_DEVFARMACIAS"));
            Assert.Equal(new object[] { 6, "A1" }, Leer("select IDDEVOLUCIONES, CODIGO_PRODUCTO from DEVCLI_IMPRESION").Rows[0].ItemArray);

            // Los dos movimientos se arman antes de grabarse: sus números no se repiten y cada bodega lee su saldo.
            Assert.Equal(0m, Valor("select count(*) from (select 1 from TBL_MOVINVENT group by numerosecuencialmovimiento having count(*) > 1)"));
            // Seeds class, unit and UNIDAD_POS before stock is read through ObtenerArticulo.
            Sql("insert into tbl_clases values ('C1', 'MEDICINAS'); insert into tbl_unidadmedida values (1, 'UNIDAD', 'UN'); update tbl_articulos set UNIDAD_POS = 1;");
            LD_Articulos articulos = new LD_Articulos(App, Bdd);
            // Each warehouse reads its own last balance: 2 in B10 and 43 in 001.
            Assert.Equal(2m, Convert.ToDecimal(((DataRow)Assert.Single(articulos.ObtenerArticulo("A1", "", "", "B10", "", "01").Rows))["existenciak"]));
            Assert.Equal(43m, Convert.ToDecimal(((DataRow)Assert.Single(articulos.ObtenerArticulo("A1", "", "", "001", "", "01").Rows))["existenciak"]));
        }

        [Fact]
        public void DevolucionDeFarmaciaConUnoOTresMovimientosGuardaCadaUnoConSusLineas()
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);

            // Tres movimientos (el tercero, a la bodega B20): cada devolución de matriz mueve solo sus propias líneas.
            object[] ingreso7 = { "001", "00", "020", "B20", "3", "USD", "CC0", "ana", "", "", "FARMACIA NORTE", "", "DFI", "DV", "DEV. DE FARMACIA", "7", "D7", "" };
            // Returns 6 and 7 each carry one line, A1 x3 and A2 x1, so each DFI movement moves
            // only its own article.
            Assert.Empty(promociones.GuardarDevolucionesFarmacias(Farmacia(new[] { Salida5, Ingreso6, ingreso7 }, new[] { "6", "7" },
                new object[] { "6", "1", "A1", "3" }, new object[] { "7", "1", "A2", "1" })).Rows);
            DataTable detalles = Leer("select d.idbodega, d.tipo_mov, d.codigo_producto, d.cantidad from TBL_MOVINVENT d" +
                " join TBL_MAESTROMOVINVENT m on m.idbodega = d.idbodega and m.tipo_mov = d.tipo_mov and m.num_mov = d.num_mov order by d.numerosecuencialmovimiento");
            // Lines come out in movement-number order, each joined to its own header.
            Assert.Equal(new[] { "B10 DFS A1 3", "001 DFI A1 3", "B20 DFI A2 1" }, detalles.Select().Select(f => string.Join(" ", f.ItemArray)).ToArray());
            Assert.Equal(43m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = '001' and codigo = 'A1'"));
            // A2 had no B20 row, so 0 + 1 = 1.
            Assert.Equal(1m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = 'B20' and codigo = 'A2'"));

            // Un solo movimiento, el de salida de la farmacia.
            Sql("delete from PV_CAB_DEVFARMACIAS; delete from PV_DET_DEVFARMACIAS; delete from DEVCLI_IMPRESION;");
            // Only the return and print tables were cleared, so the first call's kardex and stock
            // remain: a second DFS header is added and B10 goes 2 - 3 = -1.
            Assert.Empty(promociones.GuardarDevolucionesFarmacias(Farmacia(new[] { Salida5 }, new[] { "6" }, new object[] { "6", "1", "A1", "3" })).Rows);
            Assert.Equal(2m, Valor("select count(*) from TBL_MAESTROMOVINVENT where tipo_mov = 'DFS'"));
            Assert.Equal(-1m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = 'B10' and codigo = 'A1'"));
        }

        private static DataSet Devolucion(string id, string cantidad)
        {
            DataSet ds = new DataSet();
            // The detail quantity sits in VALOR_CONVERTIDO, not the CANTIDAD used by Farmacia.
            ds.Tables.Add(Tabla("PV_CAB_DEVFARMACIAS", "IDDEVOLUCIONES,SECUENCIA,TIPO_MOVIMIENTO,OFICINA,IDBODEGA", new object[] { id, "1", "DFS", "010", "B10" }));
            ds.Tables.Add(Tabla("PV_DET_DEVFARMACIAS", "IDDEVOLUCIONES,SECUENCIA,CODIGO_PRODUCTO,VALOR_CONVERTIDO", new object[] { id, "1", "A1", cantidad }));
            // One DFS movement out of B10 for the same return id, with observaciones CADUCADOS.
            ds.Tables.Add(Movimientos(new object[] { "001", "01", "010", "B10", "3", "USD", "CC1", "ana", "", "", "FARMACIA CENTRO", "", "DFS", "DV", "DEV. A MATRIZ", id, "D" + id, "CADUCADOS" }));
            // The fourth slot is an empty table.
            ds.Tables.Add(new DataTable("maestro"));
            return ds;
        }

        [Fact]
        public void DevolucionGuardaSuMovimientoSiNoQuedaNegativo()
        {
            // Return 7 takes 4 A1 units from B10, which holds 5.
            DataTable respuesta = new LD_Promociones(App, Bdd).GuardarDevoluciones(Devolucion("7", "4"));

            Assert.Equal("dtDatos", respuesta.TableName);
            Assert.Empty(respuesta.Rows);
            Assert.Equal(new object[] { "DFS", 1L, "CADUCADOS" }, Leer("select tipo_mov, num_mov, observaciones from TBL_MAESTROMOVINVENT").Rows[0].ItemArray);
            // Balance 5 - 4 = 1; the header keeps CADUCADOS and movement number 1.
            Assert.Equal(new object[] { 4m, 1m }, Leer("select cantidad, saldoexistencias from TBL_MOVINVENT").Rows[0].ItemArray);
            Assert.Equal(1m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = 'B10' and codigo = 'A1'"));
            Assert.Equal(4m, Valor("select VALOR_CONVERTIDO from PV_DET_DEVFARMACIAS where IDDEVOLUCIONES = 7"));
            Assert.Equal(1m, Valor("select count(*) from PV_CAB_DEVFARMACIAS"));
        }

        [Fact]
        public void DevolucionQueDejaNegativoDevuelveLasFilasYNoGuarda()
        {
            // 6 units against a stock of 5 would leave -1.
            DataTable respuesta = new LD_Promociones(App, Bdd).GuardarDevoluciones(Devolucion("8", "6"));

            // The answer lists each article that would go negative with its resulting stock, and
            // nothing is written: no header, no return row, and B10 stays at 5.
            Assert.Single(respuesta.Rows);
            Assert.Equal("A1", respuesta.Rows[0]["codigo"]);
            Assert.Equal(-1m, respuesta.Rows[0]["existencias"]);
            Assert.Equal(0m, Valor("select count(*) from TBL_MAESTROMOVINVENT"));
            Assert.Equal(0m, Valor("select count(*) from PV_CAB_DEVFARMACIAS"));
            Assert.Equal(5m, Valor("select existencias from TBL_EXISTENCIAS_BODEGA where idbodega = 'B10' and codigo = 'A1'"));
        }
    }
}
