/*
 * Exception pairing a message with the id of the variable it concerns, set once by its only
 * constructor.
 */
using System;

namespace Rentador.Vpms
{
    [Serializable]
    public class BadValueException : VpmsException
    {
        private string variableId = string.Empty;

        public BadValueException(string variableId, string message):base(message)
        {
            this.variableId = variableId;
        }

        public string VariableId
        {
            get { return variableId; }
        }
    }
}
