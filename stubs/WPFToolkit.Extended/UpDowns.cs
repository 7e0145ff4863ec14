// Stand-in for the Extended WPF Toolkit: numeric up-down controls.
using System.Globalization;
using Microsoft.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls
{
    public class DoubleUpDown : UpDownBase<double?>
    {
        protected override bool TryParse(string text, out double? value)
        {
            var ok = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double d) && !double.IsNaN(d);
            value = ok ? d : (double?)null;
            return ok;
        }

        protected override string Format(double? value) => value?.ToString("G12", CultureInfo.CurrentCulture) ?? "";

        protected override double? Step(double? value, double? increment, int direction) =>
            (value ?? 0) + (increment ?? 1) * direction;
    }

    public class IntegerUpDown : UpDownBase<int?>
    {
        protected override bool TryParse(string text, out int? value)
        {
            var ok = int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int i);
            value = ok ? i : (int?)null;
            return ok;
        }

        protected override string Format(int? value) => value?.ToString(CultureInfo.CurrentCulture) ?? "";

        protected override int? Step(int? value, int? increment, int direction)
        {
            long r = (long)(value ?? 0) + (long)(increment ?? 1) * direction;
            return r > int.MaxValue ? int.MaxValue : r < int.MinValue ? int.MinValue : (int)r;
        }
    }
}
