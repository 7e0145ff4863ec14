// Stand-in for Paint.NET's plug-in API: only what PaintNetBridge calls and an effect author needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PaintDotNet
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorBgra
    {
        public byte B, G, R, A;

        public static ColorBgra FromBgra(byte b, byte g, byte r, byte a) => new ColorBgra { B = b, G = g, R = r, A = a };
        public static ColorBgra White => FromBgra(255, 255, 255, 255);
        public static ColorBgra Black => FromBgra(0, 0, 0, 255);
        public override string ToString() => $"B={B} G={G} R={R} A={A}";
    }

    /// <summary>32-bpp BGRA pixels in one unmanaged block, stride = width * 4.</summary>
    public sealed unsafe class Surface : IDisposable
    {
        private IntPtr _scan0;
        private readonly long _bytes;

        public Surface(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentOutOfRangeException(width < 0 ? nameof(width) : nameof(height));
            Width = width;
            Height = height;
            _bytes = (long)width * height * 4;
            _scan0 = Marshal.AllocHGlobal(new IntPtr(Math.Max(_bytes, 4)));
            GC.AddMemoryPressure(Math.Max(_bytes, 4));
            int* p = (int*)_scan0;
            for (long i = 0, n = _bytes / 4; i < n; i++) p[i] = 0;
        }

        ~Surface() { Free(); }

        public int Width { get; }
        public int Height { get; }
        public int Stride => Width * 4;
        public Size Size => new Size(Width, Height);
        public Rectangle Bounds => new Rectangle(0, 0, Width, Height);
        public IntPtr Scan0 => _scan0;

        public IntPtr GetPointPointer(int x, int y) => _scan0 + (y * Stride + x * 4);

        public ColorBgra this[int x, int y]
        {
            get => *(ColorBgra*)Checked(x, y);
            set => *(ColorBgra*)Checked(x, y) = value;
        }

        private IntPtr Checked(int x, int y)
        {
            if ((uint)x >= (uint)Width || (uint)y >= (uint)Height) throw new ArgumentOutOfRangeException(nameof(x), $"({x},{y}) outside {Width}x{Height}");
            return GetPointPointer(x, y);
        }

        public static Surface CopyFromBitmap(Bitmap bitmap)
        {
            var s = new Surface(bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(s.Bounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < s.Height; y++)
                    Buffer.MemoryCopy((byte*)data.Scan0 + (long)y * data.Stride, (void*)s.GetPointPointer(0, y), s.Stride, s.Stride);
            }
            finally { bitmap.UnlockBits(data); }
            return s;
        }

        public void Dispose() { Free(); GC.SuppressFinalize(this); }

        private void Free()
        {
            if (_scan0 == IntPtr.Zero) return;
            Marshal.FreeHGlobal(_scan0);
            GC.RemoveMemoryPressure(Math.Max(_bytes, 4));
            _scan0 = IntPtr.Zero;
        }
    }

    /// <summary>A selection; here always one rectangle.</summary>
    public sealed class PdnRegion
    {
        private readonly Rectangle _rect;
        public PdnRegion(Rectangle rect) { _rect = rect; }
        public Rectangle GetBoundsInt() => _rect;
        public Rectangle[] GetRegionScansReadOnlyInt() => new[] { _rect };
    }

    public sealed class RenderArgs
    {
        public RenderArgs(Surface surface) { Surface = surface; }
        public Surface Surface { get; }
        public Rectangle Bounds => Surface.Bounds;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class PluginSupportInfoAttribute : Attribute
    {
        public PluginSupportInfoAttribute() { }
        public PluginSupportInfoAttribute(Type pluginSupportInfoProvider) { PluginSupportInfoProvider = pluginSupportInfoProvider; }
        public Type PluginSupportInfoProvider { get; }
    }
}

namespace PaintDotNet.Effects
{
    public sealed class EffectEnvironmentParameters
    {
        private readonly PdnRegion _selection;

