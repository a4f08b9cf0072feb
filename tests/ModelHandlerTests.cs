/*
 * Exercises ModelHandler against a model session: reading and writing by public or engine name,
 * typed reads and writes, the errors a handler records or throws, defaults, choice lists,
 * relevance checks and Dispose. A further test drives ModelParameters readiness through the engine
 * variables f_GetMissingAttributes and f_IsReadyToCompute. The last test loads parameters by type
 * name from the test assembly and checks when the embedded model is copied over an existing file.
 * Each handler is built on a TestModelParameters aimed at a fresh temporary folder, so no test
 * sees another's model copy.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Rentador.Types;
using Rentador.Vpms;
using Xunit;

namespace Rentador.Vpms.Tests
{
    public class ModelHandlerTests
    {
        /// <summary>
        /// Imported only to probe a handle after Dispose; the test expects 0 from it once the
        /// handler has closed the session.
        /// </summary>
        [DllImport("VpmsDl32.dll")]
        private static extern int closesession(int handle);

        /// <summary>
        /// Only builds the path; nothing is created here, so the model copy that
        /// TestModelParameters makes goes into a folder no other test uses.
        /// </summary>
        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        [Fact]
        public void SessionSetsComputesAndChecks()
        {
            ModelHandler handler = new ModelHandler(new TestModelParameters(NewFolder()));
            IModelParameters parameters = handler.ModelParameters;
            // Public names (Bonus) and engine names (o_num_Dij) reach the same session, and the
            // ref overloads parse the returned text, so "7" becomes the int 7 and "12345.5" the
            // float 12345.5.
            handler.SetAttribute("Bonus", "7");
            Assert.Equal("7", handler.Compute("Bonus"));
            Assert.Equal("12345.5", handler.ComputeDirect("o_num_Dij"));
            int bonus = 0;
            handler.Compute(ref bonus, parameters.GetModelProperty("Bonus"));
            Assert.Equal(7, bonus);
            float dij = 0;
            handler.Compute(ref dij, parameters.GetModelProperty("Dij"));
            Assert.Equal(12345.5f, dij);
            // hu-HU writes decimals with a comma; switching to it while setting 2.5f shows the
            // value reaches the engine as "2.5", not "2,5". The culture is restored before the
            // assertion.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("hu-HU");
            handler.SetAttribute(parameters.GetModelProperty("Dij"), (float?)2.5f);
            CultureInfo.CurrentCulture = culture;
            Assert.Equal("2.5", handler.ComputeDirect("o_num_Dij"));

            // With CheckAttributeImmediately on, a rejected value does not throw: ModelError gets
            // code SetValue, the engine's message and the public name as SourceControlId, and the
            // accepted Bonus set that follows clears it again.
            handler.CheckAttributeImmediately = true;
            handler.SetAttribute(parameters.GetModelProperty("Rendszam"), "ABC");
            Assert.Equal((int)VpmsErrorCode.SetValue, handler.ModelError.Code);
            Assert.Equal("Invalid plate number", handler.ModelError.Message);
            Assert.Equal("Rendszam", handler.ModelError.SourceControlId);
            handler.SetAttribute(parameters.GetModelProperty("Bonus"), (int?)4);
            Assert.False(handler.ModelError.IsError());
            // Torolt is declared as a Compute property, and the engine refuses it as input; the
            // message names the engine variable while SourceControlId keeps the public name.
            handler.SetAttribute("Torolt", "1");
            Assert.Equal((int)VpmsErrorCode.SetValue, handler.ModelError.Code);
            Assert.Equal("The value '1' cannot be set for 'o_num_Torolt'.", handler.ModelError.Message);
            Assert.Equal("Torolt", handler.ModelError.SourceControlId);

            // GetDefault only reads the default; SetDefault writes it, so Compute gives "5"
            // instead of the 4 set above, and the test then expects GetState to give "2".
            Assert.Equal("5", handler.GetDefault("Bonus"));
            Assert.True(handler.SetDefault("Bonus"));
            Assert.Equal("5", handler.Compute("Bonus"));
            Assert.Equal("2", handler.GetState(parameters.GetModelProperty("Bonus")));

            // The list keeps the engine's item order and default key, and a second call gives the
            // same two items rather than a grown list.
            ChoiceItemList fizetes = handler.Choice("Fizetes");
            Assert.Equal(new[] { "Y", "Q" }, fizetes.Select(item => item.Key));
            Assert.Equal("Quarterly", fizetes[1].Value);
            Assert.Equal("Q", fizetes.DefaultKey);
            Assert.Equal(2, handler.Choice("Fizetes").Count);

            // The check is directional: for these properties it is false one way round and true
            // the other.
            Assert.False(handler.IsRelevantAttributes("Dij", "Bonus"));
            Assert.True(handler.IsRelevantAttributes("Bonus", "Dij"));

            // On a failing rule ComputeDirect throws a VpmsModelException with code Compute, while
            // ComputeDirectWOE returns null and leaves the same details in ModelError.
            VpmsModelException error = Assert.Throws<VpmsModelException>(() => handler.ComputeDirect("o_num_Hiba"));
            Assert.Equal((int)VpmsErrorCode.Compute, error.Details.Code);
            Assert.Equal("Rule failed", error.Details.Message);
            Assert.Equal("Hiba", error.Details.SourceControlId);
            Assert.Null(handler.ComputeDirectWOE("o_num_Hiba"));
            Assert.Equal("Rule failed", handler.ModelError.Message);
        }

        [Fact]
        public void EngineAnswersAreRecordedByKind()
        {
            ModelHandler handler = new ModelHandler(new TestModelParameters(NewFolder()));
            // Declared without a value: the engine's default stands in.
            Assert.Equal("Q", handler.ComputeDirect("i_str_Fizetes"));

            // An undefined engine answer gives code UndefinedModelValue with the public name as
            // SourceControlId; the test expects Bonus as RefControlId.
            VpmsModelException missing = Assert.Throws<VpmsModelException>(() => handler.ComputeDirect("o_num_Kedvezmeny"));
            Assert.Equal((int)VpmsErrorCode.UndefinedModelValue, missing.Details.Code);
            Assert.Equal("Kedvezmeny", missing.Details.SourceControlId);
            Assert.Equal("Bonus", missing.Details.RefControlId);
            Assert.Null(handler.ComputeDirectWOE("o_num_Kedvezmeny"));
            Assert.Equal((int)VpmsErrorCode.UndefinedModelValue, handler.ModelError.Code);

            // A variable the engine does not know is reported with code Compute and the engine's
            // own text; Compute by public name gives an empty string for a failing rule, and
            // ChoiceDirect gives null for a Compute variable.
            VpmsModelException unknown = Assert.Throws<VpmsModelException>(() => handler.ComputeDirect("o_num_Torolt"));
            Assert.Equal("compute: unknown attribute", unknown.Details.Message);
            Assert.Null(handler.ComputeDirectWOE("o_num_Torolt"));
            Assert.Equal((int)VpmsErrorCode.Compute, handler.ModelError.Code);
            Assert.Equal(string.Empty, handler.Compute("Hiba"));
            Assert.Null(handler.ChoiceDirect("o_num_Dij"));
            // With Torolt as the second argument it throws, and ModelError then holds
            // UndefinedModelValue instead of the Compute code left by the calls before.
            Assert.Throws<VpmsModelException>(() => handler.IsRelevantAttributes("Dij", "Torolt"));
            Assert.Equal((int)VpmsErrorCode.UndefinedModelValue, handler.ModelError.Code);

            // The parameterless TestModelParameters gives the handler no model file, so the
            // constructor itself throws.
            VpmsException noFile = Assert.Throws<VpmsException>(() => new ModelHandler(new TestModelParameters()));
            Assert.StartsWith("Model file not found:", noFile.Message);

            // The handler opened the session, so Dispose closes it.
            int handle = handler.Handler;
            // The handle is copied before Dispose so it can still be passed to closesession
            // afterwards.
            handler.Dispose();
            Assert.Equal(0, closesession(handle));
        }

        [Fact]
        public void ReadinessFollowsTheMissingAttributes()
        {
            ModelHandler handler = new ModelHandler(new TestModelParameters(NewFolder()));
            ModelParameters parameters = (ModelParameters)handler.ModelParameters;
            // A freshly loaded model counts as ready before any engine variable says otherwise.
            Assert.True(parameters.IsReadyToCompute());
            // In this map the default of Fizetes and the value of Dij both depend on Bonus, so
            // once the engine lists i_num_Bonus as missing neither is ready, while Kedvezmeny,
            // which has no dependency, still is.
            XmlDocument map = new XmlDocument();
            map.LoadXml("<MAP><ATTRIBUTE ID='i_num_Bonus'>" +
                        "<ATTR Properties='default'>i_str_Fizetes</ATTR><VALUE>o_num_Dij</VALUE>" +
                        "</ATTRIBUTE></MAP>");
            parameters.LoadDependencies(map);
            ModelProperty fizetes = parameters.GetModelProperty("Fizetes");

            // The readiness checks read the missing list back from this engine variable, so
            // writing it straight into the session controls them.
            handler.SetAttributeDirect("f_GetMissingAttributes", "i_num_Bonus;");
            Assert.False(parameters.IsReadyToCompute(parameters.GetModelProperty("Dij")));
            Assert.True(parameters.IsReadyToCompute(parameters.GetModelProperty("Kedvezmeny")));
            Assert.False(parameters.IsReadyToCompute(fizetes, DependType.Default));
            // SetDefault refuses while a dependency of the default is missing, and succeeds,
            // marking the property Initialized, once the list is empty.
            Assert.False(handler.SetDefault(fizetes));

            handler.SetAttributeDirect("f_GetMissingAttributes", "");
            Assert.True(parameters.IsReadyToCompute(fizetes, DependType.Default));
            Assert.True(handler.SetDefault(fizetes));
            Assert.Equal(true, fizetes.Initialized);
            // A "0" here makes the whole-model check false even with nothing missing.
            handler.SetAttributeDirect("f_IsReadyToCompute", "0");
            Assert.False(parameters.IsReadyToCompute());
        }

        [Fact]
        public void ModelParametersComeFromAModelAssembly()
        {
            string folder = NewFolder();
            string assemblyFile = typeof(TestModelParameters).Assembly.Location;
            ModelParameters loaded = ModelParameters.GetModelParameters(assemblyFile, "TestModelParameters", folder);
            // The copy's name joins the model base name with the assembly version, and it holds
            // the embedded model text.
            string copy = Path.Combine(folder, "TestModel_" + typeof(TestModelParameters).Assembly.GetName().Version + ".vpm");
            Assert.Equal(copy, loaded.ModelFileName);
            Assert.Contains("o_num_Dij=12345.5", File.ReadAllText(copy));
            // A type name the assembly lacks gives an ArgumentException.
            Assert.Throws<ArgumentException>(() => ModelParameters.GetModelParameters(assemblyFile, "Nincs", folder));

            // The copy is kept when its write time lies in the future and replaced by the embedded
            // model when it is old, so the refresh is decided by file time, not by content.
            File.WriteAllText(copy, "newer");
            File.SetLastWriteTime(copy, DateTime.Now.AddDays(1));
            new TestModelParameters(folder);
            Assert.Equal("newer", File.ReadAllText(copy));
            File.SetLastWriteTime(copy, new DateTime(2000, 1, 1));
            new TestModelParameters(folder);
            Assert.Contains("o_num_Dij=12345.5", File.ReadAllText(copy));
        }
    }
}
