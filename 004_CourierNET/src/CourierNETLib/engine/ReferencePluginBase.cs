/*
 * Provides do-nothing defaults for IReferencePlugin. Every entry passes the check with an empty
 * message, every list item is kept and none is highlighted, and no custom entry form is offered.
 * Subclasses override only the hooks they need.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Courier.NET.DB;

using MelveLin.GUI;
using CourierNETLib.engine;
using System;

namespace Courier.NET.engine
{
    public class ReferencePluginBase : IReferencePlugin
    {
        protected ReferenceForm form;

        public System.Action SelectionChanged { get; set; }

        public List<ReferenceToolbarButton> CustomButtons { get; set; } = new List<ReferenceToolbarButton>();

        public virtual bool customCheckEntry(CourierRefEntry entry, out string errorMessage)
        {
            errorMessage = "";

            return true;
        }

        public virtual void highlightItem(System.Windows.Forms.ListViewItem item, CourierRefEntry entry)
        {
        }

        /// <summary>
        /// Keeps the form so overrides can use it later. An override that skips base.init leaves
        /// form null.
        /// </summary>
        public virtual void init(ReferenceForm form)
        {
            this.form = form;
        }

        public virtual bool isItemNeeded(ListViewItem item, CourierRefEntry entry)
        {
            return true;
        }

        public virtual ReferenceEntryForm createReferenceEntryForm()
        {
            return null;
        }
    }
}
