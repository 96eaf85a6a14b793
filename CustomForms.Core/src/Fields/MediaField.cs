/*
 * Base for fields whose content is a large string kept apart from the form value. The string is
 * passed to Context.UpdateMediaData under the page and field path, while the value itself holds
 * only the marker "image/jpeg". When a load finds that marker in the stored value, it fetches the
 * data back from the context through UpdateValue.
 */
using System;
using CustomForms.Core.Events;
using CustomForms.Core.Helpers;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public abstract class MediaField : CustomField
    {
        private const string MimeType = "image/jpeg";
        
        public string MediaData { get; set; }

        public MediaField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null) 
            : base(context, pageName, fieldDefinition, parent, index)
        {
        }

        public override void UpdateValue(object value, Actor actor)
        {
            // Null clears both the data and the value, tells the context, and still raises
            // ValueChanged.
            if (value == null)
            {
                MediaData = null;
                Value = null;
                Context.UpdateMediaData(PageName, FieldPath, MediaData);
                OnValueChanged(new ValueChangedArgs(actor));
                return;
            }

            // An empty string leaves the previous MediaData in place, so the steps below then act
            // on the old data.
            if (!string.IsNullOrEmpty(Convert.ToString(value)))
                MediaData = Convert.ToString(value);

            // Passing the marker itself is a no-op, so the marker is never saved as media data and
            // no change is raised.
            if (string.IsNullOrEmpty(MediaData) || MediaData.Equals(MimeType))
                return;

            Context.UpdateMediaData(PageName, FieldPath, MediaData);

            Value = MimeType;
            OnValueChanged(new ValueChangedArgs(actor));
        }

        protected override void LoadData(string pageName)
        {
            try
            {
                Value = Context.GetFieldValue(Path)?.ToObject<object>();
                if (Value != null && Value.Equals(MimeType))
                {
                    UpdateValue(Context.GetMediaData(pageName, FieldPath), Actor.Automatic);
                }
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(ex);
            }
        }

        /// <summary>
        /// Counts as set only with a non-null value plus either data held in memory or the marker.
        /// </summary>
        internal override bool IsValueSet()
        {
            var result = Value != null;
            if (result)
                result = !string.IsNullOrEmpty(MediaData) || Value.Equals(MimeType);

            return result;
        }
    }
}
