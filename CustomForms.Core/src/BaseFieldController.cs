/*
 * Base for page and modal controllers. It holds the fields created for one page name, their
 * definitions and a PageData object, writes that object back into the shared Context, and asks
 * each field to refresh its state. Subclasses fill Fields and PageData.
 */
using System;
using System.Collections.Generic;
using CustomForms.Core.Events;
using CustomForms.Core.Extensions;
using CustomForms.Core.Fields;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core
{
    public abstract class BaseFieldController
    {
        public Context Context { get; set; }
        public List<CustomField> Fields { get; set; }
        public JObject PageData { get; set; }
        public JToken FieldsJson { get; set; }
        public string PageName { get; set; }

        /// <summary>
        /// Makes a call to UpdateAllFieldsState that arrives while a pass is running, whether from
        /// a field update or another thread, return at once instead of starting a second pass.
        /// </summary>
        private object updateAllLock = new Object();
        private bool isUpdatingAll = false;

        public BaseFieldController(Context context, string pageName)
        {
            PageName = pageName;
            this.Context = context;
            this.Fields = new List<CustomField>();
        }

        public void UpdatePageData()
        {
            // Stores the PageData object itself in Context.Data under the page name, replacing
            // whatever entry was there.
            this.Context.UpdatePageData(PageName, PageData);
        }

        public void UpdateAllFieldsState()
        {
            lock(updateAllLock)
            {
                if (isUpdatingAll)
                {
                    return;
                }
                isUpdatingAll = true;
            }
            
            // Fields are updated outside the lock, so other threads are not blocked. The flag
            // alone keeps a second pass out.
            foreach (var field in Fields)
            {
                field.UpdateState(false);
            }

            lock(updateAllLock)
            {
                isUpdatingAll = false;
            }
        }
    }
}
