/*
 * Gives a document form a list of file attachments and toolbar buttons to attach, delete and view
 * them. The constructor adds the buttons, and list selection turns the delete and view buttons on
 * or off. Files picked in a dialog become list items whose Tag holds the full path, while items
 * with an integer Tag are read from the database by id. Subclasses can change which files are
 * accepted and how an item is shown, and outside code can hook the attach and delete clicks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelveLin.GUI;
using System.Linq;
using System.IO;
using MelveLin.util;
using MelveLin.engine;

namespace Courier.NET.VisualComponents
{
   /// <summary>
   /// Column texts are Russian: "Имя файла" is the file name, "Исх. путь" the source path and "Тип"
   /// the type.
   /// </summary>
   public class CourierDocFormWithAttaches : CourierExtDocForm
   {
      /// <summary>
      /// Created in the constructor, so they stay null if it returns early or if toolbar setup
      /// throws.
      /// </summary>
      protected ToolStripItem attBtn;
      protected ToolStripItem deleteAttBtn;
      protected ToolStripItem viewAttBtn;
      /// <summary>
      /// Текст в столбце Тип у файла, прикрепленного в качестве вложения
      /// </summary>
      public const string ATT_TYPE = "приложение";

      /// <summary>
      /// Делегат события на нажатие кнопки "Удалить"
      /// </summary>
      public EventHandler AttDeleteBtnClick { get; set; }
      /// <summary>
      /// Делегат события на нажатие кнопки "Прикрепить"
      /// </summary>
      public EventHandler AttBtnClick { get; set; }
      /// <summary>
      /// Фильтр диалогового окна при выборе вложений
      /// </summary>
      [System.ComponentModel.Category("Курьер"),
         System.ComponentModel.Description("Фильтр диалогового окна при выборе вложений") ]
      public string OpenAttFileDialogFilter { get; set; }
      /// <summary>
      /// Добавленные вложения
      /// </summary>
      protected List<ListViewItem> addedAttachments = new List<ListViewItem>();

      public System.Windows.Forms.ListView AttListView;
      private System.Windows.Forms.ColumnHeader columnHeader1;
      private System.Windows.Forms.ColumnHeader columnHeader3;
      private System.Windows.Forms.ColumnHeader columnHeader2;
      protected System.Windows.Forms.GroupBox AttListGroupBox;
      private System.ComponentModel.IContainer components = null;

      public CourierDocFormWithAttaches()
      {
         // Returns before InitializeComponent, so while plugins are loading no controls or buttons
         // exist at all.
         if ( GenericPluginsManager.pluginsLoadingInProgress ) return;

         InitializeComponent();

         if( DesignMode )
            return;

         // Any failure in toolbar or image list setup is swallowed, which can leave some buttons
         // null.
         try
         {
            toolBar.Items.Add( new ToolStripSeparator() );

            attBtn = addBtnToToolbar( "Прикрепить", "attach.png", onAttBtnClick );
            deleteAttBtn = addBtnToToolbar( "Удалить", "editdelete.png", onAttDeleteBtnClick );
            // Delete and view start disabled until AttListView_SelectedIndexChanged sees a
            // selection.
            deleteAttBtn.Enabled = false;
            viewAttBtn = addBtnToToolbar( "Просмотр", "viewmag1.png", onAttViewBtnClick );
            viewAttBtn.Enabled = false;

            toolBar.Items.Add( new ToolStripSeparator() );

            AttListView.SmallImageList = GenericArmGUI.getInstance().getSmallIconImageList();
         }
         catch { }
      }

      /// <summary>
      /// Фильтрует файлы, добавляемые в качестве вложений
      /// </summary>
      /// <param name="filenames"></param>
      /// <returns></returns>
      protected virtual List<string> filterAddedAttachments( List<string> filenames )
      {
         return filenames;
      }

      protected void onAttBtnClick( object sender, EventArgs e )
      {
         IEnumerable<string> list = GenericArmGUI.showMultiselectOpenFileDlg( "Выберите файлы вложений", OpenAttFileDialogFilter );
         // A null result means the dialog was cancelled.
         if ( list == null )
            return;
         list = filterAddedAttachments( list.ToList() );
         if ( list.Count() == 0 )
            return;
         
         // addedAttachments holds only the latest batch, while AttListView keeps items added in
         // earlier clicks.
         addedAttachments.Clear();

         foreach ( string filename in list )
         {
            ListViewItem listItem = new ListViewItem( Path.GetFileName( filename ) );
            // A string Tag marks a file still on disk, and getAttContent reads it from this path.
            listItem.Tag = filename;
            listItem.SubItems.Add( filename );
            listItem.SubItems.Add( ATT_TYPE );
            AttListView.Items.Add( listItem );

            listItem.Tag = filename;

            addedAttachments.Add( listItem );
         }

         // Raised after the items are in the list, so handlers can see them in AttListView and
         // addedAttachments.
         if ( AttBtnClick != null )
            AttBtnClick( sender, e );
      }
      protected void onAttDeleteBtnClick( object sender, EventArgs e )
      {
         if ( AttListView.SelectedItems.Count == 0 ) return;

         if ( !GenericArmGUI.getInstance().showWarningDlg( "Удалить выбранные вложения из списка?" ) )
            return;

         // Raised before removal, so a handler still sees the items that are about to go.
         if ( AttDeleteBtnClick != null )
            AttDeleteBtnClick( sender, e );

         // Each removal shrinks SelectedItems, so index 0 is taken until it is empty; with 3
         // selected, this runs 3 times.
         while ( AttListView.SelectedItems.Count > 0 )
         {
            AttListView.Items.Remove( AttListView.SelectedItems[ 0 ] );
         }
      }

      protected virtual void onAttViewBtnClick( object sender, EventArgs e )
      {
         viewAttachments();
      }

      private void AttListView_SelectedIndexChanged( object sender, EventArgs e )
      {
         // With 0 selected both buttons are off, and with 1 or more both are on.
         deleteAttBtn.Enabled = viewAttBtn.Enabled = AttListView.SelectedItems.Count > 0;
      }

      private void AttListView_DoubleClick( object sender, EventArgs e )
      {
         viewAttachments();
      }

      /// <summary>
      /// Выводит одно выбранное вложение, а при выборе нескольких - все графические вложения единой лентой
      /// </summary>
      private void viewAttachments()
      {
         // One item opens alone through the overridable showAttItem, and several open only after
         // the user confirms.
         if ( AttListView.SelectedItems.Count == 1 )
         {
            showAttItem( AttListView.SelectedItems[ 0 ] );
         }
         else if ( AttListView.SelectedItems.Count > 1 )
         {
            // Теперь выводим вместе
            if ( Courier.NET.GUI.CourierGUI.Instance.showConfirmDlg(
               "Выбрано более одного вложения для просмотра. Вывести все выбранные файлы графических форматов единой лентой?" ) )
            {
               List<MemoryFile> list = new List<MemoryFile>();
               // Every selected item is read, so 3 selected give a list of 3 MemoryFile objects
               // named by item text.
               foreach ( ListViewItem item in AttListView.SelectedItems )
               {
                  list.Add( new MemoryFile( item.Text, getAttContent( item ) ) );
               }
               if ( list.Count > 0 )
                  Courier.NET.GUI.CourierGUI.Instance.showImagesAsBand( list );
            }
         }
      }

      protected virtual void showAttItem( ListViewItem item )
      {
         byte[] content = getAttContent( item );
         // A null result means the item could not be read and is skipped.
         if ( content == null )
            // ошибка обработки уже произведена
            return;

         showFile( item.Text, content );
      }

      protected virtual byte[] getAttContent( ListViewItem item )
      {
         // A string Tag is a local path read from disk, an int Tag is a stored attachment id, and
         // any other Tag gives null.
         if ( item.Tag is string )
            return System.IO.File.ReadAllBytes( item.Tag as string );
         else if ( item.Tag is int )
            return Courier.NET.DB.AGenericDBRecord.getById<Courier.NET.DB.CourierAttachment>( (int) item.Tag ).getFile();
         else
            return null;
      }

      protected override void Dispose( bool disposing )
      {
         if ( disposing && ( components != null ) )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }
      /// <summary>
      /// AttListGroupBox is set to index 0 last, so it is docked last and fills the space left
      /// below documentPanel.
      /// </summary>
      private void InitializeComponent()
      {
         this.AttListGroupBox = new System.Windows.Forms.GroupBox();
         this.AttListView = new System.Windows.Forms.ListView();
         this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
         this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
         this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
         this.groupBox1.SuspendLayout();
         this.panel1.SuspendLayout();
         this.AttListGroupBox.SuspendLayout();
         this.SuspendLayout();
         // 
         // groupBox1
         // 
         this.groupBox1.Location = new System.Drawing.Point(0, 62);
         this.groupBox1.Size = new System.Drawing.Size(773, 76);
         // 
         // documentPanel
         // 
         this.documentPanel.Dock = System.Windows.Forms.DockStyle.Top;
         this.documentPanel.Location = new System.Drawing.Point(0, 138);
         this.documentPanel.Size = new System.Drawing.Size(773, 223);
         // 
         // panel1
         // 
         this.panel1.Location = new System.Drawing.Point(0, 469);
         this.panel1.Size = new System.Drawing.Size(773, 47);
         // 
         // F12HintLabel
         // 
         this.F12HintLabel.ForeColor = System.Drawing.Color.FloralWhite;
         // 
         // AttListGroupBox
         // 
         this.AttListGroupBox.Controls.Add(this.AttListView);
         this.AttListGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
         this.AttListGroupBox.Location = new System.Drawing.Point(0, 361);
         this.AttListGroupBox.Name = "AttListGroupBox";
         this.AttListGroupBox.Size = new System.Drawing.Size(773, 108);
         this.AttListGroupBox.TabIndex = 10;
         this.AttListGroupBox.TabStop = false;
         this.AttListGroupBox.Text = "Вложения";
         // 
         // AttListView
         // 
         this.AttListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader3,
            this.columnHeader2});
         this.AttListView.Dock = System.Windows.Forms.DockStyle.Fill;
         this.AttListView.FullRowSelect = true;
         this.AttListView.LabelWrap = false;
         this.AttListView.Location = new System.Drawing.Point(3, 16);
         this.AttListView.Name = "AttListView";
         this.AttListView.ShowItemToolTips = true;
         this.AttListView.Size = new System.Drawing.Size(767, 89);
         this.AttListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
         this.AttListView.TabIndex = 0;
         this.AttListView.UseCompatibleStateImageBehavior = false;
         this.AttListView.View = System.Windows.Forms.View.Details;
         this.AttListView.SelectedIndexChanged += AttListView_SelectedIndexChanged;
         this.AttListView.DoubleClick += AttListView_DoubleClick;
         // 
         // columnHeader1
         // 
         this.columnHeader1.Text = "Имя файла";
         this.columnHeader1.Width = 332;
         // 
         // columnHeader3
         // 
         this.columnHeader3.Text = "Исх. путь";
         this.columnHeader3.Width = 224;
         // 
         // columnHeader2
         // 
         this.columnHeader2.Text = "Тип";
         // 
         // CourierDocFormWithAttaches
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(773, 516);
         this.Controls.Add(this.AttListGroupBox);
         this.Name = "CourierDocFormWithAttaches";
         this.Text = "CourierDocFormWithAttaches";
         this.Controls.SetChildIndex(this.panel1, 0);
         this.Controls.SetChildIndex(this.groupBox1, 0);
         this.Controls.SetChildIndex(this.documentPanel, 0);
         this.Controls.SetChildIndex(this.AttListGroupBox, 0);
         this.groupBox1.ResumeLayout(false);
         this.groupBox1.PerformLayout();
         this.panel1.ResumeLayout(false);
         this.panel1.PerformLayout();
         this.AttListGroupBox.ResumeLayout(false);
         this.ResumeLayout(false);
         this.PerformLayout();

      }
   }
}
