using System;
using System.Data;
using EasySoft.LogicaDatos;

namespace LogicaDatos_PV
{
    public class LD_AperturaCierreCaja : ADGenerico
    {
        public LD_AperturaCierreCaja(String App, String BDD)
            : base(App, BDD)
        {
        }

        /// <summary>
        /// Graba la tabla en una transacción de esta conexión y la devuelve abierta,
        /// para que el llamador la confirme después de la suya o la deshaga.
        /// </summary>
        public IDbTransaction grabarTransaccion(DataTable tabla)
        {
            IDbTransaction trx = CrearTransaccion();
            try
            {
                Grabar(tabla);
                return trx;
            }
            catch (Exception)
            {
                IDbConnection conexion = trx.Connection;
                trx.Rollback();
                conexion.Close();
                throw;
            }
        }
    }
}
