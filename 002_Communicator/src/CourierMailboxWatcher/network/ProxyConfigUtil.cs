/*
 * Sets one process-wide default web proxy from the attributes of the AutoMailCheck root node held
 * in settingsRoot, and does this only once.
 */
using System;
using System.Net;
using System.Xml;

namespace CourierMailboxWatcher.network
{
    // Настройка прокси для HTTP-запросов (портал СОЭД, ФСС ЭДО) по корню AutoMailCheck.xml
    public static class ProxyConfigUtil
    {
        public static XmlNode settingsRoot;
        public static bool isProxySet = false;

        public static void setProxySettings()
        {
            // With no root yet, the call does nothing and isProxySet stays false, so it can be
            // called again once settingsRoot is assigned.
            if (isProxySet || settingsRoot == null)
                return;

            // Only ProxyType HttpTunnel, in any letter case, installs a proxy. Any other value
            // still marks the work done.
            if (MailBoxChecker.getAttrValue(settingsRoot, "ProxyType").Equals("HttpTunnel", StringComparison.OrdinalIgnoreCase))
            {
                WebProxy proxy = new WebProxy(MailBoxChecker.getAttrValue(settingsRoot, "ProxyHost"),
                    int.Parse(MailBoxChecker.getAttrValue(settingsRoot, "ProxyPort", "3128")));
                string login = MailBoxChecker.getAttrValue(settingsRoot, "ProxyLogin");
                if (login != "")
                {
                    // A password saved in the application settings wins over ProxyPwd. Either one
                    // goes through revealPassword.
                    string pwd = Properties.Settings.Default.HttpProxyPwd;
                    if (String.IsNullOrEmpty(pwd))
                        pwd = MailBoxChecker.getAttrValue(settingsRoot, "ProxyPwd");
                    proxy.Credentials = new NetworkCredential(login, MailBoxChecker.revealPassword(pwd));
                }
                WebRequest.DefaultWebProxy = proxy;
            }
            isProxySet = true;
        }
    }
}
