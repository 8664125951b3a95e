// STAND-IN for the electronic-invoice service (LogicaNegociosSchema.LN_Facturacion) that runs at the server
// named by stripServer and cannot be had here. It builds the documents from the invoice's tables and checks
// them the way the service answers ("codigo|mensaje"); it opens no network connection.
using System;
using System.Data;
using System.Xml;

namespace LogicaNegociosSchema
{
    public class LN_Facturacion
    {
        private static DataTable Copia(DataTable tabla, string nombre)
        {
            DataTable copia = tabla.Copy();
            copia.TableName = nombre;
            return copia;
        }

        /// <summary>The invoice's XML document: its header, detail and payment-form rows.</summary>
        public string SchemaUNAMaestroFactura(DataTable dtCabecera, DataTable dtDetalles, DataTable dtFormasPago)
        {
            DataSet documento = new DataSet("Factura");
            documento.Tables.Add(Copia(dtCabecera, "Cabecera"));
            documento.Tables.Add(Copia(dtDetalles, "Detalle"));
            documento.Tables.Add(Copia(dtFormasPago, "FormaPago"));
            return documento.GetXml();
        }

        /// <summary>The reason a document is refused, or null when it holds a header and at least one detail.</summary>
        private static string Rechazo(string xml)
        {
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(xml);
            if (documento.SelectNodes("/Factura/Cabecera").Count == 0) { return "El documento no tiene cabecera"; }
            if (documento.SelectNodes("/Factura/Detalle").Count == 0) { return "El documento no tiene detalles"; }
            return null;
        }

        public string GrabarFactura(string xmlFactura, string servidor, string notaCredito, string ipCliente)
        {
            string rechazo = Rechazo(xmlFactura);
            return rechazo == null ? "0000|Documento recibido" : "0002|" + rechazo;
        }

        public string GrabarNotaCreditoFactura(string xmlNotaCredito, string xmlFactura, string servidor, string ipCliente)
        {
            string rechazo = Rechazo(xmlNotaCredito) ?? Rechazo(xmlFactura);
            return rechazo == null ? "0001|Nota de crédito y factura recibidas" : "0002|" + rechazo;
        }

        public object[] ObtenerArgumentosFactura(DataTable dtCabecera, DataTable dtDetalles, DataTable dtFormasPago)
        {
            return new object[] { SchemaUNAMaestroFactura(dtCabecera, dtDetalles, dtFormasPago) };
        }
    }
}
