using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace YAPPAddinCore
{
	/// <summary>
	/// The settings of one filter: a XAML panel whose controls, found by the names given to
	/// AddDef, edit a plain value store. GetValue reads only the store, so worker threads may
	/// call it; the store is written on the UI thread.
	/// </summary>
	public class PropertiesConfigure
	{
		/// <summary>
		/// The dependency property that holds the value on the named control, and the default,
		/// whose type every stored value is converted to.
		/// </summary>
		public class PropConfigure
		{
			public PropConfigure(DependencyProperty dp, object defaultValue)
			{
				Property = dp;
				DefaultValue = defaultValue;
			}

			public DependencyProperty Property { get; private set; }
			public object DefaultValue { get; private set; }
		}

		private readonly string _xaml;
		private readonly Dictionary<string, PropConfigure> _defs = new Dictionary<string, PropConfigure>();
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		private readonly Dictionary<string, DependencyObject> _controls = new Dictionary<string, DependencyObject>();
		private readonly List<Action> _unhooks = new List<Action>();

		public PropertiesConfigure(string title, string xaml)
		{
			Title = title;
			_xaml = xaml;
		}

		public string Title { get; private set; }

		/// <summary>
		/// Called after values change: true while the user edits a control, false on ApplyChanges.
		/// </summary>
		public Action<bool> Callback { get; set; }

		public void AddDef(string name, PropConfigure def)
		{
			_defs[name] = def;
			lock (_values)
			{
				_values[name] = def.DefaultValue;
			}
		}

		public object GetValue(string name)
		{
			object v;
			lock (_values)
			{
				return _values.TryGetValue(name, out v) ? v : null;
			}
		}

		/// <summary>
		/// Parses the XAML afresh, adds it to the container and shows the stored values. Edits
		/// are stored at once and reported through Callback(true), so a running filter is redone
		/// with them.
		/// </summary>
		public void CreateControls(Panel container)
		{
			_unhooks.ForEach(u => u());
			_unhooks.Clear();
			_controls.Clear();

			ParserContext pc = new ParserContext();
			pc.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
			pc.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
			UIElement root = (UIElement)XamlReader.Parse(_xaml, pc);
			container.Children.Add(root);

			foreach (var def in _defs)
			{
				string name = def.Key;
				DependencyProperty dp = def.Value.Property;
				DependencyObject ctl = LogicalTreeHelper.FindLogicalNode(root, name);
				if (ctl == null || dp == null)
					continue;

				object v = GetValue(name);
				if (v != null)
					ctl.SetValue(dp, v is Enum ? v.ToString() : Convert(v, dp.PropertyType));
				_controls[name] = ctl;

				DependencyPropertyDescriptor desc = DependencyPropertyDescriptor.FromProperty(dp, ctl.GetType());
				if (desc == null)
					continue;
				EventHandler changed = (s, e) =>
				{
					if (Store(name, ctl) && Callback != null)
						Callback(true);
				};
				desc.AddValueChanged(ctl, changed);
				_unhooks.Add(() => desc.RemoveValueChanged(ctl, changed));
			}
		}

		/// <summary>
		/// Reads every shown control back into the store and calls Callback(false) if a value changed.
		/// </summary>
		public void ApplyChanges()
		{
			bool changed = false;
			foreach (var c in _controls)
			{
				changed |= Store(c.Key, c.Value);
			}
			if (changed && Callback != null)
				Callback(false);
		}

		private bool Store(string name, DependencyObject ctl)
		{
			PropConfigure def = _defs[name];
			object v = ctl.GetValue(def.Property);
			try
			{
				if (v != null && def.DefaultValue != null)
					v = Convert(v, def.DefaultValue.GetType());
			}
			catch (Exception)
			{
				return false; // not a value of the default's type: keep the old one
			}
			if (v == null)
				return false;
			lock (_values)
			{
				if (Equals(_values[name], v))
					return false;
				_values[name] = v;
			}
			return true;
		}

		private static object Convert(object v, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsInstanceOfType(v))
				return v;
			if (type.IsEnum)
				return Enum.Parse(type, v.ToString());
			if (type == typeof(string))
				return v.ToString();
			return System.Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
		}
	}
}
