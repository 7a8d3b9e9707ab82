// Stand-in for the SOED mail server's SMTP side on loopback: EHLO/HELO, AUTH LOGIN and CRAM-MD5 (RFC 2195) against
// the accounts, MAIL FROM, RCPT TO, DATA (dot-unstuffed); each message is delivered as a file into <mailRoot>/<recipient>/,
// where the POP3 side serves it; mail to an agency's mailbox is answered (SoedAgency.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace StubServers
{
    public partial class SoedServer
    {
        /// <summary>
        /// delivered is static, so one counter serves every SoedServer in the process; with the UTC
        /// ticks it names both delivered messages and agency answers. A session must greet first,
        /// then authenticate, then send MAIL, RCPT and DATA. After DATA each recipient gets a copy
        /// under the same file name, and answer is called for it, which replies only when that
        /// recipient is a loaded agency.
        /// </summary>
        static int delivered;

        void serveSmtp(StreamReader r, StreamWriter w)
        {
            bool greeted = false, authed = false;
            string from = null, line;
            List<string> rcpts = new List<string>();
            while ((line = r.ReadLine()) != null)
            {
                string[] p = line.Split(new[] { ' ' }, 2);
                string cmd = p[0].ToUpperInvariant(), arg = p.Length > 1 ? p[1].Trim() : "";
                if (cmd == "QUIT") { w.WriteLine("221 bye"); return; }
                if (cmd == "EHLO" || cmd == "HELO")
                {
                    if (arg == "") { w.WriteLine("501 Syntax: " + cmd + " hostname"); continue; }
                    greeted = true;
                    w.WriteLine(cmd == "HELO" ? "250 127.0.0.1" : "250-127.0.0.1 Hello " + arg + "\r\n250 AUTH LOGIN CRAM-MD5");
                }
                else if (cmd == "NOOP") w.WriteLine("250 OK");
                else if (cmd == "RSET") { from = null; rcpts.Clear(); w.WriteLine("250 OK"); }
                else if (!greeted) w.WriteLine("503 Send EHLO first");
                else if (cmd == "AUTH")
                {
                    // AUTH with an initial response, such as "AUTH LOGIN" followed by a base64
                    // name, yields a mechanism string that is neither LOGIN nor CRAM-MD5 and fails
                    // here, whereas RFC 4954 lets a server accept it.
                    authed = authSmtp(arg.ToUpperInvariant(), r, w);
                    w.WriteLine(authed ? "235 Authentication successful" : "535 Authentication failed");
                }
                else if (!authed) w.WriteLine("530 Authentication required");
                else if (cmd == "MAIL" && arg.ToUpperInvariant().StartsWith("FROM:")) { from = address(arg); rcpts.Clear(); w.WriteLine("250 OK"); }
                else if (cmd == "RCPT" && arg.ToUpperInvariant().StartsWith("TO:") && from != null) { rcpts.Add(address(arg)); w.WriteLine("250 OK"); }
                else if (cmd == "DATA" && rcpts.Count > 0)
                {
                    w.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    StringBuilder sb = new StringBuilder();
                    while ((line = r.ReadLine()) != null && line != ".")
                        sb.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                    string name = DateTime.UtcNow.Ticks + "_" + Interlocked.Increment(ref delivered) + ".eml";
                    foreach (string rcpt in rcpts)
                    {
                        // The message is stored exactly as received, without the Received trace
                        // header that RFC 5321 requires an SMTP server to prepend.
                        deliver(rcpt, name, sb.ToString());
                        answer(rcpt, from, sb.ToString());
                    }
                    from = null;
                    rcpts.Clear();
                    w.WriteLine("250 OK queued as " + name);
                }
                else if (cmd == "MAIL" || cmd == "RCPT" || cmd == "DATA") w.WriteLine("503 Bad sequence of commands");
                else w.WriteLine("500 Unknown command");
            }
        }

        void deliver(string rcpt, string name, string message)
        {
            Directory.CreateDirectory(Path.Combine(MailRoot, rcpt));
            File.WriteAllText(Path.Combine(MailRoot, rcpt, name), message, cp1251);
        }

        static string address(string arg)
        {
            int b = arg.IndexOf('<'), e = arg.IndexOf('>');
            return b >= 0 && e > b ? arg.Substring(b + 1, e - b - 1) : arg.Substring(arg.IndexOf(':') + 1).Trim();
        }

        // AUTH LOGIN: имя и пароль в base64; AUTH CRAM-MD5: ответ "логин hex(HMAC-MD5(ключ = пароль, вызов))" строчными буквами
        bool authSmtp(string mech, StreamReader r, StreamWriter w)
        {
            try
            {
                if (mech == "LOGIN")
                {
                    w.WriteLine("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Username:")));
                    string login = Encoding.ASCII.GetString(Convert.FromBase64String(r.ReadLine()));
                    w.WriteLine("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Password:")));
                    return authorized(login, Encoding.ASCII.GetString(Convert.FromBase64String(r.ReadLine())));
                }
                if (mech != "CRAM-MD5") return false;
                string challenge = "<" + Guid.NewGuid().ToString("N") + "." + DateTime.UtcNow.Ticks + "@127.0.0.1>";
                w.WriteLine("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes(challenge)));
                string answer = Encoding.ASCII.GetString(Convert.FromBase64String(r.ReadLine()));
                string user = answer.Substring(0, answer.LastIndexOf(' ')), pwd;
                if (!Accounts.TryGetValue(user, out pwd)) return false;
                byte[] hmac = new HMACMD5(Encoding.ASCII.GetBytes(pwd)).ComputeHash(Encoding.ASCII.GetBytes(challenge));
                return answer.Substring(user.Length + 1) == BitConverter.ToString(hmac).Replace("-", "").ToLowerInvariant();
            }
            catch (FormatException) { return false; }
            catch (ArgumentException) { return false; }
        }
    }
}
