/*
 * Tests LD_PuntoVenta, which opens, funds and closes cash registers per office and user and builds
 * sales reports, over rows dated today so that its date filters match. Hoy, D and A give today's
 * date and day bounds in the yyyy/MM/dd form the methods take, and Datos swaps '@' in seed SQL for
 * today. Writes go through DataSets assembled by Caja, Descuento or by hand, and are checked
 * through the layer's own readers or through Leer. Ver flattens several results into one
 * space-separated string, so one assertion checks many values.
 */
using System;
using System.Data;
using System.Globalization;
using Xunit;
using static Xunit.Assert;

namespace LogicaDatos_PV.Pruebas
{
    public class PuntoVenta : BaseDatos
    {
        /// <summary>
        /// Fixed at 10:00 today: SacaCajasActivasUsuario finds rows at 10:00:00 but none at
        /// 09:59:59, and Cab ends shifts at 18:00.
        /// </summary>
        private static readonly DateTime Ahora = DateTime.Today.AddHours(10);
        /// <summary>
        /// Invariant culture keeps the slash separators on any machine; D and A cover the whole day
        /// for report queries.
        /// </summary>
        private static readonly string Hoy = Ahora.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), D = Hoy + " 00:00:00", A = Hoy + " 23:59:59";
        /// <summary>
        /// Passed throughout as the branch, office and user arguments.
        /// </summary>
        private const string S = "01", O = "010", U = "ana";
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own pv.
        /// </summary>
        private readonly LD_PuntoVenta pv = new LD_PuntoVenta(App, Bdd);

