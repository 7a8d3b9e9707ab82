/*
 * Builds and disposes the notification form: a borderless, topmost window that starts fully
 * transparent and stays out of the taskbar, a tray icon with a three-command menu, and three
 * timers (hourly check, minute check, 200 ms fade step).
 */
namespace CourierMailboxWatcher
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	partial class Form1 : System.Windows.Forms.Form
	{
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.запуститьАРМToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.проверитьЯщикСейчасToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.выходToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.HourlyTimer = new System.Windows.Forms.Timer(this.components);
			this.StateLabel = new System.Windows.Forms.Label();
			this.ResultLabel = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.MinuteTimer = new System.Windows.Forms.Timer(this.components);
			this.deemTimer = new System.Windows.Forms.Timer(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.logoBox = new System.Windows.Forms.PictureBox();
			this.contextMenuStrip1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.logoBox)).BeginInit();
			this.SuspendLayout();
			// 
			// trayIcon
			// 
			this.trayIcon.ContextMenuStrip = this.contextMenuStrip1;
			this.trayIcon.Text = "Утилита мониторинга почтового ящика СОЭД";
			this.trayIcon.Visible = true;
			this.trayIcon.DoubleClick += new System.EventHandler(this.trayIcon_DoubleClick);
			this.trayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.trayIcon_MouseClick);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.запуститьАРМToolStripMenuItem,
			this.проверитьЯщикСейчасToolStripMenuItem,
			this.toolStripMenuItem1,
			this.выходToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(209, 76);
			// 
			// запуститьАРМToolStripMenuItem
			// 
			this.запуститьАРМToolStripMenuItem.Name = "запуститьАРМToolStripMenuItem";
			this.запуститьАРМToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.запуститьАРМToolStripMenuItem.Text = "Запустить АРМ";
			this.запуститьАРМToolStripMenuItem.Click += new System.EventHandler(this.запуститьАРМToolStripMenuItem_Click);
			// 
			// проверитьЯщикСейчасToolStripMenuItem
			// 
			this.проверитьЯщикСейчасToolStripMenuItem.Name = "проверитьЯщикСейчасToolStripMenuItem";
			this.проверитьЯщикСейчасToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.проверитьЯщикСейчасToolStripMenuItem.Text = "Проверить ящик сейчас";
			this.проверитьЯщикСейчасToolStripMenuItem.Click += new System.EventHandler(this.проверитьЯщикСейчасToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(205, 6);
			// 
			// выходToolStripMenuItem
			// 
			this.выходToolStripMenuItem.Name = "выходToolStripMenuItem";
			this.выходToolStripMenuItem.Size = new System.Drawing.Size(208, 22);
			this.выходToolStripMenuItem.Text = "Выход";
			this.выходToolStripMenuItem.Click += new System.EventHandler(this.выходToolStripMenuItem_Click);
			// 
			// HourlyTimer
			// 
			this.HourlyTimer.Enabled = true;
			this.HourlyTimer.Interval = 3600000;
			this.HourlyTimer.Tick += new System.EventHandler(this.HourlyTimer_Tick);
			// 
			// StateLabel
			// 
			this.StateLabel.BackColor = System.Drawing.Color.Transparent;
			this.StateLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.StateLabel.ForeColor = System.Drawing.Color.Maroon;
			this.StateLabel.Location = new System.Drawing.Point(57, 12);
			this.StateLabel.Margin = new System.Windows.Forms.Padding(10);
			this.StateLabel.Name = "StateLabel";
			this.StateLabel.Size = new System.Drawing.Size(342, 21);
			this.StateLabel.TabIndex = 0;
			this.StateLabel.Text = "Утилита мониторинга почтового ящика СОЭД";
			this.StateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.StateLabel.Click += new System.EventHandler(this.StateLabel_Click);
			// 
			// ResultLabel
			// 
			this.ResultLabel.AutoEllipsis = true;
			this.ResultLabel.BackColor = System.Drawing.Color.Transparent;
			this.ResultLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ResultLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.ResultLabel.ForeColor = System.Drawing.Color.RoyalBlue;
			this.ResultLabel.Location = new System.Drawing.Point(0, 48);
			this.ResultLabel.Margin = new System.Windows.Forms.Padding(10);
			this.ResultLabel.Name = "ResultLabel";
			this.ResultLabel.Size = new System.Drawing.Size(409, 62);
			this.ResultLabel.TabIndex = 1;
			this.ResultLabel.Text = "Периодически обращается к Вашему почтовому ящику на СОЭД на предмет наличия нов" +
				"ых писем. Вы можете настроить или полностью отключить автозапуск данной утилиты" +
				" в самом АРМе";
			this.ResultLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ResultLabel.Click += new System.EventHandler(this.StateLabel_Click);
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
			this.linkLabel1.Location = new System.Drawing.Point(10, 6);
			this.linkLabel1.Margin = new System.Windows.Forms.Padding(10);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(104, 13);
			this.linkLabel1.TabIndex = 2;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "Активировать АРМ";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// MinuteTimer
			// 
			this.MinuteTimer.Interval = 60000;
			this.MinuteTimer.Tick += new System.EventHandler(this.MinuteTimer_Tick);
			// 
			// deemTimer
			// 
			this.deemTimer.Interval = 200;
			this.deemTimer.Tick += new System.EventHandler(this.deemTimer_Tick);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.linkLabel1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 110);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(409, 29);
			this.panel1.TabIndex = 3;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Transparent;
			this.panel2.Controls.Add(this.logoBox);
			this.panel2.Controls.Add(this.StateLabel);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(409, 48);
			this.panel2.TabIndex = 4;
			// 
			// logoBox
			// 
			this.logoBox.Location = new System.Drawing.Point(12, 12);
			this.logoBox.Name = "logoBox";
			this.logoBox.Size = new System.Drawing.Size(32, 32);
			this.logoBox.TabIndex = 1;
			this.logoBox.TabStop = false;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(409, 139);
			this.Controls.Add(this.ResultLabel);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Form1";
			this.Opacity = 0D;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Автопроверка почтового ящика на СОЭД";
			this.TopMost = true;
			this.Activated += new System.EventHandler(this.Form1_Activated);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.contextMenuStrip1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.logoBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Owns the tray icon and the timers, so Dispose releases them with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.NotifyIcon trayIcon;
		private System.Windows.Forms.Timer HourlyTimer;
		private System.Windows.Forms.Label StateLabel;
		private System.Windows.Forms.Label ResultLabel;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Timer MinuteTimer;
		private System.Windows.Forms.Timer deemTimer;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem запуститьАРМToolStripMenuItem;
		private ToolStripMenuItem проверитьЯщикСейчасToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem выходToolStripMenuItem;
		private Panel panel1;
		private Panel panel2;
		private PictureBox logoBox;
	}
}
