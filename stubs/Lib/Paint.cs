// Stand-in for the controller's own libraries (delegates, logging, the log transport and the
// pendant's window base and controls): only the members that the startup program uses.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ABB.Robotics.Paint
{
	public delegate void Handler<T>(T value);
}

namespace ABB.Robotics.Paint.Logging
{
	/// <summary>Writes each message as one line to standard output.</summary>
	public static class Log
	{
		public enum Severity { VERBOSE, INFORMATION, BROADCAST }

		public static void Msg(Severity severity, string text)
		{
			Console.WriteLine(severity + ": " + text);
		}

		public static void Exception(System.Exception ex)
		{
			Console.WriteLine("EXCEPTION: " + ex.GetType().Name + ": " + ex.Message);
		}
	}
}

namespace ABB.Robotics.Paint.Log.Network
{
	/// <summary>The one live log transport; Dispose ends it and the next Instance makes a new one.</summary>
	public class Transport : IDisposable
	{
		private static Transport _instance;

		public static Transport Instance
		{
			get
			{
				lock (typeof(Transport))
				{
					if (_instance == null)
						_instance = new Transport();
					return _instance;
				}
			}
		}

		public void Dispose()
		{
			lock (typeof(Transport))
			{
				if (_instance == this)
					_instance = null;
			}
		}
	}
}

namespace ABB.Robotics.Paint.TPU
{
	public class TpuWindowBase : UserControl
	{
		/// <summary>The Resources folder beside the running program, ending in a separator.</summary>
		public string ResourceFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") + Path.DirectorySeparatorChar; }
		}
	}
}

namespace ABB.Robotics.Paint.TPU.Controls
{
	public enum BorderFrame { None, Single }

	/// <summary>Draws its text placed by Alignment and LineAlignment, and a frame unless BorderFrame is None.</summary>
	public class TpuControlBase : Control
	{
		public TpuControlBase()
		{
			BorderFrame = BorderFrame.Single;
			ForeColor = Color.Black;
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public StringAlignment Alignment { get; set; }
		public StringAlignment LineAlignment { get; set; }
		public BorderFrame BorderFrame { get; set; }
		/// <summary>Shows the parent's background instead of its own.</summary>
		public bool Transparent { get; set; }

		public new bool DoubleBuffered
		{
			get { return base.DoubleBuffered; }
			set { base.DoubleBuffered = value; }
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (Transparent && Parent != null)
				e.Graphics.Clear(Parent.BackColor);
			using (StringFormat format = new StringFormat())
			using (Brush brush = new SolidBrush(ForeColor))
			{
				format.Alignment = Alignment;
				format.LineAlignment = LineAlignment;
				e.Graphics.DrawString(Text, Font, brush, ClientRectangle, format);
			}
			if (BorderFrame != BorderFrame.None)
				e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
		}
	}

	public class TpuLabel : TpuControlBase
	{
	}

	public class TpuScrollableControlBase : TpuControlBase
	{
		public enum enumScrollBars { None, Vertical }

		public enumScrollBars ScrollBars { get; set; }
	}

	public class TpuTextBox : TpuScrollableControlBase
	{
	}

	public class TpuPictureBox : TpuControlBase
	{
		private Image _image;

		public Image Image
		{
			get { return _image; }
			set { _image = value; Invalidate(); }
		}

		/// <summary>Draws the image scaled to the control's size.</summary>
		public new bool Scale { get; set; }

		public void TpuInvalidate()
		{
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Image == null)
				return;
			if (Scale)
				e.Graphics.DrawImage(Image, ClientRectangle);
			else
				e.Graphics.DrawImage(Image, 0, 0);
		}
	}

	/// <summary>Draws Value of 100 as a filled part of its width.</summary>
	public class TpuProgressBar : TpuControlBase
	{
		private int _value;

		public int Value
		{
			get { return _value; }
			set { _value = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.FillRectangle(Brushes.SteelBlue, 0, 0, Width * Value / 100, Height);
			base.OnPaint(e);
		}
	}
}
