/*
 * Builds an HTML page that lists the child folders of one folder-tree node and writes it to
 * tmp/page.htm in Windows-1251. The parameter is a folder key. The matching tree node supplies the
 * ###title### text, and its children become the ###subfolders### block. The template is resolved
 * through the engine for the current abonent type, and in simple mode a "simple_" variant is used
 * when that file exists. Each child whose Tag is a string naming a known folder adds a link whose
 * href is "#cc_select_folder_" followed by that key. The page is written but not opened here, and
 * the method always returns true.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using MelveLin.engine;
using MelveLin.util;
using Courier.NET.engine;
using Courier.NET.GUI;

namespace CourierPluginNalogPFR.standard_actions
{
    [Plugin]
    public class SubfoldersPagePlugin : IActionPlugin
    {
        protected static bool whatsNewPageShown = false;

        /// <summary>
        /// Casts the generic engine to CourierEngine and delegates; any other engine type arrives
        /// as null.
        /// </summary>
        public bool execute(GenericArmEngine engine, string parameter)
        {
			return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, String parameter)
        {
            string selectedFolder = parameter;

            GenericArmFolder fld = GenericArmEngine.Folders.getFolder(selectedFolder);
            
            TreeNode node = CourierGUI.Instance.findFolderNode(selectedFolder);

            String pageTpl = "subtree_page.htm";
            String pathToTemplate = CourierEngine.Instance.getAbnTypeRelatedFileName(Application.StartupPath + "/html/" + pageTpl);
            // Example: if the resolved template is html/subtree_page.htm and
            // html/simple_subtree_page.htm exists, simple mode reads the latter instead.
            if (engine.IsSimpleMode && File.Exists(Application.StartupPath + "/html/simple_" + Path.GetFileName(pathToTemplate))) pathToTemplate = Application.StartupPath + "/html/simple_" + Path.GetFileName(pathToTemplate);
            StreamReader sr = new StreamReader(pathToTemplate, Encoding.GetEncoding(1251));
            StringBuilder lines = new StringBuilder();

            StringBuilder pageBuilder = new StringBuilder(sr.ReadToEnd());
            // With no tree node for the key, ###title### stays unreplaced and ###subfolders###
            // becomes empty.
            if (node != null)
            {
                pageBuilder.Replace("###title###", node.Text);
                foreach (TreeNode childNode in node.Nodes) {
                    string cSelectedFolder = childNode.Tag as string;
                    // A child is skipped if its Tag is not a string or the folder registry does
                    // not know the key, so only resolvable folders get links.
                    if (cSelectedFolder == null) continue;

                    GenericArmFolder cFld = GenericArmEngine.Folders.getFolder(cSelectedFolder);
                    if (cFld == null) continue;

                    
                    lines.AppendLine("<a href=\"#cc_select_folder_" + cSelectedFolder + "\">" + childNode.Text + "</a>");
                    lines.AppendLine("<br/><br/>");
                }
            }

            // Runs even when no links were collected, so the placeholder never survives into the
            // output.
            pageBuilder.Replace("###subfolders###", lines.ToString());
            String page = pageBuilder.ToString();


            sr.Close();


            StreamWriter sw = new StreamWriter(Application.StartupPath + "/tmp/page.htm", false, System.Text.Encoding.GetEncoding(1251));
            sw.Write(page);
            sw.Close();

            return true;
        }
    }
}
