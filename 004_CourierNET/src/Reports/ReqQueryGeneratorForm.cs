/*
 * Builds an extended SQL query: it resolves variables in the entered query, then joins the extra
 * document-header columns through the engine's database adapter. The result is shown in a
 * read-only box and copied to the clipboard.
 */
using System;
using System.Windows.Forms;
using Courier.NET.engine;
using MelveLin.GUI;
using MelveLin.engine;

namespace Courier.NET.GUI
{
    public partial class ReqQueryGeneratorForm : Form
    {
        public ReqQueryGeneratorForm()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(sqlInBox.Text) || String.IsNullOrEmpty(ExtraFieldsBox.Text))
            {
                GenericArmGUI.getInstance().showWarningMessage("Пожалуйста, заполните поле запроса и дополнительных столбцов!", null);
                return;
            }

            var origQuery = sqlInBox.Text.Trim();
            origQuery = GenericArmFolders.resolveVariables(origQuery);

            var extraFields = ExtraFieldsBox.Text.Trim();
            // Text made only of spaces passes the check above but is empty after Trim, so the join
            // is skipped.
            if (!String.IsNullOrEmpty(extraFields))
                origQuery = CourierEngine.Instance.dbAdapter.joinDocHeadersToQuery(origQuery, extraFields.Split(','));

            sqlOutBox.Text = origQuery;

            Clipboard.SetText(origQuery);
        }
    }
}
