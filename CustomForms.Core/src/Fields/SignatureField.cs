/*
 * Signature media field that also keeps the drawn strokes. Setting Strokes writes them as JSON
 * through UpdateTemporary. Loading first runs the base load for the image data, then restores the
 * strokes from temporary data at the field's Path.
 */
using CustomForms.Core.Abstractions;
using CustomForms.Core.Extensions;
using CustomForms.Core.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CustomForms.Core.Fields
{
    public class SignatureField : MediaField
    {
        public string ClearLabel { get; set; }

        private IEnumerable<Point[]> strokes;

        public IEnumerable<Point[]> Strokes
        {
            get => strokes;
              
            set
            {
                strokes = value;
                // Every assignment writes back to temporary storage, including the one made while
                // loading.
                UpdateTemporary(JToken.FromObject(value));
            }
        }

        public string SignLabel { get; set; }

        public float Height { get; set; } = 100f;

        public SignatureField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null) 
            : base(context, pageName, fieldDefinition, parent, index)
        {
            ClearLabel = (string) fieldDefinition["clear_label"];
            SignLabel = (string) fieldDefinition["sign_label"];
            // A numeric "height" in the definition replaces the 100 default.
            Height = (float?) fieldDefinition["height"] ?? Height;
        }

        protected override void LoadData(string pageName)
        {
            base.LoadData(pageName);
            LoadStrokes();
        }

        private void LoadStrokes()
        {
            try
            {
                GetPath();
                var jToken = GetTemporaryData(Path);
                if (jToken == null)
                    return;

                // Assigning through the property rather than the backing field writes the loaded
                // strokes straight back to temporary storage.
                Strokes = jToken.ToObject<Point[][]>();

            }
            catch (Exception ex)
            {
                // A token that does not deserialise into stroke arrays is tracked, and Strokes
                // keeps its previous value.
                ExceptionTracker.Track(ex);
            }
        }

    }
}
