using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
#if EXCEL2007
using System.ComponentModel;
using System.Drawing;
using DevExpress.XtraEditors;
#endif

namespace AddinExpress.FuzzyDuplicateFinder
{
	public class ProgressForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.ProgressBarControl progressBar;
		private DevExpress.XtraEditors.SimpleButton cancelButton;
		internal DevExpress.XtraEditors.LabelControl lblHint;
		private ProgressMethod OnProgressMethod;
		private bool activated;

		internal static WinAPI.CustomAPIMessage MsgProgressCommand = new WinAPI.CustomAPIMessage("WM_FDF_PROGRESSCOMMAND");
		internal static IntPtr CurrentHandle = IntPtr.Zero;

		private static Thread thread = null;
		private static Mutex mutex = new Mutex(false);
		private static bool cancel = false;

		internal static bool Cancel
		{
			get { return ProgressForm.cancel;	}
		}

    private void InitializeComponent()
    {
      progressBar = new DevExpress.XtraEditors.ProgressBarControl();
      cancelButton = new DevExpress.XtraEditors.SimpleButton();
      lblHint = new DevExpress.XtraEditors.LabelControl();
      progressBar.Properties.BeginInit();
      base.SuspendLayout();
      progressBar.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
      progressBar.Location = new System.Drawing.Point(12, 25);
      progressBar.Name = "progressBar";
      progressBar.Properties.LookAndFeel.SkinName = "Blue_buttons";
      progressBar.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
      progressBar.Properties.ShowTitle = true;
      progressBar.Size = new System.Drawing.Size(279, 18);
      progressBar.TabIndex = 0;
      cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      cancelButton.Location = new System.Drawing.Point(106, 53);
      cancelButton.LookAndFeel.SkinName = "Blue_buttons";
      cancelButton.LookAndFeel.UseDefaultLookAndFeel = false;
      cancelButton.Name = "cancelButton";
      cancelButton.Size = new System.Drawing.Size(84, 23);
      cancelButton.TabIndex = 1;
      cancelButton.Text = "Cancel";
      cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
      lblHint.Location = new System.Drawing.Point(14, 10);
      lblHint.LookAndFeel.SkinName = "Blue_buttons";
      lblHint.Name = "lblHint";
      lblHint.Size = new System.Drawing.Size(12, 13);
      lblHint.TabIndex = 2;
      lblHint.Text = "...";
      base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      base.ClientSize = new System.Drawing.Size(303, 85);
      base.ControlBox = false;
      base.Controls.Add(this.lblHint);
      base.Controls.Add(this.cancelButton);
      base.Controls.Add(this.progressBar);
      base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      base.KeyPreview = true;
      base.MaximizeBox = false;
      base.MinimizeBox = false;
      base.Name = "ProgressForm";
      base.ShowIcon = false;
      base.ShowInTaskbar = false;
      this.Text = "ProgressForm";
      base.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFormKeyDown);
      progressBar.Properties.EndInit();
      base.ResumeLayout(false);
      base.PerformLayout();
    }

    protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(this.components!=null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region ProgressForm

		protected override System.Windows.Forms.CreateParams CreateParams 
		{
			get 
			{
				System.Windows.Forms.CreateParams cParam = base.CreateParams;
				IntPtr parentWindow = WinAPI.GetForegroundWindow();
				if(parentWindow != IntPtr.Zero)
				{
					WinAPI.RECT rect;
					WinAPI.GetWindowRect(parentWindow, out rect);
					cParam.X = rect.Left + ((rect.Right - rect.Left) - cParam.Width)/2;
					cParam.Y = rect.Top + ((rect.Bottom - rect.Top) - cParam.Height)/2;
				}
				return cParam;
			}
		}

		public ProgressForm()
		{
			InitializeComponent();
		}

		public ProgressForm(ProgressMethod progressMethod)
		{
			InitializeComponent();
			this.Text = AddinExpress.FuzzyDuplicateFinder.Localization.messages.txtProcessForm;
			activated = false;
			this.Activated += new System.EventHandler(this.OnProgressFormActivated);
			if(progressMethod != null)
				this.OnProgressMethod = progressMethod;
		}

		public static DialogResult DialogExecute(ProgressMethod progressMethod, bool showProgressDialog)
		{
			CurrentHandle = IntPtr.Zero;
			cancel = false;
			if (!showProgressDialog)
			{
				if(progressMethod != null)
				{
					using(ProgressValueArgs args = new ProgressValueArgs(null))
					{
						progressMethod(args);
					}
				}
				return DialogResult.OK;
			}
			else
			{
				ProgressForm frm = new ProgressForm(progressMethod);
				try
				{
					return frm.ShowDialog();
				}
				finally
				{
					frm.Dispose();
				}
			}
		}

		public static DialogResult DialogExecuteThread(ProgressMethod progressMethod, bool showProgressDialog)
		{
			DialogResult result = DialogResult.OK;
			CurrentHandle = IntPtr.Zero; 
			cancel = false;

			if (!showProgressDialog)
			{
				if(progressMethod != null)
				{
					using(ProgressValueArgs args = new ProgressValueArgs(null))
					{
						progressMethod(args);
					}
				}
			}
			else
			{
				mutex.WaitOne();

				thread = new Thread(new ParameterizedThreadStart(OnThreadStart));
				thread.Priority = ThreadPriority.Normal;

				mutex.ReleaseMutex();

				thread.Start();

				Thread.Sleep(500);

				if(progressMethod != null)
				{
					using(ProgressValueArgs args = new ProgressValueArgs(null))
					{
						progressMethod(args);
					}
				}
				// The dialog thread may not have its handle yet; it is told to close for as long as it runs.
				while (thread.IsAlive && CurrentHandle == IntPtr.Zero)
					Thread.Sleep(10);
				if (thread.IsAlive)
				{
					MsgProgressCommand.PostMessage(CurrentHandle, (IntPtr)(int)ProgressCommand.cmdTerminateThread, IntPtr.Zero);
				}

				thread = null;
				if(cancel)
				{
					result = DialogResult.Cancel;
				}
			}
			return result;
		}

		private static void OnThreadStart(object obj)
		{
			mutex.WaitOne();
			cancel = false;
			ProgressForm frm = new ProgressForm(null);
			CurrentHandle = frm.Handle;
			frm.TopMost = true;
			frm.ShowDialog();
			CurrentHandle = IntPtr.Zero; 
			frm.Dispose();
			mutex.ReleaseMutex();
		}

		internal void SetProgressValue(int pValue, int maxValue)
		{
			if(this.progressBar.Properties.Maximum != maxValue)
			{
				this.progressBar.Properties.Maximum = maxValue;
			}
			this.progressBar.Position = pValue;
			Application.DoEvents();
		}

		private void OnProgressFormActivated(object sender, System.EventArgs e)
		{
			CurrentHandle = this.Handle;
			if(this.OnProgressMethod != null && !activated)
			{
				activated = true;
				Application.DoEvents();

				using(ProgressValueArgs args = new ProgressValueArgs(this))
				{
					this.OnProgressMethod(args);
				}
				this.DialogResult = cancel ? DialogResult.Cancel : DialogResult.OK;
			}
		}

		private void OnCancelButtonClick(object sender, System.EventArgs e)
		{
			ProgressForm.cancel = true;	
		}

    private void OnFormKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
      {
        ProgressForm.cancel = true;
        this.DialogResult = DialogResult.Cancel;
      }
    }

    protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			base.WndProc(ref m);

			if ( m.Msg == (int)MsgProgressCommand)
			{
				switch((ProgressCommand)(int)m.WParam)
				{
					case ProgressCommand.cmdParamChanged:
						if (m.LParam != IntPtr.Zero)
						{
							ProgressValueParams paramStruct = (ProgressValueParams)Marshal.PtrToStructure(m.LParam, typeof(ProgressValueParams));
							string sz = paramStruct.Text;
							if(sz != String.Empty)
							{
								this.lblHint.Text = sz;
							}
							if(paramStruct.MaxValue > 0)
							{
                this.progressBar.Properties.Maximum = paramStruct.MaxValue;
							}
							if(paramStruct.Position >= 0)
							{
                this.progressBar.Position = paramStruct.Position;
							}
							Marshal.FreeHGlobal(m.LParam);
						}
						break;
					case ProgressCommand.cmdTerminateThread:
						this.DialogResult = DialogResult.OK;
						break;
				}
			}
		}

		public static void FreeResource()
		{
			if(mutex != null)
			{
				mutex.Close();
			}
		}

		#endregion
	}

	public class ProgressValueArgs: System.EventArgs, IDisposable
	{
		private int position;
		private int maxValue;
		private ProgressForm owner;
		private string text = String.Empty;
		
		internal ProgressValueArgs(ProgressForm AOwner)
		{
			this.owner = AOwner;
		}

		internal int MaxValue
		{
			get { return maxValue; }
			set
			{
				maxValue = value;
				position = 0;
				if(owner != null)
				{
					owner.SetProgressValue(position, maxValue);
				}
				else
				{
					SendParam();
				}
			}
		}

		internal string Text
		{
			get { return text; }
			set
			{
				text = value;
				if(owner != null)
				{
					owner.lblHint.Text = text;
				}
				else
				{
					SendParam();
				}
			}
		}

		private void SendParam()
		{
 			if (ProgressForm.CurrentHandle != IntPtr.Zero)
			{
				ProgressValueParams paramStruct = default(ProgressValueParams);
        paramStruct.Position = position;
        paramStruct.MaxValue = maxValue;
        paramStruct.Text = text;
				IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(paramStruct));
				Marshal.StructureToPtr(paramStruct, ptr, false);
				ProgressForm.MsgProgressCommand.PostMessage(ProgressForm.CurrentHandle, (IntPtr)(int)ProgressCommand.cmdParamChanged, ptr);
			}
		}

		internal bool Cancel
		{
			get	{	return ProgressForm.Cancel;	}
		}
		
		internal void UpdatePosition()
		{
			if(owner != null)
			{
				owner.SetProgressValue(position, maxValue);
			}
			else
			{
				SendParam();
			}
			++position;
		}

		internal void UpdatePosition(int aPosition)
		{
			position = aPosition;
			if(aPosition > maxValue)
			{
				position = maxValue;
			}
			if(owner != null)
			{
				owner.SetProgressValue(position, maxValue);
			}
			else
			{
				SendParam();
			}
		}

		#region IDisposable Members

		void IDisposable.Dispose()
		{
		}

		#endregion
	}
}