        public EffectEnvironmentParameters(ColorBgra primaryColor, ColorBgra secondaryColor, float brushWidth, PdnRegion selection, Surface sourceSurface)
        {
            PrimaryColor = primaryColor;
            SecondaryColor = secondaryColor;
            BrushWidth = brushWidth;
            _selection = selection;
            SourceSurface = sourceSurface;
        }

        public ColorBgra PrimaryColor { get; }
        public ColorBgra SecondaryColor { get; }
        public float BrushWidth { get; }
        public Surface SourceSurface { get; }

        /// <summary>The selection clipped to boundingRect; the whole rectangle when nothing is selected.</summary>
        public PdnRegion GetSelection(Rectangle boundingRect)
        {
            if (_selection == null || _selection.GetBoundsInt().IsEmpty) return new PdnRegion(boundingRect);
            return new PdnRegion(Rectangle.Intersect(_selection.GetBoundsInt(), boundingRect));
        }
    }

    public abstract class EffectConfigToken : ICloneable
    {
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>A snapshot of the property values at the time it is made.</summary>
    public class PropertyBasedEffectConfigToken : EffectConfigToken
    {
        public PropertyBasedEffectConfigToken(PropertyCollection props) { Properties = props.Clone(); }
        public PropertyCollection Properties { get; private set; }
        public Property GetProperty(object propertyName) => Properties[propertyName];
        public T GetProperty<T>(object propertyName) where T : Property => (T)Properties[propertyName];
        public override object Clone() => new PropertyBasedEffectConfigToken(Properties);
    }

    /// <summary>
    /// Only the Effect and EffectToken properties are kept here. Paint.NET's dialog base also has
    /// token hooks such as InitialInitToken, InitDialogFromToken, InitTokenFromDialog and
    /// FinishTokenUpdate, which this stub leaves out, so a dialog written against it cannot call or
    /// override them.
    /// </summary>
    public class EffectConfigDialog : System.Windows.Forms.Form
    {
        public Effect Effect { get; set; }
        public EffectConfigToken EffectToken { get; set; }
    }

    public abstract class Effect
    {
        protected Effect(string name) { Name = name; }

        public string Name { get; }
        public EffectEnvironmentParameters EnvironmentParameters { get; set; }

        /// <summary>Null means the effect has no dialog of its own.</summary>
        public virtual EffectConfigDialog CreateConfigDialog() => null;

        public void SetRenderInfo(EffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs) => OnSetRenderInfo(parameters, dstArgs, srcArgs);
        protected virtual void OnSetRenderInfo(EffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs) { }

        public abstract void Render(EffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs, Rectangle[] rois);
    }

    /// <summary>An effect described by a property collection; it reads values in OnSetRenderInfo and draws in OnRender.</summary>
    public abstract class PropertyBasedEffect : Effect
    {
        protected PropertyBasedEffect(string name) : base(name) { }

        // Per thread: the host renders strips of one image on several threads with one effect.
        private readonly System.Threading.ThreadLocal<RenderArgs> _dst = new System.Threading.ThreadLocal<RenderArgs>(), _src = new System.Threading.ThreadLocal<RenderArgs>();
        protected RenderArgs DstArgs { get => _dst.Value; private set => _dst.Value = value; }
        protected RenderArgs SrcArgs { get => _src.Value; private set => _src.Value = value; }

        public PropertyCollection CreatePropertyCollection() => OnCreatePropertyCollection();
        protected abstract PropertyCollection OnCreatePropertyCollection();

        public ControlInfo CreateConfigUI(PropertyCollection props) => OnCreateConfigUI(props);
        protected virtual ControlInfo OnCreateConfigUI(PropertyCollection props) => ControlInfo.CreateDefaultConfigUI(props);

        protected sealed override void OnSetRenderInfo(EffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            DstArgs = dstArgs;
            SrcArgs = srcArgs;
            OnSetRenderInfo(parameters as PropertyBasedEffectConfigToken, dstArgs, srcArgs);
        }

        protected virtual void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs) { }

