using System;

namespace EasySoft.Excepciones
{
    /// <summary>
    /// Excepción de la capa de datos: un mensaje para el usuario y la causa original.
    /// </summary>
    public class EasyExcepcion : Exception
    {
        public EasyExcepcion(String mensaje, Exception interna)
            : base(mensaje, interna)
        {
        }
    }
}
