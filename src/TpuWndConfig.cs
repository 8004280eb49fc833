/*
 * Shows configuration load progress from an ici.ips.config_info: a status line, a summary of
 * files, items and the current file, the text of what the current file waits for, and a 32x32
 * icon. UpdateConfigInfo builds the strings and posts each setter to the window's thread with
 * BeginInvoke, so a caller on another thread can use it. The icon comes from an image list filled
 * once from the resource folder, whose add order must match ImageIndex.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ABB.Robotics.Paint.Log.Network;

using ici;
using ici.ips;

using ABB.Robotics.Paint;
using ABB.Robotics.Paint.Logging;

using ABB.Robotics.Paint.TPU;
using ABB.Robotics.Paint.TPU.Controls;

namespace ControllerStartup
{
	public class TpuWndConfig : ABB.Robotics.Paint.TPU.TpuWindowBase
	{
		/// <summary>
		/// Values are positions in m_ImageList, so they must follow the order in which
		/// FillImageList adds the images.
		/// </summary>
		private enum ImageIndex : int
		{
			Hourglass = 0,
			MediaPlayGreen = 1
		}

		private System.Windows.Forms.ImageList m_ImageList = null;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private TpuTextBox tbWaiting;
		private TpuLabel lblStatus;
		private TpuPictureBox pbLogo;
		private TpuTextBox tbText;
		private TpuPictureBox pbImage;

		public TpuWndConfig()
		{
			// This call is required by the TPu Designer.
			try
			{
				//
				// TPU Designer support
				//
				InitializeComponent();

				//
				// TPU startup support
				// - fills the image list
				//
				FillImageList();

				//
				// TPU startup support
				// - this ensures mouse handling in a full screen window
				//
				IntPtr h = this.Handle;
			}
			catch (Exception ex)
			{
				// A failure here is only logged, leaving the window partly built;
				// UpdateConfigInfo's own catch then handles any missing images.
				Log.Exception(ex);
			}
		}

		private void SetStatus(string text)
		{
			lblStatus.Text = text;
		}

		private void SetText(string text)
		{
			tbText.Text = text;
		}

		private void SetWaiting(string text)
		{
			tbWaiting.Text = text;
		}

		private void SetImage(System.Drawing.Image image)
		{
			pbImage.Image = image;
			// The picture box is repainted explicitly so a new icon appears at once.
			this.pbImage.TpuInvalidate();
		}
		
		private void FillImageList()
		{
			string strFileName = string.Empty;
			try
			{
				if (m_ImageList==null)
					m_ImageList = new ImageList();

                // The list is filled only once; later calls return here, so no image is added
                // twice.
                if (m_ImageList.Images.Count > 0)
                    return;

				lock (m_ImageList)
				{

					// Add 32 X 32 standard gif images from resource folder:
					// 1. Status - Hourglass
					// 2. Status - Running - green
					//
					m_ImageList.ImageSize = new Size(32, 32);

					strFileName = this.ResourceFolder + "Hourglass32.gif";
					// The Bitmap is loaded from a file under ResourceFolder; if it is missing, the
					// exception is logged and the list stays partly filled.
					m_ImageList.Images.Add(new Bitmap(strFileName));

					// animated gifs for special status
					strFileName = this.ResourceFolder + "MediaPlayGreen32.gif";
					m_ImageList.Images.Add(new Bitmap(strFileName));
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		/// <summary>
		/// Does nothing on null input. For example, 3 files loaded, 0 failed and 120 items give
		/// "Files loaded: 3, failed: 0", then "Items created: 120", then a current-file line where
		/// an empty file name leaves "Current file: , line …".
		/// </summary>
		public void UpdateConfigInfo(ici.ips.config_info config_info)
		{
			try
			{
				if (config_info != null)
				{												
								StringBuilder sb = new StringBuilder();

								sb.Append("Files loaded: ");
								sb.Append(config_info.files_loaded);
								sb.Append(", failed: ");
								sb.Append(config_info.files_failed);
								sb.Append("\n");

								sb.Append("Items created: ");
								sb.Append(config_info.items_total);
								sb.Append("\n");

								sb.Append("Current file: ");
								if (string.IsNullOrEmpty(config_info.curfile_filename) == false)
								{
									sb.Append(config_info.curfile_filename);
								}
								sb.Append(", line ");
								sb.Append(config_info.curfile_linenumber);

								sb.Append(", items ");
								sb.Append(config_info.curfile_itemcount);

								// BeginInvoke needs the window handle, which the constructor
								// forces by reading Handle; each setter then runs later on the
								// window's thread.
								BeginInvoke(new Handler<string>(SetStatus), "Loading configuration...");
								BeginInvoke(new Handler<string>(SetText), sb.ToString());

								BeginInvoke(new Handler<string>(SetWaiting), config_info.curfile_waiting4);

								// An empty waiting text shows the green play icon and any other
								// text shows the hourglass, so the icon signals whether the
								// current file is blocked.
								if (string.IsNullOrEmpty(config_info.curfile_waiting4))
									BeginInvoke(new Handler<Image>(SetImage), m_ImageList.Images[(int)ImageIndex.MediaPlayGreen]);
								else
									BeginInvoke(new Handler<Image>(SetImage), m_ImageList.Images[(int)ImageIndex.Hourglass]);
						}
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TpuWndConfig));
            this.tbWaiting = new ABB.Robotics.Paint.TPU.Controls.TpuTextBox();
            this.lblStatus = new ABB.Robotics.Paint.TPU.Controls.TpuLabel();
            this.pbLogo = new ABB.Robotics.Paint.TPU.Controls.TpuPictureBox();
            this.tbText = new ABB.Robotics.Paint.TPU.Controls.TpuTextBox();
            this.pbImage = new ABB.Robotics.Paint.TPU.Controls.TpuPictureBox();
            this.SuspendLayout();
            // 
            // tbWaiting
            // 
            this.tbWaiting.Alignment = System.Drawing.StringAlignment.Near;
            this.tbWaiting.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tbWaiting.BorderFrame = ABB.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.tbWaiting.DoubleBuffered = true;
            this.tbWaiting.LineAlignment = System.Drawing.StringAlignment.Near;
            this.tbWaiting.Location = new System.Drawing.Point(50, 190);
            this.tbWaiting.Name = "tbWaiting";
            this.tbWaiting.ScrollBars = ABB.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.tbWaiting.Size = new System.Drawing.Size(260, 40);
            this.tbWaiting.TabIndex = 0;
            this.tbWaiting.Transparent = true;
            // 
            // lblStatus
            // 
            this.lblStatus.Alignment = System.Drawing.StringAlignment.Near;
            this.lblStatus.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblStatus.BorderFrame = ABB.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblStatus.DoubleBuffered = true;
            this.lblStatus.LineAlignment = System.Drawing.StringAlignment.Near;
            this.lblStatus.Location = new System.Drawing.Point(92, 33);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(225, 20);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.Transparent = true;
            // 
            // pbLogo
            // 
            this.pbLogo.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pbLogo.DoubleBuffered = true;
            this.pbLogo.Image = ((System.Drawing.Image)(resources.GetObject("Ips64")));
            this.pbLogo.Location = new System.Drawing.Point(10, 10);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Scale = true;
            this.pbLogo.Size = new System.Drawing.Size(64, 64);
            this.pbLogo.TabIndex = 2;
            this.pbLogo.Transparent = false;
            // 
            // tbText
            // 
            this.tbText.Alignment = System.Drawing.StringAlignment.Near;
            this.tbText.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tbText.BorderFrame = ABB.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.tbText.DoubleBuffered = true;
            this.tbText.LineAlignment = System.Drawing.StringAlignment.Near;
            this.tbText.Location = new System.Drawing.Point(10, 80);
            this.tbText.Name = "tbText";
            this.tbText.ScrollBars = ABB.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
            this.tbText.Size = new System.Drawing.Size(300, 102);
            this.tbText.TabIndex = 3;
            this.tbText.Transparent = true;
            // 
            // pbImage
            // 
            this.pbImage.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pbImage.DoubleBuffered = true;
            this.pbImage.Image = null;
            this.pbImage.Location = new System.Drawing.Point(10, 193);
            this.pbImage.Name = "pbImage";
            this.pbImage.Scale = true;
            this.pbImage.Size = new System.Drawing.Size(32, 32);
            this.pbImage.TabIndex = 4;
            this.pbImage.Transparent = false;
            // 
            // TpuWndConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.pbImage);
            this.Controls.Add(this.tbText);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.tbWaiting);
            this.Name = "TpuWndConfig";
            this.Size = new System.Drawing.Size(320, 240);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
