/*
 * Integration tests for the sale-saving methods of LD_Promociones, run against a database whose FA
 * and NC sequence rows the constructor seeds at 5 and 3. T and Conjunto build positional DataSets,
 * with empty tables holding unused slots so every index stays fixed. Secuencia, Venta, Documento,
 * PuntoVenta, Kardex and Ajuste shape the sale, credit note, inventory and adjustment inputs from
 * them. After each call the tests read back row counts with Cuenta and Grabadas and sequence
 * numbers with NumeroDoc. They expect a true result to leave every table written and the sequence
 * advanced by one, and a false result or an exception to add nothing.
 */
using System;
using System.Data;
using System.Linq;
using EasySoft.Excepciones;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    /// <summary>
    /// xUnit creates a new instance for every test, so the constructor's seeding runs before each
    /// one.
    /// </summary>
    public class GuardarFacturas : BaseDatos
    {
        /// <summary>
        /// Three-part name used both as the DataTable name of slot 10 in Venta and directly in
        /// count and insert SQL, so both refer to one table.
        /// </summary>
        private const string Aux = "EasyGestionEmpresarial.dbo.tbl_maestrofact_auxiliar";
        private const string ColsSecuencia = "Compania,Sucursal,Oficina,NumeroSerieSucursal,NumeroSerieOficina,tipo_doc,IdBodega,Numero_Autorizacion_Doc,numero_doc";

        public GuardarFacturas()
        {
            // FA starts at 5 and NC at 3, so invoice 6 and credit note 4 are the next numbers, and
            // the tests expect any other number to be rejected.
            Sql("insert into secuencia (Compania, Sucursal, Oficina, NumeroSerieSucursal, NumeroSerieOficina, tipo_doc, IdBodega, Numero_Autorizacion_Doc, numero_doc) values ('001', '01', '010', '001', '010', 'FA', 'B10', 'AUT1', 5), ('001', '01', '010', '001', '010', 'NC', 'B10', 'AUT1', 3);");
        }

        private static DataTable T(string nombre, string columnas, params object[] valores)
        {
            DataTable t = new DataTable(nombre);
            // Columns.Add with only a name creates string columns, so numbers such as the quantity
            // 2 are stored as text.
            foreach (string c in columnas.Split(',')) { t.Columns.Add(c); }
            // Each step takes the next Columns.Count values as one row: the Kardex detail has 10
            // columns and 10 values, giving one row.
            for (int i = 0; i < valores.Length; i += t.Columns.Count) { t.Rows.Add(valores.Skip(i).Take(t.Columns.Count).ToArray()); }
            return t;
        }

        private static DataSet Conjunto(params DataTable[] tablas)
        {
            DataSet ds = new DataSet();
            // DataSet.Tables.Add refuses null and duplicate names, so each null slot becomes an
            // empty table named by its index, such as vacia2, keeping later tables in place.
            for (int i = 0; i < tablas.Length; i++) { ds.Tables.Add(tablas[i] ?? new DataTable("vacia" + i)); }
            return ds;
        }

        /// <summary>La fila de secuencia como la lee el llamador, con el número del nuevo documento.</summary>
        private static DataTable Secuencia(string tipoDoc, int numero)
        {
            // The row starts with the previous number: Secuencia("FA", 6) stores 5, matching the
            // seeded FA row.
            DataTable t = T("secuencia", ColsSecuencia, "001", "01", "010", "001", "010", tipoDoc, "B10", "AUT1", numero - 1);
            // AcceptChanges records that previous number as the row's original version.
            t.AcceptChanges();
            // The row is now Modified, original numero - 1 and current numero; a number of 8
            // (original 7 against a stored 5) is expected to be rejected.
            t.Rows[0]["numero_doc"] = numero;
            return t;
        }

        private static DataTable CabeceraXml(string serie, string tipoDocumento)
        {
            // numero_factura is fixed at "6", and totalfactura 11.20 equals the detail's 2 units
            // at 5.60.
            return T("CabeceraXML", "compania,sucursal,oficina,idbodega,numero_factura,estacionId,moneda,centrodecosto,userId,numero_idcliente,tipo_idcliente,nombrerazon,fecha_factura,tipo_documento,serie_factura,totalfactura",
                "001", "01", "010", "B10", "6", "10", "USD", "CC1", "ana", "1710000001", "C", "C|1710000001|JUAN PEREZ", "2024-05-02 10:00:00", tipoDocumento, serie, "11.20");
        }

        /// <summary>Las 22 tablas de una venta en el orden que leen guardarCruces y guardarDevolucionesClientes.</summary>
        private static DataSet Venta(string tipoDocumento, bool conDetalleXml, bool conCabeceraXml = true, int numero = 6)
        {
            // Prefix plus the number padded to 9 digits: numero 6 gives 001010000000006.
            string serie = "001010" + numero.ToString().PadLeft(9, '0');
            // Slots: 0 header, 1 detail, 3 promotion winners, 6 sequence (always FA, even for type
            // D), 7 to 9 XML header, detail and payments, 10 auxiliary; disabled XML tables have
            // no columns.
            return Conjunto(
                T("TBL_MAESTROFACT", "compania,sucursal,oficina,tipo_documento,numero_factura,Serie_Factura,totalfactura,estatus", "001", "01", "010", tipoDocumento, numero, serie, "11.20", "A"),
                T("TBL_DETALLEFACT", "Serie_Factura,codigo_producto,cantidad,precio", serie, "A1", 2, "5.60"),
                null,
                T("dtFacturaCab", "IDPROMGANADOR,ID_PROMOCION,TIPO_IDCLIENTE,NUMERO_IDCLIENTE,SERIE_FACTURA,ESTADOPROCESADO", 1, 7, "C", "1710000001", serie, "INICIADO"),
                null, null,
                Secuencia("FA", numero),
                conCabeceraXml ? CabeceraXml(serie, tipoDocumento) : new DataTable("CabeceraXML"),
                conDetalleXml ? T("DetalleXML", "codigo_producto,cantidad,precio", "A1", 2, "5.60") : new DataTable("DetalleXML"),
                T("FormasPagoXML", "forma_pago,valor", "EF", "11.20"),
                T(Aux, "compania,sucursal,oficina,Serie_Factura,totalfactura", "001", "01", "010", serie, "11.20"),
                null, null, null, null, null, null, null, null, null, null, null);
        }

        private static DataSet Kardex(string tipoMov)
        {
            return Conjunto(
                T("TBL_MAESTROMOVINVENT", "compania,sucursal,oficina,idbodega,tipo_mov,num_mov,monto", "001", "01", "010", "B10", tipoMov, 6, "11.20"),
                T("TBL_MOVINVENT", "compania,sucursal,oficina,idbodega,numerosecuencialmovimiento,tipo_mov,num_mov,codigo_producto,cantidad,tipo_causa", "001", "01", "010", "B10", 1, tipoMov, 6, "A1", 2, "DEV"));
        }

        private static long Cuenta(string tabla)
        {
            return Convert.ToInt64(Leer("select count(*) from " + tabla).Rows[0][0]);
        }

        private static long NumeroDoc(string tipoDoc)
        {
            // Reads the first row without a check, so the type must exist, as FA and NC do after
            // the constructor.
            return Convert.ToInt64(Leer("select numero_doc from secuencia where tipo_doc = '" + tipoDoc + "'").Rows[0][0]);
        }

        /// <summary>Cuántas filas quedan de la factura, su detalle, ganadores y auxiliar, en ese orden.</summary>
        private static long[] Grabadas()
        {
            return new[] { Cuenta("tbl_maestrofact"), Cuenta("tbl_detallefact"), Cuenta("TBL_PROMOCIONES_GANADORES"), Cuenta(Aux) };
        }

        /// <summary>
        /// With esFacturacion true the test expects the kardex header but no kardex detail line;
        /// with false, both.
        /// </summary>
        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 1)]
        public void GuardarCrucesGrabaVentaKardexGanadoresSecuenciaYAuxiliar(bool esFacturacion, long detallesKardex)
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);

            Assert.True(promociones.guardarCruces(Venta("F", true), Kardex("F"), esFacturacion, "servidor", "", "127.0.0.1"));

            Assert.Equal(new long[] { 1, 1, 1, 1 }, Grabadas());
            Assert.Equal("INICIADO", Leer("select ESTADOPROCESADO from TBL_PROMOCIONES_GANADORES where IDPROMGANADOR = 1").Rows[0][0]);
            Assert.Equal(6, NumeroDoc("FA"));
            // The NC row is not touched by a sale.
            Assert.Equal(3, NumeroDoc("NC"));
            Assert.Equal(1, Cuenta("TBL_MAESTROMOVINVENT"));
            Assert.Equal(detallesKardex, Cuenta("TBL_MOVINVENT"));
        }

        [Fact]
        public void GuardarCrucesRechazadoONoGrabadaLaAuxiliarNoDejaNada()
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);

            // Without detail rows the call is expected to fail, leaving no row anywhere and FA at
            // 5.
            Assert.False(promociones.guardarCruces(Venta("F", false), Kardex("F"), false, "servidor", "", "127.0.0.1"));
            Assert.Equal(new long[] { 0, 0, 0, 0 }, Grabadas());
            Assert.Equal(0, Cuenta("TBL_MAESTROMOVINVENT") + Cuenta("TBL_MOVINVENT"));
            Assert.Equal(5, NumeroDoc("FA"));

            // Pre-inserts the serie that Venta sends for number 6.
            Sql("insert into " + Aux + " (Serie_Factura, totalfactura) values ('001010000000006', 1);");
            // With that row already present the call is expected to fail, leave only the
            // pre-inserted row and keep FA at 5.
            Assert.False(new LD_Promociones(App, Bdd).guardarCruces(Venta("F", true), Kardex("F"), false, "servidor", "", "127.0.0.1"));
            Assert.Equal(new long[] { 0, 0, 0, 1 }, Grabadas());
            Assert.Equal(5, NumeroDoc("FA"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SinCabeceraXmlLaAuxiliarSeConfirmaConLaVenta(bool cruces)
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);
            DataSet venta = Venta("F", true, false);

            // guardarCruces gets no kardex set at all and guardarAperturaCaja an empty one; both
            // are expected to write all four tables.
            Assert.True(cruces ? promociones.guardarCruces(venta, null, false, "servidor", "", "127.0.0.1")
                : promociones.guardarAperturaCaja(venta, new DataSet(), false, "servidor", "", "127.0.0.1"));
            Assert.Equal(new long[] { 1, 1, 1, 1 }, Grabadas());
        }

        private static DataSet Documento(string tipoDoc, int numero, string comentario, bool conDetalle)
        {
            string serie = "001010" + numero.ToString().PadLeft(9, '0');
            // Slots: 0 sequence, 1 header whose comentario may hold the @FACTURACANJE marker, 2
            // detail, 3 payments.
            return Conjunto(Secuencia(tipoDoc, numero),
                T("CabeceraXML", "Serie_Factura,NombreTransporte,comentario", serie, "001", comentario),
                conDetalle ? T("DetalleXML", "codigo_producto,cantidad", "A1", 1) : new DataTable("DetalleXML"),
                T("FormasPagoXML", "forma_pago,valor", "EF", "5.60"));
        }

        private static DataSet PuntoVenta()
        {
            return Conjunto(T("TBL_MAESTROFACT", "tipo_documento,Serie_Factura,comentario", "R", "001010000000004", "NC @FACTURACANJE", "F", "001010000000006", "CANJE @FACTURACANJE"),
                new DataTable("vacia1"), new DataTable("vacia2"), new DataTable("vacia3"));
        }

        [Fact]
        public void GuardarNotaCreditoFacturaGrabaSecuenciasYCruzaLasSeries()
        {
            DataSet nota = Documento("NC", 4, "NC POR CANJE @FACTURACANJE", true);
            DataSet factura = Documento("FA", 6, "CANJE DE @FACTURACANJE", true);

            Assert.True(new LD_Promociones(App, Bdd).GuardarNotaCreditoFactura(PuntoVenta(), nota, factura, "servidor", "127.0.0.1"));

            // The input tables are rewritten in place: the note's marker becomes 002, type F and
            // the invoice serie.
            Assert.Equal("NC POR CANJE 002F001010000000006", nota.Tables[1].Rows[0]["comentario"]);
            // The invoice's marker becomes 002, type R, the note serie, then D and the note number
            // padded to 9 digits.
            Assert.Equal("CANJE DE 002R001010000000004D000000004", factura.Tables[1].Rows[0]["comentario"]);
            Assert.Equal(4, NumeroDoc("NC"));
            Assert.Equal(6, NumeroDoc("FA"));
            Assert.Equal(2, Cuenta("tbl_maestrofact"));
        }

        [Fact]
        public void GuardarNotaCreditoFacturaConNumeroQueNoSigueNoGraba()
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);

            // Invoice 8 does not follow FA 5; the valid note 4 in the same call must not advance
            // NC either.
            Assert.False(promociones.GuardarNotaCreditoFactura(PuntoVenta(), Documento("NC", 4, "x", true), Documento("FA", 8, "x", true), "servidor", "127.0.0.1"));
            // Note 3 repeats the stored NC number instead of following it.
            Assert.False(promociones.GuardarNotaCreditoFactura(PuntoVenta(), Documento("NC", 3, "x", true), Documento("FA", 6, "x", true), "servidor", "127.0.0.1"));
            // Both numbers follow, but the invoice has no detail.
            Assert.False(promociones.GuardarNotaCreditoFactura(PuntoVenta(), Documento("NC", 4, "x", true), Documento("FA", 6, "x", false), "servidor", "127.0.0.1"));

            Assert.Equal(3, NumeroDoc("NC"));
            Assert.Equal(5, NumeroDoc("FA"));
            Assert.Equal(0, Cuenta("tbl_maestrofact"));
        }

        [Fact]
        public void GuardarDevolucionesClientesGrabaConDocumentosAceptados()
        {
            Assert.True(new LD_Promociones(App, Bdd).guardarDevolucionesClientes(Venta("D", true), Kardex("D"), false, "servidor", "1", "127.0.0.1"));

            Assert.Equal(new long[] { 1, 1, 1, 1 }, Grabadas());
            Assert.Equal("D", Leer("select tipo_documento from tbl_maestrofact").Rows[0][0]);
            // FA advances because Venta always builds the sequence slot with that type.
            Assert.Equal(6, NumeroDoc("FA"));
        }

        [Fact]
        public void GuardarDevolucionesClientesSinSecuenciaOCabeceraNoGraba()
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);

            // Number 8 gives an original of 7, not the stored 5.
            Assert.False(promociones.guardarDevolucionesClientes(Venta("D", true, true, 8), Kardex("D"), false, "servidor", "1", "127.0.0.1"));
            Assert.False(promociones.guardarDevolucionesClientes(Venta("D", true, false), Kardex("D"), false, "servidor", "1", "127.0.0.1"));
            Assert.False(promociones.guardarDevolucionesClientes(Venta("D", false), Kardex("D"), false, "servidor", "1", "127.0.0.1"));

            Assert.Equal(new long[] { 0, 0, 0, 0 }, Grabadas());
            Assert.Equal(5, NumeroDoc("FA"));
        }

        [Fact]
        public void DocumentosElectronicos()
        {
            LD_Promociones promociones = new LD_Promociones(App, Bdd);
            DataSet venta = Venta("F", true);

            Assert.True(promociones.generaXML(venta.Tables[7], venta.Tables[8], venta.Tables[9], "servidor", "", "127.0.0.1"));
            Assert.False(promociones.generaXML(venta.Tables[7], new DataTable("DetalleXML"), venta.Tables[9], "servidor", "", "127.0.0.1"));

            // A DataTable belongs to only one DataSet, so copies go into slots 1 to 3.
            object[] xmls = promociones.retornarXmls(Conjunto(null, venta.Tables[7].Copy(), venta.Tables[8].Copy(), venta.Tables[9].Copy()));
            Assert.Contains("<serie_factura>001010000000006</serie_factura>", (string)xmls[0]);
            Assert.Contains("<codigo_producto>A1</codigo_producto>", (string)xmls[0]);

            Assert.True(promociones.GeneraXMLNotasFacruras(Documento("NC", 4, "x", true), Documento("FA", 6, "x", true), "servidor", "127.0.0.1"));
            // The note lacking detail makes the whole call fail.
            Assert.False(promociones.GeneraXMLNotasFacruras(Documento("NC", 4, "x", false), Documento("FA", 6, "x", true), "servidor", "127.0.0.1"));
        }

        private static DataSet Ajuste(string tablaExtra)
        {
            // Seeds A1 at 10 both overall and in B10.
            Sql("insert into tbl_articulos (codigo, existencias) values ('A1', 10); insert into TBL_EXISTENCIAS_BODEGA values ('B10', 'A1', 10);");
            DataTable articulos = T("TBL_ARTICULOS", "codigo,existencias", "A1", 10);
            DataTable bodega = T("TBL_EXISTENCIAS_BODEGA", "idbodega,codigo,existencias", "B10", "A1", 10);
            // With 10 accepted as original, the next two lines leave both rows Modified from 10 to
            // 12.
            articulos.AcceptChanges();
            bodega.AcceptChanges();
            articulos.Rows[0]["existencias"] = 12;
            bodega.Rows[0]["existencias"] = 12;
            DataSet ds = Kardex("AJ");
            ds.Tables.Add(articulos);
            ds.Tables.Add(bodega);
            // A table named after one absent from the database makes the call fail.
            if (tablaExtra != null) { ds.Tables.Add(T(tablaExtra, "codigo", "A1")); }
            return ds;
        }

        [Fact]
        public void GrabarAjustesMatrizGrabaCadaTabla()
        {
            Assert.True(new LD_Promociones(App, Bdd).grabarAjustesMatriz(Ajuste(null)));

            Assert.Equal(1, Cuenta("TBL_MAESTROMOVINVENT"));
            Assert.Equal(1, Cuenta("TBL_MOVINVENT"));
            Assert.Equal(12m, Leer("select existencias from tbl_articulos").Rows[0][0]);
            Assert.Equal(12m, Leer("select existencias from TBL_EXISTENCIAS_BODEGA").Rows[0][0]);
        }

        [Fact]
        public void GrabarAjustesMatrizConTablaFallidaNoDejaNada()
        {
            EasyExcepcion error = Assert.Throws<EasyExcepcion>(() => new LD_Promociones(App, Bdd).grabarAjustesMatriz(Ajuste("TBL_NO_EXISTE")));

            Assert.Equal("Error al Guardar los Ajustes", error.Message);
            // Nothing written before the failing table stays: no kardex rows and stock back at 10.
            Assert.Equal(0, Cuenta("TBL_MAESTROMOVINVENT") + Cuenta("TBL_MOVINVENT"));
            Assert.Equal(10m, Leer("select existencias from tbl_articulos").Rows[0][0]);
            Assert.Equal(10m, Leer("select existencias from TBL_EXISTENCIAS_BODEGA").Rows[0][0]);
        }
    }
}
