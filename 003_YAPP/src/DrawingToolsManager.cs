/*
 * Keeps the application's tools and the shared drawing settings. LoadTools must run first: it
 * stores the event aggregator, starts the listener that updates the tolerance colour from
 * configure messages, and fills a dictionary, keyed by label, with every selection and drawing
 * tool the composition container exports. SetActiveTool then picks a tool by label, and DoHit
 * passes hit-test results on to it. The selected brush, edge pen, drawing parameters and font are
 * kept as dependency property values on this object.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Ribbon;
using YAPP.Framework;
using YAPP.ObjectParams;
using log4net;
using Color = System.Drawing.Color;
using Pen = System.Windows.Media.Pen;

namespace YAPP
{
    public class DrawingToolsManager : DependencyObject
    {
        /// <summary>
        /// log4net logger named after this class.
        /// </summary>
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared instance; the constructor is also public, so other instances can be created.
        /// </summary>
        public static DrawingToolsManager Instance = new DrawingToolsManager();
        /// <summary>
        /// Maps each tool's Label to the tool; a later tool with the same label replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<string, IDrawingTool> _tools = new Dictionary<string, IDrawingTool>();



        private IEventAggregator _eventAggregator;
        private IDrawingTool _activeTool = null;

        private void InitConfigureListener()
        {
            // Only FloodFillConfigure messages change state; any other message type passes through
            // the switch with no effect.
            EventAggregator.Subscribe<ConfigureMessage>(
                                                        message =>
                                                        {
                                                            var t = (ConfigureMessage.eTypes)message.Properties["Type"];
                                                            switch (t)
                                                            {
                                                                case ConfigureMessage.eTypes.FloodFillConfigure:
                                                                    {
                                                                        // Converts the WPF colour to a System.Drawing colour
                                                                        // channel by channel, keeping alpha.
                                                                        var col = (System.Windows.Media.Color)message.Properties["ToleranceColour"];
                                                                        _toleranceColour = Color.FromArgb(col.A, col.R, col.G, col.B);
                                                                        logger.Debug($"Configure Message called : ToleranceColour > {_toleranceColour}");
                                                                        break;
                                                                    }
                                                            }
                                                        });
        }

        //// Ctor
        public DrawingToolsManager()
        {
        }

        //// Properties
        public IEventAggregator EventAggregator
        {
            get
            {
                // Null until LoadTools has run.
                return _eventAggregator;
            }
        }

        /// <summary>
        /// The three-argument FromArgb sets red, green and blue to 30, with full alpha.
        /// </summary>
        private Color _toleranceColour = Color.FromArgb(30, 30, 30);
        
        public Color ToleranceColour
        {
            get
            {
                return _toleranceColour;
            }
            set
            {
                _toleranceColour = value;
            }
        }

        //////////////////////////////////
        public IDrawingTool ActiveTool
        {
            get
            {
                return _activeTool;
            }
            set
            {
                _activeTool = value;
            }
        }

        public Pen SelectionDrawingPen
        {
            get
            {
                // Builds a new dashed, light-blue pen 3 units wide on every get; the setter
                // discards its value.
                return new Pen(new SolidColorBrush(Colors.LightBlue), 3) { DashStyle = DashStyles.Dash };
            }

            set
            {

            }
        }

        public BrushParams SelectedBrush
        {
            get
            {
                // Backed by a dependency property registered on BrushParams and stored on this
                // object.
                return (BrushParams)GetValue(BrushParams.SelectedBrushProperty);
            }

            set
            {
                SetValue(BrushParams.SelectedBrushProperty, value);
            }
        }

        public EdgePenParams SelectedEdgePen
        {
            get
            {
                return (EdgePenParams)GetValue(EdgePenParams.SelectedPenProperty);
            }

            set
            {
                SetValue(EdgePenParams.SelectedPenProperty, value);
            }
        }

        public DrawingPenParams SelectedDrawingObject
        {
            get
            {
                return (DrawingPenParams)GetValue(DrawingPenParams.SelectedDrawingProperty);
            }

            set
            {
                SetValue(DrawingPenParams.SelectedDrawingProperty, value);
            }
        }

        public FontParams SelectedFont
        {
            get
            {
                return GetValue(FontParams.SelectedFontProperty) as FontParams;
            }
            set
            {
                SetValue(FontParams.SelectedFontProperty, value);
            }
        }
        //// Load tools
        public void LoadTools(IEventAggregator eventAggregator, ItemsControl ribbonControl, RibbonGroup paramsgroup)
        {
            logger.Debug("Start of LoadTools");
            
            // Called with the path from application settings before the composition catalog is
            // built.
            PaintNetBridge.PNAddinLoader.InitAssemblyLoading(Properties.Settings.Default.SharpPainterPath);

            // Must be set before InitConfigureListener, which subscribes through the
            // EventAggregator property.
            _eventAggregator = eventAggregator;

            // Works on a clone, so the transparent start colour is set on a new instance stored
            // here and not on the one returned before.
            SelectedBrush = SelectedBrush.Clone() as BrushParams;
            SelectedBrush.SelectedStartColor = Colors.Transparent;

            InitConfigureListener();

           // Collects exports from the assemblies found in the directory "." and from this
           // assembly.
           var catalog = new AggregateCatalog(new DirectoryCatalog("."), new AssemblyCatalog(Assembly.GetExecutingAssembly()));
           var container = new CompositionContainer(catalog);


            logger.Debug("Begin of Selection Tools Hookup");
            foreach (var tool in container.GetExports<YAPP.SelectionTools.ISelectionTool>())
            {
                _tools[tool.Value.Label] = tool.Value;
            }

            logger.Debug("Begin of Drawing Tools Hookup");
            // Drawing tools are added after selection tools, so a drawing tool whose label matches
            // a selection tool's label replaces it.
            foreach (var tool in container.GetExports<IDrawingTool>())
                _tools[tool.Value.Label] = tool.Value;
        }

        internal void DoHit(DrawingVisualAdapter dva, DrawingVisualAdapter.eHitTest htr)
        {
            // Only valid while the active tool is a selection tool; otherwise selectionTool is null
            // and the call throws.
            YAPP.SelectionTools.ISelectionTool selectionTool = _activeTool as YAPP.SelectionTools.ISelectionTool;
            selectionTool.DoHit(dva, htr);
        }

        internal void SetActiveTool(string name)
        {
            // An unknown label clears the active tool rather than keeping the previous one.
            if (_tools.TryGetValue(name, out IDrawingTool tool))
            {
                ActiveTool = tool;
            }
            else
            {
                ActiveTool = null;
            }
        }
    }
}
