namespace CoreFilters.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CoreFilters.Properties.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   The Pencil Sketch settings panel: Sigma, BlurSize, Saturation, Gamma and BlendMode.
        /// </summary>
        internal static string ControlXaml {
            get {
                return ResourceManager.GetString("ControlXaml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The Red Eye settings panel: Intensity.
        /// </summary>
        internal static string RedEyeControlXaml {
            get {
                return ResourceManager.GetString("RedEyeControlXaml", resourceCulture);
            }
        }
    }
}
