/*
 * Builds a document form with a text box, a check box and a cloning tab control, then saves the
 * fields to an XML node and exports them as transport XML. It then changes every field, reloads
 * the form from the saved node and asserts that the original values come back. The order matters:
 * init runs before any field is edited, saveToXML runs before the fields are changed, and
 * loadFromXML must rebuild the cloned tab page as well as the plain values.
 */
using System.Xml;
using Courier.NET.VisualComponents;
using Xunit;

namespace Courier.NET.Tests
{
    [Collection("Program")]
    public class DocFormsTests
    {
        /// <summary>
        /// Content of each tab page; the test reaches a cloned page's Num field as Controls[0] of
        /// that page.
        /// </summary>
        class MarkPage : CourierUserControl
        {
            public CourierTextBox Num = new CourierTextBox { XmlTagName = "Номер", ExternalXMLField = "Номер" };
            public MarkPage() { Controls.Add(Num); }
        }

        // Поля документа (CourierTextBox, флажок, вкладки-копии) записываются формой в узел документа, читаются обратно и проверяются
        [Fact]
        public void DocumentFormWritesReadsAndChecksItsFields()
        {
            using (var form = new CourierDocumentBaseForm())
            {
                var inn = new CourierTextBox { XmlTagName = "ИНН", CheckPattern = "{$innul}", Required = true, ExternalXMLField = "ИННЮЛ", IsExternalXMLAttr = true };
                var rez = new CourierCheckBox { XmlTagName = "Рез", ExternalXMLField = "ПризнакРез", IsExternalXMLAttr = true };
                var tabs = new CourierCloneTabControl { XmlTagName = "Марки", ExternalXMLField = "Марка" };
                var page = new System.Windows.Forms.TabPage();
                page.Controls.Add(new MarkPage());
                tabs.TabPages.Add(page);
                form.Controls.AddRange(new System.Windows.Forms.Control[] { inn, rez, tabs });
                form.init(null);
                inn.Text = "7707083893"; rez.Checked = true;
                // After this the control has two pages, and index 1 is the clone whose Num is
                // filled below.
                tabs.addClonedPage();
                ((MarkPage)tabs.TabPages[1].Controls[0]).Num.Text = "N2";
                var xml = new XmlDocument(); xml.LoadXml("<Документ/>");
                form.saveToXML(xml.DocumentElement);
                var ext = new XmlDocument(); ext.LoadXml("<Файл/>");
                VisualComponentUtils.writeXMLForTransport(form, ext.DocumentElement);
                // The INN and check box carry IsExternalXMLAttr, so they become attributes named
                // by ExternalXMLField, and a checked box is written as "1". Each tab page becomes
                // one Марка element: the first page's empty Num gives an empty element, the clone
                // gives Номер N2.
                Assert.Equal("<Файл ИННЮЛ=\"7707083893\" ПризнакРез=\"1\"><Марка /><Марка><Номер>N2</Номер></Марка></Файл>", ext.OuterXml);
                Assert.Empty(form.check());

                // All three fields are changed after saving, and deleting page 0 leaves a single
                // page.
                inn.Text = "7707083890"; rez.Checked = false; tabs.deleteClonedPage(0);
                // Of these changes, only the altered INN produces a check error.
                Assert.Single(form.check());
                form.loadFromXML(xml.DocumentElement);
                Assert.Equal("7707083893", inn.Text);
                Assert.True(rez.Checked);
                // TabCount returns to 2, so loading recreates the deleted cloned page.
                Assert.Equal(2, tabs.TabCount);
                Assert.Equal("N2", ((MarkPage)tabs.TabPages[1].Controls[0]).Num.Text);
            }
        }
    }
}
