/*
 * Exception carrying a message plus the SerialNumberType it concerns, fixed at construction and
 * exposed read-only.
 */
using System;

namespace Rentador.Vpms
{
    [Serializable]
    public class SerialNumberNotFoundException : VpmsException
    {
        private SerialNumberType serialNumberType;

        public SerialNumberNotFoundException(SerialNumberType serialNumberType, string message)
            : base(message)
        {
            this.serialNumberType = serialNumberType;
        }
        public SerialNumberType SerialNumberType
        {
            get { return serialNumberType; }
        }
    }
}
