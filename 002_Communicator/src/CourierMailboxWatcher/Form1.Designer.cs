using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Diagnostics;
using System.Drawing;

using CourierMailboxWatcher.network;

namespace CourierMailboxWatcher
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		private static extern int SetForegroundWindow(int hWnd);

		public Icon courierTrayIcon;
		public Icon errorTrayIcon;
		public Icon mailTrayIcon;
		public Icon exchangeTrayIcon;

		bool isExchangeActive = false;

		public Form1() {
			InitializeComponent();
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		
		private void Form1_Load(object sender, System.EventArgs e) {
			if (Environment.GetCommandLineArgs().Length>1 && Environment.GetCommandLineArgs()[1]=="-devmode") {
				HourlyTimer.Interval=60000;
			}
			HourlyTimer.Enabled=true;
			MinuteTimer.Enabled=true;

			try {
				courierTrayIcon = Icon.FromHandle(loadBitmapNoLock(Application.StartupPath + "/images/16x16/courier.png").GetHicon());
				logoBox.Image = new Bitmap(Application.StartupPath+"/images/32x32/courier.png");
				errorTrayIcon = Icon.FromHandle(loadBitmapNoLock(Application.StartupPath + "/images/16x16/courier_mailerror.png").GetHicon());
				mailTrayIcon = Icon.FromHandle(loadBitmapNoLock(Application.StartupPath + "/images/16x16/courier_mail.png").GetHicon());
				exchangeTrayIcon = Icon.FromHandle(loadBitmapNoLock(Application.StartupPath + "/images/16x16/gg_connecting.png").GetHicon());
				this.BackgroundImage = loadBitmapNoLock(Application.StartupPath + "/images/bluerect2.png");
			} catch {
			}
			trayIcon.Icon = courierTrayIcon;
			trayIcon.Visible=true;

			showHintWindow(3);
		}


		private void HourlyTimer_Tick(object sender, System.EventArgs e) {
			checkMailboxNow();
		}


		private void checkMailboxNow() {
			HourlyTimer.Enabled=false;

			isExchangeActive=true;
			bool mailWas = false;

			trayIcon.Text = "Идет обмен с СОЭД...";
			try {
				StateLabel.Text="Идет обмен с СОЭД...";
				ResultLabel.Text="";

				trayIcon.Icon= exchangeTrayIcon;
				StateLabel.ForeColor=Color.Maroon;
				Application.DoEvents();

				MailBoxChecker mb = new MailBoxChecker(System.Windows.Forms.Application.StartupPath + "/config/AutoMailCheck.xml");
				if (!mb.checkMailbox()) {
					StateLabel.Text="";
					ResultLabel.Text="Прервано";
					ResultLabel.ForeColor=Color.Gray;
					trayIcon.Text=DateTime.Now.ToString("HH:mm:ss") + " Обмен с СОЭД прерван";
					trayIcon.Icon= courierTrayIcon;
					this.Close();
				} else {
					bool hasNewMessages = !String.IsNullOrEmpty(mb.resultMsg);
					StateLabel.Text = DateTime.Now.ToString("HH:mm:ss") + (mb.errorWas ? " Ошибка обмена с СОЭД!" : (hasNewMessages ? " Есть новая почта на СОЭД!" : " Новых сообщений нет"));
					trayIcon.Text=StateLabel.Text;
					StateLabel.ForeColor=mb.errorWas ? Color.Red : (hasNewMessages ? Color.Maroon : Color.RoyalBlue);
					ResultLabel.Text=mb.resultMsg;
					mailWas=hasNewMessages;

					if (hasNewMessages) {
						if (mb.errorWas) {
							trayIcon.Icon=errorTrayIcon;
							System.Media.SystemSounds.Exclamation.Play();
						} else {
							trayIcon.Icon=mailTrayIcon;
							System.Media.SystemSounds.Asterisk.Play();
						}
					} else {
						trayIcon.Icon=courierTrayIcon;
					}
				}
				Application.DoEvents();
			} catch (Exception e2) {
				ResultLabel.Text = e2.Message;
				ResultLabel.ForeColor = Color.Red;					
			}

			HourlyTimer.Enabled=true;
			isExchangeActive=false;

			if (mailWas) {
				showHintWindow(10);
			}
		}


		private void showHintWindow(int showSeconds) {
			Top = Screen.FromControl(this).WorkingArea.Bottom - this.Height;
			Left = Screen.FromControl(this).WorkingArea.Right - this.Width;
			Visible = true;
			Opacity=1;

			op=1 + 0.1*showSeconds/(deemTimer.Interval/1000d);
			deemTimer.Enabled=true;
		}


		private void StateLabel_Click(object sender, System.EventArgs e) {
			deemTimer.Enabled=false;
			this.Visible=false;
			trayIcon.Icon= courierTrayIcon;
		}


		private void MinuteTimer_Tick(object sender, System.EventArgs e) {
			if (isExchangeActive) {
				return;
			}
			if (MailBoxChecker.isCourierRunning()) {
				this.Close();
			}
		}

		double op=3;
		private void deemTimer_Tick(object sender, System.EventArgs e) {
			deemTimer.Enabled=false;
			op-=0.1;
			if (op<1) {
				Opacity=op;
			}
			Application.DoEvents();
			if (op>0) {
				deemTimer.Enabled=true;
			} else {
				Opacity=1;
				Visible=false;
			}		
		}


		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			activateARM();
		}


		private void activateARM() {
			string courierPath = System.IO.Path.Combine(Application.StartupPath, "Courier.NET.exe");
			try {
				Process [] ps = Process.GetProcessesByName("Courier.NET");
				List<Process> ourps = new List<Process>();
				foreach (Process p in ps) {
					if (p.MainModule.FileName.Equals(courierPath, StringComparison.OrdinalIgnoreCase)) {
						ourps.Add(p);
						break;
					}
				}
				if (ourps.Count==0) {
					Process.Start(courierPath);
				} else {
					SetForegroundWindow(ourps[0].MainWindowHandle.ToInt32());
				}
				trayIcon.Visible=false;
				this.Close();
			} catch (Exception e2) {
				MessageBox.Show("Ошибка активации арма: " + e2.Message + "\r\nЗапуск из: " + courierPath, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		private void trayIcon_DoubleClick(object sender, System.EventArgs e) {
			activateARM();
		}

		private void Form1_Activated(object sender, System.EventArgs e) {
			if (Opacity==0) {
				Visible=false;
			}
		}

		private void выходToolStripMenuItem_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		private void проверитьЯщикСейчасToolStripMenuItem_Click(object sender, System.EventArgs e) {
			checkMailboxNow();
		}

		private void запуститьАРМToolStripMenuItem_Click(object sender, System.EventArgs e) {
			activateARM();
		}

		private void trayIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				showHintWindow(5);
			}
		}

		public static Bitmap loadBitmapNoLock(string filename)
		{
			try
			{
				using (Bitmap b = new Bitmap(filename))
				{
					return new Bitmap(b);
				}
			}
			catch
			{
				return new Bitmap(16, 16);
			}
		}

	}
}
