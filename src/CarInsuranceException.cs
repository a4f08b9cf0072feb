/*
 * Four serializable exceptions derived from CarInsuranceException, each building its message from
 * a Resources format string and a field name. ValueTypeException and InvalidImageException also
 * format the given value and wrap the inner exception, and both use the ValueTypeError template.
 */
using System;

namespace Rentador.Vpms
{
    [Serializable]
    public class FieldNotExistException : CarInsuranceException
    {
        public FieldNotExistException(string fieldName)
            : base(string.Format(Resources.FieldNotExistError, fieldName))
        {
        }
    }

    [Serializable]
    public class InvalidStructureException : CarInsuranceException
    {
        public InvalidStructureException(string fieldName)
            : base(string.Format(Resources.InvalidStructureError, fieldName))
        {
        }
    }

    [Serializable]
    public class ValueTypeException : CarInsuranceException
    {
        public ValueTypeException(string fieldName, string value, Exception innerException)
            : base(string.Format(Resources.ValueTypeError, fieldName, value), innerException) { }
    }

    [Serializable]
    public class InvalidImageException : CarInsuranceException
    {
        public InvalidImageException(string fieldName, string value, Exception innerException)
            : base(string.Format(Resources.ValueTypeError, fieldName, value), innerException) { }
    }
}
