/*
 * Acts as the check plugin used when none is registered for a document type. Both check overloads
 * show a message that no check is provided and report success, and checkRoute also passes.
 */
using System.Collections.Generic;
using com.rennefen.mns.formatchecker.intf;
using System.Windows.Forms;
using Courier.NET.DB;

namespace Courier.NET.engine
{
    public class DefaultCheckDocPlugin : GenericDocPlugin, ICheckDocPlugin
    {
        /// <summary>
        /// Свойство для привязки проблемного вложения
        /// </summary>
        public CourierAttachment incorrectAttachment { get; set; }

        public virtual bool check()
        {
            MessageBox.Show("Для данного документа проверка не предусмотрена!");
            return true;
        }

        public virtual bool check(byte[] content) {
            MessageBox.Show("Для данного документа проверка не предусмотрена!");
            return true;
        }

        /// <summary>
        /// Stays null in this class, so getErrorList returns null unless a derived class fills the
        /// list.
        /// </summary>
        protected List<IMNSFormatError> errors = null;

        public virtual List<IMNSFormatError> getErrorList()
        {
            return this.errors;
        }

        public virtual bool checkRoute()
        {
            return true;
        }
    }
}
