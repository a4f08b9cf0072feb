/*
 * Checks two things about the error types: exception messages are fixed text with the given field
 * name and value filled in, and a VpmsError survives an XmlSerializer round trip under upper-case
 * element names, with its ToString unchanged by deserialisation and by Clone.
 */
using System.IO;
using System.Xml.Serialization;
using Rentador.Vpms;
using Xunit;

namespace Rentador.Vpms.Tests
{
    public class ErrorTests
    {
        [Fact]
        public void MessagesComeFromTheResources()
        {
            Assert.Equal("The field 'Rendszam' does not exist.", new FieldNotExistException("Rendszam").Message);
            Assert.Equal("The value 'x' of the field 'Dij' has the wrong type.", new ValueTypeException("Dij", "x", null).Message);
        }

        [Fact]
        public void VpmsErrorSerialisesWithUpperCaseNames()
        {
            // RefControlId is set through the initializer, so the object being serialised carries
            // a value beyond the three constructor arguments.
            VpmsError error = new VpmsError(1002, "compute: hiba", "Dij") { RefControlId = "Bonus" };
            XmlSerializer serializer = new XmlSerializer(typeof(VpmsError));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, error);
            Assert.Contains("<CODE>1002</CODE>", writer.ToString());
            Assert.Contains("<MESSAGE>compute: hiba</MESSAGE>", writer.ToString());

            VpmsError read = (VpmsError)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(error.ToString(), read.ToString());
            Assert.Equal(error.ToString(), error.Clone().ToString());
        }
    }
}
