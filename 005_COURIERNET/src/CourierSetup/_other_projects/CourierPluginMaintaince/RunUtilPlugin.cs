/*
 * Starts external utilities that are described by "Util" elements in the engine's settings XML. A
 * non-empty parameter picks one utility by its Name attribute and starts it through UtilityRunner.
 * An empty parameter instead builds an HTML page listing the utilities that apply to the local
 * organization's type. getAppInfo renders each utility as a table row with a cached icon, and
 * showAppsPage puts those rows into a template and opens the result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using Courier.NET.GUI;

namespace CourierPluginMaintaince
{
    /// <summary>
    /// Плагин, реализующий возможность запуска одной из доступных утилит
    /// </summary>
    [Plugin]
    public class RunUtilPlugin : IActionPluginExt, IActionPlugin
    {

        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            // This overload forwards to the CourierEngine overload through an "as" cast.
            return execute(engine as CourierEngine, parameter);
        }

        #endregion

        #region IActionPluginExt Members

        /// <summary>
        /// Выполняет действие плагина.
        /// Находит утилиту с заданным именем в файле настроек и запускает её процесс с заданными параметрами.
        /// Если имя утилиты не задано, выводит список приложений, применимых к данному АРМу, проверяя путь к данным приложениям.
        /// </summary>
        /// <param name="engine">Экземпляр движка текущего АРМа</param>
        /// <param name="parameter">Имя утилиты для запуска</param>
        /// <returns>Результат выполнения, true - успешно</returns>
        public bool execute(CourierEngine engine, String parameter)
        {
            XmlDocument settings = engine.Settings;
            XmlNodeList utilList = settings.GetElementsByTagName("Util");
            // если имя конкретной утилиты не задано - выводим список всех доступных приложений
            if (string.IsNullOrEmpty(parameter))
            {
                showAppsPage();
                return true;
            }

            // The name match is exact and case-sensitive. The first matching node is started and
            // its result returned, so any later duplicates are never reached.
            foreach (XmlNode node in utilList)
            {
                if (node.Attributes["Name"].Value.Equals(parameter))
                {
                    UtilityRunner runner = new UtilityRunner(node);
                    // отдельно вставляем идентификатор абонента
                    runner.args = runner.args.Replace("{AbnId}", (engine.LocalOrganization.Id).ToString() ?? "");
                    // Success means runUtil returned a non-null object.
                    return runner.runUtil(false) != null;
                }
            }
            // This is reached only when no Util node has the requested name.
            GenericArmGUI.getInstance().showWarningMessage("Не удалось найти данную утилиту!");
            return false;
        }

        private void showAppsPage()
        {
            GenericArmGUI.showState("Получение информации о внешних приложениях...");
            string htmlFileName = "applications.htm";

            // The template is read in code page 1251. The generated rows replace its
            // "###applications###" marker.
            StreamReader reader = new StreamReader(Application.StartupPath + "/html/" + htmlFileName,
                                          Encoding.GetEncoding(1251));
            StringBuilder page = new StringBuilder(reader.ReadToEnd());

            string text = getAppInfo();

            page.Replace("###applications###", text);
            string html = page.ToString();
            reader.Close();

            // The filled page is written to tmp/page.htm, overwriting any earlier copy, and then
            // opened from that path.
            StreamWriter writer = new StreamWriter(Application.StartupPath + "/tmp/page.htm", false,
                                              Encoding.GetEncoding(1251));
            writer.Write(html);
            writer.Close();
            GenericArmGUI.getInstance().openUrl(Application.StartupPath + "/tmp/page.htm");
        }

        private String getAppInfo()
        {
            string abnType = CourierEngine.Instance.LocalOrganization.type;

            StringBuilder sb = new StringBuilder();
            XmlNodeList utilList = (CourierEngine.Instance as CourierEngine).Settings.GetElementsByTagName("Util");

            // Despite its name, this flag turns true as soon as any row is appended. It stays
            // false only when no utility passed the type filter, and only then is the fallback
            // text added.
            bool empty = false;

            foreach (XmlNode node in utilList)
            {

                UtilityRunner utilRunner = new UtilityRunner(node);
                // The filter applies only when both the organization type and the utility's
                // abnType are non-empty. For example, abnType "A,B" is split into "A" and "B", so
                // it shows for type "B" and is skipped for type "C".
                if (!string.IsNullOrEmpty(abnType) && !string.IsNullOrEmpty(utilRunner.abnType))
                {
                    List<string> types = new List<string>(utilRunner.abnType.Split(','));
                    if (!types.Contains(abnType))
                        continue;
                }

                ToolStripItem tsItem = new ToolStripMenuItem(utilRunner.title);

                MD5 md5 = MD5.Create();
                string imagename = "../images/32x32/gear.png";

                String description = "";
                if (utilRunner.description != "")
                    description = "<p class='small'>" + utilRunner.description + "</p>";

                if (utilRunner.isFileAvailable())
                {
                    // The icon file name is the MD5 of the lower-cased utility path, encoded in
                    // code page 1251 and written as hex without dashes, plus ".png". The same
                    // executable therefore always maps to the same cached file in tmp.
                    imagename = BitConverter.ToString(md5.ComputeHash(Encoding.GetEncoding(1251).GetBytes(utilRunner.fname.ToLower()))).Replace("-", "") + ".png";
                    String icoSavePath = Application.StartupPath + "/tmp/" + imagename;

                    // An icon that is already cached is reused. Otherwise it is taken from the
                    // executable when iconFileName is "exe", or from the icon cache at 32 pixels.
                    if (!File.Exists(icoSavePath))
                    {
                        Bitmap iconBitmap = null;
                        if (utilRunner.iconFileName == "exe")
                            iconBitmap = IconsCache.getIconForExe(utilRunner.fname, false);
                        else iconBitmap = GenericArmGUI.iconsCache.getIcon(utilRunner.iconFileName, 32);
                        if (iconBitmap == null)
                        {
                            // If no icon could be obtained, nothing is saved and the row falls
                            // back to the generic gear image.
                            imagename = "../images/32x32/gear.png";
                        }
                        else
                        {
                            iconBitmap.Save(icoSavePath);
                        }
                    }
                    // The link target embeds the utility name after the "#cc_action_RUN_UTIL "
                    // marker, so the page can refer back to a specific utility.
                    string link = "<a href='#cc_action_RUN_UTIL " + utilRunner.name + "' style='vertical-align:middle'>";
                    sb.AppendLine("<tr><td width='5%'>" + link + "<img src='" + imagename + "' border=0 width=32 hight=32/></a></td><td>" + link + utilRunner.title + "</a>" + description + "</td></tr>");
                }
                else
                {
                    // When the utility's file is unavailable, the row is grey, has no link, and
                    // keeps the gear image.
                    sb.AppendLine("<tr><td width='5%'><img src='" + imagename + "' border=0/></td><td style='color:gray'>" + utilRunner.title + " - не установлен или каталог задан неверно!" + description + "</td></tr>");
                }

                empty = true;
            }
            if (!empty)
                sb.AppendLine("Список доступных внешних приложений пуст (возможно, некорректно заданы пути?)");
            return sb.ToString();
        }

        public bool isAvailableInCurrentMode()
        {
            // The plugin is hidden only when the organization type is exactly "Нотариат".
            return CourierEngine.Instance.LocalOrganization.type != "Нотариат";
        }

        #endregion
    }
}
