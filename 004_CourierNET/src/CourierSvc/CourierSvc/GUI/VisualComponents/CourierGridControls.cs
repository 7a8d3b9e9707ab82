/*
 * A toolbar user control that adds, edits, deletes, moves and clones rows of an attached
 * CourierGridView. Each button handler first checks the grid and its selection. It then opens one
 * of two kinds of dialog. If SubEditForm names a plugin form, that GridRowSubForm is used, and its
 * saved XML is kept in the row's Tag as an XmlDocument. Otherwise a generic GridEditForm edits the
 * cells directly. Host code can step in through the events: it can skip the dialog after a row is
 * added, veto single deletions, or adjust the row and sub-form before and after editing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.engine;
using Courier.NET.GUI;
using MelveLin.GUI;
using MelveLin.GUI.CustomDialogBox;
using MelveLin.util;

namespace Courier.NET.VisualComponents
{
    public class CourierGridControls : UserControl
    {
        public Panel panel1;
        public Button DeleteBtn;
        public Button EditBtn;
        public Button AddBtn;
        private ToolTip toolTip1;
        public Button CopyBtn;
        public Button DownBtn;
        public Button UpBtn;

        /// <summary>
        /// Stays null until GridView is assigned, and every button handler returns early while it
        /// is null.
        /// </summary>
        protected CourierGridView gridView = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The full class name is passed to PluginsManager.getDocFormPlugin. When it is null or
        /// empty, all edit paths fall back to GridEditForm.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Полное имя класса формы для редактирования вложенной информации")]
        public string SubEditForm { get; set; }

        /// <summary>
        /// Raised with the index of a row already added to the grid. Setting isEditFormNeeded to
        /// false keeps that empty row, opens no dialog and does not raise AfterRowEdit.
        /// </summary>
        public delegate void RowAddedEventHandler(object sender, int index, out bool isEditFormNeeded);
        public event RowAddedEventHandler RowAdded = null;

        public delegate void AfterRowSubEditHandler(object sender, DataGridViewRow row, CourierDocumentBaseForm subEditForm);
        public event AfterRowSubEditHandler AfterRowSubEdit = null;

        public delegate void BeforeRowSubEditHandler(object sender, DataGridViewRow row, CourierDocumentBaseForm subEditForm);
        public event BeforeRowSubEditHandler BeforeRowSubEdit = null;

        public delegate void AfterRowEditHandler(object sender, DataGridViewRow row);
        public event AfterRowEditHandler AfterRowEdit = null;

        /// <summary>
        /// Setting cancel to true skips only that row. The other selected rows are still removed.
        /// </summary>
        public delegate void BeforeRowDeletedEventHandler(object sender, int index, out bool cancel);
        public event BeforeRowDeletedEventHandler BeforeRowDeleted = null;

        /// <summary>
        /// Attached to GridEditForm.AddExtraHandlers only, so it has no effect when SubEditForm is
        /// set.
        /// </summary>
        public event System.EventHandler EditFormExtraHandlers = null;

        /// <summary>
        /// Raised once per delete click that passes the selection checks, whether or not the user
        /// confirmed the deletion.
        /// </summary>
        public event System.EventHandler AfterRowDeleted = null;

        public CourierGridView GridView
        {
            get { return gridView; }
            // Links the grid back to this control, so the grid can reach its toolbar; assigning
            // null just detaches.
            set { gridView = value; if (gridView != null) gridView.GridControls = this; }
        }

        public CourierGridControls()
        {
            InitializeComponent();

            if (!DesignMode)
            {
                // Failures while loading an icon are swallowed, so the buttons stay usable without
                // images.
                try
                {
                    AddBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("edit_add.png", 16);
                    EditBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("edit.png", 16);
                    DeleteBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("edit_remove.png", 16);
                    UpBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("up.png", 16);
                    DownBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("down.png", 16);
                    CopyBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("editcopy.png", 16);
                }
                catch
                {
                }
            }
        }

        public void AddBtn_Click(object sender, EventArgs e)
        {
            if (GridView == null) return;
            // The row is added before the dialog opens so the form can fill an existing row. It is
            // removed again below if the dialog is not confirmed.
            int index = GridView.Rows.Add();
            if (RowAdded != null)
            {
                bool needEditForm = true;
                RowAdded(sender, index, out needEditForm);
                if (!needEditForm) return;
            }

            bool isEdited = false;
            if (!String.IsNullOrEmpty(SubEditForm))
            {
                // ADD mode does not load XML, because a fresh row has no Tag yet.
                using (GridRowSubForm gridForm = getSubEditForm(CourierDocumentBaseForm.FormEditMode.ADD))
                {
                    isEdited = EditSubForm(gridForm, GridView.Rows[index], CourierDocumentBaseForm.FormEditMode.ADD);
                }

            }
            else
            {
                using (GridEditForm gef = new GridEditForm())
                {
                    gef.Text = "Добавление новой записи";
                    if (EditFormExtraHandlers != null) gef.AddExtraHandlers += EditFormExtraHandlers;
                    isEdited = gef.editRow(GridView, index);
                }
            }
            if (isEdited)
            {
                // Clearing the selection first makes SelectedRows[0] the new row when it is passed
                // to AfterRowEdit.
                GridView.ClearSelection();
                GridView.Rows[index].Selected = true;
                if (AfterRowEdit != null) AfterRowEdit(sender, GridView.SelectedRows[0]);
            }
            else
            {
                GridView.Rows.RemoveAt(index);
            }
        }

        public void EditBtn_Click(object sender, EventArgs e)
        {
            if (GridView == null) return;

            // Editing needs exactly one selected row, and the placeholder new-row at the bottom of
            // the grid is rejected.
            if (GridView.SelectedRows.Count != 1)
            {
                CourierGUI.Instance.showWarningMessage(@"Для редактирования данных выделите ровно одну строку, нажав на область крайней левой клетки.");
                return;
            }
            else if (GridView.SelectedRows[0].IsNewRow)
            {
                CourierGUI.Instance.showWarningMessage(@"Область для ввода новой строки не может редактироваться, используйте ручной ввод или кнопку ""Добавить"".");
                return;
            }

            int index = GridView.SelectedRows[0].Index;
            bool isEdited = false;
            if (!String.IsNullOrEmpty(SubEditForm))
            {
                using (GridRowSubForm gridForm = loadSubEditForm(CourierDocumentBaseForm.FormEditMode.EDIT, GridView.SelectedRows[0]))
                {
                    isEdited = EditSubForm(gridForm, GridView.SelectedRows[0], CourierDocumentBaseForm.FormEditMode.EDIT);
                }
            }
            else
            {
                using (GridEditForm gef = new GridEditForm())
                {
                    gef.Text = "Редактирование записи";
                    if (EditFormExtraHandlers != null) gef.AddExtraHandlers += EditFormExtraHandlers;
                    isEdited = gef.editRow(GridView, index);
                }
            }
            // AfterRowEdit fires only when the dialog was confirmed; a cancelled edit leaves the
            // row unchanged and raises nothing.
            if (isEdited && AfterRowEdit != null) AfterRowEdit(sender, GridView.SelectedRows[0]);
        }

        /// <summary>
        /// Runs in this order: BeforeRowSubEdit, then the modal dialog, then on OK AfterRowSubEdit.
        /// The form is then serialized under a new root element into a new XmlDocument, which
        /// replaces row.Tag. Cancel returns false and leaves the Tag as it was.
        /// </summary>
        public bool EditSubForm(CourierDocumentBaseForm subEditForm, DataGridViewRow row, CourierDocumentBaseForm.FormEditMode editMode)
        {

            if (BeforeRowSubEdit != null)
            {
                BeforeRowSubEdit(this, row, subEditForm);
            }
            if (subEditForm.ShowDialog() != DialogResult.OK) return false;
            if (AfterRowSubEdit != null)
            {
                AfterRowSubEdit(this, row, subEditForm);
            }
            XmlDocument xDoc = new XmlDocument();
            XmlUtil.AppendNode(xDoc, "Документ", null);
            subEditForm.saveToXML(xDoc.DocumentElement);
            row.Tag = xDoc;

            // When the sub-form changed reference data, the parent document form is marked
            // modified. The parent form is then asked to refresh with the COMMERCIAL_ORG_MODIFIED
            // code.
            if (subEditForm.IsReferenceModified)
            {
                if (this.ParentForm is CourierDocumentBaseForm) ((CourierDocumentBaseForm)this.ParentForm).IsReferenceModified = true;
                VisualComponentUtils.refreshAfterReferenceUpdate(this.ParentForm, ReferenceController.COMMERCIAL_ORG_MODIFIED);
            }
            return true;
        }

        /// <summary>
        /// For EDIT and CLONE the form is filled from the row's XmlDocument Tag. A row without one,
        /// or ADD mode, gives a form in its initial state.
        /// </summary>
        public GridRowSubForm loadSubEditForm(CourierDocumentBaseForm.FormEditMode editMode, DataGridViewRow row)
        {
            GridRowSubForm subForm = getSubEditForm(editMode);

            XmlDocument xDoc = row.Tag as XmlDocument;
            if (xDoc != null && editMode != CourierDocumentBaseForm.FormEditMode.ADD)
                subForm.loadFromXML(xDoc.DocumentElement);

            return subForm;
        }

        /// <summary>
        /// Returns null when SubEditForm is empty or the plugin manager finds nothing. A plugin
        /// that is not a GridRowSubForm makes the cast throw. EditMode is set before init is
        /// called.
        /// </summary>
        public GridRowSubForm getSubEditForm(CourierDocumentBaseForm.FormEditMode editMode)
        {
            if (String.IsNullOrEmpty(SubEditForm)) return null;

            GridRowSubForm subForm = (GridRowSubForm)engine.CourierEngine.Instance.PluginsManager.getDocFormPlugin(SubEditForm, null, null);
            if (subForm == null) return null;

            subForm.EditMode = editMode;
            subForm.init(Courier.NET.engine.CourierEngine.Instance);
            return subForm;
        }

        private void DeleteBtn_Click(object sender, EventArgs e)
        {
            if (GridView == null) return;
            if (GridView.SelectedRows.Count == 0)
            {
                CourierGUI.Instance.showWarningMessage(@"Для удаления выделите строку, нажав на область крайней левой клетки.");
                return;
            }
            else if (GridView.SelectedRows[0].IsNewRow)
            {
                CourierGUI.Instance.showWarningMessage(@"Область для ввода новой строки не может быть удалена.");
                return;
            }
            // The confirmation shows the number of selected rows, and nothing is removed if the
            // user declines.
            if (GenericArmGUI.getInstance().showWarningDlg("Удалить выбранные строки (" + GridView.SelectedRows.Count.ToString() + "шт)?"))
            {
                foreach (DataGridViewRow row in GridView.SelectedRows)
                {
                    bool cancel = false;
                    if (BeforeRowDeleted != null)
                    {
                        // row.Index is read at this point, so it reflects any rows already removed
                        // earlier in this loop.
                        BeforeRowDeleted(this, row.Index, out cancel);
                        if (cancel)
                        {
                            continue;
                        }
                    }

                    GridView.Rows.Remove(row);
                }
            }
            if (AfterRowDeleted != null) AfterRowDeleted(this, e);
        }

        /// <summary>
        /// Shared guard for the move and clone buttons. It shows a warning and returns false unless
        /// exactly one real row is selected.
        /// </summary>
        private bool isSingleRowSelected()
        {
            if (GridView == null) return false;

            if (GridView.SelectedRows.Count != 1)
            {
                CourierGUI.Instance.showWarningMessage(@"Для проведения данной операции выделите ровно одну строку, нажав на область крайней левой клетки.");
                return false;
            }
            else if (GridView.SelectedRows[0].IsNewRow)
            {
                CourierGUI.Instance.showWarningMessage(@"Область для ввода новой строки не может использоваться для данной операции.");
                return false;
            }
            return true;
        }

        private void UpBtn_Click(object sender, EventArgs e)
        {
            if (!isSingleRowSelected()) return;
            int index = GridView.SelectedRows[0].Index;
            // The top row cannot move up.
            if (index == 0) return;
            DataGridViewRow row = GridView.Rows[index];
            // Removing shifts the later rows up, so inserting at index - 1 places the row above
            // its old neighbour. For example, row 3 is removed and reinserted at 2.
            GridView.Rows.Remove(row);
            GridView.Rows.Insert(index - 1, row);
            GridView.ClearSelection();
            row.Selected = true;
        }

        private void DownBtn_Click(object sender, EventArgs e)
        {
            if (!isSingleRowSelected()) return;
            int index = GridView.SelectedRows[0].Index;
            // A row already last, or sitting just above the placeholder new-row, stays put, so the
            // placeholder remains at the bottom.
            if (index == GridView.Rows.Count - 1) return;
            if (GridView.Rows[index + 1].IsNewRow) return;
            DataGridViewRow row = GridView.Rows[index];
            GridView.Rows.Remove(row);
            // After removing row 3, the old row 4 becomes 3, so inserting at 4 puts the moved row
            // after it.
            GridView.Rows.Insert(index + 1, row);
            GridView.ClearSelection();
            row.Selected = true;
        }

        public void CopyBtn_Click(object sender, EventArgs e)
        {
            if (!isSingleRowSelected()) return;

            DataGridViewRow fromRow = GridView.SelectedRows[0];
            // The copy is appended at the end of the grid. Cells are copied by position, which
            // matches because both rows belong to the same grid.
            int index = GridView.Rows.Add();
            DataGridViewRow toRow = GridView.Rows[index];
            for (int i = 0; i < fromRow.Cells.Count; i++)
            {
                toRow.Cells[i].Value = fromRow.Cells[i].Value;
            }
            // The clone gets its own new XmlDocument, built by XmlUtil.CopyNode from the source
            // root, instead of sharing the source row's Tag object.
            if (fromRow.Tag != null && fromRow.Tag is XmlDocument)
            {
                XmlDocument xDoc = new XmlDocument();
                XmlUtil.CopyNode(((XmlDocument)fromRow.Tag).DocumentElement, "Документ", xDoc);
                toRow.Tag = xDoc;
            }

            if (!String.IsNullOrEmpty(SubEditForm))
            {
                // CLONE mode loads the form from the XML just copied into toRow.
                using (GridRowSubForm gridForm = loadSubEditForm(CourierDocumentBaseForm.FormEditMode.CLONE, toRow))
                {
                    // A cancelled clone is removed, so the grid returns to its earlier row count.
                    if (!EditSubForm(gridForm, toRow, CourierDocumentBaseForm.FormEditMode.CLONE)) GridView.Rows.RemoveAt(index);
                    else
                    {
                        GridView.ClearSelection();
                        toRow.Selected = true;
                    }
                }
            }
            else
            {
                using (GridEditForm gef = new GridEditForm())
                {
                    gef.Text = "Клонирование записи";
                    if (EditFormExtraHandlers != null) gef.AddExtraHandlers += EditFormExtraHandlers;
                    if (!gef.editRow(GridView, index)) GridView.Rows.RemoveAt(index);
                    else
                    {
                        GridView.ClearSelection();
                        toRow.Selected = true;
                    }
                }
            }
            // Raised whether or not the clone was confirmed. After a cancel it receives whichever
            // row is then first in SelectedRows.
            if (AfterRowEdit != null) AfterRowEdit(sender, GridView.SelectedRows[0]);
        }

        /// <summary>
        /// components owns the tooltip, so disposing it releases the tooltip along with the
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The move and copy buttons are anchored top-right and follow the
        /// control's width, while Add, Edit and Delete keep fixed left positions. Every button's
        /// Click handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.CopyBtn = new System.Windows.Forms.Button();
            this.DownBtn = new System.Windows.Forms.Button();
            this.UpBtn = new System.Windows.Forms.Button();
            this.DeleteBtn = new System.Windows.Forms.Button();
            this.EditBtn = new System.Windows.Forms.Button();
            this.AddBtn = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.CopyBtn);
            this.panel1.Controls.Add(this.DownBtn);
            this.panel1.Controls.Add(this.UpBtn);
            this.panel1.Controls.Add(this.DeleteBtn);
            this.panel1.Controls.Add(this.EditBtn);
            this.panel1.Controls.Add(this.AddBtn);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(484, 37);
            this.panel1.TabIndex = 1;
            // 
            // CopyBtn
            // 
            this.CopyBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CopyBtn.Location = new System.Drawing.Point(458, 9);
            this.CopyBtn.Name = "CopyBtn";
            this.CopyBtn.Size = new System.Drawing.Size(23, 23);
            this.CopyBtn.TabIndex = 5;
            this.toolTip1.SetToolTip(this.CopyBtn, "Клонировать текущую строку (создать копию текущей)");
            this.CopyBtn.UseVisualStyleBackColor = true;
            this.CopyBtn.Click += new System.EventHandler(this.CopyBtn_Click);
            // 
            // DownBtn
            // 
            this.DownBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DownBtn.Location = new System.Drawing.Point(429, 9);
            this.DownBtn.Name = "DownBtn";
            this.DownBtn.Size = new System.Drawing.Size(23, 23);
            this.DownBtn.TabIndex = 4;
            this.toolTip1.SetToolTip(this.DownBtn, "Переместить текущую строчку ниже");
            this.DownBtn.UseVisualStyleBackColor = true;
            this.DownBtn.Click += new System.EventHandler(this.DownBtn_Click);
            // 
            // UpBtn
            // 
            this.UpBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.UpBtn.Location = new System.Drawing.Point(400, 9);
            this.UpBtn.Name = "UpBtn";
            this.UpBtn.Size = new System.Drawing.Size(23, 23);
            this.UpBtn.TabIndex = 3;
            this.toolTip1.SetToolTip(this.UpBtn, "Переместить текущую строчку выше");
            this.UpBtn.UseVisualStyleBackColor = true;
            this.UpBtn.Click += new System.EventHandler(this.UpBtn_Click);
            // 
            // DeleteBtn
            // 
            this.DeleteBtn.Location = new System.Drawing.Point(225, 9);
            this.DeleteBtn.Name = "DeleteBtn";
            this.DeleteBtn.Size = new System.Drawing.Size(87, 23);
            this.DeleteBtn.TabIndex = 2;
            this.DeleteBtn.Text = "Удалить";
            this.DeleteBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.DeleteBtn, "Удалить текущую строчку");
            this.DeleteBtn.UseVisualStyleBackColor = true;
            this.DeleteBtn.Click += new System.EventHandler(this.DeleteBtn_Click);
            // 
            // EditBtn
            // 
            this.EditBtn.Location = new System.Drawing.Point(103, 9);
            this.EditBtn.Name = "EditBtn";
            this.EditBtn.Size = new System.Drawing.Size(116, 23);
            this.EditBtn.TabIndex = 1;
            this.EditBtn.Text = "Редактировать";
            this.EditBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.EditBtn, "Редактировать текущую строчку");
            this.EditBtn.UseVisualStyleBackColor = true;
            this.EditBtn.Click += new System.EventHandler(this.EditBtn_Click);
            // 
            // AddBtn
            // 
            this.AddBtn.Location = new System.Drawing.Point(10, 9);
            this.AddBtn.Name = "AddBtn";
            this.AddBtn.Size = new System.Drawing.Size(87, 23);
            this.AddBtn.TabIndex = 0;
            this.AddBtn.Text = "Добавить";
            this.AddBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.AddBtn, "Добавить строчку в таблицу");
            this.AddBtn.UseVisualStyleBackColor = true;
            this.AddBtn.Click += new System.EventHandler(this.AddBtn_Click);
            // 
            // CourierGridControls
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.panel1);
            this.Name = "CourierGridControls";
            this.Size = new System.Drawing.Size(484, 37);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
