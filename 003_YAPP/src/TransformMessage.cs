/*
 * Carries an image filter, an optional pre-filter and a writeable bitmap in an object-valued
 * property bag. Typed properties read and write the bag, and the pre-filter is the only one that
 * is optional.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Windows.Media.Imaging;
using AForge.Imaging.Filters;

namespace YAPP
{
    public class TransformMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public  const string GETCURRENTFILTERPARAM = "GetCurrentFilter";
        public const string FILTERPARAM = "Filter";
        public const string PREFILTERPARAM = "PreFilter";
        public const string WBMPARAM = "WBM";
        public IFilter Filter
        {
            get
            {
                // Reads through the non-generic IDictionary indexer, which returns null for a
                // missing key, so an unset filter comes back as null.
                return (IFilter)Properties[FILTERPARAM];
            }
            set
            {
                Properties[FILTERPARAM] = value;
            }
        }
        public IFilter PreFilter
        {
            get
            {
                // Checks the key first and returns null when no pre-filter was set.
                if (!Properties.Contains(PREFILTERPARAM))
                {
                    return null;
                }
                return (IFilter)Properties[PREFILTERPARAM];
            }
            set
            {
                Properties[PREFILTERPARAM] = value;
            }
        }
        public WriteableBitmap WBM
        {
            get
            {
                // Uses the generic indexer, so reading before a bitmap is set throws
                // KeyNotFoundException.
                return (WriteableBitmap)props[WBMPARAM];
            }
            set
            {
                props[WBMPARAM] = value;
            }
        }

        private Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
