/*
 * Tests the agreement, DataFast and invoice-reprint data classes against a freshly built database.
 * Convenio and Barras build the DataSets that the save methods take, while DatosDataFast and
 * Facturas seed reference rows. Leer reads tables back directly to check what was stored. Each
 * save method is tested for both outcomes: either everything is written and the call returns OK or
 * true, or nothing is written and a failure is reported.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    public class ConveniosDataFast : BaseDatos
    {
        /// <summary>
        /// Converts each value to a string and sorts the list, so the assertions ignore row order.
        /// </summary>
        private static string[] Columna(DataTable tabla, string columna)
        {
            return tabla.Rows.Cast<DataRow>().Select(f => f[columna].ToString()).OrderBy(v => v).ToArray();
        }

        /// <summary>Las seis estructuras del convenio, como las da LD_Convenios, con una fila cada una.</summary>
        private static DataSet Convenio(LD_Convenios convenios, int id, string nombre)
        {
            DataSet ds = new DataSet();
            // The filter 1 = 0 returns each table's columns without rows, so the DataSet carries
            // the real structures in a fixed order.
            ds.Tables.Add(convenios.ObtenerConvenio("1 = 0", ""));
            ds.Tables.Add(convenios.ObtenerConvenioFormaPago("1 = 0"));
            ds.Tables.Add(convenios.ObtenerConvenioOficinas("1 = 0"));
            ds.Tables.Add(convenios.ObtenerConvenioPromociones("1 = 0"));
            ds.Tables.Add(convenios.ObtenerConvenioMF("1 = 0"));
            ds.Tables.Add(convenios.ObtenerConvenioART("1 = 0"));
            // The header is filled by column name. The detail rows below depend on each table's
            // column order: the id comes first, followed by the payment form, office, promotion,
            // product code, or product code and discount.
            DataRow convenio = ds.Tables[0].NewRow();
            convenio["ID_CONVENIO"] = id;
            convenio["NOMBRE_CONVENIO"] = nombre;
            convenio["ES_INDEFINIDO"] = "S";
            ds.Tables[0].Rows.Add(convenio);
            ds.Tables[1].Rows.Add(id, "CR");
            ds.Tables[2].Rows.Add(id, "010");
            ds.Tables[3].Rows.Add(id, 7);
            ds.Tables[4].Rows.Add(id, "MF" + id);
            ds.Tables[5].Rows.Add(id, "ART" + id, 10m);
            return ds;
        }

        /// <summary>
        /// Builds the barcode-discount table by hand with string columns; the database later
        /// returns the "15" as decimal 15.
        /// </summary>
        private static DataSet Barras(int id, string codigo)
        {
            DataTable barras = new DataTable("CONVENIO_FAC_COD_BARRA");
            foreach (string columna in new[] { "ID_CONV_BARRA", "COD_BARRA", "DESCRIPCION", "PORC_DESC", "ESTADO" }) { barras.Columns.Add(columna); }
            barras.Rows.Add(id, codigo, "TERCERA EDAD", "15", "ACTIVO");
            DataSet ds = new DataSet();
            ds.Tables.Add(barras);
            return ds;
        }

        [Fact]
        public void GrabaConvenioYBarrasYLosLeePorFiltro()
        {
            // Only promotion 7 is ACTIVA; both agreements reference it.
            Sql("insert into TBL_PROMOCIONES (ID_PROMOCION, ESTADO) values (7, 'ACTIVA'), (8, 'INACTIVA');");
            LD_Convenios convenios = new LD_Convenios(App, Bdd);

            Assert.Equal("OK", convenios.GrabarConvenio(Convenio(convenios, 5, "IESS")));
            Assert.Equal("OK", convenios.GrabarConvenio(Convenio(convenios, 6, "ISSFA")));

            Assert.Equal(2, convenios.ObtenerConvenio("", "").Rows.Count);
            // The second argument is placed before the columns, so top 1 combined with the name
            // filter returns agreement 6 alone.
            DataTable convenio = convenios.ObtenerConvenio("NOMBRE_CONVENIO = 'ISSFA'", "top 1 ");
            Assert.Single(convenio.Rows);
            Assert.Equal(6, convenio.Rows[0]["ID_CONVENIO"]);
            Assert.Single(convenios.ObtenerConvenio("", "top 1 ").Rows);
            Assert.Equal(new[] { "CR" }, Columna(convenios.ObtenerConvenioFormaPago("ID_CONVENIO = 5"), "FORMA_PAGO"));
            Assert.Equal(new[] { "010" }, Columna(convenios.ObtenerConvenioOficinas("ID_CONVENIO = 5"), "OFICINA"));
            Assert.Equal(new[] { "7" }, Columna(convenios.ObtenerConvenioPromociones("ID_CONVENIO = 5"), "ID_PROMOCION"));
            Assert.Equal(new[] { "MF5" }, Columna(convenios.ObtenerConvenioMF("ID_CONVENIO = 5"), "CODIGO_PRODUCTO"));
            DataTable articulos = convenios.ObtenerConvenioART("ID_CONVENIO = 6");
            Assert.Equal(new[] { "ART6" }, Columna(articulos, "CODIGO_PRODUCTO"));
            Assert.Equal(10m, articulos.Rows[0]["PORC_DESC"]);
            // An empty filter returns the rows of every agreement.
            Assert.Equal(new[] { "MF5", "MF6" }, Columna(convenios.ObtenerConvenioMF(""), "CODIGO_PRODUCTO"));
            Assert.Equal(new[] { "7" }, Columna(convenios.ObtenerPromociones("ESTADO = 'ACTIVA'"), "ID_PROMOCION"));

            Assert.Equal("OK", convenios.GrabarBarrasDescuento(Barras(3, "7861234")));
            DataTable barras = Leer("select * from CONVENIO_FAC_COD_BARRA");
            Assert.Single(barras.Rows);
            Assert.Equal("7861234", barras.Rows[0]["COD_BARRA"]);
            Assert.Equal(15m, barras.Rows[0]["PORC_DESC"]);
        }

        [Fact]
        public void UnaTablaQueFallaDevuelveElMensajeYNoDejaNada()
        {
            // These rows already contain what the saves below would insert: ART5 for agreement 5,
            // and barcode id 3, which Barras(3, ...) reuses.
            Sql("insert into CONVENIO_ARTICULOS values (5, 'ART5', 20);" +
                "insert into CONVENIO_FAC_COD_BARRA (ID_CONV_BARRA, COD_BARRA) values (3, '111');");
            LD_Convenios convenios = new LD_Convenios(App, Bdd);

            string respuesta = convenios.GrabarConvenio(Convenio(convenios, 5, "IESS"));
            Assert.NotEqual("OK", respuesta);
            // The failure message names the failing table, and none of the six tables keeps any
            // row for agreement 5. CONVENIO_ARTICULOS holds only the pre-existing discount of 20.
            Assert.Contains("CONVENIO_ARTICULOS", respuesta);
            Assert.Empty(convenios.ObtenerConvenio("", "").Rows);
            Assert.Empty(convenios.ObtenerConvenioFormaPago("").Rows);
            Assert.Empty(convenios.ObtenerConvenioMF("").Rows);
            Assert.Equal(new[] { "20" }, Columna(convenios.ObtenerConvenioART(""), "PORC_DESC"));

            // The barcode save fails in the same way and leaves only the original 111 row.
            Assert.Contains("CONVENIO_FAC_COD_BARRA", convenios.GrabarBarrasDescuento(Barras(3, "222")));
            Assert.Equal(new[] { "111" }, Columna(Leer("select * from CONVENIO_FAC_COD_BARRA"), "COD_BARRA"));
        }

        private static void DatosDataFast()
        {
            // Office 010 has cash-register series 001 (used for both FAC and NC) and 002, and
            // office 020 has series 003. Each office and each series has its own MID or TID.
            Sql("insert into Secuencia (Compania, Sucursal, Oficina, NumeroSerieSucursal, NumeroSerieOficina, tipo_doc, IdBodega, Numero_Autorizacion_Doc) values ('001', '01', '010', '001', '001', 'FAC', 'B10', 'A1'), ('001', '01', '010', '001', '001', 'NC', 'B10', 'A1')," +
                " ('001', '01', '010', '001', '002', 'FAC', 'B10', 'A1'), ('001', '01', '020', '002', '003', 'FAC', 'B20', 'A1');" +
                "insert into DF_PARAMETROSCOMPANIA values ('001', '010', 'MID10'), ('001', '020', 'MID20');" +
                "insert into DF_PARAMETROSCAJA values ('010', '001', 'TID1'), ('010', '002', 'TID2'), ('020', '003', 'TID3');" +
                "insert into DF_RESPUESTAS values ('00', 'APROBADA'), ('05', 'NEGADA');");
        }

        [Fact]
        public void LeeParametrosYGrabaSoloLosCambios()
        {
            DatosDataFast();
            LD_DataFast dataFast = new LD_DataFast(App, Bdd);

            // Series 001 appears in two Secuencia rows but is returned once.
            Assert.Equal(new[] { "001", "002" }, Columna(dataFast.ObtenerCajasporOficina("001", "01", "010"), "numeroserieoficina"));
            Assert.Equal(new[] { "00", "05" }, Columna(dataFast.ObtenerRespuestas(), "CODIGO"));
            DataTable mid = dataFast.ObtenerDatosMid("001", "010");
            Assert.Equal(new[] { "MID10" }, Columna(mid, "MID"));
            DataTable tid = dataFast.ObtenerDatosTid("010");
            Assert.Equal(new[] { "TID1", "TID2" }, Columna(tid, "TID"));

            // Edits the MID and TID2 in the loaded tables, and adds a new TID4 row.
            mid.Rows[0]["MID"] = "MID99";
            tid.Select("NUMEROSERIEOFICINA = '002'")[0]["TID"] = "TID99";
            tid.Rows.Add("010", "004", "TID4");
            DataSet ds = new DataSet();
            ds.Tables.Add(mid);
            ds.Tables.Add(tid);
            Assert.True(dataFast.GrabarCambios(ds));

            Assert.Equal(new[] { "MID20", "MID99" }, Columna(Leer("select * from DF_PARAMETROSCOMPANIA"), "MID"));
            // TID99 replaced TID2 but TID4 is missing, so only loaded rows that were changed get
            // written. Office 020's rows stay untouched.
            Assert.Equal(new[] { "TID1", "TID3", "TID99" }, Columna(Leer("select * from DF_PARAMETROSCAJA"), "TID"));
        }

        [Fact]
        public void UnaFilaQueYaNoExisteDevuelveFalsoYNoGrabaNada()
        {
            DatosDataFast();
            LD_DataFast dataFast = new LD_DataFast(App, Bdd);
            DataTable mid = dataFast.ObtenerDatosMid("001", "010");
            DataTable tid = dataFast.ObtenerDatosTid("010");
            // Deleting series 002 after loading means the TID edit below points at a missing row.
            Sql("delete from DF_PARAMETROSCAJA where NUMEROSERIEOFICINA = '002';");

            mid.Rows[0]["MID"] = "MID99";
            tid.Select("NUMEROSERIEOFICINA = '002'")[0]["TID"] = "TID99";
            DataSet ds = new DataSet();
            ds.Tables.Add(mid);
            ds.Tables.Add(tid);
            // The save returns false, and the MID edit in the same DataSet is not kept either.
            Assert.False(dataFast.GrabarCambios(ds));
            Assert.Equal(new[] { "MID10", "MID20" }, Columna(Leer("select * from DF_PARAMETROSCOMPANIA"), "MID"));
        }

        private static void Facturas()
        {
            // Invoices 1 and 3 have estatus A and invoice 2 has N. Their headers are stamped
            // 10:00:00, 18:30:00 and 18:30:01, and only invoice 1 has payment and discount rows.
            Sql("insert into tbl_maestrofact (Serie_Factura, estatus) values ('001-001-1', 'A'), ('001-001-2', 'N'), ('001-001-3', 'A');" +
                "insert into PV_REIMPR_CABECERA values ('001-001-1', '2024-03-05 10:00:00', 'ANA', 12.5)," +
                " ('001-001-2', '2024-03-05 18:30:00', 'LUIS', 8), ('001-001-3', '2024-03-05 18:30:01', 'EVA', 3);" +
                "insert into PV_REIMPR_DETALLES values ('001-001-1', 'P1', 2), ('001-001-1', 'P2', 1), ('001-001-2', 'P1', 4);" +
                "insert into PV_REIMPR_FORMAPAGO values ('001-001-1', 'EF', 12.5);" +
                "insert into PV_REIMPR_DSCTOS values ('001-001-1', 'TERCERA EDAD', 1.25);" +
                "insert into PV_REIMPR_MEDFRECUENTE values ('001-001-1', 'P2', 1), ('001-001-2', 'P1', 4);");
        }

        [Fact]
        public void ReimprimeUnaFacturaActivaPorSerie()
        {
            Facturas();
            LD_ReimprimirFacturas reimprimir = new LD_ReimprimirFacturas(App, Bdd);

            DataTable cabecera = reimprimir.ObtenerEstrCabeceraFact("001-001-1");
            Assert.Equal(new[] { "ANA" }, Columna(cabecera, "NOMBRE_CLIENTE"));
            Assert.Equal(12.5m, cabecera.Rows[0]["TOTAL"]);
            // Invoice 2 has a header, but its estatus N means no row comes back.
            Assert.Empty(reimprimir.ObtenerEstrCabeceraFact("001-001-2").Rows);
            Assert.Equal(new[] { "P1", "P2" }, Columna(reimprimir.ObtenerEstrDetallesFact("001-001-1"), "CODIGO_PRODUCTO"));
            DataSet impresion = new DataSet();
            // Each returned table is named after its source table, and the lookups by name below
            // rely on this.
            impresion.Tables.Add(reimprimir.ObtenerEstrFormaPago("001-001-1"));
            impresion.Tables.Add(reimprimir.ObtenerEstrDescuentos("001-001-1"));
            Assert.Equal(new[] { "EF" }, Columna(impresion.Tables["PV_REIMPR_FORMAPAGO"], "FORMA_PAGO"));
            Assert.Equal(new[] { "TERCERA EDAD" }, Columna(impresion.Tables["PV_REIMPR_DSCTOS"], "DESCRIPCION"));
            Assert.Equal(new[] { "P2" }, Columna(reimprimir.ObtenerEstrMedicacionFrecuente("001-001-1"), "CODIGO_PRODUCTO"));

            // Si una consulta falla, la reimpresión recibe el error y no secciones vacías.
            Sql("drop table PV_REIMPR_CABECERA; drop table PV_REIMPR_DETALLES; drop table PV_REIMPR_FORMAPAGO; drop table PV_REIMPR_DSCTOS; drop table PV_REIMPR_MEDFRECUENTE;");
            // Once its table is dropped, every reprint query throws instead of returning an empty
            // section.
            Assert.ThrowsAny<Exception>(() => reimprimir.ObtenerEstrCabeceraFact("001-001-1"));
            Assert.ThrowsAny<Exception>(() => reimprimir.ObtenerEstrPorFechas("2024/03/05 00:00:00", "2024/03/05 23:59:59"));
            Assert.ThrowsAny<Exception>(() => reimprimir.ObtenerEstrDetallesFact("001-001-1"));
            Assert.ThrowsAny<Exception>(() => reimprimir.ObtenerEstrFormaPago("001-001-1"));
            Assert.ThrowsAny<Exception>(() => reimprimir.ObtenerEstrDescuentos("001-001-1"));
            Assert.ThrowsAny<Exception>(() => reimprimir.ObtenerEstrMedicacionFrecuente("001-001-1"));
        }

        [Fact]
        public void CabecerasDentroDelRangoDeFechas()
        {
            Facturas();
            LD_ReimprimirFacturas reimprimir = new LD_ReimprimirFacturas(App, Bdd);

            // Both ends of the range are inclusive: 10:00:00 and 18:30:00 match but 18:30:01 does
            // not. Invoice 2 is included even though its estatus is N.
            DataTable cabeceras = reimprimir.ObtenerEstrPorFechas("2024/03/05 10:00:00", "2024/03/05 18:30:00");
            Assert.Equal(new[] { "ANA", "LUIS" }, Columna(cabeceras, "NOMBRE_CLIENTE"));
            Assert.Empty(reimprimir.ObtenerEstrPorFechas("2024/03/06 00:00:00", "2024/03/06 23:59:59").Rows);
        }
    }
}
