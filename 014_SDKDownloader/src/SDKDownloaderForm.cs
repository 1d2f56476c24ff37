/*
 * Downloads one help file in the background and shows its progress in a small fixed window. When
 * the form loads, it checks the network, asks where to save the file, then starts an asynchronous
 * WebClient download and a timer. The WebClient progress handler only stores the clamped
 * percentage and the byte count in fields. Each timer tick reads those fields to pick and label a
 * progress image and to update the title. The completion handler writes the bytes to the chosen
 * path, opens the file through the shell and ends the application; Cancel also ends it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using SDKDownloader.My;
using SDKDownloader.My.Resources;

namespace SDKDownloader
{
	[DesignerGenerated]
	public class SDKDownloaderForm : Form
	{
		[AccessedThroughProperty("pnlControls")]
		private Panel _pnlControls;

		[AccessedThroughProperty("btnCancel")]
		private Button _btnCancel;

		[AccessedThroughProperty("tmrProgress")]
		private System.Windows.Forms.Timer _tmrProgress;

		[AccessedThroughProperty("pnlProgress")]
		private DB_Panel _pnlProgress;

		/// <summary>
		/// Created in the Load handler, so it is null until Load has run; btnCancel_Click uses it
		/// to cancel the download.
		/// </summary>
		private WebClient m_client;

		/// <summary>
		/// Path chosen in the save dialog; the completion handler writes the downloaded bytes here
		/// and then opens it.
		/// </summary>
		private string m_sdkdocs_target;

		/// <summary>
		/// Starts at 0; once progress events arrive it stays between 1 and 99. It selects the
		/// progress image and the title text.
		/// </summary>
		private int m_sdkdocs_progress;

		private long m_sdkdocs_bytes;

		private IContainer components;

		internal virtual Panel pnlControls
		{
			get
			{
				return _pnlControls;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_pnlControls = value;
			}
		}

		internal virtual Button btnCancel
		{
			get
			{
				return _btnCancel;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Moves the Click handler from the old button to the new one, so the handler
				// follows whichever button is assigned and the old button stops calling it.
				EventHandler handler = btnCancel_Click;
				Button btnCancel = _btnCancel;
				if (btnCancel != null)
				{
					btnCancel.Click -= handler;
				}
				_btnCancel = value;
				btnCancel = _btnCancel;
				if (btnCancel != null)
				{
					btnCancel.Click += handler;
				}
			}
		}

		internal virtual System.Windows.Forms.Timer tmrProgress
		{
			get
			{
				return _tmrProgress;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Same pattern as btnCancel: assigning a new timer rewires Tick so only the
				// current timer redraws the progress.
				EventHandler handler = tmrProgress_Tick;
				System.Windows.Forms.Timer tmrProgress = _tmrProgress;
				if (tmrProgress != null)
				{
					tmrProgress.Tick -= handler;
				}
				_tmrProgress = value;
				tmrProgress = _tmrProgress;
				if (tmrProgress != null)
				{
					tmrProgress.Tick += handler;
				}
			}
		}

		internal virtual DB_Panel pnlProgress
		{
			get
			{
				return _pnlProgress;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_pnlProgress = value;
			}
		}

		public SDKDownloaderForm()
		{
			Load += SDKDownloaderForm_Load;
			m_sdkdocs_progress = 0;
			m_sdkdocs_bytes = 0L;
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private void SDKDownloaderForm_Load(object sender, EventArgs e)
		{
			// With no network the application ends before the save dialog is shown.
			if (!MyProject.Computer.Network.IsAvailable)
			{
				MessageBox.Show("You don't seem to be connected to a network, I'm afraid I cannot download the Grasshopper SDK documentation...", "Download problem", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				ProjectData.EndApp();
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = "Save Grasshopper SDK Documentation As...";
			saveFileDialog.FileName = "Grasshopper SDK";
			saveFileDialog.Filter = "Windows Help file (*.chm)|*.chm";
			DialogResult dialogResult = saveFileDialog.ShowDialog();
			if (dialogResult == DialogResult.OK)
			{
				m_sdkdocs_target = saveFileDialog.FileName;
				// An empty path is treated like a cancelled dialog and ends the application.
				if (Operators.CompareString(m_sdkdocs_target, "", TextCompare: false) == 0)
				{
					ProjectData.EndApp();
				}
			}
			else
			{
				ProjectData.EndApp();
			}
			try
			{
				m_client = new WebClient();
				m_client.DownloadProgressChanged += WebClientProgressChanged;
				m_client.DownloadDataCompleted += WebClientDownloadCompleted;
				// The timer starts before the download, so the image refreshes from the first tick
				// even before any progress event.
				tmrProgress.Start();
				Uri address = new Uri("http://downloads.example/grasshopper/1.0/docs/en/GrasshopperSDK.chm");
				m_client.DownloadDataAsync(address);
			}
			catch (Exception projectError)
			{
				ProjectData.SetProjectError(projectError);
				ProjectData.EndApp();
				ProjectData.ClearProjectError();
			}
		}

		private void tmrProgress_Tick(object sender, EventArgs e)
		{
			pnlProgress.BackgroundImage = CreateFeedbackImage();
			pnlProgress.Invalidate();
			// The title shows the percentage only above 5, so the initial title stays while the
			// value is 0 to 5.
			if (m_sdkdocs_progress > 5)
			{
				Text = $"{m_sdkdocs_progress}% Completed...";
			}
		}

		private Bitmap CreateFeedbackImage()
		{
			Bitmap bitmap;
			// Bands of 5 points choose one of 21 images; for example, 42 fails every test up to "<
			// 45" and gets _09. The last band is narrower: 95 to 97 gives _20. Because progress is
			// clamped to 99, the default image appears at 98 and 99.
			switch (m_sdkdocs_progress)
			{
				case < 5:
					bitmap = Resources._01;
					break;
				case < 10:
					bitmap = Resources._02;
					break;
				case < 15:
					bitmap = Resources._03;
					break;
				case < 20:
					bitmap = Resources._04;
					break;
				case < 25:
					bitmap = Resources._05;
					break;
				case < 30:
					bitmap = Resources._06;
					break;
				case < 35:
					bitmap = Resources._07;
					break;
				case < 40:
					bitmap = Resources._08;
					break;
				case < 45:
					bitmap = Resources._09;
					break;
				case < 50:
					bitmap = Resources._10;
					break;
				case < 55:
					bitmap = Resources._11;
					break;
				case < 60:
					bitmap = Resources._12;
					break;
				case < 65:
					bitmap = Resources._13;
					break;
				case < 70:
					bitmap = Resources._14;
					break;
				case < 75:
					bitmap = Resources._15;
					break;
				case < 80:
					bitmap = Resources._16;
					break;
				case < 85:
					bitmap = Resources._17;
					break;
				case < 90:
					bitmap = Resources._18;
					break;
				case < 95:
					bitmap = Resources._19;
					break;
				case < 98:
					bitmap = Resources._20;
					break;
				default:
					bitmap = Resources._21;
					break;
			}
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			SolidBrush solidBrush = new SolidBrush(pnlProgress.ForeColor);
			// Bytes are shown in mebibytes: 5242880 / 1048576 = 5.0, drawn as "5.0 MB", 35 pixels
			// above the bottom edge.
			graphics.DrawString(string.Format("{0:0.0} MB", (double)m_sdkdocs_bytes / 1048576.0), pnlProgress.Font, solidBrush, 5f, bitmap.Height - 35);
			graphics.DrawString($"{m_sdkdocs_progress}% completed...", pnlProgress.Font, solidBrush, 5f, bitmap.Height - 20);
			graphics.Flush();
			graphics.Dispose();
			solidBrush.Dispose();
			return bitmap;
		}

		private void WebClientProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// The percentage is clamped to 1..99; for example, 0 becomes 1 and 100 becomes 99. The
			// display therefore never reads 0% or 100%.
			int percent = e.ProgressPercentage;
			percent = Math.Min(percent, 99);
			percent = Math.Max(percent, 1);
			m_sdkdocs_progress = percent;
			m_sdkdocs_bytes = e.BytesReceived;
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private void WebClientDownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			// When the download was cancelled, nothing is written or opened. When it failed,
			// reading e.Result throws, and the catch below discards the exception.
			if (!e.Cancelled)
			{
				try
				{
					File.WriteAllBytes(m_sdkdocs_target, e.Result);
					Process.Start(new ProcessStartInfo(m_sdkdocs_target)
					{
						UseShellExecute = true
					});
				}
				catch (Exception projectError)
				{
					ProjectData.SetProjectError(projectError);
					ProjectData.ClearProjectError();
				}
			}
			// Runs on every path, so the application ends once the download finishes, whether it
			// succeeded, failed or was cancelled.
			ProjectData.EndApp();
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private void btnCancel_Click(object sender, EventArgs e)
		{
			m_client.CancelAsync();
			ProjectData.EndApp();
		}

		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try
			{
				// The timer was created inside components, so disposing components also disposes
				// the timer.
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// The progress panel fills the form above a bottom strip that holds Cancel on the right.
		/// The 500 ms timer interval sets how often the image is redrawn.
		/// </summary>
		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SDKDownloaderForm));
			pnlControls = new System.Windows.Forms.Panel();
			btnCancel = new System.Windows.Forms.Button();
			tmrProgress = new System.Windows.Forms.Timer(components);
			pnlProgress = new DB_Panel();
			pnlControls.SuspendLayout();
			SuspendLayout();
			pnlControls.Controls.Add(btnCancel);
			pnlControls.Dock = DockStyle.Bottom;
			pnlControls.Location = new Point(3, 210);
			pnlControls.Name = "pnlControls";
			pnlControls.Padding = new Padding(0, 8, 0, 0);
			pnlControls.Size = new Size(274, 32);
			pnlControls.TabIndex = 1;
			btnCancel.Dock = DockStyle.Right;
			btnCancel.Location = new Point(194, 8);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(80, 24);
			btnCancel.TabIndex = 0;
			btnCancel.Text = "Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			tmrProgress.Interval = 500;
			pnlProgress.BackColor = SystemColors.Window;
			pnlProgress.BackgroundImage = Resources._01;
			pnlProgress.BackgroundImageLayout = ImageLayout.Center;
			pnlProgress.BorderStyle = BorderStyle.Fixed3D;
			pnlProgress.Dock = DockStyle.Fill;
			pnlProgress.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			pnlProgress.ForeColor = Color.DimGray;
			pnlProgress.Location = new Point(3, 3);
			pnlProgress.Name = "pnlProgress";
			pnlProgress.Size = new Size(274, 207);
			pnlProgress.TabIndex = 2;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(280, 245);
			base.Controls.Add(pnlProgress);
			base.Controls.Add(pnlControls);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.FixedSingle;
			Icon = (Icon)resources.GetObject("$this.Icon");
			MaximizeBox = false;
			MinimizeBox = false;
			base.Name = "SDKDownloaderForm";
			base.Padding = new Padding(3);
			ShowIcon = false;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Grasshopper SDK Documentation";
			pnlControls.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
