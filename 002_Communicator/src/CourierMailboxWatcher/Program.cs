/*
 * Starts the watcher form as a single instance. A named mutex built from the main application's
 * code name is held for the whole message loop and released when it ends.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using MelveLin.util;
using System.Linq;

namespace CourierMailboxWatcher {

	static class Program {
		[STAThread]
		static void Main() {
            //Ждем, чтобы успел выгрузиться основной процесс при старте
            Mutex m = new Mutex(false, MailBoxChecker.getMainAppCodeName() + ".MailWatcher");
            // A second watcher that cannot take the mutex within one second exits.
            if (!m.WaitOne(1000, false))
                return;

			var args = Environment.GetCommandLineArgs().ToList<string>();
			// Turns on development-mode logging.
			if (args.Contains("-devmode")) {
				util.RennefenLogger.IsDevMode=true;
			}

			try {
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new Form1());
			} finally {
				m.ReleaseMutex();
			}
		}
	}
}
