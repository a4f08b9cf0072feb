/*
 * Exception holding the ModelHandler and VpmsError details it was raised with; ToString returns
 * only the details' text, so no type name or stack trace appears.
 */
using System;

namespace Rentador.Vpms
{
    [Serializable]
    public class VpmsModelException : VpmsException
    {
        private VpmsError details;
        private ModelHandler modelHandler;

        public VpmsModelException(ModelHandler modelHandler, VpmsError details)
            : base()
        {
            this.modelHandler = modelHandler;
            this.details = details;
        }
        
        public ModelHandler ModelHandler
        {
            get { return modelHandler; }
        }

        public VpmsError Details
        {
            get { return details; }
        }

        public override string ToString()
        {
            return details.ToString();
        }
    }
}
