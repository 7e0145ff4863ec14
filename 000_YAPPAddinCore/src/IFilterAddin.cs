using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AForge.Imaging.Filters;

namespace YAPPAddinCore
{
	/// <summary>
	/// MEF contract of a filter add-in. FilterChain is read on worker threads and holds the
	/// filter at [0] and an optional pre-filter at [1].
	/// </summary>
	public interface IFilterAddin
	{
		string Name { get; }
		PropertiesConfigure PropertiesConfig { get; }
		IFilter[] FilterChain { get; }
		string ParentMenu { get; }
		string GroupName { get; }
	}

	/// <summary>
	/// An add-in that paints with the current colours and brush and may show its own dialog.
	/// </summary>
	public interface IPaintFilterAddin : IFilterAddin
	{
		void SetEnv(Color primary, Color secondary, int brushWidth);
		bool RunDialog(BitmapSource bms, Rect area);
	}
}
