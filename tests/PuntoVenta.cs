using System;
using System.Data;
using System.Globalization;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    public class PuntoVenta : BaseDatos
    {
        private static readonly DateTime Ahora = DateTime.Today.AddHours(10);
        private static readonly string Hoy = Ahora.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        private readonly LD_PuntoVenta pv = new LD_PuntoVenta(App, Bdd);

        /// <summary>Añade a la tabla una fila con los valores dados como nombre, valor, nombre, valor...</summary>
        private static DataTable Fila(DataTable tabla, params object[] nombreValor)
        {
            DataRow fila = tabla.NewRow();
            for (int i = 0; i < nombreValor.Length; i += 2) { fila[(string)nombreValor[i]] = nombreValor[i + 1]; }
            tabla.Rows.Add(fila);
            return tabla;
        }

        private DataSet Caja(DataTable apertura, DataTable detalles, DataTable cierre, DataTable detCierre)
        {
            DataTable cab = pv.ObtenerEstructura("C", "010", "01", Hoy, "nadie");
            DataSet ds = new DataSet();
            ds.Tables.Add(apertura ?? cab.Clone());
            ds.Tables.Add(detalles ?? pv.ObtenerEstructura("D", "010", "01", Hoy, "nadie"));
            foreach (DataTable t in new[] { cierre, detCierre, cab.Clone() })
            {
                DataTable copia = (t ?? cab).Copy();
                copia.Namespace = "t" + ds.Tables.Count;
                ds.Tables.Add(copia);
            }
            return ds;
        }

        private DataTable Cabecera(long id, string tipo, string estado, int caja, decimal valor)
        {
            return Fila(pv.ObtenerEstructura("C", "010", "01", Hoy, "nadie"), "IDAPERTURACAJA", id, "SUCURSAL", "01", "OFICINA", "010",
                "CODCAJAREG", caja, "TIPO", tipo, "ESTADO", estado, "USUARIOCREACION", "ana", "FECHA_APERTURA", Ahora,
                "FECHAHORAAPERTURA", Ahora, "FECHAHORACERRADA", Ahora.AddHours(8), "VALORAPERTURA", valor);
        }

        [Fact]
        public void J17_AbrirCajaAvanceYCierre()
        {
            Assert.Equal(1, pv.ObtenerCodigo());
            DataTable det = Fila(pv.ObtenerEstructura("D", "010", "01", Hoy, "nadie"), "IDAPERTURACAJA", 1L, "IDDENOMINACION", 5,
                "CANTIDAD", 4, "VALOR", 20m, "SUCURSAL", "01", "OFICINA", "010", "CODCAJAREG", 1, "TIPO", "APERTURA_CAJA", "ESTADO", "ACTIVO", "USUARIOCREACION", "ana");
            Assert.True(pv.guardarAperturaCaja(Caja(Cabecera(1, "APERTURA_CAJA", "ACTIVO", 1, 20m), det, null, null)));
            Assert.Equal("CAJA_ABIERTA", pv.esCajaAbierta("010", Hoy, 1, "ana"));
            Assert.Equal("CAJA_CERRADA", pv.esCajaAbierta("010", Hoy, 2, "ana"));
            Assert.Equal(2, pv.ObtenerCodigo());
            Assert.Equal(0m, pv.valEfectivo("010", Hoy, 1, "ana"));

            Assert.True(pv.guardarAperturaCaja(Caja(Cabecera(2, "AVANCE_EFECTIVO", "ACTIVO", 1, 50m), null, null, null)));
            Assert.True(pv.guardarAperturaCaja(Caja(Cabecera(3, "AVANCE_EFECTIVO", "ACTIVO", 1, 30m), null, null, null)));
            Assert.True(pv.guardarAperturaCaja(Caja(Cabecera(4, "AVANCE_EFECTIVO", "ACTIVO", 2, 99m), null, null, null)));
            Assert.Equal(80m, pv.valEfectivo("010", Hoy, 1, "ana"));
            Assert.Equal(3, pv.ObtenerAvances("010", "01", Hoy, "ana", 1).Rows.Count);
            DataTable estado = pv.EstadoCaja("010", "01", Hoy, "ana", 1);
            Assert.Equal(1L, estado.Rows[0]["IDAPERTURACAJA"]);
            Assert.Equal(20m, pv.ObtenerCabecera(1).Rows[0]["VALORAPERTURA"]);
            Assert.Equal(4, pv.ObtenerDetallesAvances(1).Rows[0]["CANTIDAD"]);
            Assert.Single(pv.obtenerTodosDetalles("010", Hoy, 1, "ana", "01").Rows);

            // Cierre: la apertura pasa a conciliada y se graba la cabecera del cierre (cuarta tabla, sus detalles).
            estado.Rows[0]["ESTADO"] = "CONCILIADO";
            DataTable detCierre = Fila(det.Clone(), "IDAPERTURACAJA", 5L, "IDDENOMINACION", 5, "CANTIDAD", 3, "ESTADO", "ACTIVO");
            Assert.True(pv.guardarAperturaCaja(Caja(estado, null, Cabecera(5, "CIERRE_CAJA", "CERRADA", 1, 15m), detCierre)));
            Assert.Equal("CAJA_CERRADA", pv.esCajaAbierta("010", Hoy, 1, "ana"));
            Assert.Single(pv.ObtenerEstructura("CCIERRE", "010", "01", Hoy, "ana").Rows);
            Assert.Equal(3, pv.ObtenerDetallesAvances(5).Rows[0]["CANTIDAD"]);
            DataTable cierres = pv.ObtenerEstructura("TCIERRES", "010", "01", Hoy, "ana");
            Assert.Equal(2, cierres.Rows.Count);
            Assert.Equal("[SELECCIONE UNA OPCIÓN]", cierres.Rows[0]["FECHACAJA"]);
            Assert.Equal("C-1-" + Hoy + " 18:00:00", cierres.Rows[1]["FECHACAJA"]);
        }

        [Fact]
        public void J17_EstructurasBorradoDenominacionesYFalloSinRastro()
        {
            Sql("insert into PV_DENOMINACIONES values (5, 'CINCO DOLARES', 5);" +
                "insert into PV_APERTURACAJA (IDAPERTURACAJA, SUCURSAL, OFICINA, CODCAJAREG, TIPO, ESTADO, USUARIOCREACION, FECHAHORAAPERTURA, FECHAHORACERRADA) values " +
                "(1, '01', '010', 1, 'APERTURA_CAJA', 'ACTIVO', 'ana', '" + Ahora.ToString("yyyy-MM-dd") + " 08:00:00', null)," +
                "(2, '01', '010', 2, 'APERTURA_CAJA', 'ACTIVO', 'ana', '" + Ahora.ToString("yyyy-MM-dd") + " 11:00:00', null)," +
                "(3, '01', '010', 1, 'CIERRE_CAJA', 'CONCILIADO', 'ana', null, '2024-03-01 18:30:00');" +
                "insert into PV_DETALLES_APERTURA_CAJA (IDAPERTURACAJA, IDDENOMINACION, CANTIDAD, SUCURSAL, OFICINA, USUARIOCREACION, TIPO, ESTADO) values " +
                "(1, 5, 2, '01', '010', 'ana', 'APERTURA_CAJA', 'ACTIVO'), (3, 5, 1, '01', '010', 'ana', 'CIERRE_CAJA', 'CONCILIADO');" +
                "insert into PV_DIFERENCIASCAJA values (1, '01', '010', 1, 'ana', '" + Ahora.ToString("yyyy-MM-dd") + " 08:00:00', -2.5), (2, '01', '010', 1, 'ana', '2024-03-01 08:00:00', 1);");
            Assert.Equal("CINCO DOLARES", pv.ObtenerDenominacion().Rows[0]["DESCRIPCION"]);
            Assert.Equal(-2.5m, pv.ObtenerEstrDifCajas("01", "010", Hoy, "ana", 1).Rows[0]["VALOR"]);
            Assert.Single(pv.SacaCajasActivasUsuario("ana", Ahora.ToString("yyyy/MM/dd HH:mm:ss")).Rows);
            Assert.Equal(2, pv.SacaCajasActivasUsuario("ana ", Ahora.AddHours(2).ToString("yyyy/MM/dd HH:mm:ss")).Rows.Count);
            Assert.Equal(3L, pv.ObtenerEstructura("TCABCIERRES", "", "", "2024/03/01 18:30:00", "").Rows[0]["IDAPERTURACAJA"]);
            Assert.Equal(2, pv.ObtenerEstructura("TDETCIERRES", "", "", "", "1, 3").Rows.Count);
            foreach (string tipo in new[] { "DCIERRE", "DAVANCES", "CCAB", "CDET" })
            {
                Assert.Single(pv.ObtenerEstructura(tipo, "010", "01", Hoy, "ana").Rows);
            }

            DataTable detalles = pv.ObtenerDetallesAvances(1);
            detalles.Rows[0].Delete();
            DataSet ds = new DataSet();
            ds.Tables.Add(detalles);
            Assert.True(pv.borrarDetallesAperturaCaja(ds));
            Assert.Empty(pv.ObtenerDetallesAvances(1).Rows);

            // La segunda tabla choca con la clave de un detalle existente: nada de la primera queda grabado.
            DataTable det = Fila(pv.ObtenerEstructura("D", "010", "01", Hoy, "nadie"), "IDAPERTURACAJA", 3L, "IDDENOMINACION", 5);
            Assert.False(pv.guardarAperturaCaja(Caja(Cabecera(7, "APERTURA_CAJA", "ACTIVO", 3, 20m), det, null, null)));
            Assert.Empty(pv.ObtenerCabecera(7).Rows);
            Assert.Equal("CAJA_CERRADA", pv.esCajaAbierta("010", Hoy, 3, "ana"));
        }

        [Fact]
        public void J18_ReportesDeVentas()
        {
            string h = "'" + Ahora.ToString("yyyy-MM-dd") + " 1", d = Hoy + " 00:00:00", a = Hoy + " 23:59:59";
            Sql("insert into tbl_maestrofact (Serie_Factura, numero_factura, sucursal, oficina, tipo_documento, fechaHora_Factura, UserId) values " +
                "('F1', 1, '01', '010', 'F', " + h + "0:00:00', 'ana'), ('F5', 5, '01', '010', 'F', " + h + "1:00:00', 'ana'), ('F2', 2, '01', '010', 'F', " + h + "2:00:00', 'luis')," +
                "('D1', 6, '01', '010', 'D', " + h + "3:00:00', 'luis'), ('F3', 3, '01', '010', 'F', '2024-01-01 10:00:00', 'ana'), ('F4', 4, '01', '020', 'F', " + h + "0:00:00', 'ana');" +
                "insert into tbl_desglosecanc values ('F1', '010', '01', 'F', 1, null, 10), ('F1', '010', '01', 'F', 2, 'VI', 25), ('F1', '010', '01', 'F', 3, null, 5)," +
                "('F5', '010', '01', 'F', 2, 'VI', 10), ('F2', '010', '01', 'F', 2, 'VI', 15), ('F2', '010', '01', 'F', 3, null, 7), ('F3', '010', '01', 'F', 2, 'VI', 99), ('F4', '020', '01', 'F', 2, 'VI', 77);" +
                "insert into tbl_formapago (forma_pago, descripcion) values (1, 'EFECTIVO'), (2, 'TARJETA'), (3, 'CONVENIO');" +
                "insert into tbl_tarjetas (forma_pago, tarjeta, nombre) values (2, 'VI', 'VISA');" +
                "insert into tbl_articulos (codigo, descripcion) values ('P1', 'PIN CLARO '), ('P2', 'ASPIRINA'); insert into pv_prods_pines values ('P1');" +
                "insert into tbl_detallefact (Serie_Factura, codigo_producto, tipo_documento, cantidad, precio, Total_Iva_Item) values " +
                "('F1', 'P1', 'F', 2, 1.5, 0.36), ('F1', 'P2', 'F', 1, 3, 0), ('D1', 'P1', 'D', 1, 1.5, 0.18), ('F3', 'P1', 'F', 1, 1.5, 0.18);" +
                "insert into PV_APERTURACAJA (IDAPERTURACAJA, SUCURSAL, OFICINA, USUARIOCREACION, FECHAHORACERRADA) values (1, '01', '010', 'ana', " + h + "8:00:00'), (2, '01', '010', 'luis', '2024-01-01 18:00:00');" +
                "insert into PV_FACTURACIONVENTAS values ('01', '010', 1, 'ana', 40), ('01', '010', 2, 'ana', 9);" +
                "insert into PV_FACTURAS_MEDICOS (ID_MEDICOS, FECHAFACTURA, TIPOMEDICO, TIPO_FACTURA, USUARIOCREACION) values (1, " + h + "0:00:00', 'PSICOTROPICO', 'VENTA', 'ana')," +
                "(2, " + h + "0:00:00', 'PSICOTROPICO', 'VENTA', 'luis'), (3, " + h + "0:00:00', 'MED. FRECUENTE', 'CANJE', 'ana'), (4, " + h + "0:00:00', 'MED. FRECUENTE', 'VENTA', 'ana')," +
                "(5, " + h + "0:00:00', 'MED. FRECUENTE', 'CANJE', 'luis'), (6, '2024-01-01 10:00:00', 'PSICOTROPICO', 'VENTA', 'ana');" +
                "insert into TBL_PROMOCIONES_FACTURAS values (1, 'F1', " + h + "0:00:00', 'ana'), (1, 'F2', " + h + "2:00:00', 'luis'), (1, 'F3', '2024-01-01 10:00:00', 'ana');");

            Assert.Equal(4, pv.ObtenerVentasDiarias(d, a, "01", "010", "ana").Rows.Count);
            DataTable fp = pv.ObtenerFacturasFPago(d, a, "01", "010", 1, "ana");
            Assert.Equal(new object[] { "EFECTIVO", "TARJETA", "CONVENIO", "TARJETA" }, Columna(fp, "descripcion"));
            DataTable tarjetas = pv.ObtenerVentasTarjetas(d, a, "01", "010", 1, "ana");
            Assert.Equal(35m, Convert.ToDecimal(Uno(tarjetas, "VALOR")));
            Assert.Equal(3, pv.ObtenerVentasTarjetas(d, a, "01", "010", -1, "").Rows.Count);
            Assert.Equal(5m, Uno(pv.ObtenerVentasConvSeg(d, a, "01", "010", 1, "ana", "3"), "valor"));
            Assert.Equal(2, pv.ObtenerVentasConvSeg(d, a, "01", "010", -1, "", "3").Rows.Count);
            Assert.Equal("ana", Uno(pv.ObtenerCabAvances(d, a, "01", "010"), "USUARIOCREACION"));
            Assert.Equal(6, pv.ObtenerResumenDiarioVentas(d, a, "01", "010").Rows.Count);
            Assert.Equal(new[] { 3.36m, -1.68m }, Array.ConvertAll(Columna(pv.ObtenerVentasPines(d, a, "01", "010", "'P1'", ""), "TOTALCARGA"), v => Math.Round(Convert.ToDecimal(v), 2)));
            Assert.Equal("PIN CLARO", Uno(pv.ObtenerVentasPines(d, a, "01", "010", "'P1'", "ana"), "DESCRIPCION"));
            Assert.Equal("P1", Uno(pv.ObtenerProdsPines(), 0));
            Assert.Equal(40m, Uno(pv.obtenerValorFactura("010", 1, "ana", "01"), "TOTAL"));
            Assert.Equal(new object[] { "[SELECCIONE UNA OPCION]", "ana" }, Columna(pv.obtenerUsuariosOficina(d, a), "usuario"));
            Assert.Single(pv.ObtenerFacturasPsicotropicos(d, a, "1", "PSICOTROPICO", "ana").Rows);
            Assert.Equal(2, pv.ObtenerFacturasPsicotropicos(d, a, "1", "PSICOTROPICO", "").Rows.Count);
            Assert.Equal(3L, Uno(pv.ObtenerFacturasPsicotropicos(d, a, "1", "MED. FRECUENTE", "ana"), "ID_MEDICOS"));
            Assert.Equal(2, pv.ObtenerFacturasPsicotropicos(d, a, "1", "MED. FRECUENTE", "").Rows.Count);
            Assert.Equal("F1", Uno(pv.ObtenerFacturasPromociones(d, a, "1", "ana"), "SERIE_FACTURA"));
            Assert.Equal(2, pv.ObtenerFacturasPromociones(d, a, "1", "").Rows.Count);
        }

        /// <summary>Las filas de la consulta, una por línea, sus columnas separadas por un espacio.</summary>
        private static string Leer(string sql)
        {
            EasySoft.LogicaDatos.ADGenerico ad = new EasySoft.LogicaDatos.ADGenerico(App, Bdd);
            ad.ComandoSelect = ad.CrearComando(sql);
            DataTable tabla = new DataTable();
            ad.Recuperar(tabla);
            return string.Join("\n", Array.ConvertAll(tabla.Select(), f => string.Join(" ", f.ItemArray)));
        }

        private static object Uno(DataTable tabla, object columna)
        {
            Assert.Single(tabla.Rows);
            return columna is string ? tabla.Rows[0][(string)columna] : tabla.Rows[0][(int)columna];
        }

        private static object[] Columna(DataTable tabla, string columna)
        {
            object[] valores = new object[tabla.Rows.Count];
            for (int i = 0; i < valores.Length; i++) { valores[i] = tabla.Rows[i][columna]; }
            return valores;
        }

        [Fact]
        public void J19_FormasDePagoYBarrasDeConvenios()
        {
            Sql("insert into tbl_formapago (forma_pago, descripcion, abreviatura) values (1, 'EFECTIVO', 'EF'), (2, 'TARJETA', 'TAR'), (3, 'CREDITO', 'CTA');" +
                "insert into tbl_tarjetas (forma_pago, tarjeta, nombre) values (2, 'VI', 'VISA');" +
                "insert into CONVENIO_FAC (ID_CONVENIO, FORMA_PAGO, ID_CONV_BARRA, ES_INDEFINIDO, FECHA_INICIO_CONVENIO, FECHA_FIN_CONVENIO) values " +
                "(1, '3', 10, 'S', null, null), (2, '3', 11, 'N', '2020-01-01', '2020-12-31'), (3, '3', 13, 'N', '2020-01-01', '" + Ahora.ToString("yyyy-MM-dd") + " 00:00:00');" +
                "insert into CONVENIO_FORMAPAGO values (1, '3'), (2, '3'); insert into CONVENIO_OFICINA values (1, '010'), (2, '020');" +
                "insert into CONVENIO_FAC_COD_BARRA (ID_CONV_BARRA, COD_BARRA, ESTADO) values (10, 'B10', 'ACTIVO'), (11, 'B11', 'ACTIVO'), (13, 'B13', 'ACTIVO'), (14, 'B14', 'ACTIVO'), (15, 'B15', 'INACTIVO');" +
                "insert into CONVENIOS_COD_BARRA_OFICINAS (ID_CONV_BARRA, SUCURSAL, OFICINA) values (10, '01', '010'), (11, '01', '010'), (13, '01', '010'), (14, '01', '010'), (15, '01', '010'), (13, '02', '020');");
            Assert.Equal(1, Uno(pv.ObtenerFormasPago("010"), "ID_CONVENIO"));
            Assert.Equal("010", Uno(pv.ObtenerFormasPago("c.ID_CONVENIO = 1", "010"), "oficina"));
            Assert.Equal(DBNull.Value, Uno(pv.ObtenerFormasPago("c.ID_CONVENIO = 1", "020"), "oficina"));
            Assert.Equal(5, pv.ObtenerFormasPago("", "").Rows.Count);
            Assert.Equal(new object[] { "B10", "B13" }, Columna(pv.ObtenerBarrasDesc("010", "01"), "cod_barra"));
            Assert.Equal(new object[] { "B10", "B13", "B14" }, Columna(pv.ObtenerBarrasDescSinCon("010", "01"), "cod_barra"));
            Assert.Equal("VISA", Uno(pv.ObtenerFPagoSinConvenios("fp.forma_pago = 2"), "nombre"));
        }

        [Fact]
        public void J20_DepositosEnUnaTransaccion()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(Fila(pv.ObtenerEstrDepositos(), "IDDEPOSITO", 1L, "OFICINA", "010", "VALOR", 120m));
            ds.Tables.Add("TBL_CAB"); ds.Tables.Add("TBL_DET");
            ds.Tables.Add(Fila(new DataTable("EasyPagos.dbo.C_MOVIMIENTOS") { Columns = { { "ID_MOVIMIENTO", typeof(long) } } }, "ID_MOVIMIENTO", 7L));
            Assert.True(pv.guardarDepositos(ds));
            Assert.Equal("1 120 7", Leer("select d.IDDEPOSITO, d.VALOR, m.ID_MOVIMIENTO from PV_DEPOSITOSCAJA d, EasyPagos.dbo.C_MOVIMIENTOS m"));
            ds.Tables[0].Rows[0]["IDDEPOSITO"] = 2L;
            Assert.False(pv.guardarDepositos(ds));
            Assert.Equal("1", Leer("select count(*) from PV_DEPOSITOSCAJA"));
        }

        [Fact]
        public void J21_MargenesReimpresionYLimitesDeAvances()
        {
            string dia = "'" + Ahora.ToString("yyyy-MM-dd") + " 00:00:00'";
            Sql("insert into PV_OFICINA_MARGENDIFERENCIAS values ('01', '010', 5), ('02', '020', 3), ('01', '011', 1);" +
                "insert into PV_IMPRIMIROFICINAS values ('01', '010'), ('02', '020'), ('01', '011');" +
                "insert into PV_MINAVANCESVALORES values (1, '2020-01-01', " + dia + ", 'ACTIVO', 100), (2, '2020-01-01', '2020-12-31', 'ACTIVO', 50), (3, '2020-01-01', '2020-12-31', 'CADUCADO', 9);" +
                "insert into PV_MINAVANCESDETALLES values (1, '01', '010'), (2, '01', '010'), (1, '02', '020');");
            Assert.Equal(5m, Uno(pv.ObtenerMargenPorFarmacia("01", "010"), "MARGEN"));
            Assert.Equal(2, pv.ObtenerMargenPorFarmacia("", "'010', '020'").Rows.Count);
            Assert.Equal("011", Uno(pv.ObtenerReimprFacts("01", "011"), "OFICINA"));
            Assert.Equal(2, pv.ObtenerReimprFacts("", "'010', '011'").Rows.Count);
            Assert.Equal(100m, Uno(pv.obtenerAvancesOficina("010", "01", Hoy), "VALOR"));
            Assert.Equal(2, Uno(pv.obtenerAvancesCaducados(Hoy), "IDMINAVANCES"));
        }

        [Fact]
        public void J22_FacturasSecuenciasMedicosYRecetas()
        {
            string dia = "'" + Ahora.ToString("yyyy-MM-dd") + " 09:00:00'";
            Sql("insert into numfacturas values (100); insert into tbl_clientes values ('C', '1700', 'JUAN', null);" +
                "insert into tbl_maestrofact (Serie_Factura, numero_factura, tipo_documento, oficina, sucursal, numero_idcliente, estatus, numero_devolucion) values " +
                "('F1', 1, 'F', '010', '01', '1700', 'A', null), ('F2', 2, 'F', '010', '01', '1700', 'A', null), ('D1', 3, 'D', '010', '01', '1700', 'A', 1), ('D2', 4, 'D', '010', '01', '1700', 'X', 2);" +
                "insert into tbl_articulos (codigo, descripcion, valor_POS) values ('P1', 'PIN', 10); insert into tbl_detallefact (Serie_Factura, codigo_producto, cantidad, precio) values ('F1', 'P1', 25, 1);" +
                "insert into Secuencia (Compania, Sucursal, Oficina, NumeroSerieOficina, tipo_doc, Numero_Autorizacion_Doc, Caducidad_Autorizacion_Doc, ESTADO_AUTORIZACION) values " +
                "('001', '01', '010', '002', 'F', 'A1', '2099-01-01', 'Activa'), ('001', '01', '010', '002', 'F', 'A0', '2020-01-01', 'Activa'), ('001', '01', '010', '002', 'F', 'A2', '2099-01-01', 'Inactiva');" +
                "insert into PV_FACTURAS_MEDICOS (ID_MEDICOS) values (4); insert into PV_CABECERA_SALDOS values ('R1', '1700', " + dia + "), ('R2', '1700', '2020-01-01');" +
                "insert into PV_SALDOS_RECETA values ('R1', '1700', 'P1', 'PIN', 1, 0), ('R1', '1700', 'P2', 'ASPIRINA', 0, 0), ('R2', '1700', 'P1', 'PIN', 1, 0);");
            Assert.Equal(100L, Uno(pv.obtenerNumeroFactura(), 0));
            DataTable facturas = pv.ObtenerFacturas("mf.tipo_documento = 'F'");
            Assert.Equal(new object[] { "D1", "SI" }, Columna(facturas, "ANULAR"));
            Assert.Equal("JUAN", facturas.Rows[1]["nombre_razon"]);
            DataTable detalle = pv.ObtenerDetalleFacturas("serie_factura = 'F1'");
            Assert.Equal("2 5", detalle.Rows[0]["entero"] + " " + detalle.Rows[0]["fraccion"]);
            Assert.Equal("PIN", Uno(pv.ObtenerArticulos("'P1', 'P9'"), "descripcion"));
            Assert.Equal("A1", Uno(pv.ObtenerSecuencialFarm("001", "01", "010", "002", Hoy + " 10:00:00", "F"), "Numero_Autorizacion_Doc"));
            Assert.Equal(5L, Convert.ToInt64(Uno(pv.ObtenerCODMedicos(), 0)));
            Assert.True(pv.ObtenerEstrMedicos().Columns.Contains("TIPOMEDICO"));
            Assert.Equal("1700", Uno(pv.ObtenerCabReceta("SERIE_RECETA = 'R1'"), "NUMERO_IDCLIENTE"));
            Assert.Equal(2, pv.ObtenerDetReceta("SERIE_RECETA = 'R1'").Rows.Count);
            Assert.Equal("R1 P1", string.Join(" ", Uno(pv.ObtenerArticulosReceta("700", Hoy, Hoy, "PI"), 0), Uno(pv.ObtenerArticulosReceta("700", Hoy, Hoy, "PI"), 1)));
        }

        [Fact]
        public void J23_DescuentosDeCajaConMovimientosBancarios()
        {
            Sql("insert into PLAN_DESCUENTOCAB values (5, '01', '010', 'DC', 1), (9, '01', '010', 'XX', 1), (20, '01', '020', 'DC', 1);");
            Assert.Equal(6L, Convert.ToInt64(Uno(pv.ObtenerMaxCabeceraDcto("01", "010"), "NUM_DSCTO")));
            DataTable oficinas = Fila(new DataTable("CONVENIOS_COD_BARRA_OFICINASAUX") { Columns = { { "ID_CONV_BARRA", typeof(int) }, "SUCURSAL", "OFICINA" } },
                "ID_CONV_BARRA", 13, "SUCURSAL", "01", "OFICINA", "010");
            Assert.Equal("OK", pv.guardarDescuentosCaja(Descuento(6, oficinas)));
            DataTable movimientos = Fila(new DataTable("C_MOVIMIENTOS") { Columns = { { "ID_MOVIMIENTO", typeof(long) }, { "VALOR", typeof(decimal) } } }, "ID_MOVIMIENTO", 1L, "VALOR", 50m);
            Assert.Equal("OK", pv.guardarDescuentosCaja(Descuento(7, movimientos)));
            Assert.Equal("5 6 7 9 20|13 010|1 50", Leer("select group_concat(ID_PLAN, ' ') from PLAN_DESCUENTOCAB") + "|" +
                Leer("select ID_CONV_BARRA, OFICINA from CONVENIOS_COD_BARRA_OFICINAS") + "|" + Leer("select ID_MOVIMIENTO, VALOR from EasyPagos.dbo.C_MOVIMIENTOS"));

            Assert.NotEqual("OK", pv.guardarDescuentosCaja(Descuento(8, movimientos)));
            Assert.NotEqual("OK", pv.guardarDescuentosCaja(Descuento(5, Fila(movimientos.Clone(), "ID_MOVIMIENTO", 2L))));
            Assert.Equal("5 6 7 9 20|1", Leer("select group_concat(ID_PLAN, ' ') from PLAN_DESCUENTOCAB") + "|" + Leer("select count(*) from EasyPagos.dbo.C_MOVIMIENTOS"));
        }

        private static DataSet Descuento(long id, DataTable tercera)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(Fila(new DataTable("PLAN_DESCUENTOCAB") { Columns = { { "ID_PLAN", typeof(long) }, "SUCURSAL", "OFICINA", "TIPO" } },
                "ID_PLAN", id, "SUCURSAL", "01", "OFICINA", "010", "TIPO", "DC"));
            ds.Tables.Add("REGALOS");
            ds.Tables.Add(tercera.Copy());
            return ds;
        }
    }
}
