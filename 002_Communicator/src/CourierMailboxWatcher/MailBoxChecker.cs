/*
 * Checks the mailboxes listed in the AutoMailCheck config and builds a text summary in resultMsg
 * and errorWas for the caller. The constructor loads the config and the GP3 lock flag.
 * checkMailbox then reads the proxy settings from the config root and sends each Account node to
 * the FSSEDO path, the POP3 path or the HTTP portal path. Named mutexes keep it from running while
 * the main application holds its own mutex. They also let only one check run at a time across
 * processes.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Threading;
using System.Net.Sockets;

using System.Linq;
using CourierMailboxWatcher.util;
using MelveLin.network;
using MelveLin.util;



namespace CourierMailboxWatcher
{
    public class MailBoxChecker
    {
		/// <summary>
		/// Stays null when the config file is missing, and checkMailbox then returns false without
		/// checking anything.
		/// </summary>
		private XmlDocument xmldoc = null;
		/// <summary>
		/// Summary lines appended per account. Form1 reads it and errorWas after checkMailbox
		/// returns true.
		/// </summary>
		public string resultMsg;
		public bool errorWas;
		/// <summary>
		/// When true, accounts whose IsGP3 attribute is "false" are skipped.
		/// </summary>
		private bool lockGp3User=false;

		private string proxyType;
		private int proxyPort;
		private string proxyHost;
		private string proxyLogin;
		private string proxyPwd;

        private const string DEFAULT_MUTEX_NAME = "Courier.NET";

		public MailBoxChecker(string configFileName) {
			if (File.Exists(configFileName)) {
				xmldoc = new XmlDocument();
				xmldoc.Load(configFileName);
				// Hands the config root to ProxyConfigUtil before any account is checked.
				network.ProxyConfigUtil.settingsRoot = xmldoc.DocumentElement;
			}

			if (File.Exists(System.Windows.Forms.Application.StartupPath + "/config/settings.xml")) {
				XmlDocument xmldoc2 = new XmlDocument();
				xmldoc2.Load(System.Windows.Forms.Application.StartupPath + "/config/settings.xml");
				try {
					XmlNode node = xmldoc2.GetElementsByTagName("GP3")[0];
					// A missing GP3 element or LockSendMail attribute throws here and is
					// swallowed, so the flag stays false.
					lockGp3User = node.Attributes["LockSendMail"].Value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
				} catch (Exception) {
				}			
			}
		}

        public static string getMainAppCodeName()
        {
            try
            {
                XmlDocument xmldoc2 = new XmlDocument();
                xmldoc2.Load(System.Windows.Forms.Application.StartupPath + "/config/settings.xml");
                // Any failure while loading or reading settings.xml falls back to
                // DEFAULT_MUTEX_NAME, so the mutex name is always defined.
                return XmlUtil.getAttrValue(xmldoc2.GetElementsByTagName("ProductInfo")[0], "codename", DEFAULT_MUTEX_NAME);
            }
            catch
            {
                return DEFAULT_MUTEX_NAME;
            }
        }

		public static bool isCourierRunning()
		{
            try
            {
                // If the mutex cannot be acquired within 100 ms, another process holds it, so the
                // main application is taken as running. Any exception, such as an abandoned mutex,
                // is also treated as running.
                Mutex m = new Mutex(false, getMainAppCodeName());
                //Ждем 100 мс (чтобы не попытаться взять мьютекс в момент, когда он захвачен и немедленно уже
                //отдан потоком, сам себя автообновившимся)
                if (!m.WaitOne(100, false))
                    return true;
                m.ReleaseMutex();
            }
            catch { return true; }

			return false;
		}

        public static string getAttrValue(XmlNode node, string attrName) { return getAttrValue(node, attrName, ""); }
        public static string getAttrValue(XmlNode node, string attrName, string defaultValue)
        {
            // A null node yields "" rather than defaultValue. For example, getAttrValue(null,
            // "Port", "110") returns "".
            if (node == null) return "";
            XmlAttribute attr = node.Attributes[attrName];
            if (attr != null)
                return attr.Value;
            return defaultValue;
        }

        public static string revealPassword(string s)
        {
			if (string.IsNullOrEmpty(s)) {
				return "";
			}
			try {
				// Only values that start with a backtick are encoded. Anything else, including
				// plain text, is returned as is.
				if (!s.StartsWith("`")) {
					return s;
				}
				byte[] r = Convert.FromBase64String(s.Substring(1));
				byte k = 0x48;
				// The XOR key starts at a fixed byte and grows by one for each byte, wrapping past
				// 255 because byte arithmetic is unchecked.
				for (int i = 0; i < r.Length; i++)
					r[i] = (byte)(r[i] ^ k++);

				return System.Text.Encoding.GetEncoding(1251).GetString(r);
			} catch {
				// Invalid base64 also returns the input unchanged.
				return s;
			}
        }

		public bool checkMailbox()
		{
			resultMsg = "";
			errorWas = false;

			// A false return means the check was interrupted, and Form1 then closes itself.
			if (MailBoxChecker.isCourierRunning())
				return false;

			if (xmldoc == null)
				return false;

			XmlNode root = xmldoc.DocumentElement;

			proxyType = getAttrValue(root, "ProxyType");
			try
			{
				// If the number is not valid, the field keeps its previous value, which is 0 on a
				// fresh instance.
				proxyPort = int.Parse(getAttrValue(root, "ProxyPort", "3128"));
			}
			catch
			{
			}
			proxyHost = getAttrValue(root, "ProxyHost");
			proxyLogin = getAttrValue(root, "ProxyLogin");
			proxyPwd = revealPassword(getAttrValue(root, "ProxyPwd"));

			XmlNodeList accnodes = xmldoc.GetElementsByTagName("Account");
			foreach (XmlNode account in accnodes)
			{
				string type = getAttrValue(account, "Type", "PORTAL").ToUpper();
				// IsGP3 defaults to "true", so accounts without the attribute are never skipped by
				// the lock.
				if (lockGp3User && getAttrValue(account, "IsGP3", "true").ToLower().Equals("false")) {
					continue;
				}
				if (type == "FSSEDO") {
					if (!checkMailboxFSSEDO(account)) {
						// Only a busy CheckMail mutex makes a per-account call return false. That
						// aborts the remaining accounts, while errors inside an account are caught
						// and recorded so the loop continues.
						return false;
					}
				} else {
					if (!checkMailbox(account)) {
						return false;
					}
				}
			}
			return true;
		}

		private bool checkMailboxFSSEDO(XmlNode accnode) {
			// Shared with checkMailbox(XmlNode), so only one account check runs at a time across
			// processes.
			Mutex m = new Mutex(false, DEFAULT_MUTEX_NAME + ".CheckMail");
			if (!m.WaitOne(100, false) )
				return false;

			string name = getAttrValue(accnode, "Name");
			string url = getAttrValue(accnode, "Host");

			network.ProxyConfigUtil.setProxySettings();
			try {
				int count = 0;

				// The account's first child element is sent unchanged as the request body.
				XmlNode messageCountRequest = accnode.ChildNodes[0];
				network.FSSEDOClient cityFinder = new network.FSSEDOClient(url);

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(messageCountRequest.OuterXml);
				
				String resp = cityFinder.sendHttpRequest(doc, "http://www.fss.ru/integration/ws/gateway/sedo/GetCountMessages/v01");
				RennefenLogger.infoDevMode("Запрос к серверу ФСС ЭДО:\r\n" + resp);
				doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(resp);
				
				// The element is matched in any namespace. If it is absent, indexing fails and the
				// exception path below records the error.
				XmlNode messageCount = doc.GetElementsByTagName("messageCount", "*")[0];
				count = int.Parse(messageCount.InnerText);
				if (count > 0) {
					resultMsg += "В ящике " + name + ":\r\n" + TextUtils.verboseMsgNum(count) + "\r\n";
				}
			} catch (Exception e) {
				errorWas = true;
				resultMsg += name + ":\r\nОШИБКА: " + e.Message + "\r\n";

				// An error message that contains 407 clears the stored proxy password and the
				// isProxySet flag.
				if (e.Message != null && e.Message.Contains("407")) {
					CourierMailboxWatcher.Properties.Settings.Default.HttpProxyPwd = "";
					network.ProxyConfigUtil.isProxySet = false;
				}
				if (RennefenLogger.IsDevMode) {
					RennefenLogger.error("Ошибка опроса ящика ФСС ЭДО", e);
				}
			}

			// Reached after success or after a caught error, so the mutex is released in both
			// cases.
			m.ReleaseMutex();
			return true;
		}

		private bool checkMailbox(XmlNode accnode)
        {
            Mutex m = new Mutex(false, DEFAULT_MUTEX_NAME + ".CheckMail");
            if (!m.WaitOne(100, false))
                return false; 
            
			string name = getAttrValue(accnode, "Name");
			string url = getAttrValue(accnode, "Host");

			try {
				long totalSize = 0;
				int count = 0;

				if (!url.ToLower().StartsWith("http://") && !url.ToLower().StartsWith("https://")) {
					checkPOP3Mailbox(accnode, name, url, out totalSize, out count);
				} else {
					checkHttpMailbox(accnode, name, url, out totalSize, out count);
				}

				if (count>0) {
					// A count of zero adds nothing, so an empty resultMsg means no new mail.
					resultMsg += "В ящике " + name + ":\r\n" + TextUtils.verboseMsgNum(count) + ", размер " + TextUtils.verboseFileSize(totalSize) + "\r\n";
				}
			} catch (Exception e) {
				errorWas=true;
				resultMsg += name + ":\r\nОШИБКА: " + e.Message + "\r\n";

				if (e.Message!=null && e.Message.Contains("407")) {
					Properties.Settings.Default.HttpProxyPwd="";
					network.ProxyConfigUtil.isProxySet=false;
				}
				if (RennefenLogger.IsDevMode) {
					RennefenLogger.error("Ошибка проверки ящика " + name, e);
				}
			}
			
			m.ReleaseMutex();
			return true;
		}

		private void checkHttpMailbox(XmlNode accnode, string accname, string host, out long totalSize, out int totalCount) {
			SOEDHttpPortalClient httpPortalClient = new SOEDHttpPortalClient();
			httpPortalClient.Url = getAttrValue(accnode, "Host");
			httpPortalClient.Email = getAttrValue(accnode, "Email");
			httpPortalClient.Password = revealPassword(getAttrValue(accnode, "Pwd"));

			totalCount = 0;
			totalSize = 0;

			network.ProxyConfigUtil.setProxySettings();
			// Fills both counts from the portal's statistics.
			httpPortalClient.GetMessageStat(out totalCount, out totalSize);
		}

		private void checkPOP3Mailbox(XmlNode accnode, string accname, string host, out long totalSize, out int totalCount) {
			TcpClient socket = null;
			// proxyType is "" when the attribute is missing, which falls through to a plain
			// TcpClient.
			if (proxyType.Equals("HttpTunnel", StringComparison.OrdinalIgnoreCase)) {
				socket = new HttpTunnelSocket(proxyHost, proxyPort, proxyLogin, proxyPwd);
			} else if (proxyType.Equals("Socks5", StringComparison.OrdinalIgnoreCase)) {
				socket = new Socks5ProxyClient(proxyHost, proxyPort, proxyLogin, proxyPwd);
			} else {
				socket = new TcpClient();
			}

			IMailReceivingClient mySocket = new MelveLin.network.POP3Client(socket);

			mySocket.UserName = getAttrValue(accnode, "Login");
			mySocket.Password = revealPassword(getAttrValue(accnode, "Pwd"));
			mySocket.AuthType = "PLAIN";
			mySocket.UseSSL = getAttrValue(accnode, "useSSL").ToLower().Equals("true");
			mySocket.UseStartTLS = getAttrValue(accnode, "useSTARTTLS").ToLower().Equals("true");

			// Port has no default, so a missing value throws here. The caller catches that and
			// reports it as an account error.
			int port = int.Parse(getAttrValue(accnode, "Port"));
			int timeout = int.Parse(getAttrValue(accnode, "Timeout", "15000"));
			mySocket.connect(host, port, timeout, 15000);

			if (!mySocket.login())
				throw new Exception("Ошибка авторизации: " + mySocket.LastServerResponse);

			// qstat is tried first, and list is only a fallback. The exception is raised only when
			// both fail.
			if (!((POP3Client)mySocket).qstat() && !mySocket.list())
				throw new Exception("Ошибка получения списка сообщений: " + mySocket.LastServerResponse);

			totalSize = mySocket.TotalMsgSize;
			totalCount = mySocket.TotalMsgCount;

			// Reached only after a successful login and statistics read. On the earlier throws,
			// quit is not sent.
			mySocket.quit();
		}
    }
}