        public sealed override void Render(EffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs, Rectangle[] rois)
        {
            DstArgs = dstArgs;
            SrcArgs = srcArgs;
            OnRender(rois, 0, rois.Length);
        }

        protected abstract void OnRender(Rectangle[] rois, int startIndex, int length);
    }
}

namespace PaintDotNet.PropertySystem
{
    public abstract class Property
    {
        private object _value;

        protected Property(object name, object defaultValue)
        {
            Name = name?.ToString() ?? throw new ArgumentNullException(nameof(name));
            DefaultValue = _value = defaultValue;
        }

        public string Name { get; }
        public object DefaultValue { get; }
        public abstract Type ValueType { get; }

        /// <summary>Set converts the value to the property's type (see Coerce).</summary>
        public object Value
        {
            get => _value;
            set => _value = Coerce(value);
        }

        protected virtual object Coerce(object value) =>
            value == null ? (ValueType.IsValueType ? Activator.CreateInstance(ValueType) : null)
            : ValueType.IsInstanceOfType(value) ? value
            : Convert.ChangeType(value, ValueType, System.Globalization.CultureInfo.InvariantCulture);

        public Property Clone() => (Property)MemberwiseClone();
        public override string ToString() => Name + " = " + _value;
    }

    public abstract class Property<T> : Property
    {
        protected Property(object name, T defaultValue) : base(name, defaultValue) { }
        public override Type ValueType => typeof(T);
        public new T DefaultValue => (T)base.DefaultValue;
        public new T Value
        {
            get => (T)base.Value;
            set => base.Value = value;
        }
    }

    public sealed class BooleanProperty : Property<bool>
    {
        public BooleanProperty(object name) : this(name, false) { }
        public BooleanProperty(object name, bool defaultValue) : base(name, defaultValue) { }
    }

    public sealed class StringProperty : Property<string>
    {
        public StringProperty(object name) : this(name, string.Empty) { }
        public StringProperty(object name, string defaultValue) : base(name, defaultValue) { }
    }

    /// <summary>Accepts any number (e.g. a boxed double from a Slider), rounds it and clamps it to the range.</summary>
    public sealed class Int32Property : Property<int>
    {
        public Int32Property(object name) : this(name, 0) { }
        public Int32Property(object name, int defaultValue) : this(name, defaultValue, int.MinValue, int.MaxValue) { }
        public Int32Property(object name, int defaultValue, int minValue, int maxValue) : base(name, Math.Min(Math.Max(defaultValue, minValue), maxValue))
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException(nameof(minValue));
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public int MinValue { get; }
        public int MaxValue { get; }

        protected override object Coerce(object value)
        {
            double d = Math.Round(Convert.ToDouble(value ?? 0, System.Globalization.CultureInfo.InvariantCulture));
            return (int)Math.Min(Math.Max(d, MinValue), MaxValue);
        }
    }

    public sealed class DoubleProperty : Property<double>
    {
        public DoubleProperty(object name) : this(name, 0) { }
        // Unbounded = int range: the bridge omits a slider limit that is int.MinValue or int.MaxValue.
        public DoubleProperty(object name, double defaultValue) : this(name, defaultValue, int.MinValue, int.MaxValue) { }
        public DoubleProperty(object name, double defaultValue, double minValue, double maxValue) : base(name, Math.Min(Math.Max(defaultValue, minValue), maxValue))
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException(nameof(minValue));
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public double MinValue { get; }
        public double MaxValue { get; }

        protected override object Coerce(object value)
        {
            double d = Convert.ToDouble(value ?? 0, System.Globalization.CultureInfo.InvariantCulture);
            return Math.Min(Math.Max(d, MinValue), MaxValue);
        }
    }

    /// <summary>One of a fixed list of values (usually enum values); a string picks the choice with that text.</summary>
    public sealed class StaticListChoiceProperty : Property<object>
    {
        private readonly object[] _choices;

        public StaticListChoiceProperty(object name, object[] valueChoices, int defaultChoiceIndex = 0) : base(name, valueChoices[defaultChoiceIndex])
        {
            _choices = (object[])valueChoices.Clone();
        }

