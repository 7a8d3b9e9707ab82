// Stand-in for DotRas.RasConnection: an open dial-up connection (entry, device, status) as the dialling code made
// it; HangUp drops it with the Windows rasdial program.
using System.Diagnostics;

namespace DotRas
{
    public class RasDevice
    {
        public string Name { get; set; }
        public string DeviceType { get; set; }
    }

    public class RasConnectionStatus
    {
        public string PhoneNumber { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class RasConnection
    {
        readonly RasConnectionStatus status;

        public RasConnection(string entryName, RasDevice device, RasConnectionStatus status)
        {
            EntryName = entryName; Device = device; this.status = status;
        }

        public string EntryName { get; private set; }
        public RasDevice Device { get; private set; }
        public RasConnectionStatus GetConnectionStatus() { return status; }

        public void HangUp()
        {
            using (Process p = Process.Start(new ProcessStartInfo("rasdial", "\"" + EntryName + "\" /disconnect") { UseShellExecute = false, CreateNoWindow = true }))
                p.WaitForExit();
        }
    }
}
