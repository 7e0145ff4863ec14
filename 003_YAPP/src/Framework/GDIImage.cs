/*
 * Gives a WPF Image a pixel buffer that GDI+ can draw into directly. Initialize allocates a memory
 * section, maps it, and builds both a WPF InteropBitmap and a GDI+ Bitmap over the same bytes; the
 * drawing methods write through GDIGraphics and Invalidate makes WPF show the result. Initialize
 * must run before any drawing call, since GDIGraphics is null until then. The background worker
 * path runs Initialize on the UI thread and assigns the frozen bitmap to Source when it completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Runtime.InteropServices;

namespace YAPP.Framework
{
	class GDIImage : System.Windows.Controls.Image
	{
		#region DllImports

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr CreateFileMapping(
		IntPtr hFile,
		IntPtr lpFileMappingAttributes,
		uint flProtect,
		uint dwMaximumSizeHigh,
		uint dwMaximumSizeLow,
		string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject,
		uint dwDesiredAccess,
		uint dwFileOffsetHigh,
		uint dwFileOffsetLow,
		uint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Win32 values for read-write access to a mapped view and to the section's pages.
		/// </summary>
		const uint FILE_MAP_ALL_ACCESS = 0xF001F;
		const uint PAGE_READWRITE = 0x04;

		#endregion  // DllImports

		public GDIImage()
			: base()
		{
			this.SizeChanged += new SizeChangedEventHandler(GDIImage_SizeChanged);

			// Create the worker thread
			RenderWorker = new BackgroundWorker();
			RenderWorker.DoWork += new DoWorkEventHandler(RenderWorker_DoWork);
			RenderWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RenderWorker_RunWorkerCompleted);
		}

		protected BackgroundWorker RenderWorker;

		/// <summary>
		/// Runs on the worker thread; Initialize reads this image's Width and Height, so it and the
		/// freezing run on the UI thread, and the frozen bitmap is handed back.
		/// </summary>
		void RenderWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Dispatcher.Invoke blocks the worker until the UI thread has run the lambda, so the
			// result is ready when DoWork returns.
			e.Result = Dispatcher.Invoke(() => { Initialize(); return InteropBitmap.GetAsFrozen(); });
		}

		void RenderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Cancelled
			if (e.Cancelled) return;

			try
			{
				BitmapSource bitmapSource = e.Result as BitmapSource;
				// A frozen bitmap has no owning dispatcher, so CheckAccess passes from this
				// thread; a null result clears Source.
				if (bitmapSource == null || bitmapSource.CheckAccess())
				{
					this.Source = bitmapSource;
				}
			}
			catch (Exception exp)
			{
				// e.Result throws when DoWork failed; the failure is shown, not dropped.
				StatusMessage.Publish(StatusMessage.eMessageType.ShowError, (exp.InnerException ?? exp).Message);
			}
		}

		private bool _isBitmapInitialized = false;
		public bool IsBitmapInitialized
		{
			get { return _isBitmapInitialized; }
			set
			{
				_isBitmapInitialized = value;
			}
		}

		public void Invalidate()
		{
			// Does nothing before Initialize; after drawing, this makes WPF show the new pixels.
			if (InteropBitmap != null)
				InteropBitmap.Invalidate();
		}

		protected Graphics GDIGraphics;
		protected InteropBitmap InteropBitmap;
		protected IntPtr MapViewPointer;
		private IntPtr _section;
		private Bitmap _gdiBitmap;

		int bpp = System.Windows.Media.PixelFormats.Bgr32.BitsPerPixel / 8;

		private void GDIImage_SizeChanged(object sender, SizeChangedEventArgs e)
		{

		}

		public void Clear()
		{
			GDIGraphics.Clear(System.Windows.Media.Colors.Black.AsGdiColor());
		}

		public void DrawLine(System.Windows.Point point1, System.Windows.Point point2, System.Windows.Media.Color color, double thickness)
		{
			var gdiColor = color.AsGdiColor();
			using System.Drawing.Pen pen = new System.Drawing.Pen(gdiColor, (float)thickness);
			var point1F = point1.AsGdiPointF();
			var point2F = point2.AsGdiPointF();
			GDIGraphics.DrawLine(pen, point1F, point2F);
		}

		public void DrawLines(List<System.Windows.Point> points, System.Windows.Media.Color color, float thickness)
		{
			var gdiColor = color.AsGdiColor();
			using System.Drawing.Pen pen = new System.Drawing.Pen(gdiColor, thickness);
			var gdiPoints = new System.Drawing.PointF[points.Count];
			for (int i = 0; i < points.Count; i++)
			{
				// GDI+ takes a PointF array, so the list is converted point by point.
				gdiPoints[i] = points[i].AsGdiPointF();
			}
			GDIGraphics.DrawLines(pen, gdiPoints);
		}

		public void DrawPath(PathGeometry seriesData, System.Drawing.Pen gdiPen, System.Drawing.Brush gdiBrush)
		{
			foreach (var figure in seriesData.Figures)
			{
				// Every segment must be a LineSegment or Cast throws; the figure's StartPoint is
				// not used.
				var segments = figure.Segments.Cast<LineSegment>().Select(s => s.Point.AsGdiPoint());
				System.Drawing.Point currentPoint = segments.First();

				// Lines join consecutive segment points, starting with a zero-length line at the
				// first: points (10,0), (10,10), (0,10) draw (10,0)-(10,0), (10,0)-(10,10) and
				// (10,10)-(0,10).
				foreach (var p in segments)
				{
					System.Drawing.Point prevPoint = currentPoint;
					currentPoint = p;
					GDIGraphics.DrawLine(gdiPen, prevPoint, currentPoint);
				}
			}
		}

		/// <summary>
		/// Width and Height must be set. For 800x600 the section is 800*600*4 = 1,920,000 bytes;
		/// handle -1 backs it with the paging file instead of a disk file. Calling it again
		/// releases the previous graphics, bitmap, view and section first.
		/// </summary>
		public void Initialize()
		{
			var size = (uint)(Width * Height * bpp);

			if (GDIGraphics != null)
			{
				GDIGraphics.Dispose();
				_gdiBitmap.Dispose();
				UnmapViewOfFile(MapViewPointer);
				CloseHandle(_section);
			}
			_section = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, PAGE_READWRITE, 0, size, null);

			// The whole section is mapped so GDI+ can write every pixel through MapViewPointer.
			MapViewPointer = MapViewOfFile(_section, FILE_MAP_ALL_ACCESS, 0, 0, size);

			var wpfPixelFormat = System.Windows.Media.PixelFormats.Bgr32;
			// Rows are tightly packed: an 800-pixel-wide image has a stride of 3200 bytes,
			// matching the GDI+ bitmap built below.
			int stride = (int)(Width * wpfPixelFormat.BitsPerPixel / 8);
			// Offset 0: the WPF bitmap reads the section from its first byte, the same memory the
			// mapped view exposes.
			InteropBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromMemorySection(_section, (int)Width, (int)Height, wpfPixelFormat, stride, 0) as InteropBitmap;

			GDIGraphics = GetGdiGraphics(MapViewPointer);

			IsBitmapInitialized = true;
		}

		Graphics GetGdiGraphics(IntPtr mapViewPointer)
		{
			Graphics gfx;
			var pixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
			// Wraps the mapped memory with the same stride as the WPF side; premultiplied ARGB and
			// Bgr32 both use 4 bytes per pixel, and Bgr32 ignores the fourth byte.
			_gdiBitmap = new Bitmap((int)Width, (int)Height, (int)Width * bpp, pixelFormat, mapViewPointer);

			gfx = Graphics.FromImage(_gdiBitmap);
			// SourceCopy writes drawn colours over the pixels instead of blending with what is
			// there.
			gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
			gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
			gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

			return gfx;
		}
	}
}
