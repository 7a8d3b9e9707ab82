// Stand-in for IWshRuntimeLibrary (Windows Script Host): WshShell.CreateShortcut opens a shortcut file, and
// IWshShortcut gives its target and description, read from the .lnk file itself (MS-SHLLINK: the LinkInfo
// local or network path, else the relative path; the description is the NAME_STRING).
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        /// <summary>
        /// Both properties are read-only here, while in Windows Script Host they can be set.
        /// </summary>
        string TargetPath { get; }
        string Description { get; }
    }

    public class WshShell
    {
        /// <summary>
        /// The file is read at once, so a missing path or a file that is not a shortcut throws
        /// here; Windows Script Host returns an empty shortcut for a new path.
        /// </summary>
        public object CreateShortcut(string pathLink) { return new LnkFile(pathLink); }
    }

    class LnkFile : IWshShortcut
    {
        public string TargetPath { get; private set; }
        public string Description { get; private set; }

        public LnkFile(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            if (b.Length < 0x4C || BitConverter.ToInt32(b, 0) != 0x4C) throw new IOException("Не ярлык: " + path);
            int flags = BitConverter.ToInt32(b, 0x14), pos = 0x4C;
            bool unicode = (flags & 0x80) != 0;
            if ((flags & 0x01) != 0) pos += 2 + BitConverter.ToUInt16(b, pos);      // LinkTargetIDList
            if ((flags & 0x02) != 0)                                                  // LinkInfo
            {
                int infoFlags = BitConverter.ToInt32(b, pos + 8), suffix = BitConverter.ToInt32(b, pos + 24);
                if ((infoFlags & 1) != 0) TargetPath = ansi(b, pos + BitConverter.ToInt32(b, pos + 16)) + ansi(b, pos + suffix);
                else if ((infoFlags & 2) != 0)
                {
                    int net = pos + BitConverter.ToInt32(b, pos + 20);
                    string tail = ansi(b, pos + suffix);
                    TargetPath = ansi(b, net + BitConverter.ToInt32(b, net + 8)) + (tail.Length > 0 ? "\\" + tail : "");
                }
                pos += BitConverter.ToInt32(b, pos);
            }
            string[] strings = new string[5];   // NAME, RELATIVE_PATH, WORKING_DIR, ARGUMENTS, ICON_LOCATION
            for (int i = 0; i < 5; i++)
            {
                if ((flags & (4 << i)) == 0) continue;
                int n = BitConverter.ToUInt16(b, pos) * (unicode ? 2 : 1);
                strings[i] = (unicode ? Encoding.Unicode : Encoding.Default).GetString(b, pos + 2, n);
                pos += 2 + n;
            }
            Description = strings[0] ?? "";
            if (TargetPath == null)
                TargetPath = strings[1] == null ? "" : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), strings[1]));
        }

        static string ansi(byte[] b, int start)
        {
            int end = Array.IndexOf(b, (byte)0, start);
            return Encoding.Default.GetString(b, start, end - start);
        }
    }
}
