using System;
using System.Windows.Forms;

using ABB.Robotics.Paint.Logging;
using ABB.Robotics.Paint.TPU.Controls;

namespace ControllerStartup
{
	/// <summary>
	/// Panel shown over the form while purging. It shows the purge state read through the
	/// StartupVM it is given, refreshed while it is shown.
	/// </summary>
	public class TpuWndPurge : ABB.Robotics.Paint.TPU.TpuWindowBase
	{
		private StartupVM _vm;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private TpuLabel lblStatus;
		private System.Windows.Forms.Timer tmrRefresh;

		internal TpuWndPurge(StartupVM vm)
		{
			_vm = vm;

			InitializeComponent();

			tmrRefresh_Tick(this, EventArgs.Empty);
		}

		private void tmrRefresh_Tick(object sender, EventArgs e)
		{
			try
			{
				if (Visible)
					lblStatus.Text = _vm.Purger.Purged ? "Purged!" : "Purging...";
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.lblStatus = new ABB.Robotics.Paint.TPU.Controls.TpuLabel();
            this.tmrRefresh = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Alignment = System.Drawing.StringAlignment.Center;
            this.lblStatus.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblStatus.BorderFrame = ABB.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblStatus.DoubleBuffered = true;
            this.lblStatus.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblStatus.Location = new System.Drawing.Point(10, 100);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(300, 40);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Transparent = true;
            // 
            // tmrRefresh
            // 
            this.tmrRefresh.Enabled = true;
            this.tmrRefresh.Interval = 500;
            this.tmrRefresh.Tick += new System.EventHandler(this.tmrRefresh_Tick);
            // 
            // TpuWndPurge
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.lblStatus);
            this.Name = "TpuWndPurge";
            this.Size = new System.Drawing.Size(320, 240);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
