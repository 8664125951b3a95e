/*
 * Checks the data-layer classes for access rights, print logs, banks, customers and employees
 * against a seeded database. Seed rows go in through Sql and are read back either through the
 * class under test or through Leer. The Log and Cliente helpers build DataSets from the empty
 * structures returned by ObtenerEstrLog, SchemaClientes and SchemaDirecciones. Failure paths are
 * covered as well: a rejected log batch throws EasyExcepcion, a failed customer save returns a
 * message instead of OK, and in both cases no row stays saved.
 */
using System;
using System.Data;
using EasySoft.Excepciones;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    public class SeguridadClientes : BaseDatos
    {
        [Fact]
        public void AccesosDeLaAplicacionYDelUsuario()
        {
            // Rows for a second application 'OTRA', including a right for ana, let the assertions
            // show that only PUNTOVENTA data comes back; 'o''brien' is SQL's escape for one
            // apostrophe.
            Sql("insert into Aplicaciones values ('PUNTOVENTA', 'PUNTO DE VENTA'), ('OTRA', 'OTRA');" +
                "insert into Modulos values ('PUNTOVENTA', 'CAJA', 'CAJA'), ('PUNTOVENTA', 'VENTAS', 'VENTAS'), ('OTRA', 'CAJA', 'CAJA');" +
                "insert into Transacciones values ('PUNTOVENTA', 'CAJA', 'APERTURA', 'APERTURA'), ('OTRA', 'CAJA', 'CIERRE', 'CIERRE');" +
                "insert into Atribuciones values ('PUNTOVENTA', 'ana', 'CAJA', 'APERTURA'), ('PUNTOVENTA', 'o''brien', 'VENTAS', 'FACTURAR')," +
                " ('OTRA', 'ana', 'CAJA', 'CIERRE');");
            LD_Seguridad seguridad = new LD_Seguridad(App, Bdd);

            // The DataSet holds four tables in a fixed order. Modulos returns both PUNTOVENTA
            // modules even though ana has rights only in CAJA, while Transacciones and
            // Atribuciones return one row each because OTRA's rows are left out.
            DataSet accesos = seguridad.ObtenerAccesos("PUNTOVENTA", "ana");
            Assert.Equal("Accesos", accesos.DataSetName);
            Assert.Equal(new[] { "Aplicaciones", "Modulos", "Transacciones", "Atribuciones" },
                new[] { accesos.Tables[0].TableName, accesos.Tables[1].TableName, accesos.Tables[2].TableName, accesos.Tables[3].TableName });
            Assert.Equal("PUNTO DE VENTA", accesos.Tables["Aplicaciones"].Rows[0]["descripcion"]);
            Assert.Single(accesos.Tables["Aplicaciones"].Rows);
            Assert.Equal(2, accesos.Tables["Modulos"].Rows.Count);
            Assert.Equal("APERTURA", accesos.Tables["Transacciones"].Rows[0]["transaccion"]);
            Assert.Single(accesos.Tables["Transacciones"].Rows);
            Assert.Single(accesos.Tables["Atribuciones"].Rows);
            Assert.Equal("APERTURA", accesos.Tables["Atribuciones"].Rows[0]["transaccion"]);

            // Passing the unescaped name o'brien still finds the single FACTURAR right.
            DataTable conComilla = seguridad.ObtenerAccesos("PUNTOVENTA", "o'brien").Tables["Atribuciones"];
            Assert.Single(conComilla.Rows);
            Assert.Equal("FACTURAR", conComilla.Rows[0]["transaccion"]);
        }

        /// <summary>
        /// Builds a one-table DataSet from the empty CM_LOG structure, adding one row per document
        /// number with the same five other values; Rows.Add is positional, so the values follow the
        /// column order of ObtenerEstrLog.
        /// </summary>
        private static DataSet Log(LD_LOGS logs, params string[] documentos)
        {
            DataTable log = logs.ObtenerEstrLog();
            foreach (string documento in documentos)
            {
                log.Rows.Add("010", "FAC", documento, new DateTime(2024, 5, 2, 10, 30, 0), "ana", "REIMPRESION");
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(log);
            return ds;
        }

        [Fact]
        public void EstructuraYGrabacionDelLog()
        {
            LD_LOGS logs = new LD_LOGS(App, Bdd);
            DataTable estructura = logs.ObtenerEstrLog();
            Assert.Equal("CM_LOG", estructura.TableName);
            Assert.Empty(estructura.Rows);
            Assert.True(estructura.Columns.Contains("NUMERO_DOCUMENTO"));

            // GrabarLog returns true, and the saved row keeps the document number and the exact
            // timestamp.
            Assert.True(logs.GrabarLog(Log(logs, "001-001-0000012")));
            DataTable guardado = Leer("select * from CM_LOG");
            Assert.Single(guardado.Rows);
            Assert.Equal("001-001-0000012", guardado.Rows[0]["NUMERO_DOCUMENTO"]);
            Assert.Equal(new DateTime(2024, 5, 2, 10, 30, 0), guardado.Rows[0]["FECHA"]);
        }

        [Fact]
        public void LogRechazadoLanzaEasyExcepcionYNoGuardaNada()
        {
            LD_LOGS logs = new LD_LOGS(App, Bdd);
            // The batch repeats document 0000012. GrabarLog throws EasyExcepcion with a fixed
            // message instead of returning false, and the empty table afterwards shows that none
            // of the three rows is kept, not even the two distinct ones.
            EasyExcepcion error = Assert.Throws<EasyExcepcion>(() => logs.GrabarLog(Log(logs, "001-001-0000012", "001-001-0000013", "001-001-0000012")));
            Assert.Equal("Error al Guardar Log Impresión", error.Message);
            Assert.Empty(Leer("select * from CM_LOG").Rows);
        }

        [Fact]
        public void BancosYCuentas()
        {
            Sql("insert into BCO_BANCO values ('01', 'PICHINCHA'), ('02', 'GUAYAQUIL');" +
                "insert into BCO_CUENTA values ('01', '2100123', 'CC'), ('01', '2100456', 'AH'), ('02', '0099887', 'CC');");
            LD_CONTABILIDAD contabilidad = new LD_CONTABILIDAD(App, Bdd);

            // Both lookups take a raw condition, and an empty string returns every row: two banks
            // and three accounts.
            Assert.Equal(2, contabilidad.ObtenerBancos("").Rows.Count);
            DataTable banco = contabilidad.ObtenerBancos("COD_BANCO = '02'");
            Assert.Single(banco.Rows);
            Assert.Equal("GUAYAQUIL", banco.Rows[0]["NOMBRE"]);
            Assert.Equal(3, contabilidad.ObtenerCuentas("").Rows.Count);
            DataTable cuentas = contabilidad.ObtenerCuentas("COD_BANCO = '01' and TIPO_CUENTA = 'AH'");
            Assert.Single(cuentas.Rows);
            Assert.Equal("2100456", cuentas.Rows[0]["NUMERO_CUENTA"]);
            Assert.Equal("PICHINCHA", contabilidad.EjecutarSQL("select NOMBRE from BCO_BANCO where COD_BANCO = '01'").Rows[0][0]);
        }

        /// <summary>
        /// Builds the two-table DataSet GrabarCliente takes: one customer of identity type C and
        /// one address per id, with text and phone derived from the id, so id 1 gives 'AV. AMAZONAS
        /// 1' and '0221'. Repeating an id gives duplicate address rows.
        /// </summary>
        private static DataSet Cliente(LD_CLIENTE clientes, string numero, string nombre, string tipo, params int[] direcciones)
        {
            DataTable cliente = clientes.SchemaClientes();
            cliente.TableName = "tbl_clientes";
            DataRow fila = cliente.NewRow();
            fila["tipo_idcliente"] = "C";
            fila["numero_idcliente"] = numero;
            fila["nombre_razon"] = nombre;
            fila["tipo_cliente"] = tipo;
            cliente.Rows.Add(fila);
            DataTable direccion = clientes.SchemaDirecciones();
            direccion.TableName = "tbl_direcciones";
            foreach (int id in direcciones)
            {
                DataRow dir = direccion.NewRow();
                dir["tipo_idcliente"] = "C";
                dir["numero_idcliente"] = numero;
                dir["id_direccion"] = id;
                dir["direccion"] = "AV. AMAZONAS " + id;
                dir["num_fono1"] = "022" + id;
                direccion.Rows.Add(dir);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(cliente);
            ds.Tables.Add(direccion);
            return ds;
        }

        [Fact]
        public void GrabarYBuscarClientes()
        {
            LD_CLIENTE clientes = new LD_CLIENTE(App, Bdd);
            // GrabarCliente returns "OK" on success; the third customer, of type R, is inserted
            // directly and has no address.
            Assert.Equal("OK", clientes.GrabarCliente(Cliente(clientes, "1712345678", "PEREZ JUAN", "VIP", 1)));
            Assert.Equal("OK", clientes.GrabarCliente(Cliente(clientes, "0912345678", "ANDRADE MARIA", "NOR", 1)));
            Sql("insert into tbl_clientes values ('R', '1790011223001', 'FARMACOS PEREZ SA', 'NOR');");

            // Empty arguments skip a criterion. Type C returns the two saved customers sorted by
            // name, ANDRADE before PEREZ.
            DataTable porTipoId = clientes.ObtenerCliente("C", "", "", "");
            Assert.Equal(new object[] { "ANDRADE MARIA", "PEREZ JUAN" }, new[] { porTipoId.Rows[0]["nombre_razon"], porTipoId.Rows[1]["nombre_razon"] });
            // Both numbers containing '17' match. Sorted by name, FARMACOS PEREZ SA comes first
            // with a DBNull address because it has no address row, so customers without addresses
            // are still returned.
            DataTable porNumero = clientes.ObtenerCliente("", "17", "", "");
            Assert.Equal(2, porNumero.Rows.Count);
            Assert.Equal("AV. AMAZONAS 1", porNumero.Rows[1]["direccion"]);
            Assert.Equal("0221", porNumero.Rows[1]["num_fono1"]);
            Assert.Equal(DBNull.Value, porNumero.Rows[0]["direccion"]);
            // 'PEREZ' also matches FARMACOS PEREZ SA, so the name matches anywhere in the text,
            // not only at the start.
            DataTable porNombre = clientes.ObtenerCliente("", "", "PEREZ", "");
            Assert.Equal(2, porNombre.Rows.Count);
            // All four criteria combine and narrow the result to the VIP customer.
            DataTable combinado = clientes.ObtenerCliente("C", "17", "PEREZ", "VIP");
            Assert.Single(combinado.Rows);
            Assert.Equal("1712345678", combinado.Rows[0]["numero_idcliente"]);
            // NOR matches ANDRADE MARIA and the directly inserted R customer, and with every
            // argument empty all three are returned.
            DataTable porTipoCliente = clientes.ObtenerCliente("", "", "", "NOR");
            Assert.Equal(2, porTipoCliente.Rows.Count);
            Assert.Equal(3, clientes.ObtenerCliente("", "", "", "").Rows.Count);
        }

        [Fact]
        public void SinCoincidenciasDaUnaFilaDeError()
        {
            Sql("insert into tbl_clientes values ('C', '1712345678', 'PEREZ JUAN', 'VIP');");
            // With no match the result is one row holding idError "-1" and a message rather than
            // an empty table; the apostrophe in O'BRIEN does not break the query.
            DataTable sinDatos = new LD_CLIENTE(App, Bdd).ObtenerCliente("C", "", "O'BRIEN", "");
            Assert.Single(sinDatos.Rows);
            Assert.Equal("-1", sinDatos.Rows[0]["idError"]);
            Assert.Equal("No Existen Datos que Mostrar", sinDatos.Rows[0]["Error"]);
        }

        [Fact]
        public void GrabarClienteFallidoNoGuardaNingunaTabla()
        {
            LD_CLIENTE clientes = new LD_CLIENTE(App, Bdd);
            // Address id 1 is given twice, so the save fails with text naming tbl_direcciones, and
            // neither the customer row nor the address rows remain.
            string respuesta = clientes.GrabarCliente(Cliente(clientes, "1712345678", "PEREZ JUAN", "VIP", 1, 1));
            Assert.NotEqual("OK", respuesta);
            Assert.Contains("tbl_direcciones", respuesta);
            Assert.Empty(Leer("select * from tbl_clientes").Rows);
            Assert.Empty(Leer("select * from tbl_direcciones").Rows);
        }

        [Fact]
        public void TiposDeClienteConYSinFiltro()
        {
            Sql("insert into tbl_clasecliente values ('VIP', 'CLIENTE VIP', 7.5), ('NOR', 'NORMAL', 0);");
            LD_CLIENTE clientes = new LD_CLIENTE(App, Bdd);

            // A placeholder row with id "-1" and '[SELECCIONE UNA OPCIÓN]' comes first in both
            // calls, so no filter gives 2 + 1 = 3 rows and the NOR filter gives 2. DESCUENTO comes
            // back as the decimal 7.5.
            DataTable todos = clientes.ObtenerTipoCliente("");
            Assert.Equal(3, todos.Rows.Count);
            Assert.Equal("-1", todos.Rows[0]["idClaseCliente"]);
            Assert.Equal("[SELECCIONE UNA OPCIÓN]", todos.Rows[0]["DESCRIPCION"]);
            Assert.Equal("CLIENTE VIP", todos.Rows[1]["DESCRIPCION"]);
            Assert.Equal(7.5m, todos.Rows[1]["DESCUENTO"]);

            DataTable filtrado = clientes.ObtenerTipoCliente("idClaseCliente = 'NOR'");
            Assert.Equal(2, filtrado.Rows.Count);
            Assert.Equal("[SELECCIONE UNA OPCIÓN]", filtrado.Rows[0]["DESCRIPCION"]);
            Assert.Equal("NORMAL", filtrado.Rows[1]["DESCRIPCION"]);
        }

        [Fact]
        public void EmpleadosConCentroDeCosto()
        {
            // Ana has ACTIVO 1 and no end date; Luis has ACTIVO 0 and the end date 2023-06-30.
            Sql("insert into CENTROS_COSTOS values ('CC10', 'FARMACIA CENTRO'), ('CC20', 'BODEGA');" +
                "insert into EMPLEADOS values ('1711111111', 'N1', 'ANA', 'LOPEZ', 1, 'CC10', 'CAJ', '2020-01-15 00:00:00', null, '010')," +
                " ('1722222222', 'N2', 'LUIS', 'MORA', 0, 'CC20', 'BOD', '2018-03-01 00:00:00', '2023-06-30 00:00:00', '020');");
            LD_Empleados empleados = new LD_Empleados(App, Bdd);

            // This query turns ACTIVO 1 or 0 into 'ACTIVO' or 'INACTIVO' and adds the cost-centre
            // DESCRIPCION, and its filter can use the alias cc. Rows are found by CEDULA with
            // Select, so the test does not depend on row order.
            DataTable conCentro = empleados.ObtenerEmpleadosCentroCosto("");
            Assert.Equal(2, conCentro.Rows.Count);
            DataRow ana = conCentro.Select("CEDULA = '1711111111'")[0];
            Assert.Equal("ACTIVO", ana["ACTIVO"]);
            Assert.Equal("FARMACIA CENTRO", ana["DESCRIPCION"]);
            DataRow luis = conCentro.Select("CEDULA = '1722222222'")[0];
            Assert.Equal("INACTIVO", luis["ACTIVO"]);
            Assert.Equal("BODEGA", luis["DESCRIPCION"]);
            Assert.Equal(new DateTime(2023, 6, 30), luis["FECHA_FINIQUITO"]);
            Assert.Single(empleados.ObtenerEmpleadosCentroCosto("cc.CODIGO_CENTRO_COSTO = 'CC10'").Rows);

            // ObtenerEmpleados returns the raw ACTIVO value, 0 for Luis, instead of the text the
            // cost-centre query gives.
            DataTable filtrados = empleados.ObtenerEmpleados("CODIGO_OFICINA = '020'");
            Assert.Single(filtrados.Rows);
            Assert.Equal("MORA", filtrados.Rows[0]["APELLIDOS"]);
            Assert.Equal(0, filtrados.Rows[0]["ACTIVO"]);
        }
    }
}
