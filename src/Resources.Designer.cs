namespace Rentador.Vpms {
    using System.Diagnostics;
    using System.Resources;
    using System.Globalization;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    
    
    [DebuggerNonUserCodeAttribute()]
    [CompilerGeneratedAttribute()]
    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        
        private static ResourceManager resourceMan;
        
        private static CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    ResourceManager temp = new ResourceManager("Rentador.Vpms.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ComputeError {
            get {
                return ResourceManager.GetString("ComputeError", resourceCulture);
            }
        }
        
        internal static string FieldNotExistError {
            get {
                return ResourceManager.GetString("FieldNotExistError", resourceCulture);
            }
        }
        
        internal static string InvalidStructureError {
            get {
                return ResourceManager.GetString("InvalidStructureError", resourceCulture);
            }
        }
        
        internal static string ModelFileNotFoundError {
            get {
                return ResourceManager.GetString("ModelFileNotFoundError", resourceCulture);
            }
        }
        
        internal static string ModelFileOpenError {
            get {
                return ResourceManager.GetString("ModelFileOpenError", resourceCulture);
            }
        }
        
        internal static string ModelParameters_UndefinedPublicNameError {
            get {
                return ResourceManager.GetString("ModelParameters_UndefinedPublicNameError", resourceCulture);
            }
        }
        
        internal static string ModelParameters_UndefinedVpmsNameError {
            get {
                return ResourceManager.GetString("ModelParameters_UndefinedVpmsNameError", resourceCulture);
            }
        }
        
        internal static string ModelParametersIsNull {
            get {
                return ResourceManager.GetString("ModelParametersIsNull", resourceCulture);
            }
        }
        
        internal static string OfferGenerateInProgressError {
            get {
                return ResourceManager.GetString("OfferGenerateInProgressError", resourceCulture);
            }
        }
        
        internal static string SchemaErrorAttributenameRequired {
            get {
                return ResourceManager.GetString("SchemaErrorAttributenameRequired", resourceCulture);
            }
        }
        
        internal static string SchemaErrorProductRequired {
            get {
                return ResourceManager.GetString("SchemaErrorProductRequired", resourceCulture);
            }
        }
        
        internal static string SchemaErrorUndefinedProduct {
            get {
                return ResourceManager.GetString("SchemaErrorUndefinedProduct", resourceCulture);
            }
        }
        
        internal static string SetValueError {
            get {
                return ResourceManager.GetString("SetValueError", resourceCulture);
            }
        }
        
        internal static string UndefinedError {
            get {
                return ResourceManager.GetString("UndefinedError", resourceCulture);
            }
        }
        
        internal static string UndefinedModelValue {
            get {
                return ResourceManager.GetString("UndefinedModelValue", resourceCulture);
            }
        }
        
        internal static string ValueTypeError {
            get {
                return ResourceManager.GetString("ValueTypeError", resourceCulture);
            }
        }
    }
}