        // '@' en las filas es el día de hoy.
        private static void Datos(string sql) { Sql(sql.Replace("@", Ahora.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))); }

        /// <summary>
        /// Hides the base Leer: runs the query through LD_Seguridad.EjecutarSQL and joins every
        /// row's values into one string, e.g. "1 120 7".
        /// </summary>
        private new static string Leer(string sql) { return Ver(Array.ConvertAll(new LD_Seguridad(App, Bdd).EjecutarSQL(sql).Select(), f => Ver(f.ItemArray))); }

        private static DataTable Fila(DataTable t, params object[] valores) { t.Rows.Add(valores); return t; }

        /// <summary>
        /// Asserts exactly one row before reading, so an extra match fails the test instead of
        /// being ignored.
        /// </summary>
        private static object Uno(DataTable t, string c) { Single(t.Rows); return t.Rows[0][c]; }

        /// <summary>
        /// Nested object arrays are flattened recursively and invariant formatting prints -2.5 with
        /// a dot; DBNull prints as empty, leaving a double space as in "010  5".
        /// </summary>
        private static string Ver(params object[] v) { return string.Join(" ", Array.ConvertAll(v, x => x is object[] ? Ver((object[])x) : Convert.ToString(x, CultureInfo.InvariantCulture))); }

        /// <summary>
        /// Select() with no filter takes every current row, so rows marked deleted are skipped.
        /// </summary>
        private static object[] Columna(DataTable t, string c) { return Array.ConvertAll(t.Select(), f => f[c]); }

        private DataTable Estr(string tipo) { return pv.ObtenerEstructura(tipo, O, S, Hoy, "x"); }

        // Las cinco tablas de guardarAperturaCaja (vacías las no dadas).
        private DataSet Caja(params DataTable[] tablas)
        {
            DataSet ds = new DataSet();
            for (int i = 0; i < 5; i++)
            {
                // Copy is needed because a DataTable can belong to only one DataSet.
                var t = (i < tablas.Length && tablas[i] != null ? tablas[i] : Estr(i % 2 == 1 ? "D" : "C")).Copy();
                t.Namespace = "t" + i;
                ds.Tables.Add(t);
            }
            return ds;
        }

        private DataTable Cab(long id, string tipo, int caja, decimal valor, string estado = "ACTIVO")
        {
            // Row order: id, branch, office, register, type, state, user, two timestamps at now
            // and one eight hours later (18:00), then the value.
            return Fila(Estr("C"), id, S, O, caja, tipo, estado, U, Ahora, Ahora, Ahora.AddHours(8), valor);
        }

        private DataTable Det(long id, int denominacion, string tipo, string estado)
        {
            return Fila(Estr("D"), id, denominacion, 4, null, S, O, 1, tipo, estado, U);
        }

        [Fact]
        public void AbrirAvanzarCerrarYBorrarCaja()
        {
            Datos("insert into PV_DENOMINACIONES values (5,'CINCO',5); insert into PV_DIFERENCIASCAJA values (1,'01','010',1,'ana','@',-2.5),(2,'01','010',1,'ana','2024-03-01',1);");
            Equal(1, pv.ObtenerCodigo());
            True(pv.guardarAperturaCaja(Caja(Cab(1, "APERTURA_CAJA", 1, 20m), Det(1, 5, "APERTURA_CAJA", "ACTIVO"))));
            // After opening, register 1 is open, 2 is closed, the next code is 2 and valEfectivo
            // is 0 although the opening carried 20.
            Equal("CAJA_ABIERTA CAJA_CERRADA 2 0", Ver(pv.esCajaAbierta(O, Hoy, 1, U), pv.esCajaAbierta(O, Hoy, 2, U), pv.ObtenerCodigo(), pv.valEfectivo(O, Hoy, 1, U)));
            // Three advances, 50 and 30 on register 1 and 99 on register 2; Merge appends them
            // into one table.
            var avances = Cab(2, "AVANCE_EFECTIVO", 1, 50m);
            avances.Merge(Cab(3, "AVANCE_EFECTIVO", 1, 30m));
            avances.Merge(Cab(4, "AVANCE_EFECTIVO", 2, 99m));
            True(pv.guardarAperturaCaja(Caja(avances)));
            // valEfectivo gives 80 = 50 + 30, leaving out register 2's 99 and the opening's 20,
            // while ObtenerAvances returns all three.
            Equal("80 3 1 20 4 1", Ver(pv.valEfectivo(O, Hoy, 1, U), pv.ObtenerAvances(O, S, Hoy, U, 1).Rows.Count, Uno(pv.EstadoCaja(O, S, Hoy, U, 1), "IDAPERTURACAJA"),
                Uno(pv.ObtenerCabecera(1), "VALORAPERTURA"), Uno(pv.ObtenerDetallesAvances(1), "CANTIDAD"), Uno(pv.obtenerTodosDetalles(O, Hoy, 1, U, S), "IDAPERTURACAJA")));
            // The user with a trailing space still finds the opening plus three advances, one
            // second before 10:00 finds none, and a name with a quote returns zero rows without
            // error.
            Equal("4 0 0", Ver(pv.SacaCajasActivasUsuario("ana ", Hoy + " 10:00:00").Rows.Count, pv.SacaCajasActivasUsuario(U, Hoy + " 09:59:59").Rows.Count,
                pv.SacaCajasActivasUsuario("o'neil", Hoy + " 10:00:00").Rows.Count));

            // Cierre: concilia apertura y avances (ObtenerAvances no filtra por caja).
            var conciliar = pv.ObtenerEstructura("C", O, S, Hoy, U);
            // Every advance, register 2's included, is marked CONCILIADO; closing header 5 and its
            // detail go in positions 2 and 3.
            conciliar.Merge(pv.ObtenerAvances(O, S, Hoy, U, 1));
            foreach (DataRow f in conciliar.Rows) { f["ESTADO"] = "CONCILIADO"; }
            True(pv.guardarAperturaCaja(Caja(conciliar, null, Cab(5, "CIERRE_CAJA", 1, 15m, "CERRADA"), Det(5, 5, "CIERRE_CAJA", "CONCILIADO"))));
            // Once closed, TCIERRES lists a placeholder and a label C-register-closing time, the
            // 18:00 coming from Cab's eight-hour offset.
            Equal("CAJA_CERRADA [SELECCIONE UNA OPCIÓN] C-1-" + Hoy + " 18:00:00", Ver(pv.esCajaAbierta(O, Hoy, 1, U), Columna(pv.ObtenerEstructura("TCIERRES", O, S, Hoy, U), "FECHACAJA")));
            // TCABCIERRES is keyed by the closing time and finds all five headers; TDETCIERRES
            // takes an id list in the last argument.
            Equal("5 2", Ver(pv.ObtenerEstructura("TCABCIERRES", "", "", Hoy + " 18:00:00", "").Rows.Count, pv.ObtenerEstructura("TDETCIERRES", "", "", "", "1, 5").Rows.Count));
            // Each entry is type:expected ids, checked against the IDAPERTURACAJA column.
            foreach (string tipo in new[] { "CCIERRE:1", "CCAB:1 2 3 4", "DAVANCES:2 3 4", "DCIERRE:5", "CDET:5" })
            {
                Equal(tipo.Split(':')[1], Ver(Columna(pv.ObtenerEstructura(tipo.Split(':')[0], O, S, Hoy, U), "IDAPERTURACAJA")));
            }
            Equal("CINCO -2.5", Ver(Uno(pv.ObtenerDenominacion(), "DESCRIPCION"), Uno(pv.ObtenerEstrDifCajas(S, O, Hoy, U, 1), "VALOR")));

            DataSet ds = new DataSet();
            ds.Tables.Add(pv.ObtenerDetallesAvances(1));
            // Delete only marks the row; borrarDetallesAperturaCaja is then expected to remove it
            // from the database.
            ds.Tables[0].Rows[0].Delete();
            True(pv.borrarDetallesAperturaCaja(ds));
            Empty(pv.ObtenerDetallesAvances(1).Rows);
            // Detalle repetido: la apertura 7 no queda.
            False(pv.guardarAperturaCaja(Caja(Cab(7, "APERTURA_CAJA", 3, 20m), Det(5, 5, "", ""))));
            Empty(pv.ObtenerCabecera(7).Rows);

            // Una consulta que falla avisa: un TIPO desconocido, o las tablas que faltan.
            ThrowsAny<Exception>(() => Estr("X"));
            // With the tables dropped, readers are expected to throw instead of returning an empty
            // table.
            Sql("drop table PV_DENOMINACIONES; drop table PV_APERTURACAJA;");
            ThrowsAny<Exception>(() => pv.ObtenerDenominacion());
            ThrowsAny<Exception>(() => pv.EstadoCaja(O, S, Hoy, U, 1));
        }

        [Fact]
        public void ReportesDeVentas()
        {
            // F1 and F5 are ana's invoices today at 010, F2 is luis's, D1 is a type D document, F3
            // is dated 2024-01-01 and F4 is at 020; only F4's payments get office 020.
            Datos("insert into tbl_maestrofact (Serie_Factura,numero_factura,sucursal,oficina,tipo_documento,fechaHora_Factura,UserId) values " +
            "('F1',1,'01','010','F','@','ana'),('F5',5,'01','010','F','@','ana'),('F2',2,'01','010','F','@','luis')," +
            "('D1',6,'01','010','D','@','luis'),('F3',3,'01','010','F','2024-01-01','ana'),('F4',4,'01','020','F','@','ana');" +
            "insert into tbl_desglosecanc (Serie_Factura,forma_pago,tarjeta,valor) values ('F1',1,null,10),('F1',2,'VI',25),('F1',3,null,5)," +
            "('F5',2,'VI',10),('F2',2,'VI',15),('F2',3,null,7),('F3',2,'VI',99),('F4',2,'VI',77);" +
            "update tbl_desglosecanc set Sucursal='01',tipo_documento='F',Oficina=case Serie_Factura when 'F4' then '020' else '010' end;" +
            "insert into tbl_formapago (forma_pago,descripcion) values (1,'EF'),(2,'TJ'),(3,'CV');" +
            "insert into tbl_tarjetas (forma_pago,tarjeta,nombre) values (2,'VI','VISA'); insert into pv_prods_pines values ('P1');" +
            "insert into tbl_articulos (codigo,descripcion) values ('P1','PIN '),('P2','X');" +
            "insert into tbl_detallefact (Serie_Factura,codigo_producto,tipo_documento,cantidad,precio,Total_Iva_Item) values " +
            "('F1','P1','F',2,1.5,0.36),('F1','P2','F',1,3,0),('D1','P1','D',1,1.5,0.18),('F3','P1','F',1,1.5,0.18);" +
            "insert into PV_APERTURACAJA values (1,'01','010',0,'','','ana',null,null,'@',0),(2,'01','010',0,'','','luis',null,null,'2024-01-01',0);" +
            "insert into PV_FACTURACIONVENTAS values ('01','010',1,'ana',40),('01','010',2,'ana',9);" +
            "insert into PV_FACTURAS_MEDICOS values (1,null,'@','PSICO','VENTA','ana'),(2,null,'@','PSICO','VENTA','luis')," +
            "(3,null,'@','MED. FRECUENTE','CANJE','ana'),(4,null,'@','MED. FRECUENTE','VENTA','ana');" +
            "insert into TBL_PROMOCIONES_FACTURAS values (1,'F1','@','ana'),(1,'F3','2024-01-01','ana');");
            // ana's payments: F1's EF, TJ and CV, then F5's TJ.
            Equal("EF TJ CV TJ", Ver(Columna(pv.ObtenerFacturasFPago(D, A, S, O, 1, U), "descripcion")));
            // Card sales 35 = F1's 25 + F5's 10.
            Equal(35m, Convert.ToDecimal(Uno(pv.ObtenerVentasTarjetas(D, A, S, O, 1, U), "VALOR")));
            // Register -1 with an empty user lists every user's card invoices; F3 is not today and
            // F4 is at 020.
            Equal("F1 F5 F2", Ver(Columna(pv.ObtenerVentasTarjetas(D, A, S, O, -1, ""), "SERIE_FACTURA")));
            // Form 3 for ana gives F1's 5; the advance header comes from ana's opening, the only
            // one dated today.
            Equal("4 5 ana 6", Ver(pv.ObtenerVentasDiarias(D, A, S, O, U).Rows.Count, Uno(pv.ObtenerVentasConvSeg(D, A, S, O, 1, U, "3"), "valor"),
                Uno(pv.ObtenerCabAvances(D, A, S, O), "USUARIOCREACION"), pv.ObtenerResumenDiarioVentas(D, A, S, O).Rows.Count));
            // For all users F1 gives 2 x 1.5 + 0.36 = 3.36 and D1 gives -(1.5 + 0.18) = -1.68; F3
            // is not today.
            Equal("3.36 -1.68", Ver(Columna(pv.ObtenerVentasPines(D, A, S, O, "'P1'", ""), "TOTALCARGA")));
            // The description comes back trimmed: 'PIN ' reads as PIN.
            Equal("PIN", Uno(pv.ObtenerVentasPines(D, A, S, O, "'P1'", U), "DESCRIPCION"));
            // Register 1 for ana totals 40; register 2's 9 is left out.
            Equal("P1 40", Ver(Uno(pv.ObtenerProdsPines(), "CODIGO_PRODUCTO"), Uno(pv.obtenerValorFactura(O, 1, U, S), "TOTAL")));
            Equal("[SELECCIONE UNA OPCION] ana", Ver(Columna(pv.obtenerUsuariosOficina(D, A), "usuario")));
            // Each entry is type:user:expected ids; an empty user covers every user, and for MED.
            // FRECUENTE only the CANJE row 3 is expected, not VENTA row 4.
            foreach (string c in new[] { "PSICO:ana:1", "PSICO::1 2", "MED. FRECUENTE:ana:3", "MED. FRECUENTE::3" })
            {
                Equal(c.Split(':')[2], Ver(Columna(pv.ObtenerFacturasPsicotropicos(D, A, "1", c.Split(':')[0], c.Split(':')[1]), "ID_MEDICOS")));
            }
            Equal("F1", Uno(pv.ObtenerFacturasPromociones(D, A, "1", U), "SERIE_FACTURA"));
        }

        [Fact]
        public void FormasDePagoYBarrasDeConvenios()
        {
            // Convenio 1 is open-ended, 2 ended in 2020, 3 ends at 00:00 today, and barcode 14 has
            // no convenio.
            Datos("insert into tbl_formapago (forma_pago,descripcion,abreviatura) values (1,'EF','EF'),(2,'TJ','TAR'),(3,'CR','CTA');" +
            "insert into tbl_tarjetas (forma_pago,tarjeta,nombre) values (2,'VI','VISA');" +
            "insert into CONVENIO_FAC (ID_CONVENIO,FORMA_PAGO,ID_CONV_BARRA,ES_INDEFINIDO,FECHA_INICIO_CONVENIO,FECHA_FIN_CONVENIO) values " +
            "(1,'3',10,'S',null,null),(2,'3',11,'N','2020-01-01','2020-12-31'),(3,'3',13,'N','2020-01-01','@ 00:00:00');" +
            "insert into CONVENIO_FORMAPAGO values (1,'3'),(2,'3'); insert into CONVENIO_OFICINA values (1,'010'),(2,'020');" +
            "insert into CONVENIO_FAC_COD_BARRA (ID_CONV_BARRA,COD_BARRA,ESTADO) values (10,'B10','ACTIVO'),(11,'B11','ACTIVO'),(13,'B13','ACTIVO'),(14,'B14','ACTIVO');" +
            "insert into CONVENIOS_COD_BARRA_OFICINAS (ID_CONV_BARRA,SUCURSAL,OFICINA) values (10,'01','010'),(11,'01','010'),(13,'01','010'),(14,'01','010');");
            Equal(1, Uno(pv.ObtenerFormasPago(O), "ID_CONVENIO"));
            // For office 020 a row still comes back but with no oficina value, which Ver prints as
            // the double space.
            Equal("010  5", Ver(Uno(pv.ObtenerFormasPago("c.ID_CONVENIO = 1", O), "oficina"), Uno(pv.ObtenerFormasPago("c.ID_CONVENIO = 1", "020"), "oficina"), pv.ObtenerFormasPago("", "").Rows.Count));
            // With convenios B10 and B13 qualify, 3 counting because it ends today, and B11's 2020
            // convenio drops out; without the convenio check B14 joins.
            Equal("B10 B13 B10 B13 B14 VISA", Ver(Columna(pv.ObtenerBarrasDesc(O, S), "cod_barra"), Columna(pv.ObtenerBarrasDescSinCon(O, S), "cod_barra"),
                Uno(pv.ObtenerFPagoSinConvenios("fp.forma_pago = 2"), "nombre")));
        }

        [Fact]
        public void DepositosEnUnaTransaccion()
        {
            DataSet ds = new DataSet();
            // Deposit 1 of 120; CAB and DET stay empty and the fourth table, named after the other
            // database's movement table, carries movement 7.
            ds.Tables.Add(Fila(pv.ObtenerEstrDepositos(), 1L, S, O, U, Ahora, 120m));
            ds.Tables.Add("CAB");
            ds.Tables.Add("DET");
            ds.Tables.Add(Fila(new DataTable("EasyPagos.dbo.C_MOVIMIENTOS") { Columns = { "ID_MOVIMIENTO" } }, "7"));
            True(pv.guardarDepositos(ds));
            Equal("1 120 7", Leer("select d.IDDEPOSITO, d.VALOR, m.ID_MOVIMIENTO from PV_DEPOSITOSCAJA d, EasyPagos.dbo.C_MOVIMIENTOS m"));
            // A second save with a new deposit id but the same movement 7 is expected to fail as a
            // whole, leaving one deposit.
            ds.Tables[0].Rows[0]["IDDEPOSITO"] = 2L;
            False(pv.guardarDepositos(ds));
            Equal("1", Leer("select count(*) from PV_DEPOSITOSCAJA"));
        }

        [Fact]
        public void MargenesReimpresionYLimitesDeAvances()
        {
            // Limit 1 ends today, 2 ended in 2020 and 3 is CADUCADO.
            Datos("insert into PV_OFICINA_MARGENDIFERENCIAS values ('01','010',5),('02','020',3),('01','011',1); insert into PV_IMPRIMIROFICINAS values ('01','010'),('02','020'),('01','011');" +
            "insert into PV_MINAVANCESVALORES values (1,'2020-01-01','@','ACTIVO',100),(2,'2020-01-01','2020-12-31','ACTIVO',50),(3,'2020-01-01','2020-12-31','CADUCADO',9);" +
            "insert into PV_MINAVANCESDETALLES values (1,'01','010'),(2,'01','010'),(1,'02','020');");
            // An empty branch with a quoted office list matches by office alone.
            Equal("5 010 020 011 010 011", Ver(Uno(pv.ObtenerMargenPorFarmacia(S, O), "MARGEN"), Columna(pv.ObtenerMargenPorFarmacia("", "'010','020'"), "OFICINA"),
                Uno(pv.ObtenerReimprFacts(S, "011"), "OFICINA"), Columna(pv.ObtenerReimprFacts("", "'010','011'"), "OFICINA")));
            // Office 010's limit today is 100 from limit 1; the expired query returns only 2, not
            // CADUCADO 3 nor 1 ending today.
            Equal("100 2", Ver(Uno(pv.obtenerAvancesOficina(O, S, Hoy), "VALOR"), Uno(pv.obtenerAvancesCaducados(Hoy), "IDMINAVANCES")));
        }

        [Fact]
        public void FacturasSecuenciasMedicosYRecetas()
        {
            // D1 returns invoice 1 with estatus A; D2 returns invoice 2 with estatus X.
            Datos("insert into numfacturas values (100); insert into tbl_clientes values ('C','1700','JUAN',null);" +
            "insert into tbl_maestrofact (Serie_Factura,numero_factura,tipo_documento,oficina,sucursal,numero_idcliente,estatus,numero_devolucion) values " +
            "('F1',1,'F','010','01','1700','A',null),('F2',2,'F','010','01','1700','A',null),('D1',3,'D','010','01','1700','A',1),('D2',4,'D','010','01','1700','X',2);" +
            "insert into tbl_articulos (codigo,descripcion,valor_POS) values ('P1','PIN',10); insert into tbl_detallefact (Serie_Factura,codigo_producto,cantidad,precio) values ('F1','P1',25,1);" +
            "insert into Secuencia (Compania,Sucursal,Oficina,NumeroSerieSucursal,NumeroSerieOficina,tipo_doc,IdBodega,Numero_Autorizacion_Doc,Caducidad_Autorizacion_Doc,ESTADO_AUTORIZACION) values ('001','01','010',null,'002','F',null,'A1','2099-01-01','Activa'),('001','01','010',null,'002','F',null,'A0','2020-01-01','Activa')," +
            "('001','01','010',null,'002','F',null,'A2','2099-01-01','Inactiva'); insert into PV_FACTURAS_MEDICOS (ID_MEDICOS) values (4);" +
            "insert into PV_CABECERA_SALDOS values ('R1','1700','@'),('R2','1700','2020-01-01');" +
            "insert into PV_SALDOS_RECETA values ('R1','1700','P1','PIN''S',1,0),('R1','1700','P2','X',0,0),('R2','1700','P1','PIN',1,0);");
            var facturas = pv.ObtenerFacturas("mf.tipo_documento = 'F'");
            // F1 shows its return D1 under ANULAR, while F2 shows SI since its return D2 has
            // estatus X.
            Equal("D1 SI JUAN JUAN", Ver(Columna(facturas, "ANULAR"), Columna(facturas, "nombre_razon")));
            var detalle = pv.ObtenerDetalleFacturas("serie_factura = 'F1'");
            // 25 units of P1 with valor_POS 10 split into entero 2 and fraccion 5.
            Equal("100 2 5 PIN", Ver(Uno(pv.obtenerNumeroFactura(), "numero_factura"), Uno(detalle, "entero"), detalle.Rows[0]["fraccion"], Uno(pv.ObtenerArticulos("'P1','P9'"), "descripcion")));
            // A1 is picked because A0 expired in 2020 and A2 is Inactiva; the medical code is the
            // stored 4 plus 1.
            Equal("A1 5 True", Ver(Uno(pv.ObtenerSecuencialFarm("001", S, O, "002", Hoy + " 10:00:00", "F"), "Numero_Autorizacion_Doc"),
                Uno(pv.ObtenerCODMedicos(), "CODMEDICOS"), pv.ObtenerEstrMedicos().Columns.Contains("TIPOMEDICO")));
            // Client 700 is part of 1700 and PI matches P1's description; R2 dates from 2020 and
            // P2's X does not match.
            var receta = pv.ObtenerArticulosReceta("700", Hoy, Hoy, "PI");
            // N'S with its quote matches P1's PIN'S description in R1.
            Equal("1700 2 R1 P1 P1", Ver(Uno(pv.ObtenerCabReceta("SERIE_RECETA = 'R1'"), "NUMERO_IDCLIENTE"), pv.ObtenerDetReceta("SERIE_RECETA = 'R1'").Rows.Count,
                Uno(receta, "SERIE_RECETA"), receta.Rows[0]["CODIGO"], Uno(pv.ObtenerArticulosReceta("1700", Hoy, Hoy, "N'S"), "CODIGO")));
        }

        [Fact]
        public void DescuentosDeCajaConMovimientosBancarios()
        {
            // Plan 9 has type XX and plan 20 is at office 020, so the next number for 01/010 is 5
            // + 1 = 6.
            Sql("insert into PLAN_DESCUENTOCAB values (5,'01','010','DC',1),(9,'01','010','XX',1),(20,'01','020','DC',1);");
            Equal("6", Ver(Uno(pv.ObtenerMaxCabeceraDcto(S, O), "NUM_DSCTO")));
            // Success is reported as the text OK.
            Equal("OK", pv.guardarDescuentosCaja(Descuento("6", Fila(new DataTable("CONVENIOS_COD_BARRA_OFICINASAUX") { Columns = { "ID_CONV_BARRA", "SUCURSAL", "OFICINA" } }, "13", S, O))));
            var movimientos = Fila(new DataTable("C_MOVIMIENTOS") { Columns = { "ID_MOVIMIENTO", "VALOR" } }, "1", "50");
            Equal("OK", pv.guardarDescuentosCaja(Descuento("7", movimientos)));
            string planes = "select ID_PLAN from PLAN_DESCUENTOCAB", movs = "select ID_MOVIMIENTO, VALOR from EasyPagos.dbo.C_MOVIMIENTOS";
            // Plans 6 and 7 joined the seeds, barcode 13 was stored for office 010, and movement 1
            // holds 50.
            Equal("5 6 7 9 20 13 010 1 50", Ver(Leer(planes), Leer("select ID_CONV_BARRA, OFICINA from CONVENIOS_COD_BARRA_OFICINAS"), Leer(movs)));
            // Falla la base de pagos, o la principal: ninguna guarda nada.
            Contains("UNIQUE", pv.guardarDescuentosCaja(Descuento("8", movimientos)));
            // Plan 5 already exists while movement 2 is new; the error text is returned, not
            // thrown.
            Contains("UNIQUE", pv.guardarDescuentosCaja(Descuento("5", Fila(movimientos.Clone(), "2", "1"))));
            // Neither plan 8 nor movement 2 was stored.
            Equal("5 6 7 9 20 1 50", Ver(Leer(planes), Leer(movs)));
        }

        /// <summary>
        /// Builds the plan header, an empty REGALOS table and a copy of the third table, copied so
        /// one table can feed several calls.
        /// </summary>
        private static DataSet Descuento(string id, DataTable tercera)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(Fila(new DataTable("PLAN_DESCUENTOCAB") { Columns = { "ID_PLAN", "SUCURSAL", "OFICINA", "TIPO" } }, id, S, O, "DC"));
            ds.Tables.Add("REGALOS");
            ds.Tables.Add(tercera.Copy());
            return ds;
        }
    }
}
