/*
 * Exercises LD_Seguridad against a seeded database. The first test checks the four-element array
 * DatosBDD_LOGIN_PASSWORD returns for known and unknown keys. The second seeds country, city,
 * branch, office, user-warehouse and company rows and reads them back through the lookup methods,
 * whose filter arguments are SQL conditions passed as strings.
 */
using System.Data;
using Xunit;

namespace LogicaDatos_PV.Pruebas
{
    public class Seguridad : BaseDatos
    {
        [Fact]
        public void DatosDeConexionDeLaEntrada()
        {
            LD_Seguridad seguridad = new LD_Seguridad(App, Bdd);
            // A known key gives four values in a fixed order, and the second call shows that the
            // key argument, not the one given to the constructor, picks the entry.
            Assert.Equal(new object[] { "Datos", "pventa", "pventa", "PuntoVenta" }, seguridad.DatosBDD_LOGIN_PASSWORD(App, Bdd));
            Assert.Equal(new object[] { "Datos", "pagos", "pagos", "EasyPagos" }, seguridad.DatosBDD_LOGIN_PASSWORD(App, "BDDEASYPAGOS"));
            // An unknown key does not throw: element 0 becomes the code "001" and element 1 a
            // message containing PUNTOVENTA.NOEXISTE.
            object[] sinEntrada = seguridad.DatosBDD_LOGIN_PASSWORD(App, "NOEXISTE");
            Assert.Equal("001", sinEntrada[0]);
            Assert.Contains("PUNTOVENTA.NOEXISTE", (string)sinEntrada[1]);
        }

        [Fact]
        public void OficinaCompaniaSucursalesYOficinas()
        {
            // The office row refers to branch '01', country 'EC' and city 'UIO', and the
            // assertions below expect those names next to it, so the seed rows are linked by these
            // codes.
            Sql("insert into EasyGestionEmpresarial.dbo.tbl_pais values ('EC', 'ECUADOR');" +
                "insert into EasyGestionEmpresarial.dbo.tbl_ciudad values ('UIO', 'QUITO');" +
                "insert into EasyGestionEmpresarial.dbo.sucursal (sucursal, nombre) values ('01', 'NORTE'), ('02', 'SUR');" +
                "insert into EasyGestionEmpresarial.dbo.oficina (oficina, sucursal, nombre, pais, canton) values ('010', '01', 'FARMACIA CENTRO', 'EC', 'UIO'), ('020', '02', 'FARMACIA SUR', 'EC', 'UIO');" +
                "insert into EasyGestionEmpresarial.dbo.tbl_UsuariosBodega values ('ana', '010', 'B10'), ('luis', '020', 'B20');" +
                "insert into EasyGestionEmpresarial.dbo.tbl_ambiente (compania, nombre_compania, pais, ciudad, iva) values ('001', 'FARMACIAS SA', 'EC', 'UIO', 12);");
            LD_Seguridad seguridad = new LD_Seguridad(App, Bdd);

            // The condition uses the alias ub, so it must match the alias inside the query; user
            // ana gets one row with branch name NORTE, warehouse B10 and the country and city
            // names.
            DataTable oficina = seguridad.ObtenerDatosOficina("ub.usuario = 'ana'");
            Assert.Single(oficina.Rows);
            Assert.Equal("FARMACIA CENTRO", oficina.Rows[0]["nombre"]);
            Assert.Equal("NORTE", oficina.Rows[0]["nombresucursal"]);
            Assert.Equal("B10", oficina.Rows[0]["IdBodega"]);
            Assert.Equal("ECUADOR", oficina.Rows[0]["nombrepais"]);
            Assert.Equal("QUITO", oficina.Rows[0]["nombreciudad"]);

            DataTable compania = seguridad.ObtenerDatosCompania("compania = '001'");
            Assert.Equal("FARMACIAS SA", compania.Rows[0]["nombre_compania"]);
            Assert.Equal("QUITO", compania.Rows[0]["nombreCiudad"]);
            // The first argument takes a row-limit clause such as 'top 1', which cuts the two
            // seeded branches to one; empty strings leave both.
            Assert.Single(seguridad.ObtenerSucursales("top 1", "").Rows);
            Assert.Equal(2, seguridad.ObtenerSucursales("", "").Rows.Count);
            Assert.Equal("FARMACIA SUR", seguridad.ObtenerOficinas("", "sucursal = '02'").Rows[0]["nombre"]);
            Assert.Equal("luis", seguridad.EjecutarSQL("select usuario from EasyGestionEmpresarial.dbo.tbl_UsuariosBodega where oficina = '020'").Rows[0][0]);
            // The optional second argument becomes the returned table's name.
            Assert.Equal("Datos", seguridad.EjecutarSQL("select 1 as uno", "Datos").TableName);
        }
    }
}
