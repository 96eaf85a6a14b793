/*
 * Parses a form definition and holds the state every controller shares: the answers object taken
 * from its "context" key, the pages, workflow, groups and modals sections, extra string data and
 * registered trigger handlers. Page controllers read and write their page objects through
 * GetPageData and UpdatePageData. Media strings live under "media" and temporary values under
 * "temporary". Trigger handlers are kept only when the definition declares their type under
 * "app_triggers".
 */
using CustomForms.Core.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CustomForms.Core
{
    public class Context
    {
        public JObject FormDefinition { get; private set; }
        public JObject Data { get; set; }
        public JToken Pages { get; private set; }
        public JToken Workflow { get; private set; }
        public JToken Groups { get; private set; }
        public JToken Modals { get; private set; }
        public Dictionary<string, string> ExtraData { get; private set; }
        public Dictionary<string, IMacroCallHandler> Triggers { get; private set; } = new Dictionary<string, IMacroCallHandler>();
        public JObject TempData { get; private set; }

        public Context(string formDefinition)
        {
            FormDefinition = JObject.Parse(formDefinition);
            // Data is the "context" object inside the parsed definition, not a copy, so edits to
            // Data also show in FormDefinition. Without that key, a new detached object is used.
            this.Data = FormDefinition["context"] as JObject ?? new JObject();
            // Temporary data, such as signature strokes, is kept apart from the answers, under
            // "temporary" in Data (the app drops that key when it saves the answers).
            this.TempData = Data["temporary"] as JObject ?? new JObject();
            this.Pages = FormDefinition["pages"];
            this.Workflow = FormDefinition["workflow"];
            // Groups falls back to the "modals" section when the definition has no "groups".
            this.Groups = FormDefinition["groups"] ?? FormDefinition["modals"];
            this.Modals = FormDefinition["modals"];
            // Logs the starting data, with base64 content left out by the OmitBase64Data
            // extension.
            Debug.WriteLine($"Context.Data: {this.Data.ToString(Newtonsoft.Json.Formatting.Indented).OmitBase64Data()}");
            ExtraData = new Dictionary<string, string>();
        }

        public void AddContextData(JObject additionalData)
        {
            // Newtonsoft's default merge combines objects property by property and concatenates
            // arrays instead of replacing them.
            this.Data.Merge(additionalData);
        }
        public JToken GetData(string name)
        {
            // A top-level key wins. Otherwise the name is read as a JSON path, so "p1.name" finds
            // the "name" property of the "p1" object. The result is null when neither matches.
            return Data[name] ?? Data.SelectToken(name);
        }

        public JObject GetPageData(string pageName)
        {
            // A stored page object is returned as is, so edits go straight into Data. A missing or
            // non-object entry yields a new object that joins Data only through UpdatePageData.
            return Data[pageName] as JObject ?? new JObject();
        }

        public void UpdatePageData(string pageName, JObject pageData)
        {
            Data[pageName] = pageData;
        }

        public JToken GetFieldValue(string path)
        {
            return Data.SelectToken(path);
        }

        public string GetMediaData(string pageName, string fieldPath)
        {
            try
            {
                // If any level is missing, the next index runs on null. The exception is logged
                // and an empty string is returned.
                return (string)Data["media"][pageName][fieldPath];
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                return string.Empty;
            }
        }

        public void UpdateMediaData(string pageName, string fieldPath, string mediaData)
        {
            if(!Data.ContainsKey("media"))
            {
                Data["media"] = new JObject();
            }
            
            if(!((JObject)Data["media"]).ContainsKey(pageName))
            {
                JObject pageDefinition = new JObject();
                Data["media"][pageName] = pageDefinition;
            }
            
            // fieldPath is used as one literal key under the page, not as a path.
            Data["media"][pageName][fieldPath] = mediaData;
        }

        /// <summary>
        /// Writes data at a field path such as "p1.items[0].sig" in TempData, creating the objects
        /// and arrays on the way.
        /// </summary>
        public void UpdateTemporary(string path, JToken data)
        {
            JToken node = TempData;
            // Closing brackets are dropped and the path is split on dots and opening brackets, so
            // "p1.items[0].sig" becomes p1, items, 0, sig.
            var parts = path.Replace("]", string.Empty).Split('.', '[');
            for (var i = 0; i < parts.Length; i++)
            {
                var array = node as JArray;
                // Inside an array the part must be an index. It is parsed as an int and the array
                // is padded with nulls until that index exists; for example, index 2 in an empty
                // array adds three nulls.
                object key = array != null ? (object)int.Parse(parts[i]) : parts[i];
                while (array != null && array.Count <= (int)key)
                {
                    array.Add(JValue.CreateNull());
                }

                var last = i == parts.Length - 1;
                // A missing or non-container step is replaced by an array when the next part is a
                // number and by an object otherwise, so "items" becomes an array because "0"
                // follows. The last part always receives the data.
                if (last || !(node[key] is JContainer))
                {
                    node[key] = last ? data : int.TryParse(parts[i + 1], out _) ? (JToken)new JArray() : new JObject();
                }
                node = node[key];
            }
            // Puts TempData back under "temporary", which attaches it when Data had no such object
            // at construction.
            Data["temporary"] = TempData;
        }

        public string GetResultData()
        {
            return this.Data.ToString();
        }

        public JObject GetFormAnswer()
        {
           // A deep copy, so the caller can change the answer without touching the context.
           return (JObject)this.Data.DeepClone();
        }

        public void UpdateExtraData(IDictionary<string, string> extra)
        {
            foreach (var entry in extra)
            {
                // Later entries overwrite earlier ones with the same key.
                ExtraData[entry.Key] = entry.Value;
            }
        }

        public void AddTriggers(Dictionary<string, IMacroCallHandler> triggers)
        {
            foreach (var entry in triggers)
            {
                // A handler is kept only if its TriggerType is declared under "app_triggers". It
                // is stored under its dictionary key, which is the name MacroCallMessage looks up,
                // and its Arguments are merged into ExtraData.
                if (TriggerDefinitionExists(entry.Value.TriggerType))
                {
                    Triggers[entry.Key] = entry.Value;
                    UpdateExtraData(entry.Value.Arguments);
                }
            }
        }

        private bool TriggerDefinitionExists(string triggerType)
        {
            return this.FormDefinition["app_triggers"] != null && this.FormDefinition["app_triggers"][triggerType] != null;
        }
    }
}
