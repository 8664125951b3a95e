using System;
using System.Configuration;
using EasySoft.Excepciones;

namespace EasySoft.Util
{
    /// <summary>
    /// Punto de acceso a los parámetros de conexión guardados en la configuración
    /// (una entrada connectionStrings por aplicación y clave: "APLICACION.CLAVE").
    /// </summary>
    public static class AccessPoint
    {
        public static ConnectionStringSettings ObtenerEntrada(String App, String Clave)
        {
            ConnectionStringSettings entrada = ConfigurationManager.ConnectionStrings[App + "." + Clave];
            if (entrada == null)
            {
                throw new EasyExcepcion("No existe el parámetro de conexión " + App + "." + Clave, null);
            }
            return entrada;
        }

        public static String GetParametro(String App, String Clave)
        {
            return ObtenerEntrada(App, Clave).ConnectionString;
        }
    }
}
