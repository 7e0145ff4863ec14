/*
 * Runs effect plugins built for Paint.NET as filters of the host add-in system. PNAddinLoader
 * loads one plugin assembly, creates each marked type that is an Effect, and wraps it in a
 * SingleAddin that holds the effect, its property collection, its control info and a
 * FilterAddinAdapter. The adapter builds a XAML settings panel from those properties. Reading its
 * FilterChain copies the panel's values back into the properties and returns a FilterAdapter that
 * carries the current colors and brush width. FilterAdapter accepts only System.Drawing.Bitmap
 * images and passes them to SingleAddin.Render, which copies the bitmap into surfaces, renders the
 * effect and writes the chosen rectangle back. A static AssemblyResolve handler loads the
 * referenced Paint.NET assemblies from a shared directory, which InitAssemblyLoading can change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Windows.Media;
using YAPPAddinCore;
using System.Security;
using System.Reflection;
using System.Windows.Media.Imaging;
using AForge.Imaging.Filters;
using log4net;
namespace PaintNetBridge
{
    /// <summary>
    /// Presents one loaded effect to the host. Its name, group and settings panel come from the
    /// wrapped SingleAddin. SetEnv should run before FilterChain is read, because otherwise the
    /// filter gets default colors and a brush width of 0.
    /// </summary>
    public class FilterAddinAdapter : IPaintFilterAddin, IFilterAddin
    {
        /// <summary>
        /// Shared with the SingleAddin that created this adapter: FilterChain writes property
        /// values into it and RunDialog writes its Token.
        /// </summary>
        private PNAddinLoader.SingleAddin _loader;
        private System.Windows.Media.Color _primaryColor;
        private System.Windows.Media.Color _secondaryColor;
        private int _brushWidth;
        /// <summary>
        /// Stays null when the effect has no property collection, and FilterChain then copies no
        /// values.
        /// </summary>
        private PropertiesConfigure _pconfig = null;
        private string _group;
        private string _name;
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public FilterAddinAdapter(string group, PNAddinLoader.SingleAddin loader, string name)
        {
            _group = group;
            _loader = loader;
            _name = name;
            InitConfig();
        }
        public string Name
        {
            get
            {
                return _name;
            }
        }
        /// <summary>
        /// Builds one XAML fragment per property and puts the joined fragments in place of the
        /// %CONTENT% placeholder. Each property's dependency property and default value are then
        /// registered under the property's name, which is also the Name given to its control, so
        /// the config can read each value back by that name. Properties of unsupported types add no
        /// XAML and register a null dependency property.
        /// </summary>
        private void InitConfig()
        {
            if (_loader._props == null)
                return;

            string xaml = Properties.Resource.BaseXAML;

            string contentControls = string.Empty;
            foreach (var prop in _loader._props)
            {
                
                contentControls += GetXamlForProp(prop, _loader._controlInfo);
            }
            _pconfig = new PropertiesConfigure(_loader.pbe.Name, xaml.Replace("%CONTENT%", contentControls));
            foreach (var prop in _loader._props)
            {
                _pconfig.AddDef(prop.Name, new PropertiesConfigure.PropConfigure(GetDPFromType(prop),GetDefaultValue(prop)));
            }
        }

        /// <summary>
        /// Int32 and double defaults become double because a Slider's Value is double; for example,
        /// an Int32 default of 5 is registered as 5.0. Every other type keeps its default as it is.
        /// </summary>
        private object GetDefaultValue(PaintDotNet.PropertySystem.Property prop)
        {
            switch (prop.GetType().Name)
            {
                case "BooleanProperty": return prop.DefaultValue;
                case "Int32Property":
                case "DoubleProperty": return Convert.ToDouble(prop.DefaultValue);
                case "StaticListChoiceProperty": return prop.DefaultValue;
            }
            return prop.DefaultValue;
        }

        /// <summary>
        /// ci must hold a control entry for every Boolean, Double and Int32 property, because o is
        /// read for its description or display name. Label text is escaped with
        /// SecurityElement.Escape, but the property name goes into the Name attribute as it is.
        /// </summary>
        private string GetXamlForProp(PaintDotNet.PropertySystem.Property prop, PaintDotNet.IndirectUI.ControlInfo ci)
        {
            PaintDotNet.IndirectUI.PropertyControlInfo o = ci.FindControlForPropertyName(prop.Name);
            string xaml;
            switch (prop.GetType().Name)
            {
                // Each choice becomes a ComboBoxItem whose Content is the choice's string form.
                // SelectedValuePath="Content" makes the selected value that string, which
                // FilterChain parses back into the enum.
                case "StaticListChoiceProperty":
                    xaml = "<ComboBox SelectedValuePath=\"Content\" Name=\"" + prop.Name + "\" >";
                    var ccp = prop as PaintDotNet.PropertySystem.StaticListChoiceProperty;
                    var values = ccp.ValueChoices;
                    for (int i = 0; i < values.Length;i++)
                    {
                        var it = values[i];
                        xaml += "<ComboBoxItem>" + System.Security.SecurityElement.Escape(Convert.ToString(it)) + "</ComboBoxItem>";
                    }
                    return xaml + "</ComboBox>";
                case "BooleanProperty":
                    var bp = prop as PaintDotNet.PropertySystem.BooleanProperty;
                    // The checkbox text comes from the control's Description, while the sliders
                    // below use its DisplayName.
                    return "<CheckBox Name=\"" + bp.Name + "\" Content=\"" + System.Security.SecurityElement.Escape(Convert.ToString(o.ControlProperties[PaintDotNet.IndirectUI.ControlInfoPropertyNames.Description].Value)) + "\" />";
                case "DoubleProperty": 
                    var pd=prop as PaintDotNet.PropertySystem.DoubleProperty;
                    // %MIN% and %MAX% are replaced below, either by a Minimum or Maximum attribute
                    // or by nothing.
                    xaml = "<StackPanel Orientation=\"Horizontal\" ><Label>" + System.Security.SecurityElement.Escape(Convert.ToString(o.ControlProperties[PaintDotNet.IndirectUI.ControlInfoPropertyNames.DisplayName].Value)) + "</Label><Slider Width=\"200\" Name=\"" + pd.Name + "\" %MIN% %MAX% /></StackPanel>";
                    // A minimum of int.MinValue or a maximum of int.MaxValue counts as unbounded and
                    // leaves the slider's attribute out.
                    if (pd.MinValue != int.MinValue)
                        xaml = xaml.Replace("%MIN%", "Minimum=\"" + pd.MinValue + "\"");
                    else
                        xaml = xaml.Replace("%MIN%", string.Empty);
                    if(pd.MaxValue != int.MaxValue)
                        xaml=xaml.Replace("%MAX%", "Maximum=\"" + pd.MaxValue + "\"");
                    else
                        xaml = xaml.Replace("%MAX%", string.Empty);
                    return xaml;
                // Built the same way as the double slider; for example, a range of 0 to 100 yields
                // Minimum="0" Maximum="100".
                case "Int32Property":
                    var ii = prop as PaintDotNet.PropertySystem.Int32Property;
                    xaml = "<StackPanel Orientation=\"Horizontal\" ><Label>" + System.Security.SecurityElement.Escape(Convert.ToString(o.ControlProperties[PaintDotNet.IndirectUI.ControlInfoPropertyNames.DisplayName].Value)) + "</Label><Slider Width=\"200\" Name=\"" + ii.Name + "\" %MIN% %MAX% /></StackPanel>"; 
                    if (ii.MinValue != int.MinValue)
                        xaml = xaml.Replace("%MIN%", "Minimum=\"" + ii.MinValue + "\"");
                    else
                        xaml = xaml.Replace("%MIN%", string.Empty);
                    if (ii.MaxValue != int.MaxValue)
                        xaml = xaml.Replace("%MAX%", "Maximum=\"" + ii.MaxValue + "\"");
                    else
                        xaml = xaml.Replace("%MAX%", string.Empty);
                    return xaml;
            }
            // Property types without a case add no control to the panel.
            return string.Empty;
        }

        /// <summary>
        /// Names the control property whose value the config reads for each setting, so it must
        /// match the control type that GetXamlForProp produces for the same property type.
        /// </summary>
        public DependencyProperty GetDPFromType(PaintDotNet.PropertySystem.Property prop)
        {
            switch (prop.GetType().Name)
            {
                case "StaticListChoiceProperty": return ComboBox.SelectedValueProperty;
                case "BooleanProperty": return CheckBox.IsCheckedProperty;
                case "DoubleProperty":
                case "Int32Property": return Slider.ValueProperty;
            }
            return null;
        }


        public PropertiesConfigure PropertiesConfig
        {
            get { return _pconfig; }
        }

        /// <summary>
        /// Reading this has a side effect: every property value is first overwritten from the
        /// panel. Render later builds its token from those same properties, so the latest settings
        /// take effect. The colors and brush width are captured in the new FilterAdapter at the
        /// moment of reading.
        /// </summary>
        public AForge.Imaging.Filters.IFilter[] FilterChain
        {
            get
            {
                if (_loader._props != null)
                {
                    foreach (var prop in _loader._props)
                    {
                        if (prop is PaintDotNet.PropertySystem.StaticListChoiceProperty)
                        {
                            // A choice comes back as its item text, and Enum.Parse turns it into a
                            // member of the enum type of the property's current value. Text
                            // produced by Convert.ToString of a member parses back to that member.
                            prop.Value=Enum.Parse(prop.Value.GetType(), this._pconfig.GetValue(prop.Name).ToString());
                        }
                        else if (prop is PaintDotNet.PropertySystem.Int32Property)
                            // The slider gives back a double, which an Int32 property does not take.
                            prop.Value = Convert.ToInt32(this._pconfig.GetValue(prop.Name));
                        else
                            prop.Value = this._pconfig.GetValue(prop.Name);
                    }
                }
                // The chain always holds exactly one filter, and a new one is made on each read.
                return new AForge.Imaging.Filters.IFilter[] { new FilterAdapter(_loader,_primaryColor,_secondaryColor,_brushWidth)};
            }
        }
        /// <summary>
        /// The stored values are used only by later FilterChain reads and by RunDialog; a
        /// FilterAdapter made earlier keeps its own copies.
        /// </summary>
        public void SetEnv(System.Windows.Media.Color primaryColor, System.Windows.Media.Color secondaryColor, int brushWidth)
        {
            _primaryColor = primaryColor;
            _secondaryColor = secondaryColor;
            _brushWidth = brushWidth;
        }

        /// <summary>
        /// Shows the effect's own configuration dialog over a copy of bms. On OK, the dialog's
        /// EffectToken is stored in the loader, and Render uses it when the effect has no property
        /// collection. Returns true on OK or when the effect has no dialog, and false on cancel or
        /// on any exception, which is logged.
        /// </summary>
        public bool RunDialog(BitmapSource bms,System.Windows.Rect area)
        {
            try
            {
                var a = PaintDotNet.SystemLayer.UI.VisualStyleClass;
                PaintDotNet.ColorBgra primary = new PaintDotNet.ColorBgra();
                primary.A = _primaryColor.A;
                primary.R = _primaryColor.R;
                primary.G = _primaryColor.G;
                primary.B = _primaryColor.B;
                PaintDotNet.ColorBgra secondary = new PaintDotNet.ColorBgra();
                secondary.A = _secondaryColor.A;
                secondary.R = _secondaryColor.R;
                secondary.G = _secondaryColor.G;
                secondary.B = _secondaryColor.B;
                // The Bitmap wraps the WriteableBitmap's back buffer as 32bpp ARGB without
                // copying, so bms needs four bytes per pixel. Surface.CopyFromBitmap then takes
                // its own copy of the pixels.
                System.Windows.Media.Imaging.WriteableBitmap wbm = new System.Windows.Media.Imaging.WriteableBitmap(bms);
                using (var map = new System.Drawing.Bitmap(wbm.PixelWidth, wbm.PixelHeight, wbm.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, wbm.BackBuffer))
                {
                    using var surface = PaintDotNet.Surface.CopyFromBitmap(map);
                    // The region uses only the width and height of area, placed at the origin; for
                    // example, an area at (10,20) sized 100 by 50 gives the region (0,0,100,50).
                    _loader.pbe.EnvironmentParameters = new PaintDotNet.Effects.EffectEnvironmentParameters(
                                                                                                       primary,
                                                                                                       secondary,
                                                                                                       _brushWidth,
                                                                                                       new PaintDotNet.PdnRegion(new System.Drawing.Rectangle(0, 0, (int)area.Width, (int)area.Height)),
                                                                                                       surface);
                    using PaintDotNet.Effects.EffectConfigDialog ecd = _loader.pbe.CreateConfigDialog();
                    // An effect with no config dialog counts as accepted, as the return below
                    // shows.
                    if (ecd != null)
                    {
                        ecd.Effect = _loader.pbe;
                        if (ecd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            _loader.Token = ecd.EffectToken;
                        }
                    }
                    return ecd == null || ecd.DialogResult == System.Windows.Forms.DialogResult.OK;
                }
            }
            catch (Exception e)
            {
                logger.Error("Problem showing paint.net effect dialog", e);
            }

            return false;
        }
        public string ParentMenu
        {
            get { return "Paint.Net"; }
        }
        public string GroupName
        {
            get { return _group; }
        }
    }

    /// <summary>
    /// Runs the effect only on System.Drawing.Bitmap images; every other overload throws
    /// NotSupportedException.
    /// </summary>
    public class FilterAdapter : AForge.Imaging.Filters.IFilter, AForge.Imaging.Filters.IInPlacePartialFilter
    {
        private PNAddinLoader.SingleAddin _loader;
        private System.Windows.Media.Color _primaryColor;
        private System.Windows.Media.Color _secondaryColor;
        private int _brushWidth;
        public FilterAdapter(PNAddinLoader.SingleAddin loader,
            System.Windows.Media.Color primaryColor, System.Windows.Media.Color secondaryColor, int brushWidth)
        {
            _loader = loader;
            _primaryColor = primaryColor;
            _secondaryColor = secondaryColor;
            _brushWidth = brushWidth;

        }
        public void Apply(AForge.Imaging.UnmanagedImage sourceImage, AForge.Imaging.UnmanagedImage destinationImage)
        {
            throw new NotSupportedException();
        }

        public AForge.Imaging.UnmanagedImage Apply(AForge.Imaging.UnmanagedImage image)
        {
            throw new NotSupportedException();
        }

        public System.Drawing.Bitmap Apply(System.Drawing.Imaging.BitmapData imageData)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Renders into the given bitmap and returns that same instance rather than a new bitmap.
        /// </summary>
        public System.Drawing.Bitmap Apply(System.Drawing.Bitmap image)
        {
            _loader.Render(image, _primaryColor, _secondaryColor, _brushWidth, new System.Drawing.Rectangle(0,0,image.Width,image.Height));
            return image;
        }

        public void ApplyInPlace(AForge.Imaging.UnmanagedImage image, System.Drawing.Rectangle rect)
        {
            throw new NotSupportedException();
        }

        public void ApplyInPlace(System.Drawing.Imaging.BitmapData imageData, System.Drawing.Rectangle rect)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the pixels inside rect are written back into image.
        /// </summary>
        public void ApplyInPlace(System.Drawing.Bitmap image, System.Drawing.Rectangle rect)
        {
            _loader.Render(image, _primaryColor, _secondaryColor, _brushWidth, rect);
        }

    }

    /// <summary>
    /// Loads the effects from one plugin assembly, and through its static handler resolves the
    /// Paint.NET assemblies those effects need.
    /// </summary>
    public class PNAddinLoader
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private List<SingleAddin> _effects = new List<SingleAddin>();

        /// <summary>
        /// Shared by all loaders and by the resolve handler. It ends in a backslash because
        /// assembly file names are appended directly.
        /// </summary>
        static string _PDNpath = @"C:\Program Files\Paint.NET\";
        /// <summary>
        /// Uses the parent of path; for a path ending in \Tools\Effects the directory becomes
        /// ...\Tools\. It only affects assembly loads that are resolved after this call.
        /// </summary>
        public static void InitAssemblyLoading(string path)
        {
            var di = new DirectoryInfo(path);
            _PDNpath = di.Parent.FullName + "\\";
        }
        /// <summary>
        /// Runs once, before any static member or instance is used, so types referenced by plugin
        /// effects can be resolved while the constructor scans them.
        /// </summary>
        static PNAddinLoader()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// The requested simple name is the text before the first comma. If it matches one of this
        /// assembly's references, &lt;dir&gt;&lt;name&gt;.dll is loaded, and a failure is logged
        /// and returns null. Otherwise, any name containing "PaintDotNet" is loaded from the same
        /// directory; for example, "PaintDotNet.Core, Version=…" becomes
        /// &lt;dir&gt;PaintDotNet.Core.dll.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly thisAssembly;

            string path = "";
            // Get the Name of the AssemblyFile
            thisAssembly = Assembly.GetExecutingAssembly();
            AssemblyName[] an = thisAssembly.GetReferencedAssemblies();
            foreach (AssemblyName m in an)
            {
                // Both names must be full display names containing a comma, because the simple
                // name is cut at the first comma.
                if (m.FullName.Substring(0, m.FullName.IndexOf(",")) == args.Name.Substring(0, args.Name.IndexOf(",")))
                {
                    path = _PDNpath + args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll";
                    try
                    {
                        return Assembly.LoadFrom(path);
                    }
                    catch (Exception e) { logger.Error("problem loading paint.net assembly", e); return null; }

                }
            }
            if (args.Name.Contains("PaintDotNet"))
            {
                path = _PDNpath + args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll";
                return Assembly.LoadFrom(path);
            }
            // Returning null lets the runtime report that the assembly was not found.
            return null;
        }

        public List<SingleAddin> FilterAddins
        {
            get { return _effects; }
        }

        public PNAddinLoader(string path)
        {
            if (string.IsNullOrEmpty(_PDNpath))
            {
                var di = new DirectoryInfo(path);
                _PDNpath = di.Parent.Parent.FullName + "\\";
            }

            // LoadFile loads from this exact path. The assembly's dependencies are then found
            // through the resolve handler.
            Assembly pluginAssembly = Assembly.LoadFile(path);
            foreach (Type item in pluginAssembly.GetTypes())
            {
                var att = item.GetCustomAttributes(typeof(PaintDotNet.PluginSupportInfoAttribute), false);
                // Only types marked with PluginSupportInfoAttribute are considered.
                if (att != null && att.Length > 0)
                {
                    // A type whose creation or setup throws is skipped silently, so the remaining
                    // effects in the assembly still load.
                    try
                    {
                        // Property-based effects are tried first. Other Effect types get no
                        // property collection and depend on the token from RunDialog.
                        PaintDotNet.Effects.PropertyBasedEffect pbe = Activator.CreateInstance(item) as PaintDotNet.Effects.PropertyBasedEffect;
                        if (pbe != null)
                        {
                            SingleAddin sa = new SingleAddin();
                            sa.pbe = pbe;
                            // An environment with fixed colors and a 640 by 480 surface is set
                            // before the property collection and config UI are created. Render and
                            // RunDialog later replace it with one sized to the real image.
                            pbe.EnvironmentParameters = new PaintDotNet.Effects.EffectEnvironmentParameters(PaintDotNet.ColorBgra.White, PaintDotNet.ColorBgra.Black, 1,
                                           new PaintDotNet.PdnRegion(new System.Drawing.Rectangle(0, 0, 640, 480)), new PaintDotNet.Surface(640, 480));

                            sa._props = pbe.CreatePropertyCollection();
                            if (sa._props != null)
                                sa._controlInfo = pbe.CreateConfigUI(sa._props);

                            // The group is the assembly's file name without extension, so all
                            // effects from one file share a group. The adapter is created after
                            // _props and _controlInfo are set because its constructor reads them.
                            sa._filterAddinAdapter = new FilterAddinAdapter(System.IO.Path.GetFileNameWithoutExtension(path), sa, sa.pbe.Name);
                            FilterAddins.Add(sa);
                        }
                        else
                        {
                            PaintDotNet.Effects.Effect pe = Activator.CreateInstance(item) as PaintDotNet.Effects.Effect;
                            if (pe != null)
                            {
                                SingleAddin sa = new SingleAddin();
                                sa.pbe = pe;
                                sa._filterAddinAdapter = new FilterAddinAdapter(System.IO.Path.GetFileNameWithoutExtension(path), sa, sa.pbe.Name);
                                FilterAddins.Add(sa);
                            }
                        }
                    }
                    catch
                    {
                        // let it slip ;)
                    }
                }
            }
        }

        /// <summary>
        /// Holds everything the adapters need for one effect instance: the effect, its properties,
        /// its control layout and the token chosen in its dialog.
        /// </summary>
        public class SingleAddin
        {
            public PaintDotNet.Effects.Effect pbe;
            public PaintDotNet.PropertySystem.PropertyCollection _props;
            public PaintDotNet.IndirectUI.ControlInfo _controlInfo;
            public FilterAddinAdapter _filterAddinAdapter;
            /// <summary>
            /// Set by RunDialog when its dialog ends with OK, and used by Render only when _props
            /// is null.
            /// </summary>
            public PaintDotNet.Effects.EffectConfigToken Token;

            /// <summary>
            /// Copies the bitmap into a source surface and a destination surface and points the
            /// effect's environment at the source. It then renders only rect into the destination
            /// and copies those rows back into the bitmap, leaving pixels outside rect unchanged.
            /// </summary>
            internal void Render(System.Drawing.Bitmap bitmap, System.Windows.Media.Color primaryColor, System.Windows.Media.Color secondaryColor, int brushWidth, System.Drawing.Rectangle rect)
            {
                PaintDotNet.ColorBgra primary = new PaintDotNet.ColorBgra();
                primary.A = primaryColor.A;
                primary.R = primaryColor.R;
                primary.G = primaryColor.G;
                primary.B = primaryColor.B;
                PaintDotNet.ColorBgra secondary = new PaintDotNet.ColorBgra();
                secondary.A = secondaryColor.A;
                secondary.R = secondaryColor.R;
                secondary.G = secondaryColor.G;
                secondary.B = secondaryColor.B;

                var surface = PaintDotNet.Surface.CopyFromBitmap(bitmap);
                // The destination is a second copy, so the effect reads only the source's pixels
                // and never its own output.
                var dest = PaintDotNet.Surface.CopyFromBitmap(bitmap);
                pbe.EnvironmentParameters = new PaintDotNet.Effects.EffectEnvironmentParameters(
                                                                                                   primary,
                                                                                                   secondary,
                                                                                                   brushWidth,
                                                                                                   new PaintDotNet.PdnRegion(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height)),
                                                                                                   surface);
                PaintDotNet.RenderArgs surfaceArgs = new PaintDotNet.RenderArgs(surface);
                PaintDotNet.RenderArgs destArgs = new PaintDotNet.RenderArgs(dest);

                // Property-based effects get a new token from the current _props, whose values
                // FilterChain has set. Other effects use Token, which stays null until a dialog
                // ends with OK.
                PaintDotNet.Effects.EffectConfigToken token = _props==null?Token: new PaintDotNet.Effects.PropertyBasedEffectConfigToken(_props);
                // SetRenderInfo runs before Render so the effect can prepare with the same token
                // and surfaces it will render with.
                pbe.SetRenderInfo(token,destArgs,surfaceArgs);
                pbe.Render(token, destArgs, surfaceArgs, new System.Drawing.Rectangle[] { rect });
                // The lock uses Format32bppArgb so the bitmap rows have the same 4-bytes-per-pixel
                // layout as the surface being copied back; ReadWrite writes a converted buffer back
                // into bitmaps of other formats on unlock.
                var data = bitmap.LockBits(dest.Bounds, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                // Offsets count from Scan0 of a lock that covers dest.Bounds, which starts at the
                // origin. For example, with a Stride of 4000, row 3 and rect.Left 10, the target
                // is Scan0 + 12000 + 40.
                var pointer = data.Scan0;
                // Each row of rect is copied from rect.Left, rect.Width 4-byte pixels long.
                for (int y = rect.Top; y < rect.Bottom; y++)
                    PaintDotNet.SystemLayer.Memory.Copy(pointer + y * data.Stride + rect.Left * 4, dest.GetPointPointer(rect.Left, y), (ulong)(rect.Width * 4));
                bitmap.UnlockBits(data);
                dest.Dispose();
            }
            /// <summary>
            /// Returns null for effects that are not property-based.
            /// </summary>
            public IEnumerable<PaintDotNet.PropertySystem.Property> PropertyCollection { get { return this._props; } }

            public string Title { get { return pbe.Name; } }

            public PaintDotNet.IndirectUI.ControlInfo ControlInfo { get { return _controlInfo; } }
        }
    }
}
