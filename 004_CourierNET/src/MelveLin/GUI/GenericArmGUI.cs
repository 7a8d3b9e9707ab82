/*
 * Shared GUI base that the engine talks to. The constructor stores the newest instance in a static
 * field, and getInstance returns it. The message helpers show modal message boxes titled with the
 * engine's product name. getSelectedDocs delegates to getSelectedListDocs. ActionList reads the
 * engine's list until one is assigned here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelveLin.engine;

namespace MelveLin.GUI
{
    /// <summary>
    /// Основа GUI АРМ: сообщения пользователю и выбранные документы. Здесь - то, что нужно движку;
    /// главная форма, дерево папок и списки дополняются вместе с GUI программы.
    /// </summary>
    public partial class GenericArmGUI
    {
        /// <summary>
        /// Every constructor call overwrites this, so with several instances the last one built
        /// wins; it stays null until one exists.
        /// </summary>
        protected static GenericArmGUI instance;
        public GenericArmEngine engine;

        public GenericArmGUI() { instance = this; }

        public static GenericArmGUI getInstance() { return instance; }

        private static GenericArmActions actionList;
        /// <summary>
        /// Assigning null brings back the fallback to GenericArmEngine.ActionList on the next read.
        /// </summary>
        public static GenericArmActions ActionList { get { return actionList ?? GenericArmEngine.ActionList; } set { actionList = value; } }

        public virtual List<IGenericArmDocument> getSelectedDocs() { return getSelectedListDocs(); }

        public virtual void showMessage(string msg, Exception ex = null)
        {
            // When ex is given, its Message goes on a new line below msg; with no exception only
            // msg is shown.
            MessageBox.Show(msg + (ex == null ? "" : "\r\n" + ex.Message), GenericArmEngine.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public virtual void showWarningMessage(string msg, Exception ex = null)
        {
            MessageBox.Show(msg + (ex == null ? "" : "\r\n" + ex.Message), GenericArmEngine.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public virtual void showErrorMessage(string msg, Exception ex = null)
        {
            MessageBox.Show(msg + (ex == null ? "" : "\r\n" + ex.Message), GenericArmEngine.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public virtual bool showConfirmDlg(string msg, string title = null)
        {
            return MessageBox.Show(msg, title ?? GenericArmEngine.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK;
        }
    }
}
