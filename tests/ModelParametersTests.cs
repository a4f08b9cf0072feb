/*
 * Defines TestModelParameters, a ModelParameters over a small description of seven properties, and
 * tests how ModelParameters maps public names to engine names, reads a dependency map and, through
 * CarInsModelParameters, loads each car product's description. TestModelParameters has two ways
 * in: with a folder it copies the embedded TestModel.vpm there and loads the description at once;
 * without one it has no model file, and the tests call LoadProperties or LoadDescription
 * themselves.
 */
using System.IO;
using System.Xml;
using Rentador.Vpms;
using Xunit;

namespace Rentador.Vpms.Tests
{
    public class TestModelParameters : ModelParameters
    {
        /// <summary>
        /// Leaves the properties unloaded; callers load them from a file or from Description.
        /// </summary>
        public TestModelParameters()
        {
        }

        /// <summary>
        /// Copies the embedded model to modelDirectoryName, as a model assembly does.
        /// </summary>
        public TestModelParameters(string modelDirectoryName)
            : base(typeof(TestModelParameters).Assembly, "Rentador.Vpms.Tests", modelDirectoryName, "TestModel.vpm")
        {
            // Properties are loaded right after the base constructor, so a handler built on this
            // object can resolve public names straight away.
            LoadDescription();
        }

        public void LoadDescription()
        {
            XmlDocument description = new XmlDocument();
            description.LoadXml(ModelParametersTests.Description);
            // Here LoadProperties takes an XmlDocument; NamesMapBothWaysKeepingTheIndex gives it a
            // file path holding the same Description.
            LoadProperties(description);
        }

        public override string ProductName
        {
            get { return "Test"; }
        }
    }

    public class ModelParametersTests
    {
        /// <summary>
        /// Type is Compute, InputOnly or Choice; the handler tests use Hiba as a variable whose
        /// rule fails and Torolt as one the engine does not accept.
        /// </summary>
        public const string Description =
            "<Model><Properties>" +
            "<Property Name='Dij' VpmsVariable='o_num_Dij' Type='Compute' />" +
            "<Property Name='Bonus' VpmsVariable='i_num_Bonus' Type='InputOnly' />" +
            "<Property Name='Fizetes' VpmsVariable='i_str_Fizetes' Type='Choice' />" +
            "<Property Name='Rendszam' VpmsVariable='i_str_Rendszam' Type='InputOnly' />" +
            "<Property Name='Kedvezmeny' VpmsVariable='o_num_Kedvezmeny' Type='Compute' />" +
            "<Property Name='Hiba' VpmsVariable='o_num_Hiba' Type='Compute' />" +
            "<Property Name='Torolt' VpmsVariable='o_num_Torolt' Type='Compute' />" +
            "</Properties></Model>";

        [Fact]
        public void NamesMapBothWaysKeepingTheIndex()
        {
            // The file is deleted as soon as it is loaded, so the properties must not depend on it
            // staying.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Description);
            TestModelParameters parameters = new TestModelParameters();
            parameters.LoadProperties(file);
            File.Delete(file);

            // An index suffix is carried both ways: o_num_Dij[2] maps to Dij[2] and back with
            // Index "2", Dij alone has none, and Contains splits "(1)" off Bonus(1) as the
            // postfix.
            Assert.Equal("Dij[2]", parameters.GetPublicName("o_num_Dij[2]"));
            ModelProperty property = parameters.GetModelProperty("Dij[2]");
            Assert.Equal("o_num_Dij[2]", property.VpmsName);
            Assert.Equal("2", property.Index);
            Assert.Equal("o_num_Dij", parameters.GetModelProperty("Dij").VpmsName);
            string postFix;
            Assert.True(parameters.Contains("Bonus(1)", out postFix));
            Assert.Equal("(1)", postFix);
            Assert.Contains("Fizetes", parameters.GetPublicNames());

            // An unknown public name throws, while an unknown engine name with false as the second
            // argument gives an empty string instead.
            VpmsException unknown = Assert.ThrowsAny<VpmsException>(() => parameters.GetModelProperty("Ismeretlen"));
            Assert.Equal("Undefined public name.", unknown.Message);
            Assert.Equal(string.Empty, parameters.GetPublicName("o_num_Nincs", false));
        }

        [Fact]
        public void DependencyMapIsTypedByAttribute()
        {
            TestModelParameters parameters = new TestModelParameters();
            parameters.LoadDescription();
            // Without a map, Dij has nothing to wait for.
            Assert.True(parameters.IsReadyToCompute(parameters.GetModelProperty("Dij")));

            // The ATTR kind decides the relation: "default" ties Dij's default to Bonus and
            // "select" ties Fizetes's items to it; neither is a value dependency, yet IsDependOn
            // holds for the default one, only in the Bonus-to-Dij direction, and GetDependencies
            // lists Fizetes.
            XmlDocument map = new XmlDocument();
            map.LoadXml("<MAP><ATTRIBUTE ID='i_num_Bonus'>" +
                        "<ATTR Properties='default'>o_num_Dij</ATTR>" +
                        "<ATTR Properties='select'>i_str_Fizetes</ATTR>" +
                        "</ATTRIBUTE></MAP>");
            parameters.LoadDependencies(map);

            ModelProperty bonus = parameters.GetModelProperty("Bonus");
            ModelProperty dij = parameters.GetModelProperty("Dij");
            ModelProperty fizetes = parameters.GetModelProperty("Fizetes");
            Assert.True(parameters.IsDependOn(dij, bonus));
            Assert.False(parameters.IsDependOn(bonus, dij));
            Assert.True(parameters.IsDependOnDefault(dij, bonus));
            Assert.False(parameters.IsDependOnDefault(fizetes, bonus));
            Assert.True(parameters.IsDependOnItems(fizetes, bonus));
            Assert.False(parameters.IsDependOnValue(dij, bonus));
            Assert.True(parameters.GetDependencies(bonus).Contains(fizetes));
        }

        [Fact]
        public void CarInsParametersLoadTheProductDescription()
        {
            // Product 1 has KgfbDij and product 0 has CascoDij; every name in the preprocessing
            // list must resolve, PrintProcessWork exists for both, and the first constructor
            // argument comes back as ModelHandler.Handler.
            foreach (int product in new[] { 0, 1 })
            {
                using (CarInsModelParameters parameters = new CarInsModelParameters(1, product))
                {
                    string postFix;
                    Assert.Equal(product == 1, parameters.Contains("KgfbDij", out postFix));
                    Assert.Equal(product != 1, parameters.Contains("CascoDij", out postFix));
                    Assert.Equal(1, parameters.ModelHandler.Handler);
                    foreach (string name in parameters.GetOfferDataModelPropertyPublicNameListForOutputPreprocessing())
                    {
                        Assert.True(parameters.Contains(name, out postFix), name);
                    }
                    Assert.True(parameters.Contains("PrintProcessWork", out postFix));
                }
            }
        }
    }
}
