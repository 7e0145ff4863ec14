/*
 * Builds the ribbon menu that chooses which filter (transform) to run and exposes the chosen name
 * and the Ctrl+T command. On first load it creates a TransformManager, adds a "Dynamic" top item
 * and an optional "Paint.Net" item, then places one checkable item per loader name under the
 * parent and group that the loader reports. If the drawing tools' event aggregator exists, each
 * LoadPaintNetMessage adds the names that load returns, in the same way. Checking any item makes
 * it the sole checked item and copies its header into the top menu's Label, which ChosenFilter
 * reads back through the dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Ribbon;
using YAPP;
using YAPP.Framework;
using YAPP.TransformObjects;


namespace YAPP.Controls
{
    /// <summary>
    /// Interaction logic for FilterChoiceControl.xaml
    /// </summary>
    public partial class FilterChoiceControl : UserControl
    {
        public const string NAME = "Transform";

        private TransformManager _transformManager;
        private bool _loaded = false;

        public FilterChoiceControl()
        {
            InitializeComponent();

            // these have to be setup after the Items are instantiated
            // in the XAML.
            this.Loaded += new RoutedEventHandler(FilterChoiceControl_Loaded);
        }

        void FilterChoiceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; without this guard
            // the menus would be rebuilt with duplicate items and a second message subscription.
            if (_loaded) return;
            _loaded = true;
            _transformManager = new TransformManager(this);

            RibbonMenuItem dynamicMenu = new RibbonMenuItem();
            dynamicMenu.Header = "Dynamic";
            // "Dynamic" must exist before any item is placed, because AddNewunToGroupParent falls
            // back to it for items whose parent matches no top item.
            topMenu.Items.Add(dynamicMenu);
             

            //
            // Transforms : Paint.Net
            //
            if (Properties.Settings.Default.LoadSharpPainter)
            {
                RibbonMenuItem paintNetMenu = new RibbonMenuItem();
                paintNetMenu.Header = "Paint.Net";
                topMenu.Items.Add(paintNetMenu);
            }

            //
            // Transforms
            //           
            foreach (string s in _transformManager.FilterLoaderManager.Names)
            {
                RibbonMenuItem menuItem = new RibbonMenuItem();
                menuItem.Header = s;
                menuItem.IsCheckable = true;
                menuItem.Checked += new RoutedEventHandler(RibbonMenuItem_Checked);
                string grp, par;
                // The loader reports a group (second level) and a parent (top-level header); a
                // null group puts the item directly under the parent.
                _transformManager.FilterLoaderManager.GetGroupAndParent(s, out grp, out par);
                AddNewunToGroupParent(grp, par, menuItem);
            }

            if (DrawingToolsManager.Instance != null &&
                DrawingToolsManager.Instance.EventAggregator != null)
            {
                IEventAggregator eventAggregator = DrawingToolsManager.Instance.EventAggregator;

                // The add-in top-level item is added before LoadPDN and before placement, so the
                // loaded names can find it as their parent; one added at load is kept.
                eventAggregator.Subscribe<LoadPaintNetMessage>((message) =>
                {
                    if (Properties.Settings.Default.LoadSharpPainter)
                    {
                        RibbonMenuItem paintNetMenu = new RibbonMenuItem();
                        paintNetMenu.Header = "Paint.Net";
                        if (!topMenu.Items.OfType<RibbonMenuItem>().Any(cb => "Paint.Net".Equals(cb.Header)))
                            topMenu.Items.Add(paintNetMenu);

                        //
                        // Transforms : only the names this load added
                        //           
                        foreach (string s in _transformManager.FilterLoaderManager.LoadPDN())
                        {
                            RibbonMenuItem menuItem = new RibbonMenuItem();
                            menuItem.Header = s;
                            menuItem.IsCheckable = true;
                            menuItem.Checked += new RoutedEventHandler(RibbonMenuItem_Checked);
                            string grp, par;
                            _transformManager.FilterLoaderManager.GetGroupAndParent(s, out grp, out par);
                            AddNewunToGroupParent(grp, par, menuItem);
                        }
                    }
                });
            }        
        }


        /// <summary>
        /// Places cbi under the top item whose header equals parent, inside a sub-item whose header
        /// equals group, creating that group item when it is missing. For example, parent
        /// "Paint.Net" and group "Blur" with no "Blur" sub-item yet adds a new "Blur" item under
        /// "Paint.Net" and puts cbi in it. Only the first matching parent is used. When no top item
        /// matches, it calls itself with a null group and parent "Dynamic", so the item lands
        /// directly under "Dynamic".
        /// </summary>
        private void AddNewunToGroupParent(string group,
                                           string parent,
                                           RibbonMenuItem cbi)
        {
            bool placed = false;


            foreach (RibbonMenuItem cb in topMenu.Items)
            {
                if (cb.Header.ToString() == parent)
                {
                    if (group == null)
                    {
                        cb.Items.Add(cbi);
                        placed = true;
                        break;
                    }

                    // addnew stays true only if no existing sub-item has the group's header.
                    bool addnew = true;
                    foreach (RibbonMenuItem cb2 in cb.Items)
                    {
                        if (cb2.Header.ToString() == group)
                        {
                            cb2.Items.Add(cbi);
                            addnew = false;
                            placed = true;
                            break;
                        }
                    }

                    if (!addnew) break;

                    RibbonMenuItem newOne = new RibbonMenuItem();
                    newOne.Header = group;
                    cb.Items.Add(newOne);
                    newOne.Items.Add(cbi);
                    placed = true;
                    break;
                }


            }

            if (!placed)
                AddNewunToGroupParent(null, "Dynamic", cbi);
        }

        private string GetChosenFilter(object target, string method)
        {
            return topMenu.Label;
        }

        public string ChosenFilter
        {
            get
            {
                // Dispatcher.Invoke runs the read on the UI thread and blocks until it finishes,
                // so callers on other threads can read the Label through this property.
                string retVal = null;
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        retVal = topMenu.Label;
                    }));
                return retVal;
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            _transformManager.ConfigureFilter();
        }

        /// <summary>
        /// Makes the checkable items behave as a single choice across all levels: the checked
        /// item's header becomes the top menu's Label, and every other checkable item in the tree
        /// is unchecked.
        /// </summary>
        private void RibbonMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            RibbonMenuItem checkedItem = sender as RibbonMenuItem;

            topMenu.Label = checkedItem.Header as string;

            foreach(RibbonMenuItem rmi in topMenu.Items)
            {
                ClearChecks(rmi, checkedItem);
            }
        }

        /// <summary>
        /// Walks the menu tree depth first, unchecking every checkable item except leave; headers
        /// without IsCheckable, such as the parent and group items, are left as they are.
        /// </summary>
        private void ClearChecks(RibbonMenuItem rmi, RibbonMenuItem leave)
        {
            if (rmi.IsCheckable &&
                rmi != leave)
            {
                rmi.IsChecked = false;
            }
            
            foreach (RibbonMenuItem rmi2 in rmi.Items)
            {                
                ClearChecks(rmi2, leave);
            }
        }

        /// <summary>
        /// Creates the shared Transform command once per type, bound to Ctrl+T.
        /// </summary>
        static FilterChoiceControl()
        {
            runFilter = new RoutedUICommand(NAME, NAME, typeof(FilterChoiceControl));

            runFilter.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
        }

        private static RoutedUICommand runFilter;

        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return runFilter;
            }
        }
    }
}
