// Starts the loopback stand-ins: StubServers.exe <mailRoot> <pop3Port> <httpPort> <smtpPort> login:password [login:password ...]
// and the licence server on 127.0.0.1:18090 (config/settings.xml, OnlineService/LicenseServerURL).
// Agencies (mailboxes that answer what they are sent) are the files <mailRoot>/agencies/<mailbox>.pfx: their signing certificates.
using System;
using System.Threading;

namespace StubServers
{
    static class Program
    {
        static void Main(string[] args)
        {
            SoedServer soed = new SoedServer(args[0]);
            for (int i = 4; i < args.Length; i++)
            {
                string[] a = args[i].Split(new[] { ':' }, 2);
                soed.Accounts[a[0]] = a[1];
            }
            soed.LoadAgencies();
            soed.Start(int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]));
            foreach (string agency in soed.Agencies.Keys) Console.WriteLine("Agency: " + agency);
            Console.WriteLine("SOED stand-in: POP3 127.0.0.1:" + soed.Pop3Port + ", SMTP 127.0.0.1:" + soed.SmtpPort + ", portal http://127.0.0.1:" + soed.HttpPort);
            new LicenseServer().Start(18090);
            Console.WriteLine("Licence server stand-in: http://127.0.0.1:18090/licenses/");
            new UpdateServer(System.IO.Path.Combine(args[0], "updates")).Start(18091); // <mailRoot>/updates: OnlineService/UpdatesURL
            new ReissuePortal().Start(18092); // OnlineService/ReissueCertServiceURL
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
