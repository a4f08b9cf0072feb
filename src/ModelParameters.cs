namespace Rentador.Vpms
{
    using Rentador.Types;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;

    public abstract class ModelParameters : IModelParameters, IDisposable
    {
        /// <summary>
        /// Separator of the list returned by the model function "f_GetMissingAttributes"; empty
        /// pieces are dropped when it is split, so a trailing ';' adds no entry.
        /// </summary>
        private static char[] missingAttributesSeparator = { ';' };

        /// <summary>
        /// Publikus nevek -> ModelProperty(ök)
        /// </summary>
        protected ModelPropertyTable publicNameToPropertyTable;

        /// <summary>
        /// Vpms nevek -> ModelProperty(ök)
        /// </summary>
        protected ModelPropertyTable vpmsNameToPropertyTable;

        /// <summary>
        /// Vpms változó -> függő változók
        /// </summary>
        protected ModelPropertyTable dependenciesTable;

        /// <summary>
        /// Filled by LoadDependencies only for links whose "Properties" attribute mentions default;
        /// read by IsDependOn with DependType.Default, where ComputingDefault and Initialized
        /// further decide the answer.
        /// </summary>
        protected ModelPropertyTable defaultDependenciesTable;

        /// <summary>
        /// Links whose "Properties" attribute mentions status; read for DependType.State.
        /// </summary>
        protected ModelPropertyTable stateDependenciesTable;

        /// <summary>
        /// Links whose "Properties" attribute mentions filter, select, table or vector; read for
        /// DependType.Items.
        /// </summary>
        protected ModelPropertyTable itemsDependenciesTable;

        /// <summary>
        /// Links from any child node not named ATTR, plus ATTR links whose "Properties" attribute
        /// mentions check; read for DependType.Value.
        /// </summary>
        protected ModelPropertyTable valueDependenciesTable;

        /// <summary>
        /// Null until assigned through the ModelHandler property; the parameterless
        /// IsReadyToCompute swallows the resulting exception and answers false, while the other two
        /// overloads throw unless no dependencies are loaded.
        /// </summary>
        protected ModelHandler modelHandler;

        /// <summary>
        /// Memo for the two-argument IsDependOn; entries are never removed except by Dispose, so
        /// answers cached before LoadDependencies runs stay in force afterwards.
        /// </summary>
        protected Dictionary<string, bool> cacheForIsDependOn;

        /// <summary>
        /// Properties registered but not yet handled by InitializeProperties, which empties it;
        /// LoadDependencies matches XML entries only against this list, so it must run before that.
        /// </summary>
        private ModelPropertyList modelProperties;

        protected string modelFileName = string.Empty;
        /// <summary>
        /// Set only by the ModelFileName setter; stays false when no model file was given.
        /// </summary>
        private bool hasModelFile;

        /// <summary>
        /// A null or empty name leaves ModelFileName empty and HasModelFile false; any other name
        /// must point to an existing file or the setter throws FileNotFoundException.
        /// </summary>
        public ModelParameters(string modelFileName)
            : this()
        {
            if (!string.IsNullOrEmpty(modelFileName))
            {
                ModelFileName = modelFileName;
            }
        }

        /// <summary>
        /// Same as the five-argument constructor with the assembly version added to the copied file
        /// name.
        /// </summary>
        public ModelParameters(Assembly assembly, string resourcePath, string modelDirectoryName, string modelName)
            : this(assembly, resourcePath, modelDirectoryName, modelName, true)
        {
        }

        /// <summary>
        /// The resource is looked up under "&lt;resourcePath&gt;.&lt;modelName&gt;", always without
        /// the version, and copied to modelDirectoryName; if the resource is absent nothing is
        /// written and the ModelFileName setter throws unless an earlier copy already exists.
        /// </summary>
        public ModelParameters(Assembly assembly, string resourcePath, string modelDirectoryName, string modelName, bool includeAssemblyVersionInModelFileName)
            : this()
        {
            // CreateDirectory does nothing when the directory already exists, so repeated
            // construction is fine.
            Directory.CreateDirectory(modelDirectoryName);
            string outputFileName = includeAssemblyVersionInModelFileName ? FileNameWithVersion(modelName, assembly.GetName().Version) : modelName;
            string fullOutputFileName = Path.Combine(modelDirectoryName, outputFileName);
            CopyResourceToFile(assembly, resourcePath + "." + modelName, fullOutputFileName);
            ModelFileName = fullOutputFileName;
        }

        public ModelParameters()
        {
            // All tables start empty; the derived constructor or the Load methods fill them.
            publicNameToPropertyTable = new ModelPropertyTable();
            vpmsNameToPropertyTable = new ModelPropertyTable();
            dependenciesTable = new ModelPropertyTable();
            defaultDependenciesTable = new ModelPropertyTable();
            stateDependenciesTable = new ModelPropertyTable();
            itemsDependenciesTable = new ModelPropertyTable();
            valueDependenciesTable = new ModelPropertyTable();
            modelProperties = new ModelPropertyList(200);

            cacheForIsDependOn = new Dictionary<string, bool>();

            // Every instance starts with this one property registered, of type Compute through the
            // two-argument AddVariable.
            AddVariable("VerzioDatum", "o_d_Verzio");
        }

        /// <summary>
        /// Loads the assembly, takes the first type in GetTypes order whose simple name equals
        /// className (case-sensitive, namespace ignored) and that derives from ModelParameters, and
        /// builds it through a constructor taking one string; Activator throws if that type has no
        /// such constructor.
        /// </summary>
        public static ModelParameters GetModelParameters(string assemblyFileName, string className, string modelDirectoryName)
        {
            if (!File.Exists(assemblyFileName))
            {
                throw new FileNotFoundException("Not found dll!", assemblyFileName);
            }

            var assembly = Assembly.LoadFrom(assemblyFileName);
            foreach (var type in assembly.GetTypes())
            {
                if (type.Name == className && typeof(ModelParameters).IsAssignableFrom(type))
                {
                    return (ModelParameters)Activator.CreateInstance(type, modelDirectoryName);
                }
            }

            throw new ArgumentException(string.Format("Not found specified class ('{0}') in the {1} assembly!", className, assemblyFileName), className);
        }

        /// <summary>
        /// Same search as the three-argument factory, but the matching type needs a constructor
        /// taking the directory name and the connection string.
        /// </summary>
        public static ModelParameters GetModelParameters(string assemblyFileName, string className, string modelDirectoryName, string connectionString)
        {
            if (!File.Exists(assemblyFileName))
            {
                throw new FileNotFoundException("Not found dll!", assemblyFileName);
            }

            var assembly = Assembly.LoadFrom(assemblyFileName);
            foreach (var type in assembly.GetTypes())
            {
                if (type.Name == className && typeof(ModelParameters).IsAssignableFrom(type))
                {
                    return (ModelParameters)Activator.CreateInstance(type, modelDirectoryName, connectionString);
                }
            }

            throw new ArgumentException(string.Format("Not found specified class ('{0}') in the {1} assembly!", className, assemblyFileName), className);
        }

        /// <summary>
        /// Same search again; the matching type needs a constructor taking directory name,
        /// connection string and the bool in that order.
        /// </summary>
        public static ModelParameters GetModelParameters(string assemblyFileName, string className, string modelDirectoryName, string connectionString, bool includeAssemblyVersionInModelFileName)
        {
            if (!File.Exists(assemblyFileName))
            {
                throw new FileNotFoundException("Not found dll!", assemblyFileName);
            }

            var assembly = Assembly.LoadFrom(assemblyFileName);
            foreach (var type in assembly.GetTypes())
            {
                if (type.Name == className && typeof(ModelParameters).IsAssignableFrom(type))
                {
                    return (ModelParameters)Activator.CreateInstance(type, modelDirectoryName, connectionString, includeAssemblyVersionInModelFileName);
                }
            }

            throw new ArgumentException(string.Format("Not found specified class ('{0}') in the {1} assembly!", className, assemblyFileName), className);
        }

        private static string FileNameWithVersion(string fileName, Version version)
        {
            // Keeps any directory part of fileName and inserts "_" plus the full version before
            // the extension; a name without an extension just gets the suffix appended.
            return Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_" + version.ToString() + Path.GetExtension(fileName));
        }

        ///<summary>Copies the embedded resource from the assembly to an output directory.</summary>
        private static void CopyResourceToFile(Assembly assembly, string resourcePath, string outputFileName)
        {
            using (var rs = assembly.GetManifestResourceStream(resourcePath))
            {
                // A null stream means the assembly has no resource of that name, and the copy is
                // silently skipped.
                if (rs != null)
                {
                    // Convert.ToInt32 throws OverflowException for a resource of 2 GB or more.
                    int rlen = Convert.ToInt32(rs.Length);

                    try
                    {
                        // An existing copy is kept when it is at least as new as the assembly
                        // file, so only a newer assembly build overwrites it.
                        if (File.Exists(outputFileName))
                        {
                            var output = new FileInfo(outputFileName);
                            var input = new FileInfo(assembly.Location);

                            if (output == null || input == null || output.LastWriteTime >= input.LastWriteTime)
                            {
                                return;
                            }
                        }

                        // The whole resource is read into one buffer before the output file is
                        // opened.
                        byte[] rbytes = new byte[rlen];
                        rs.Read(rbytes, 0, rlen);
                        rs.Close();

                        // FileMode.Create truncates an existing file, so an older copy is fully
                        // replaced.
                        using (var fs = new FileStream(outputFileName, FileMode.Create))
                        {
                            fs.Write(rbytes, 0, rlen);
                            fs.Close();
                        }
                    }
                    finally
                    {
                        rs.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Empties every table, the pending list and the cache, so later lookups find nothing and
        /// the dependency checks return false, true or throw as on an empty instance.
        /// </summary>
        public void Dispose()
        {
            publicNameToPropertyTable.Dispose();
            vpmsNameToPropertyTable.Dispose();
            dependenciesTable.Dispose();
            defaultDependenciesTable.Dispose();
            stateDependenciesTable.Dispose();
            itemsDependenciesTable.Dispose();
            valueDependenciesTable.Dispose();
            modelProperties.Dispose();
            cacheForIsDependOn.Clear();
        }

        #region Model property operations

        /// <summary>
        /// Contains rewrites vpmsName to its base form and yields the stripped postfix; an unknown
        /// base throws or, with throwException false, returns an empty string.
        /// </summary>
        public string GetPublicName(string vpmsName, PropertyType propertyType, bool throwException)
        {
            string ret = string.Empty;
            string vpmsNameOriginal = vpmsName;
            string postFix;
            if (!vpmsNameToPropertyTable.Contains(ref vpmsName, out postFix))
            {
                if (throwException)
                {
                    // The exception carries the name with the postfix already removed, not the
                    // name the caller passed.
                    throw new ModelPropertyException(new ModelProperty(null, vpmsName, propertyType, SpecialProperties.Nothing), Resources.ModelParameters_UndefinedVpmsNameError);
                }
            }
            else
            {
                ModelPropertyList vpmsNameToPropertyList = vpmsNameToPropertyTable[vpmsName];
                // When several properties share the base name and a postfix was given, the one
                // whose stored VpmsName equals the full original name wins and its Name is
                // returned as is; if none matches the result is an empty string.
                if (vpmsNameToPropertyList.Count > 1 && !string.IsNullOrEmpty(postFix))
                {
                    foreach (var modelProperty in vpmsNameToPropertyList)
                    {
                        if (modelProperty.VpmsName == vpmsNameOriginal)
                        {
                            ret = modelProperty.Name;
                            break;
                        }
                    }
                }
                else
                {
                    // Otherwise the list picks by propertyType and the postfix is appended, e.g.
                    // base entry Name "A" and postfix P give "A" followed by P.
                    ret = vpmsNameToPropertyList.GetItem(propertyType).Name + postFix;
                }
            }

            return ret;
        }

        public string GetPublicName(string vpmsName, PropertyType propertyType)
        {
            return GetPublicName(vpmsName, propertyType, true);
        }

        public string GetPublicName(string vpmsName)
        {
            return GetPublicName(vpmsName, PropertyType.Any, true);
        }

        public string GetPublicName(string vpmsName, bool throwException)
        {
            return GetPublicName(vpmsName, PropertyType.Any, throwException);
        }

        /// <summary>
        /// Visszaadja azt a modell tulajdonságot, amelyet a publikus név azonosít.
        /// </summary>
        /// <param name="publicName">A keresett modell tulajdonság publikus neve.</param>
        /// <returns>A keresett modell tulajdonság.</returns>
        public ModelProperty GetModelProperty(string publicName)
        {
            // PropertyType.Any lets the list return whichever entry it matches for that name
            // regardless of type.
            return GetModelProperty(publicName, PropertyType.Any);
        }

        /// <summary>
        /// Visszaadja azt a modell tulajdonságot, amelyet a publikus név azonosít.
        /// </summary>
        /// <param name="publicName">A keresett modell tulajdonság publikus neve.</param>
        /// <returns>A keresett modell tulajdonság.</returns>
        public ModelProperty GetModelProperty(string publicName, PropertyType propertyType)
        {
            string postFix;
            // publicName is rewritten to its base form; an unknown base always throws, unlike
            // GetPublicName which can return empty.
            if (!publicNameToPropertyTable.Contains(ref publicName, out postFix))
            {
                throw new ModelPropertyException(new ModelProperty(publicName, null, propertyType, SpecialProperties.Nothing), Resources.ModelParameters_UndefinedPublicNameError);
            }

            // Without a postfix the registered instance itself is returned, so changes made by the
            // caller alter the shared property held in every table.
            ModelProperty ret = publicNameToPropertyTable.GetItem(publicName).GetItem(propertyType);
            if (!string.IsNullOrEmpty(postFix))
            {
                // With a postfix a clone is changed instead, so the registered property keeps its
                // base names; both the public and the variable name receive the same postfix.
                ret = (ModelProperty)ret.Clone();
                ret.Name += postFix;
                ret.VpmsName += postFix;
            }

            return ret;
        }

        public Dictionary<string, ModelPropertyList>.KeyCollection GetPublicNames()
        {
            // Live view of the dictionary keys, which are base names without any postfix; it
            // changes as properties are added.
            return publicNameToPropertyTable.Keys;
        }

        public string ModelFileName
        {
            get
            {
                return modelFileName;
            }

            set
            {
                // The assignment inside the condition means a failed set leaves hasModelFile false
                // while modelFileName keeps its previous value.
                if (hasModelFile = File.Exists(value))
                {
                    modelFileName = value;
                }
                else
                {
                    throw new FileNotFoundException(Resources.ModelFileNotFoundError, value);
                }
            }
        }

        public bool HasModelFile()
        {
            return hasModelFile;
        }

        public ModelHandler ModelHandler { get { return modelHandler; } set { modelHandler = value; } }

        /// <summary>
        /// Derived classes must override this; the base getter always throws.
        /// </summary>
        public virtual string ProductName
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public bool Contains(string publicName, out string postFix)
        {
            // publicName is passed by value here, so the caller's string is left unchanged while
            // the stripped postfix is still returned.
            return publicNameToPropertyTable.Contains(ref publicName, out postFix);
        }

        #endregion
        #region Initialize model

        /// <summary>
        /// Empty hook for derived classes; the base does nothing.
        /// </summary>
        public virtual void InitializeModel()
        {
        }

        /// <summary>
        /// After visiting every pending property the list is emptied, so LoadDependencies called
        /// later finds no properties to match.
        /// </summary>
        public virtual void InitializeProperties()
        {
            modelProperties.ForEach(
                delegate(ModelProperty modelProperty)
                {
                    InitializeProperty(modelProperty);
                });
            modelProperties.Clear();
        }

        private void InitializeProperty(ModelProperty modelProperty)
        {
        }

        public virtual void CloseModel()
        {
        }

        /// <summary>
        /// True only when the model function returns exactly "1"; any exception, including a
        /// missing handler, is swallowed and answers false.
        /// </summary>
        public bool IsReadyToCompute()
        {
            bool isReady = false;
            try
            {
                isReady = modelHandler.ComputeDirect("f_IsReadyToCompute").Equals("1");
            }
            catch (Exception)
            {
            }

            return isReady;
        }

        public bool IsReadyToCompute(ModelProperty modelProperty)
        {
            // With no dependency data loaded every property counts as ready and the model is not
            // queried.
            if (dependenciesTable.Count == 0)
            {
                return true;
            }

            string[] missingAttributes = modelHandler.ComputeDirect("f_GetMissingAttributes")
                .Split(missingAttributesSeparator, StringSplitOptions.RemoveEmptyEntries);
            // The suffixed names below are compared with the dependent variable names stored for
            // each missing attribute, e.g. base "X" gives "X.select" and "X.check_own".
            string vpmsNameBase = modelProperty.VpmsNameBase;
            string select = vpmsNameBase + ".select";
            string table = vpmsNameBase + ".table";
            string filter = vpmsNameBase + ".filter";
            string check = vpmsNameBase + ".check";
            string check_own = vpmsNameBase + ".check_own";
            foreach (var missingAttribute in missingAttributes)
            {
                ModelPropertyList dependencies = GetDependencies(missingAttribute);
                // Missing attributes that have no entry in the dependency table cannot block this
                // property and are skipped.
                if (dependencies == null)
                {
                    continue;
                }

                // A Choice property is blocked only through its select, table or filter variables;
                // InputOnly and Compute through their own variable or check variables; any other
                // type is never blocked here.
                switch (modelProperty.Type)
                {
                    case PropertyType.Choice:
                        if (dependencies.ContainsVpmsName(select) || dependencies.ContainsVpmsName(table) ||
                            dependencies.ContainsVpmsName(filter))
                        {
                            return false;
                        }
                        break;
                    case PropertyType.InputOnly:
                    case PropertyType.Compute:
                        if (dependencies.ContainsVpmsName(modelProperty.VpmsName) || dependencies.ContainsVpmsName(check) ||
                            dependencies.ContainsVpmsName(check_own))
                        {
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        public bool IsReadyToCompute(ModelProperty modelProperty, DependType dependType)
        {
            if (dependenciesTable.Count == 0)
            {
                return true;
            }

            // Unlike the previous overload, every missing attribute is resolved to a registered
            // property, so a name that is not registered makes GetPublicName throw
            // ModelPropertyException.
            string[] missingAttributes = modelHandler.ComputeDirect("f_GetMissingAttributes")
                .Split(missingAttributesSeparator, StringSplitOptions.RemoveEmptyEntries);
            foreach (var missingAttribute in missingAttributes)
            {
                ModelProperty dependOnModelProperty = GetModelProperty(GetPublicName(missingAttribute));
                // The typed IsDependOn decides; results of this path are not cached.
                if (IsDependOn(modelProperty, dependOnModelProperty, dependType))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region ModelProperty operation

        protected void AddVariable(string publicName, string vpmsName)
        {
            // Properties registered without a type default to Compute.
            AddVariable(publicName, vpmsName, PropertyType.Compute);
        }

        protected void AddVariable(string publicName, string vpmsName, PropertyType propertyType)
        {
            AddVariable(publicName, vpmsName, propertyType, SpecialProperties.Nothing);
        }

        protected void AddVariable(string publicName, string vpmsName, PropertyType propertyType,
                                   SpecialProperties specialProperties)
        {
            ModelProperty modelProperty = new ModelProperty(publicName, vpmsName, propertyType,
                                                            specialProperties);
            AddVariable(modelProperty);
        }

        /// <summary>
        /// Both tables key by base name because GetItem strips the postfix, and a key holds a list,
        /// so several properties may share one public or variable name.
        /// </summary>
        protected void AddVariable(ModelProperty modelProperty)
        {
            publicNameToPropertyTable.Add(modelProperty.Name, modelProperty);
            vpmsNameToPropertyTable.Add(modelProperty.VpmsName, modelProperty);
            modelProperties.Add(modelProperty);
        }
        #endregion

        #region Load ModelProperties and dependencies
        public void LoadProperties(string fileName)
        {
            // Checked first so the caller gets a FileNotFoundException naming the file rather than
            // an XML loader error.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found!", fileName);
            }

            XmlDocument modelPropertiesXml = new XmlDocument();
            modelPropertiesXml.Load(fileName);
            LoadProperties(modelPropertiesXml);
        }

        public void LoadProperties(XmlReader descriptionReader)
        {
            XmlDocument modelPropertiesXml = new XmlDocument();
            modelPropertiesXml.Load(descriptionReader);
            LoadProperties(modelPropertiesXml);
        }

        public void LoadProperties(XmlDocument descriptionXml)
        {
            // Type text is parsed by the enum's member names; a value that names no member makes
            // the converter throw.
            TypeConverter converter = new EnumConverter(typeof(PropertyType));
            foreach (XmlNode propertyNode in descriptionXml.SelectNodes("/Model/Properties/Property"))
            {
                // Each Property element needs Name, VpmsVariable and Type attributes; GetNamedItem
                // returns null for a missing one and the InnerText access then fails.
                string publicName = propertyNode.Attributes.GetNamedItem("Name").InnerText;
                string vpmsName = propertyNode.Attributes.GetNamedItem("VpmsVariable").InnerText;
                PropertyType propertyType = (PropertyType)converter.ConvertFromString(propertyNode.Attributes.GetNamedItem("Type").InnerText);
                // Properties are added in document order with SpecialProperties.Nothing;
                // LoadDependencies adds flags later.
                AddVariable(publicName, vpmsName, propertyType);
            }
        }

        public void LoadDependencies(string fileName)
        {
            // Same up-front existence check as LoadProperties.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found!", fileName);
            }

            XmlDocument modelDependenciesXml = new XmlDocument();
            modelDependenciesXml.Load(fileName);
            LoadDependencies(modelDependenciesXml);
        }

        public void LoadDependencies(XmlReader dependenciesReader)
        {
            XmlDocument modelDependenciesXml = new XmlDocument();
            modelDependenciesXml.Load(dependenciesReader);
            LoadDependencies(modelDependenciesXml);
        }

        public void LoadDependencies(XmlDocument dependenciesXml)
        {
            // Working copy of the pending properties; entries matched by an ATTRIBUTE are removed
            // from it, so what remains at the end is handled from the PARAMETERS section instead.
            var modelPropertyList = new ModelPropertyList();
            modelPropertyList.AddRange(modelProperties);

            foreach (XmlNode attributeNode in dependenciesXml.SelectNodes("/MAP/ATTRIBUTE"))
            {
                string vpmsName = attributeNode.Attributes["ID"].InnerText;
                // The first pending property with the same VpmsName is taken; a repeated ATTRIBUTE
                // ID therefore matches the next property with that name, or nothing once all are
                // used.
                ModelProperty modelProperty =
                    modelPropertyList.Find(
                        delegate(ModelProperty mProperty) { return mProperty.VpmsName == vpmsName; });
                if (modelProperty != null)
                {
                    // Reset before reading DIMENSION, so a value other than "1" or "2" leaves the
                    // property without an index format.
                    modelProperty.IndexFormat = string.Empty;
                    if (attributeNode.Attributes != null)
                    {
                        var dimension = attributeNode.Attributes["DIMENSION"];
                        if (dimension != null)
                        {
                            if (dimension.InnerText == "1")
                            {
                                modelProperty.IndexFormat = "[{0}]";
                            }
                            else if (dimension.InnerText == "2")
                            {
                                modelProperty.IndexFormat = "[{0};{1}]";
                            }
                        }

                        // Flags are OR-ed in and never cleared, so loading dependency data twice
                        // keeps earlier flags; CHOICE, DEFAULT and STATUS need exactly "YES".
                        var choice = attributeNode.Attributes["CHOICE"];
                        if (choice != null && choice.InnerText.Equals("YES"))
                        {
                            modelProperty.SpecialProperties |= SpecialProperties.Choice;
                        }

                        var defaultAttr = attributeNode.Attributes["DEFAULT"];
                        if (defaultAttr != null && defaultAttr.InnerText.Equals("YES"))
                        {
                            modelProperty.SpecialProperties |= SpecialProperties.Default;
                        }

                        var statusAttr = attributeNode.Attributes["STATUS"];
                        if (statusAttr != null && statusAttr.InnerText.Equals("YES"))
                        {
                            modelProperty.SpecialProperties |= SpecialProperties.Status;
                        }

                        // INDEXATTR and CHECK_OWN set their flags by mere presence, whatever their
                        // value.
                        var indexAttr = attributeNode.Attributes["INDEXATTR"];
                        if (indexAttr != null)
                        {
                            modelProperty.SpecialProperties |= SpecialProperties.Index;
                        }

                        var useDefaultAttr = attributeNode.Attributes["USEDEFAULT"];
                        if (useDefaultAttr != null)
                        {
                            // Matched case-insensitively through ToUpper; any other text leaves
                            // ComputingDefault as it was.
                            switch (useDefaultAttr.InnerText.ToUpper())
                            {
                                case "INIT":
                                    modelProperty.ComputingDefault = ComputingDefault.OnlyWhenInitialize;
                                    break;
                                case "USERPRIORITY":
                                    modelProperty.ComputingDefault = ComputingDefault.UserPriority;
                                    break;
                                case "ALWAYS":
                                    modelProperty.ComputingDefault = ComputingDefault.Always;
                                    break;
                                case "ALWAYSALLITEMS":
                                    modelProperty.ComputingDefault = ComputingDefault.AlwaysAllItems;
                                    break;
                            }
                        }

                        var checkOwn = attributeNode.Attributes["CHECK_OWN"];
                        if (checkOwn != null)
                        {
                            modelProperty.SpecialProperties |= SpecialProperties.CheckOwn;
                        }
                    }

                    foreach (XmlNode dependNode in attributeNode.ChildNodes)
                    {
                        // The flags below come from substring tests on the "Properties" attribute,
                        // e.g. "default;filter" on an ATTR node puts the link into the default and
                        // items tables but not the value table.
                        var dependAttributes = dependNode.Attributes == null ? null : dependNode.Attributes["Properties"];
                        bool defaultDepend = false;
                        bool stateDepend = false;
                        bool itemsDepend = false;
                        // Any child not named ATTR always counts as a value link, even without a
                        // "Properties" attribute.
                        bool valueDepend = dependNode.Name != "ATTR";
                        if (dependAttributes != null)
                        {
                            defaultDepend = dependAttributes.Value.Contains("default");
                            stateDepend = dependAttributes.Value.Contains("status");
                            itemsDepend = dependAttributes.Value.Contains("filter") ||
                                          dependAttributes.Value.Contains("select") ||
                                          dependAttributes.Value.Contains("table") ||
                                          dependAttributes.Value.Contains("table") ||
                                          dependAttributes.Value.Contains("vector");
                            valueDepend |= dependAttributes.Value.Contains("check") ||
                                           dependAttributes.Value.Contains("check_own");
                        }

                        string vpmsDependName = dependNode.InnerText;
                        // A known variable name merges its registered properties into the lists
                        // stored under this attribute's name.
                        var dependOn = vpmsNameToPropertyTable.GetItem(vpmsDependName, false);
                        if (dependOn != null)
                        {
                            dependenciesTable.Concat(vpmsName, dependOn);
                            if (defaultDepend)
                            {
                                defaultDependenciesTable.Concat(vpmsName, dependOn);
                            }

                            if (stateDepend)
                            {
                                stateDependenciesTable.Concat(vpmsName, dependOn);
                            }

                            if (itemsDepend)
                            {
                                itemsDependenciesTable.Concat(vpmsName, dependOn);
                            }

                            if (valueDepend)
                            {
                                valueDependenciesTable.Concat(vpmsName, dependOn);
                            }
                        }
                        else
                        {
                            // An unknown name is still recorded, as a bare name in the same lists,
                            // so the link is not lost.
                            dependenciesTable.GetItem(vpmsName).Add(vpmsDependName);
                            if (defaultDepend)
                            {
                                defaultDependenciesTable.GetItem(vpmsName).Add(vpmsDependName);
                            }

                            if (stateDepend)
                            {
                                stateDependenciesTable.GetItem(vpmsName).Add(vpmsDependName);
                            }

                            if (itemsDepend)
                            {
                                itemsDependenciesTable.GetItem(vpmsName).Add(vpmsDependName);
                            }

                            if (valueDepend)
                            {
                                valueDependenciesTable.GetItem(vpmsName).Add(vpmsDependName);
                            }
                        }
                    }

                    // Removing the match keeps it out of the PARAMETERS pass below.
                    modelPropertyList.Remove(modelProperty);
                }
            }

            modelPropertyList.ForEach(delegate(ModelProperty modelProperty)
                                  {
                                      string vpmsName = modelProperty.VpmsName;
                                      modelProperty.IndexFormat = string.Empty;
                                      // For properties with no ATTRIBUTE entry, the first element
                                      // under /MAP/PARAMETERS whose ID equals the variable name
                                      // sets a round-bracket format ("1" or "2"); without one the
                                      // format stays empty.
                                      XmlNode indexNode = XmlNodeExtension.SelectSingleNodeFast(dependenciesXml, string.Format("/MAP/PARAMETERS/*[@ID='{0}']", vpmsName));
                                      if (indexNode != null)
                                      {
                                          if (indexNode.InnerText == "1")
                                          {
                                              modelProperty.IndexFormat = "({0})";
                                          }
                                          else if (indexNode.InnerText == "2")
                                          {
                                              modelProperty.IndexFormat = "({0};{1})";
                                          }
                                      }
                                  });
        }

        public ModelPropertyList GetDependencies(ModelProperty modelProperty)
        {
            return GetDependencies(modelProperty.VpmsName);
        }

        /// <summary>
        /// Visszaadja azt a listát, amely minden olyan ModelPropety-t tartalmaz, amelyhez új értéket kell kiértékelni a value módosulása esetén.
        /// </summary>
        /// <param name="vpmsName">A módosított value vpms neve.</param>
        /// <returns>Ennek a value-nak a függő változóit tartalmazó lista.</returns>
        private ModelPropertyList GetDependencies(string vpmsName)
        {
            // Returns null rather than creating an entry when the variable has no dependency data.
            return dependenciesTable.GetItem(vpmsName, false);
        }

        /// <summary>
        /// Eldönti, hogy a dependOnModelProperty érték adottság-e a modelProperty számára.
        /// </summary>
        /// <param name="modelProperty">A vizsgált változó.</param>
        /// <param name="dependOnModelProperty">Az adottság, amit vizsgálunk.</param>
        /// <returns>True, ha modelProperty változatlansága dependOnModelProperty változatlansága esetén biztosan definiált.</returns>
        public bool IsDependOn(ModelProperty modelProperty, ModelProperty dependOnModelProperty)
        {
            // The key uses base names while the lookup below uses the full names, so later calls
            // whose properties share these bases get the first cached answer.
            string key = modelProperty.VpmsNameBase + "|" + dependOnModelProperty.VpmsNameBase;
            bool result;
            if (!cacheForIsDependOn.TryGetValue(key, out result))
            {
                var dependencies = dependenciesTable.GetItem(dependOnModelProperty.VpmsName, false);
                // True when modelProperty's public name appears in the list stored under
                // dependOnModelProperty's variable name.
                result = dependencies != null && dependencies.ContainsPublicName(modelProperty.Name);
                cacheForIsDependOn.Add(key, result);
            }

            return result;
        }

        /// <summary>
        /// Eldönti, hogy a dependOnModelProperty érték adottság-e a modelProperty default értékének a számára.
        /// </summary>
        /// <param name="modelProperty">A vizsgált változó.</param>
        /// <param name="dependOnModelProperty">Az adottság, amit vizsgálunk.</param>
        /// <returns>True, ha modelProperty default értékének változatlansága dependOnModelProperty változatlansága esetén biztosan definiált.</returns>
        public bool IsDependOnDefault(ModelProperty modelProperty, ModelProperty dependOnModelProperty)
        {
            return IsDependOn(modelProperty, dependOnModelProperty, DependType.Default);
        }

        /// <summary>
        /// Eldönti, hogy a dependOnModelProperty érték adottság-e a modelProperty állapotának a számára.
        /// </summary>
        /// <param name="modelProperty">A vizsgált változó.</param>
        /// <param name="dependOnModelProperty">Az adottság, amit vizsgálunk.</param>
        /// <returns>True, ha modelProperty állapotának változatlansága dependOnModelProperty változatlansága esetén biztosan definiált.</returns>
        public bool IsDependOnState(ModelProperty modelProperty, ModelProperty dependOnModelProperty)
        {
            return IsDependOn(modelProperty, dependOnModelProperty, DependType.State);
        }

        /// <summary>
        /// Eldönti, hogy a dependOnModelProperty érték adottság-e a modelProperty itemlistájának a számára.
        /// </summary>
        /// <param name="modelProperty">A vizsgált változó.</param>
        /// <param name="dependOnModelProperty">Az adottság, amit vizsgálunk.</param>
        /// <returns>True, ha modelProperty itemlistájának változatlansága dependOnModelProperty változatlansága esetén biztosan definiált.</returns>
        public bool IsDependOnItems(ModelProperty modelProperty, ModelProperty dependOnModelProperty)
        {
            return IsDependOn(modelProperty, dependOnModelProperty, DependType.Items);
        }

        /// <summary>
        /// Eldönti, hogy a dependOnModelProperty érték adottság-e a modelProperty számára.
        /// </summary>
        /// <param name="modelProperty">A vizsgált változó.</param>
        /// <param name="dependOnModelProperty">Az adottság, amit vizsgálunk.</param>
        /// <returns>True, ha modelProperty változatlansága dependOnModelProperty változatlansága esetén biztosan definiált.</returns>
        public bool IsDependOnValue(ModelProperty modelProperty, ModelProperty dependOnModelProperty)
        {
            return IsDependOn(modelProperty, dependOnModelProperty, DependType.Value);
        }

        /// <summary>
        /// Eldönti, hogy a dependOnVariable érték adottság-e a variable számára.
        /// </summary>
        /// <param name="modelProperty">A vizsgált változó.</param>
        /// <param name="dependOnModelProperty">Az adottság, amit vizsgálunk.</param>
        /// <param name="dependType">Az attribútum alcsoportjai, amelyekben vizsgáljuk a függést.</param>
        /// <returns>True, ha variable változatlansága dependOnVariable változatlansága esetén biztosan definiált.</returns>
        private bool IsDependOn(ModelProperty modelProperty, ModelProperty dependOnModelProperty, DependType dependType)
        {
            ModelPropertyList dependencies = null;
            switch (dependType)
            {
                case DependType.Default:
                    dependencies = defaultDependenciesTable.GetItem(dependOnModelProperty.VpmsName, false);

                    if (dependencies == null)
                    {
                        return false;
                    }

                    // Being listed is not enough for defaults: the property's ComputingDefault
                    // decides, and any mode not handled below answers false.
                    if (dependencies.ContainsPublicName(modelProperty.Name))
                    {
                        switch (modelProperty.ComputingDefault)
                        {
                            case ComputingDefault.OnlyWhenInitialize:
                                // Initialized is nullable: null and true give false, only false
                                // gives true.
                                return !modelProperty.Initialized ?? false;
                            case ComputingDefault.UserPriority:
                                // True once Initialized has any value, true or false.
                                return modelProperty.Initialized != null;
                            case ComputingDefault.Always:
                                // True unless both properties carry the Index flag and their
                                // indexes disagree, e.g. "1" and "1" give true while "1" and an
                                // empty index give false.
                                return (modelProperty.SpecialProperties & SpecialProperties.Index) != SpecialProperties.Index
                                    || (dependOnModelProperty.SpecialProperties & SpecialProperties.Index) != SpecialProperties.Index
                                    || (String.IsNullOrEmpty(modelProperty.Index) && String.IsNullOrEmpty(dependOnModelProperty.Index))
                                    || (!String.IsNullOrEmpty(modelProperty.Index) && !String.IsNullOrEmpty(dependOnModelProperty.Index) && modelProperty.Index == dependOnModelProperty.Index);
                            case ComputingDefault.AlwaysAllItems:
                                return true;
                        }
                    }

                    return false;
                case DependType.Value:
                    dependencies = valueDependenciesTable.GetItem(dependOnModelProperty.VpmsName, false);
                    break;
                case DependType.State:
                    dependencies = stateDependenciesTable.GetItem(dependOnModelProperty.VpmsName, false);
                    break;
                case DependType.Items:
                    dependencies = itemsDependenciesTable.GetItem(dependOnModelProperty.VpmsName, false);
                    break;
            }
            // Value, State and Items all reduce to the same list membership test; any other
            // DependType leaves the list null and answers false.
            return dependencies != null && dependencies.ContainsPublicName(modelProperty.Name);
        }
        #endregion
    }

    /// <summary>
    /// Every lookup key is first split by ModelProperty.SliceKey, so entries are stored and found
    /// under the base part only.
    /// </summary>
    public class ModelPropertyTable : Dictionary<string, ModelPropertyList>, IDisposable
    {
        /// <summary>
        /// 100 is the initial dictionary capacity; the table grows beyond it as needed.
        /// </summary>
        public ModelPropertyTable()
            : base(100)
        {
        }

        public void Dispose()
        {
            // Each stored list is disposed before the dictionary itself is emptied.
            foreach (ModelPropertyList list in Values)
            {
                list.Dispose();
            }

            Clear();
        }

        public bool Contains(ref string key, out string postFix)
        {
            // The caller's key variable is replaced by its base part through ref, which is how the
            // GetPublicName and GetModelProperty paths learn both parts.
            ModelProperty.SliceKey(key, out key, out postFix);
            return ContainsKey(key);
        }

        public ModelPropertyList GetItem(string key)
        {
            return GetItem(key, true);
        }

        /// <summary>
        /// Without createIfNotExist a missing key yields null; with it an empty list is stored
        /// under the stripped key and returned, so callers can add to it directly.
        /// </summary>
        public ModelPropertyList GetItem(string key, bool createIfNotExist)
        {
            ModelPropertyList ret = null;
            string postFix;
            if (Contains(ref key, out postFix))
            {
                ret = this[key];
            }
            else if (createIfNotExist)
            {
                ret = new ModelPropertyList();
                Add(key, ret);
            }

            return ret;
        }

        public ModelPropertyList Add(string key, ModelProperty modelProperty)
        {
            // GetItem creates the list on first use, so the first Add for a key starts its list
            // and later ones append.
            ModelPropertyList ret = GetItem(key);
            ret.Add(modelProperty);
            return ret;
        }

        public ModelPropertyList Concat(string key, ModelPropertyList modelPropertyList)
        {
            ModelPropertyList ret = GetItem(key);
            // Merges the given list into the one stored under key, creating that list first if
            // needed.
            ret.Merge(modelPropertyList);
            return ret;
        }
    }

    internal static class StringExtension
    {
        internal static bool EndsWith(this string text, char lastChar)
        {
            // Null and empty strings both count as length 0 and answer false, e.g. ("ab", 'b')
            // gives true and (null, 'b') gives false.
            int len = text == null ? 0 : text.Length;
            return len != 0 && text[len - 1] == lastChar;
        }
    }
}
