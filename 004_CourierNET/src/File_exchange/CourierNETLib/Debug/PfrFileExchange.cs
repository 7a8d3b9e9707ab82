/*
 * Moves files between the exchange folders and a debug CSCP folder on a background thread. It
 * makes one pass per second until Stop clears the flag. Outgoing files in each envelope folder
 * under OutFolder/<local org code> go to CSCPFolder/<org code>/<envelope>. Incoming files go the
 * other way: for each package folder in CSCPFolder, its subfolder named after the org code goes to
 * InFolder/<package>/<org code>. The folder paths come from the settings XML.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.IO;
using Courier.NET.engine;
using Courier.NET.DB;

namespace Courier.NET.Debug
{
    public class PfrFileExchange
    {
        private string outFolder = "";
        private string inFolder = "";
        
        private Thread exchangeThread = null;

        /// <summary>
        /// The worker checks this flag once per pass, so Stop takes effect only after the current
        /// pass and its sleep.
        /// </summary>
        private bool isRunning = false;

        public PfrFileExchange()
        {
            this.outFolder = CourierEngine.Instance.Settings.SelectSingleNode("/Settings/FileExchange").Attributes["OutFolder"].Value;
            this.inFolder = CourierEngine.Instance.Settings.SelectSingleNode("/Settings/FileExchange").Attributes["InFolder"].Value;
        }

        public void Stop()
        {
            this.isRunning = false;
        }

        public void Start()
        {
            this.isRunning = true;

            // Every call to Start creates and starts another thread.
            this.exchangeThread = new Thread(() =>
            {
                DirectoryInfo outDir = new DirectoryInfo(outFolder),
                              cscpDir = new DirectoryInfo(CourierEngine.Instance.Settings.SelectSingleNode("/Settings/Debug").Attributes["CSCPFolder"].Value);

                string sourceFolder = Path.Combine(outFolder, CourierEngine.Instance.LocalOrganization.code);

                while (this.isRunning)
                {
                    // Checked on every pass, so a source folder that is created later is picked
                    // up.
                    if (Directory.Exists(sourceFolder))
                    {
                        foreach (string dirName in Directory.GetDirectories(sourceFolder))
                        {
                            DirectoryInfo envelopeInfo = new DirectoryInfo(dirName);
                            string destinationFolder = Path.Combine(Path.Combine(cscpDir.FullName, CourierEngine.Instance.LocalOrganization.code), envelopeInfo.Name);
                            if (!Directory.Exists(destinationFolder)) Directory.CreateDirectory(destinationFolder);
                            
                            foreach (FileInfo file in envelopeInfo.GetFiles())
                            {
                                // Copying with overwrite and then deleting works as a move that
                                // replaces any file of the same name at the destination.
                                file.CopyTo(Path.Combine(destinationFolder, file.Name), true);
                                file.Delete();
                            }
                        }
                    }

                    if (cscpDir.Exists)
                    {
                        foreach (DirectoryInfo directory in cscpDir.GetDirectories())
                        {
                            string packageFolder = Path.Combine(inFolder, directory.Name);
                            // The org code acts as a search pattern, so only that organisation's
                            // subfolder in each package is matched.
                            foreach (DirectoryInfo orgDir in directory.GetDirectories(CourierEngine.Instance.LocalOrganization.code))
                            {
                                string destinationFolder = Path.Combine(packageFolder, orgDir.Name);
                                if (!Directory.Exists(destinationFolder)) Directory.CreateDirectory(destinationFolder);

                                foreach (FileInfo file in orgDir.GetFiles())
                                {                                                                        
                                    file.CopyTo(Path.Combine(destinationFolder, file.Name), true);
                                    file.Delete();
                                }
                            }
                        }
                    }

                    // This one-second pause sets the polling interval.
                    Thread.Sleep(1000);
                }
            });
            
            // As a background thread, it does not keep the process alive after the foreground
            // threads end.
            this.exchangeThread.IsBackground = true;
            this.exchangeThread.Start();
        }
    }
}
