/*
 * Runs a borderless, topmost startup screen that walks a StartupVM step machine from connecting to
 * the IPS server, through Ex and purge evaluation and configuration loading, to launching the TPU
 * executable, and then closes itself. A System.Threading.Timer and the VM's ModelUpdated event
 * both call VM_ModelUpdated, which posts one pass over the current step to the UI thread with
 * BeginInvoke. Each pass updates the status image and text, may add or remove the purge or config
 * child window, and then either calls a VM method that changes the step or leaves the step alone
 * to be polled again. Every VM step change fires ModelUpdated, so steps that advance chain at once
 * without waiting for the timer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Threading;
using System.Diagnostics;
using ABB.Robotics.Paint;
using ABB.Robotics.Paint.Logging;

using ABB.Robotics.Paint.TPU.Controls;


using ABB.Robotics.Paint.Log.Network;

using System.Net.Sockets;

namespace ControllerStartup
{
	public class FrmMain : System.Windows.Forms.Form
	{
		#region "Member variables"

		/// <summary>
		/// Created and shown in the VerifyConfig step and removed in LoadComplete; WaitingForConfig
		/// feeds it progress while it is non-null.
		/// </summary>
		private TpuWndConfig _tpuWndConfig;
		/// <summary>
		/// Created only when the purge system reports Existing.Yes, and removed in the Purged step.
		/// </summary>
		private TpuWndPurge _tpuWndPurge;

		/// <summary>
		/// Shared Transport instance held for the life of the startup; DisposeObjects releases it
		/// and nulls the field, so later calls skip it.
		/// </summary>
		internal Transport _transport;

		/// <summary>
		/// Started with a 500 ms period, but each callback re-arms it as one-shot, so ticks never
		/// overlap and the next tick is counted from the end of the previous one.
		/// </summary>
		private System.Threading.Timer _timer;
		private object _timerLock=new object();

		#endregion

		private ABB.Robotics.Paint.TPU.Controls.TpuProgressBar progressController;
		private ABB.Robotics.Paint.TPU.Controls.TpuLabel lblText;
		private ABB.Robotics.Paint.TPU.Controls.TpuPictureBox pbStatus;
		private System.Windows.Forms.ImageList imgList;

		private System.ComponentModel.IContainer components;

		#region Constructor
		public FrmMain()
		{
			try
			{
				_transport = Transport.Instance;
			  
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();

                //Set FormBorderStyle and window state
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                WindowState = System.Windows.Forms.FormWindowState.Normal;
                TopMost = true;

				Controls.Add(_tpuWndConfig);

                // ModelUpdated's add accessor fires the event immediately, so this subscription
                // already queues the first pass.
                VM.ModelUpdated += new EventHandler(VM_ModelUpdated);
                // Due time 0 runs the first tick at once on a thread-pool thread; the period only
                // matters until that first callback re-arms the timer.
                _timer = new System.Threading.Timer(new TimerCallback(TimerCallback), null, 0, 500);
			}
			catch (Exception ex)
			{
				Log.Exception( ex);
			}
		}
  
		/// <summary>
		/// Polls the step machine for steps that wait on outside state (connecting, purging,
		/// configuration loading), where no VM call fires ModelUpdated.
		/// </summary>
		private void TimerCallback(object state)
		{
			try
			{
				// Serializes callbacks so the re-arm below and the posted pass are never run by
				// two pool threads at the same time.
				lock (_timerLock)
				{
					try
					{
						VM_ModelUpdated(this, new EventArgs());
					}
					catch (Exception ex)
					{
						Log.Exception(ex);
					}
					finally
					{
						// Change(500, Infinite) sets a single tick 500 ms out with no period;
						// leaving it out would stop polling after the first interval pattern is
						// replaced. Because it sits in finally, the timer is re-armed even when
						// the pass throws.
						if (_timer != null)
							_timer.Change(500, Timeout.Infinite);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		public delegate void GuiDelegate();
        /// <summary>
        /// Called from both the timer thread and from VM.FireModelUpdated, so it does no work
        /// itself and only queues the pass on the form's thread.
        /// </summary>
        void VM_ModelUpdated(object sender, EventArgs e)
        {
            BeginInvoke(new GuiDelegate(
            delegate()
            {
                    try
                    {
                        // Logs the step only when it differs from the last logged one, so repeated
                        // polling passes on one step add no log lines.
                        VM.LogStep();
                        switch (VM.Step)
                        {
                            case ConnectionStep.Init:
                                VM.NextStep();
                                break;
                            // Stays on this step until VM.ConnectToIPS sees the main node in the
                            // Connecting state; the first call may block this thread while the VM
                            // discovers a server.
                            case ConnectionStep.ConnectingToIPS:
                                {
                                    
                                    pbStatus.Image = imgList.Images[0];
                                    lblText.Text="Connecting IPS...";

									VM.ConnectToIPS();
                                }
                                break;
                            case ConnectionStep.EvaluatingExState:
                                {
                                    
                                    pbStatus.Image = imgList.Images[1];
                                    lblText.Text = "Evaluating Ex state...";

                                        // Yes shows the purge window and moves to the step that
                                        // follows EvaluatingExState; any other answer jumps
                                        // straight to NonEx.
                                        if (VM.Purger.IsPurgeExisting == ici.ips.Existing.Yes)
                                        {
                                            _tpuWndPurge = new TpuWndPurge(VM);
                                            Controls.Add(_tpuWndPurge);
                                            _tpuWndPurge.BringToFront();
                                            _tpuWndPurge.Show();

                                            VM.NextStep();
                                        }
                                        else
                                        {
											VM.SetNonExState();
                                        }
                                }
                                break;
                            case ConnectionStep.Purging:
                                {

                                    pbStatus.Image = imgList.Images[1];
                                    lblText.Text = "Purging...";

                                        // Purging waits here, polled every 500 ms, until the
                                        // purger reports Purged.
                                        if (VM.Purger.Purged)
                                        {
                                            VM.NextStep();
                                        }
                                    
                                }
                                break;
                            case ConnectionStep.Purged:
                                {

                                    pbStatus.Image = imgList.Images[2];
                                    lblText.Text = "Purged!";

                                        // Leaves Purged only when a purge window was created,
                                        // jumping to VerifyConfig rather than incrementing, so the
                                        // steps declared between are skipped.
                                        if (_tpuWndPurge != null)
                                        {
                                            _tpuWndPurge.Hide();
                                            Controls.Remove(_tpuWndPurge);
                                            VM.SetVerifyConfigState();
                                        }
                                    
                                }
                                break;
                            case ConnectionStep.NonEx:
                                {
                                    

                                    // NonEx shows its own image and then simply advances to the
                                    // next declared step.
                                    pbStatus.Image = imgList.Images[3];
                                    lblText.Text = "Non Ex.";

                                        VM.NextStep();

                                }
                                break;
                            case ConnectionStep.VerifyConfig:
                                {

                                    pbStatus.Image = imgList.Images[0];
                                    lblText.Text = "Verifying configuration...";


									// A new config window is built each time this step runs and
									// replaces the field; the previous one is not removed here.
									_tpuWndConfig = new TpuWndConfig();

									if (_tpuWndConfig != null)
									{
										Controls.Add(_tpuWndConfig);
										_tpuWndConfig.BringToFront();
										_tpuWndConfig.Show();
									}

									VM.NextStep();
                                    
                                }
                                break;
                            case ConnectionStep.WaitingForConfig:
                                {

                                    pbStatus.Image = imgList.Images[0];
                                    lblText.Text = "Waiting for configuration...";

										// Pushes the current load progress into the config window
										// on every pass, including the passes that keep waiting.
										if (_tpuWndConfig != null)
											_tpuWndConfig.UpdateConfigInfo(VM.GetConfigInfo());
                                   
                                        // This is the only exit from WaitingForConfig, so the
                                        // screen stays here until the main node reports its
                                        // configuration loaded.
                                        if (VM.IsConfigLoaded())
                                        {
                                            VM.NextStep();

                                        }
                                    
                                }
                                break;
                            case ConnectionStep.LoadComplete:
                                {

                                    pbStatus.Image = imgList.Images[0];
                                    lblText.Text = "Load complete...";

                                        // Removes the config window added in VerifyConfig before
                                        // the screen moves on to starting the TPU.
                                        if (_tpuWndConfig != null)
                                        {
                                            _tpuWndConfig.Hide();
                                            Controls.Remove(_tpuWndConfig);
                                        }

                                        VM.NextStep();
                                    
                                }
                                break;
                            case ConnectionStep.StartingTPU:
                                {

                                    pbStatus.Image = imgList.Images[4];
                                    lblText.Text = "Starting the TPU process...";

                                    // The progress bar is hidden from here on, though the Value
                                    // update below still runs on every pass.
                                    progressController.Visible = false;

									// Returns after at most about one second whether or not the
									// TPU process is still running, and NextStep follows
									// regardless of any failure, which is only logged.
									StartingTPU();

										VM.NextStep();

                                }
                                break;
							case ConnectionStep.DisposeObjects:
                                {
                                    // Releases the shared Transport before the form closes.
                                    DisposeObjects();

                                    VM.NextStep();
                                }
                                break;
							case ConnectionStep.CloseForm:
                                {

                                    lblText.Text = string.Empty;

                                    // Closing the form ends the sequence; no step is advanced
                                    // after this.
                                    Close();

                                }
                                break;

                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }

                    try
                    {
                        // Cycles the bar through 0 to 99 by one per pass, so a value of 99 becomes
                        // 0 and the bar keeps moving while a step waits.
                        progressController.Value = (progressController.Value + 1) % 100;
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                    this.Invalidate();

                    return;

            }));
        }

        /// <summary>
        /// Fetches the process-wide singleton on each access, so every member here works on the
        /// same step machine.
        /// </summary>
        internal StartupVM VM
        {
            get
            {
                return StartupVM.GetStartupVM();
            }
        }


		/// <summary>
		/// Safe to call twice: the null check and reset mean only the first call disposes the
		/// Transport.
		/// </summary>
		public void DisposeObjects()
		{
            try
            {
                if (_transport != null)
                {
                    _transport.Dispose();
                    _transport = null;
                }

				
            }
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
		}

		private void StartingTPU()
		{
			try
			{
				System.Diagnostics.ProcessStartInfo processStartInfo = new ProcessStartInfo();

				processStartInfo.UseShellExecute = false;
                // Replacing the backslash with the platform separator leaves the path unchanged on
                // Windows and turns it into a slash-rooted path elsewhere.
                processStartInfo.WorkingDirectory = @"\tps".Replace('\\', System.IO.Path.DirectorySeparatorChar);   
				processStartInfo.FileName = @"\tps\ABB.Robotics.Paint.TPU.exe".Replace('\\', System.IO.Path.DirectorySeparatorChar); 

				Log.Msg(Log.Severity.VERBOSE, "Starting process for TPU.exe");
				Process tpuProcess = System.Diagnostics.Process.Start(processStartInfo);

				// Waits at most 1000 ms for the process; disposing the Process object afterwards
				// releases only the local handle and does not stop the TPU.
				tpuProcess.WaitForExit(1000/*ms*/);
				tpuProcess.Dispose();
				
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}               
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.progressController = new ABB.Robotics.Paint.TPU.Controls.TpuProgressBar();
            this.lblText = new ABB.Robotics.Paint.TPU.Controls.TpuLabel();
            this.pbStatus = new ABB.Robotics.Paint.TPU.Controls.TpuPictureBox();
            this.imgList = new System.Windows.Forms.ImageList();
            this.SuspendLayout();
            // 
            // progressController
            // 
            this.progressController.Location = new System.Drawing.Point(0, 216);
            this.progressController.Name = "progressController";
            this.progressController.Size = new System.Drawing.Size(320, 24);
            // 
            // lblText
            // 
            this.lblText.Alignment = System.Drawing.StringAlignment.Center;
            this.lblText.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblText.BorderFrame = ABB.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblText.DoubleBuffered = true;
            this.lblText.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblText.Location = new System.Drawing.Point(3, 167);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(312, 24);
            this.lblText.TabIndex = 1;
            this.lblText.Text = "-";
            this.lblText.Transparent = false;
            // 
            // pbStatus
            // 
            this.pbStatus.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pbStatus.DoubleBuffered = true;
            this.pbStatus.Image = null;
            this.pbStatus.Location = new System.Drawing.Point(95, 33);
            this.pbStatus.Name = "pbStatus";
            this.pbStatus.Scale = true;
            this.pbStatus.Size = new System.Drawing.Size(128, 128);
            this.pbStatus.TabIndex = 0;
            this.pbStatus.Transparent = false;
            // 
            // imgList
            // 
            this.imgList.ImageSize = new System.Drawing.Size(128, 128);
            this.imgList.Images.Clear();
            this.imgList.Images.Add(((System.Drawing.Image)(resources.GetObject("Ips128"))));
            this.imgList.Images.Add(((System.Drawing.Image)(resources.GetObject("Ex128"))));
            this.imgList.Images.Add(((System.Drawing.Image)(resources.GetObject("ExOK128"))));
            this.imgList.Images.Add(((System.Drawing.Image)(resources.GetObject("ExDisabled128"))));
            this.imgList.Images.Add(((System.Drawing.Image)(resources.GetObject("Keyboard128"))));
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(320, 216);
            this.ControlBox = false;
            this.Controls.Add(this.pbStatus);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.progressController);
            this.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.Text = "Form1";
            this.TopMost = true;
            this.ResumeLayout(false);

		}
		#endregion
	}
}
