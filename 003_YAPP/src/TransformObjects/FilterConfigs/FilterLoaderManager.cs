/*
 * Collects image filter add-ins into one name-keyed table and answers lookups against it.
 * LoadFilters uses MEF composition over this assembly and any DLLs in an Addins folder under the
 * current directory, then may call LoadPDN, which adds adapters for add-ins from a configured
 * folder through PaintNetBridge. Each loaded add-in that has a properties configuration gets a
 * callback that publishes a TransformConfigUpdateMessage. The lookup methods return false, null or
 * nothing for unknown names, so LoadFilters must run before they find anything.
 */
using System;
using System.Collections.Generic;
using AForge.Imaging.Filters;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using YAPPAddinCore;
using System.Windows.Threading;

namespace YAPP.TransformObjects.FilterConfigs
{
    class FilterLoaderManager
    {
        private readonly Dictionary<string, IFilterAddin> _filters = new Dictionary<string, IFilterAddin>();
        /// <summary>
        /// Set once LoadPDN registers at least one adapter, which stops the configured folder from
        /// being loaded again; it stays false if the folder yields none.
        /// </summary>
        private bool paintnetloaded;

        internal void LoadFilters()
        {
            var catalog = new AggregateCatalog();
            // Add every part in this assembly
            catalog.Catalogs.Add(new AssemblyCatalog(Assembly.GetExecutingAssembly()));

            // Load from the Addins folder
            if (Directory.Exists(".\\Addins"))
            {
                catalog.Catalogs.Add(new DirectoryCatalog(".\\Addins", "*.dll"));
            }

            CompositionContainer container = new CompositionContainer(catalog); 
            var exports = container.GetExports<IFilterAddin>();
            IFilterAddin filter;
            foreach (var export in exports)
            {
                filter = export.Value;
                // Add-ins are keyed by Name, so a later export with the same name replaces an
                // earlier one instead of throwing.
                _filters[filter.Name] = filter;
                if (filter.PropertiesConfig != null)
                {
                    // Lets a change in an add-in's properties publish a live or non-live update
                    // message.
                    filter.PropertiesConfig.Callback = NotifyTransformConfigChanges;
                }
            }

            if (YAPP.Properties.Settings.Default.LoadSharpPainter)
            {
                LoadPDN();
            }
        }

        private void NotifyTransformConfigChanges(bool live)
        {
            TransformConfigUpdateMessage.Publish(live);
        }

        /// <summary>
        /// Sets the values of the selected filter.
        /// </summary>
        /// <param name="chosenFilter">The chosen filter.</param>
        /// <param name="msg">The message receiving the filter and pre filter.</param>
        /// <returns></returns>
        internal bool GetFilterAsMessage(string chosenFilter, TransformMessage msg)
        {
            IFilter[] filters;
            {
                IFilterAddin addin;
                if (!_filters.TryGetValue(chosenFilter, out addin))
                {
                    return false;
                }
                
                // Paint add-ins receive the current start and end colors and the pen width,
                // truncated to int, before their chain is read.
                if (addin is IPaintFilterAddin)
                {
                    // update the filters brush on the main thread to avoid COM cross-threading problems with WPF
                    DrawingToolsManager.Instance.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                    {
                        (addin as IPaintFilterAddin).SetEnv(DrawingToolsManager.Instance.SelectedEdgePen.SelectedBrush.SelectedStartColor,
                            DrawingToolsManager.Instance.SelectedEdgePen.SelectedBrush.SelectedEndColor,
                            (int)DrawingToolsManager.Instance.SelectedEdgePen.SelectedPenWidth);
                    });
                }

                filters = addin.FilterChain;
            }

            // The first chain element becomes the main filter and a second one, if present, the
            // pre-filter; any further elements are not used.
            msg.Filter = filters[0];
            if (filters.Length > 1)
            {
                msg.PreFilter = filters[1];
            }
            return true;
        }

        /// <summary>
        /// Gets the group and parent of the selected filter.
        /// </summary>
        /// <param name="chosenFilter">The chosen filter.</param>
        /// <param name="group">The group.</param>
        /// <param name="parent">The parent.</param>
        internal void GetGroupAndParent(string chosenFilter, out string group, out string parent)
        {
            // Both outputs stay null when the name is unknown.
            group = null;
            parent = null;
            IFilterAddin addin;
            if(!_filters.TryGetValue(chosenFilter, out addin))
            {
                return;
            }

            group = addin.GroupName;
            parent = addin.ParentMenu;
        }

        internal PropertiesConfigure GetProps(string chosenFilter)
        {
            IFilterAddin addin;
            if (!_filters.TryGetValue(chosenFilter, out addin))
            {
                return null;
            }
            return addin.PropertiesConfig;
        }

        public IEnumerable<string> Names { get { return _filters.Keys; } }

        internal bool HasFilter(string chosenFilter)
        {
            return _filters.ContainsKey(chosenFilter);
        }

        internal IPaintFilterAddin GetForm(string chosenFilter)
        {
            IFilterAddin addin;
            if (!_filters.TryGetValue(chosenFilter, out addin))
            {
                return null;
            }
            return addin as IPaintFilterAddin;
        }

        internal List<string> LoadPDN()
        {
            List<string> retval = new List<string>();

            // A configured folder that does not exist is skipped, as the Addins folder is.
            if (!paintnetloaded && Directory.Exists(YAPP.Properties.Settings.Default.SharpPainterPath)) // after lazy loading, only load once
            {
                var dirinfo = new DirectoryInfo(YAPP.Properties.Settings.Default.SharpPainterPath);
                foreach (FileInfo fileinfo in dirinfo.EnumerateFiles("*.dll"))
                {
                    // Each add-in found in each DLL is registered under its adapter's name,
                    // replacing any existing entry with that name, including one loaded through
                    // MEF.
                    var loader = new PaintNetBridge.PNAddinLoader(fileinfo.FullName);
                    foreach (PaintNetBridge.PNAddinLoader.SingleAddin singleaddin in loader.FilterAddins)
                    {
                        paintnetloaded = true;
                        retval.Add(singleaddin._filterAddinAdapter.Name);
                        _filters[singleaddin._filterAddinAdapter.Name] = singleaddin._filterAddinAdapter;
                        if (singleaddin._filterAddinAdapter.PropertiesConfig != null)
                        {
                            singleaddin._filterAddinAdapter.PropertiesConfig.Callback = NotifyTransformConfigChanges;
                        }
                    }
                }
            }
            // Holds only the names added by this call, so a repeated call after a successful load
            // returns an empty list.
            return retval;
        }

    }
}
