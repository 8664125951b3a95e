// Ejemplo de uso de LogicaDatos_PV: crea las bases desde el esquema en su carpeta Datos (con el sustituto de
// SQL Server), graba un cliente y abre una caja, y los lee de vuelta como lo haría el punto de venta.
using System;
using System.Data;
using System.IO;
using EasySoft.LogicaDatos;
using LogicaDatos_PV;

namespace Ejemplo
{
    public class Program
    {
        public static void Main()
        {
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datos");
            // Deleting the Datos folder first makes every run start with no databases, so the
            // schema script below builds them afresh and the fixed keys inserted later meet no
            // rows left by an earlier run.
            if (Directory.Exists(carpeta))
            {
                Directory.Delete(carpeta, true);
            }
            // The pair of names selects the configuration connection string
            // "PUNTOVENTA.CONPVEASY"; the whole Esquema.sql text runs as one command, and
            // EjecutarNoQuery opens and closes the connection around it.
            ADGenerico esquema = new ADGenerico("PUNTOVENTA", "CONPVEASY");
            esquema.EjecutarNoQuery(esquema.CrearComando(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Esquema.sql"))));

            LD_CLIENTE clientes = new LD_CLIENTE("PUNTOVENTA", "CONPVEASY");
            DataSet dsCliente = new DataSet();
            DataTable cliente = clientes.SchemaClientes();
            cliente.TableName = "tbl_clientes";
            // Rows.Add assigns values by column position, so these must follow the column order of
            // the table SchemaClientes returns; the same holds for the address row below.
            cliente.Rows.Add("C", "1712345678", "MARIA PEREZ", "01");
            DataTable direccion = clientes.SchemaDirecciones();
            direccion.TableName = "tbl_direcciones";
            direccion.Rows.Add("C", "1712345678", 1, "AV. AMAZONAS N24-50", "022345678");
            dsCliente.Tables.Add(cliente);
            dsCliente.Tables.Add(direccion);
            Console.WriteLine("GrabarCliente: " + clientes.GrabarCliente(dsCliente));
            // Rows[0] throws when the lookup returns no row, so a client that was not written
            // stops the example here.
            DataRow leido = clientes.ObtenerCliente("C", "1712345678", "", "").Rows[0];
            Console.WriteLine("Cliente: " + leido["numero_idcliente"] + " " + leido["nombre_razon"] + ", " + leido["direccion"]);

            LD_PuntoVenta puntoVenta = new LD_PuntoVenta("PUNTOVENTA", "CONPVEASY");
            string hoy = DateTime.Now.ToString("yyyy/MM/dd");
            DataSet dsApertura = new DataSet();
            DataTable apertura = puntoVenta.ObtenerEstructura("C", "010", "01", hoy, "cajero1");
            DataRow fila = apertura.NewRow();
            fila["IDAPERTURACAJA"] = puntoVenta.ObtenerCodigo();
            fila["SUCURSAL"] = "01";
            fila["OFICINA"] = "010";
            fila["CODCAJAREG"] = 1;
            fila["USUARIOCREACION"] = "cajero1";
            fila["TIPO"] = "APERTURA_CAJA";
            fila["ESTADO"] = "ACTIVO";
            fila["VALORAPERTURA"] = 50m;
            fila["FECHA_APERTURA"] = DateTime.Now;
            apertura.Rows.Add(fila);
            dsApertura.Tables.Add(apertura);
            dsApertura.Tables.Add(puntoVenta.ObtenerEstructura("D", "010", "01", hoy, "cajero1"));
            // Three tables with these names and no columns or rows join the set handed to
            // guardarAperturaCaja.
            foreach (string vacia in new string[] { "CierreCaja", "DetallesCierre", "AnularAvances" })
            {
                dsApertura.Tables.Add(vacia);
            }
            Console.WriteLine("guardarAperturaCaja: " + puntoVenta.guardarAperturaCaja(dsApertura));
            Console.WriteLine("esCajaAbierta: " + puntoVenta.esCajaAbierta("010", hoy, 1, "cajero1"));
            DataTable estado = puntoVenta.EstadoCaja("010", "01", hoy, "cajero1", 1);
            // The first row is read without a count check, so an empty result from EstadoCaja
            // throws here.
            Console.WriteLine("EstadoCaja: caja " + estado.Rows[0]["CODCAJAREG"] + ", " + estado.Rows[0]["ESTADO"] + ", apertura " + estado.Rows[0]["VALORAPERTURA"]);
        }
    }
}
