using System;
using System.Data;
using LogicaDatos_PV;

namespace MF.LogicaNegocios
{
    public class ADM_MF
    {
        /// <summary>
        /// Graba la factura auxiliar de matriz en su propia transacción y la devuelve abierta;
        /// null cuando no se pudo grabar.
        /// </summary>
        public IDbTransaction Guarda_Facturas_MastroFactAuxiliar(DataTable dtFacturaMaestro)
        {
            try
            {
                return new LD_AperturaCierreCaja("PUNTOVENTA", "CONPVEASY").grabarTransaccion(dtFacturaMaestro);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
