/*
 * A label that, when its handle is created at run time, replaces its text with the engine property
 * named by PropertyName. Nothing is loaded in the designer or when PropertyName is empty.
 */
using System.Windows.Forms;
using System.ComponentModel;
using Courier.NET.engine;

namespace Courier.NET.VisualComponents
{
    public class PropertyLabel:Label
    {
        /// <summary>
        /// Имя настойки, в которой сохраняется наш текст (свойство Text)
        /// </summary>
        [Category("Курьер"), Description("Имя настройки, в которой сохраняется значение")]
        public string PropertyName { get; set; }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (this.DesignMode)
                return;

            if( !string.IsNullOrEmpty(PropertyName) )
            {
                // Runs once per control creation, so a later change to the property is not
                // reflected until the control is created again.
                Text = CourierEngine.Instance.Properties[PropertyName];
            }
        }
    }
}