        public object[] ValueChoices => (object[])_choices.Clone();

        public static StaticListChoiceProperty CreateForEnum<TEnum>(object name, TEnum defaultValue, bool sortChoices) where TEnum : struct
        {
            var values = Enum.GetValues(typeof(TEnum)).Cast<object>();
            if (sortChoices) values = values.OrderBy(v => v.ToString(), StringComparer.CurrentCulture);
            var arr = values.ToArray();
            return new StaticListChoiceProperty(name, arr, Array.IndexOf(arr, defaultValue));
        }

        protected override object Coerce(object value)
        {
            foreach (var c in _choices)
                if (Equals(c, value)) return c;
            if (value is string s)
                foreach (var c in _choices)
                    if (c?.ToString() == s) return c;
            throw new ArgumentOutOfRangeException(nameof(value), value, "not one of the choices of " + Name);
        }
    }

    /// <summary>Properties in the order given, looked up by name (any object whose ToString is the name).</summary>
    public sealed class PropertyCollection : IEnumerable<Property>
    {
        private readonly List<Property> _props;

        public PropertyCollection(IEnumerable<Property> properties)
        {
            _props = properties.ToList();
            var dup = _props.GroupBy(p => p.Name).FirstOrDefault(g => g.Count() > 1);
            if (dup != null) throw new ArgumentException("duplicate property name " + dup.Key);
        }

        public int Count => _props.Count;
        public IEnumerable<string> PropertyNames => _props.Select(p => p.Name);

        public Property this[object propertyName] =>
            _props.FirstOrDefault(p => p.Name == propertyName?.ToString())
            ?? throw new KeyNotFoundException("no property named " + propertyName);

        public PropertyCollection Clone() => new PropertyCollection(_props.Select(p => p.Clone()));

        public IEnumerator<Property> GetEnumerator() => _props.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace PaintDotNet.IndirectUI
{
    /// <summary>
    /// Paint.NET's enum has many more control properties, such as slider step sizes and a
    /// reset-button switch. This stub has only the two it can set, and SetPropertyControlValue
    /// accepts no others.
    /// </summary>
    public enum ControlInfoPropertyNames { DisplayName, Description }

    public sealed class PropertyControlInfo
    {
        internal PropertyControlInfo(Property property)
        {
            Property = property;
            ControlProperties = new PropertyCollection(new Property[]
            {
                new StringProperty(ControlInfoPropertyNames.DisplayName, property.Name),
                new StringProperty(ControlInfoPropertyNames.Description, property.Name),
            });
        }

        public Property Property { get; }
        public PropertyCollection ControlProperties { get; }
    }

    /// <summary>UI hints per property: the label (DisplayName) and the check box text (Description).</summary>
    public sealed class ControlInfo
    {
        private readonly List<PropertyControlInfo> _controls;

        private ControlInfo(IEnumerable<Property> props) { _controls = props.Select(p => new PropertyControlInfo(p)).ToList(); }

        public static ControlInfo CreateDefaultConfigUI(IEnumerable<Property> props) => new ControlInfo(props);

        public PropertyControlInfo FindControlForPropertyName(object propertyName) =>
            _controls.FirstOrDefault(c => c.Property.Name == propertyName?.ToString());

        public void SetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlPropertyName, object value)
        {
            var c = FindControlForPropertyName(propertyName) ?? throw new KeyNotFoundException("no control for " + propertyName);
            c.ControlProperties[controlPropertyName].Value = value;
        }
    }
}

namespace PaintDotNet.SystemLayer
{
    public static class UI
    {
        public static string VisualStyleClass => System.Windows.Forms.Application.RenderWithVisualStyles ? "Themed" : "Classic";
    }

    public static unsafe class Memory
    {
        /// <summary>Copies length bytes from src to dst (destination first).</summary>
        public static void Copy(IntPtr dst, IntPtr src, ulong length) => Buffer.MemoryCopy((void*)src, (void*)dst, length, length);
    }
}
