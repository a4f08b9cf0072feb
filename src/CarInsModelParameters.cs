/*
 * Builds the car-insurance parameter set by reading property descriptions from two embedded XML
 * resources into the same instance: a shared one first, then a product-specific one. It then binds
 * a ModelHandler to the given model handle and to this instance. It also supplies a fixed list of
 * public property names used for output preprocessing.
 */
using System.Collections.Generic;
using Rentador.Types;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Rentador.Vpms
{
    public class CarInsModelParameters : ModelParameters, IModelParametersOfferData
    {
        public List<string> GetOfferDataModelPropertyPublicNameListForOutputPreprocessing()
        {
            return new List<string> { "Rendszam", "Alvazszam", "ElozoEsemenyekKodja", "Kirendeltseg",
                                      "UgyfelAlairasDatum","Tulajdonos.AzonositoSzam",
                                      "VanUzembentarto","Uzembentarto.AzonositoSzam", };
        }

        public CarInsModelParameters(int modelHandle, int productNum)
            : base("")
        {
            // A resource that is not embedded gives a null stream, on which XmlReader.Create
            // throws.
            XmlReader r = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Rentador.Vpms.CarInsuranceDescription.xml"));
            LoadProperties(r);
            r.Close();
            r = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream("Rentador.Vpms." + (productNum == 1 ? "Kgfb" : "Casco") + "Description.xml"));
            LoadProperties(r);
            r.Close();
            ModelHandler = new ModelHandler(modelHandle, this);
        }

        public override string ProductName
        {
            get
            {
                return "CarIns";
            }
        }
    }
}
