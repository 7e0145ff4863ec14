/*
 * A MEF-exported filter add-in that applies an AForge Texturer. The dialog layout comes from the
 * TextureFilterXAML resource and has three parameters. The filter level and preserve level come
 * from double up-downs with defaults 1.0 and 0.8. The texture name comes from a selector's
 * SelectedValue, with a default of "Textile". TextureGenerator turns the name into a generator,
 * and FilterChain builds a new Texturer from all three values each time it is read.
 */
using System.ComponentModel.Composition;
using AForge.Imaging.Filters;
using AForge.Imaging.Textures;
using YAPPAddinCore;
using YAPP.Properties;
using Microsoft.Windows.Controls.Primitives;

namespace YAPP.TransformObjects.FilterConfigs
{
    [Export(typeof(IFilterAddin))]
    public class TextureFilter : IFilterAddin
    {
        #region fields
        const string FilterLevelPARAM = "FilterLevel";
        const string PreserveLevelPARAM = "PreserveLevel";
        const string TexturePARAM = "Texture";

        
        const double FilterLevelDEFAULT = 1.0;
        const double PreserveLevelDEFAULT = 0.8;
        const string TextureDEFAULT = "Textile";
        PropertiesConfigure _pconfig;
        #endregion

        #region constructors
        TextureFilter()
        {
            _pconfig = new PropertiesConfigure("Texture Properties", Resources.TextureFilterXAML);
            
            _pconfig.AddDef(FilterLevelPARAM,
                new PropertiesConfigure.PropConfigure(UpDownBase<double?>.ValueProperty, FilterLevelDEFAULT));

            _pconfig.AddDef(PreserveLevelPARAM,
                new PropertiesConfigure.PropConfigure(UpDownBase<double?>.ValueProperty, PreserveLevelDEFAULT));

            // The texture is read from the selector's SelectedValue, so the dialog's items must
            // use the texture names themselves as values.
            _pconfig.AddDef(TexturePARAM,
                new PropertiesConfigure.PropConfigure(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, TextureDEFAULT));
        }
        #endregion

        #region member methods (IFilterAddin)
        public PropertiesConfigure PropertiesConfig
        {
            get { return _pconfig; }
        }

        public object GetValue(string name)
        {
            return _pconfig.GetValue(name);
        }

        public double FilterLevel
        {
            get
            {
                // Unboxes to double, so the up-down must store a double, as the default 1.0 does.
                return (double)GetValue(FilterLevelPARAM);
            }
        }

        public double PreserveLevel
        {
            get
            {
                return (double)GetValue(PreserveLevelPARAM);
            }
        }

        public string Name
        {
            get
            {
                // Returns the "Texture" key constant as the add-in's display name.
                return TexturePARAM;
            }
        }


        public ITextureGenerator TextureGenerator
        {
            get
            {
                // Casts to string and picks a generator by exact name; any unrecognised name falls
                // to the default branch and gets a textile texture.
                string param = (string)GetValue(TexturePARAM);

                switch (param)
                {
                    // A const string is allowed as a case label, so this branch matches "Textile".
                    // For example, "Marble" gives MarbleTexture, while "Stone" reaches default and
                    // also gets textile.
                    case TextureDEFAULT:
                        return new TextileTexture();
                    case "Marble":
                        return new MarbleTexture();
                    case "Clouds":
                        return new CloudsTexture();
                    case "Labyrinth":
                        return new LabyrinthTexture();
                    case "Wood":
                        return new WoodTexture();

                    default:
                        return new TextileTexture();
                }
            }
        }

        public IFilter[] FilterChain
        {
            get
            {
                IFilter[] chain = new IFilter[1];
                    // TextureGenerator is evaluated on each read, so every chain gets a freshly
                    // made generator together with the current levels.
                    chain[0] = new Texturer(TextureGenerator, FilterLevel, PreserveLevel);
                return chain;
            }
        }

        public string ParentMenu
        {
            get
            {
                return "Artistic";
            }
        }

        public string GroupName
        {
            get { return null; }
        }
        #endregion
    }
}
