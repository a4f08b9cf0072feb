/*
 * Internal exception that carries the ModelProperty it concerns; both constructors store it
 * through Initialize, and it stays settable afterwards.
 */
using System;

namespace Rentador.Vpms
{
    [Serializable]
    internal class ModelPropertyException : VpmsException
    {
        private ModelProperty undefinedProperty;

        public ModelPropertyException(ModelProperty undefinedProperty)
            : base()
        {
            Initialize(undefinedProperty);
        }

        public ModelPropertyException(ModelProperty undefinedProperty, string message)
            : base(message)
        {
            Initialize(undefinedProperty);
        }

        private void Initialize(ModelProperty undefinedProperty)
        {
            UndefinedProperty = undefinedProperty;
        }

        public ModelProperty UndefinedProperty
        {
            get { return undefinedProperty; }
            set { undefinedProperty = value; }
        }

        /// <summary>
        /// Replaces the default text, which would include the type and stack trace, with the
        /// message, the word Undefined and the property's string form.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} Undefined {1}", Message, UndefinedProperty);
        }
    }
}
