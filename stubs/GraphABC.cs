// Stand-in for PascalABC.NET's runtime: the GraphABC unit. A Windows Forms window, run on a thread
// of its own, shows a bitmap of its client size that the program draws into. Only the members that
// SeaBattles calls.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace GraphABC
{
	public class Picture
	{
		readonly Image image;

		public Picture(string fileName)
		{
			image = Image.FromFile(fileName);
		}

		public void Draw(int x, int y, int w, int h)
		{
			GraphABC.Paint(g => g.DrawImage(image, x, y, w, h));
		}
	}

	public class GraphWindow
	{
		public string Title
		{
			set { GraphABC.OnWindowThread(() => GraphABC.form.Text = value); }
		}
	}

	public class GraphBrush
	{
		public Color Color = Color.White;
	}

	public class GraphCoordinate
	{
		public Point Origin;
		public double Angle;
	}

	public class GraphABC
	{
		public static Action<int, int, int> OnMouseDown;
		public static Action OnResize;
		internal static Form form;
		static Bitmap bitmap;
		static Thread windowThread;
		static bool changed;
		static readonly object sync = new object();
		static Font font = new Font(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel);
		static Color fontColor = Color.Black;
		static readonly GraphWindow window = new GraphWindow();
		static readonly GraphBrush brush = new GraphBrush();
		static readonly GraphCoordinate coordinate = new GraphCoordinate();
		static readonly StringFormat format = MakeFormat();

		class WindowForm : Form
		{
			protected override void OnPaintBackground(PaintEventArgs e) { }

			protected override void OnPaint(PaintEventArgs e)
			{
				lock (sync)
					e.Graphics.DrawImageUnscaled(bitmap, 0, 0);
			}
		}

		static StringFormat MakeFormat()
		{
			var result = (StringFormat)StringFormat.GenericTypographic.Clone();
			result.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			return result;
		}

		internal static void Open()
		{
			var shown = new ManualResetEvent(false);
			windowThread = new Thread(() =>
			{
				form = new WindowForm { ClientSize = new Size(640, 480) };
				bitmap = new Bitmap(640, 480);
				form.MouseDown += (sender, e) =>
				{
					var handler = OnMouseDown;
					if (handler != null)
						handler(e.X, e.Y, e.Button == MouseButtons.Left ? 1 : e.Button == MouseButtons.Right ? 2 : 0);
				};
				form.ClientSizeChanged += (sender, e) => Resized();
				form.Shown += (sender, e) => shown.Set();
				var timer = new System.Windows.Forms.Timer { Interval = 30 };
				timer.Tick += (sender, e) =>
				{
					lock (sync)
					{
						if (!changed)
							return;
						changed = false;
					}
					form.Invalidate();
				};
				timer.Start();
				Application.Run(form);
				Environment.Exit(0);
			});
			windowThread.SetApartmentState(ApartmentState.STA);
			windowThread.IsBackground = true;
			windowThread.Start();
			shown.WaitOne();
		}

		internal static void WaitClosed()
		{
			windowThread.Join();
		}

		internal static void OnWindowThread(Action action)
		{
			if (form.InvokeRequired)
				form.Invoke(action);
			else
				action();
		}

		static void Resized()
		{
			Size size = form.ClientSize;
			lock (sync)
			{
				if (size.Width <= 0 || size.Height <= 0 || size == bitmap.Size)
					return;
				bitmap = new Bitmap(size.Width, size.Height);
				changed = true;
			}
			var handler = OnResize;
			if (handler != null)
				handler();
		}

		internal static void Paint(Action<Graphics> draw)
		{
			lock (sync)
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.TranslateTransform(coordinate.Origin.X, coordinate.Origin.Y);
					g.RotateTransform((float)coordinate.Angle);
					draw(g);
				}
				changed = true;
			}
		}

		static SizeF Measure(string s)
		{
			lock (sync)
				using (Graphics g = Graphics.FromImage(bitmap))
					return g.MeasureString(s, font, PointF.Empty, format);
		}

		public static GraphWindow Window() { return window; }

		public static GraphBrush Brush() { return brush; }

		public static GraphCoordinate Coordinate() { return coordinate; }

		public static int WindowWidth()
		{
			lock (sync)
				return bitmap.Width;
		}

		public static int WindowHeight()
		{
			lock (sync)
				return bitmap.Height;
		}

		public static void SetWindowSize(int w, int h)
		{
			OnWindowThread(() =>
			{
				form.ClientSize = new Size(w, h);
				Resized();
			});
		}

		public static void CloseWindow()
		{
			OnWindowThread(() => form.Close());
		}

		public static void ClearWindow(Color color)
		{
			Paint(g => g.Clear(color));
		}

		public static void SetBrushColor(Color color)
		{
			brush.Color = color;
		}

		public static void SetFontColor(Color color)
		{
			fontColor = color;
		}

		public static void SetFontSize(int size)
		{
			lock (sync)
				font = new Font(font.FontFamily, size, GraphicsUnit.Pixel);
		}

		public static int TextWidth(string s)
		{
			return (int)Measure(s).Width;
		}

		public static int TextHeight(string s)
		{
			return (int)Measure(s).Height;
		}

		public static void TextOut(int x, int y, string s)
		{
			SizeF size = Measure(s);
			Paint(g =>
			{
				using (var fill = new SolidBrush(brush.Color))
					g.FillRectangle(fill, x, y, size.Width, size.Height);
				using (var text = new SolidBrush(fontColor))
					g.DrawString(s, font, text, x, y, format);
			});
		}

		public static void Line(int x1, int y1, int x2, int y2)
		{
			// This stub always draws in black with a one-pixel pen and has no way to change it,
			// unlike GraphABC, where Line uses the current pen's color and width.
			Paint(g => g.DrawLine(Pens.Black, x1, y1, x2, y2));
		}
	}
}
