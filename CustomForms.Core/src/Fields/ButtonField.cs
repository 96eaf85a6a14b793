/*
 * A field that only reports clicks: handlers subscribed through Clicked are kept in ClickedEvent,
 * and RaiseClicked calls them with this field as sender.
 */
namespace CustomForms.Core.Fields
{
using System;
using Newtonsoft.Json.Linq;

    public class ButtonField : CustomField
    {
        public event EventHandler Clicked
        {
            add
            {
                lock (ClickedEvent)
                {
                    ClickedEvent += value;
                }
            }

            remove
            {
                lock (ClickedEvent)
                {
                    ClickedEvent -= value;
                }
            }
        }

        /// <summary>
        /// Starts with an empty handler so RaiseClicked can invoke it without a null check even
        /// when nobody has subscribed.
        /// </summary>
        protected event EventHandler ClickedEvent = (sender, e) => { };

        public ButtonField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
           : base(context, pageName, fieldDefinition, parent, index)
        {

        }

        public void RaiseClicked()
        {
            ClickedEvent.Invoke(this, new EventArgs());
        }

    }
}
