/*
 * Controls one page of the form: parses its definition, builds its fields, stores each field
 * change in the page's data object in the Context, then refreshes every field's state.
 * Required-field expressions from the definition are handed to the matching fields. Validate
 * gathers the errors the fields report and raises ValidationFailed when any remain. Fields are
 * built by a separate CreateFields call after construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CustomForms.Core.Events;
using CustomForms.Core.Expressions;
using CustomForms.Core.Fields;
using CustomForms.Core.Validations.Messages;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core
{
    public partial class PageController : BaseFieldController
    {
        public event EventHandler ValidationFailed;
        public event EventHandler FieldCreated;

        /// <summary>
        /// Parsed expressions keyed by field name, from the "validations" and "required_fields"
        /// sections.
        /// </summary>
        protected List<KeyValuePair<string, Node>> Validations { get; set; }
        protected List<KeyValuePair<string, Node>> RequiredFields { get; set; }
        protected JToken PageDefinition { get; set; }

        public List<BaseMessage> Errors { get; private set; }
        public string Title { get; private set; }

        public bool IsValid { get; private set; }

        public PageController(Context context, string pageName, string pageDefinition) : base(context, pageName)
        {
            this.PageDefinition = JObject.Parse(pageDefinition);
            this.FieldsJson = this.PageDefinition["fields"];
            this.Title = PageDefinition.Value<string>("title");
            SetupData();
            this.RequiredFields = Expression.ParseExpressions(context, this.PageDefinition["required_fields"]);
            this.Validations = Expression.ParseExpressions(context, this.PageDefinition["validations"]);

            Errors = new List<BaseMessage>();
            // Runs before any fields exist, so it finds no errors and IsValid starts true.
            Validate();
        }

        public void CreateFields()
        {
            foreach (var fieldDefinition in FieldsJson)
            {
                var field = CustomField.CreateField(Context, PageName, fieldDefinition);

                if(field != null)
                {
                    // FirstOrDefault over key-value pairs yields a default pair with a null Value
                    // when nothing matches. Such fields, and every field when RequiredFields is
                    // null, get no page-level expression.
                    field.PageLevelIsRequiredExpression = this.RequiredFields?.FirstOrDefault(x => x.Key == field.Name).Value;
                    // Handlers are attached before Initialize, so any change event raised during
                    // initialization already updates the page data.
                    field.ValueChanged += OnFieldChanged;
                    field.EnabledChanged += OnFieldEnabledChanged;
                    field.Initialize();
                    this.Fields.Add(field);
                    // The sender is the field itself.
                    FieldCreated?.Invoke(field, EventArgs.Empty);
                }
            }
        }

        public bool Validate()
        {
            // Errors are rebuilt each time, so fields that now pass drop out.
            Errors.Clear();
            ValidateRequired();
            var valid = Errors.Count == 0;
            if (!valid) ValidationFailed?.Invoke(this, new EventArgs());
            IsValid = valid;
            return IsValid;
        }
        
        private IEnumerable<KeyValuePair<string, string>> ValidateField(string fieldName)
        {
            try
            {
                // First throws InvalidOperationException when no validation targets the field;
                // that case returns null rather than an empty list.
                KeyValuePair<string, Node> validationItem = this.Validations.First(item => item.Key.Equals(fieldName));
                return ValidateField(validationItem);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private IEnumerable<KeyValuePair<string, string>> ValidateField(KeyValuePair<string, Node> item)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            Node node = item.Value;
            // The expression is evaluated with the field name. Each item of an enumerable result
            // becomes one message paired with that name, and any other result gives an empty list.
            IEnumerable resultConverted = node.Evaluate(item.Key) as IEnumerable;
            if (resultConverted != null)
            {
                foreach (var validation in resultConverted)
                {
                    list.Add(new KeyValuePair<string, string>(item.Key, validation.ToString()));
                }
            }
            return list;
        }

        private void ValidateRequired()
        {
            foreach (var field in Fields)
            {
                // Each field checks itself; the page only collects what the fields report.
                field.Validate();
                if(field.Errors.Count > 0)
                {
                    this.Errors.AddRange(field.Errors);
                }
            }
        }

        private void SetupData()
        {
            // PageData is the stored page object or a new one; UpdatePageData attaches a new one
            // to the Context.
            PageData = Context.GetPageData(PageName);
        }

        /// <summary>
        /// Stores the field's value in the page data, then lets every field of the page follow it.
        /// </summary>
        private void OnFieldChanged(object sender, ValueChangedArgs args)
        {
            var field = (CustomField)sender;
            PageData[field.Name] = field.Value == null ? null : JToken.FromObject(field.Value);
            // Writing back before the state pass lets each field read the new value from the
            // Context.
            UpdatePageData();
            // Change events raised during this pass do not start another one, because of the guard
            // in BaseFieldController.
            UpdateAllFieldsState();
        }

        /// <summary>
        /// The enabled state is not part of the page data; the front end listens to the field itself.
        /// </summary>
        private void OnFieldEnabledChanged(object sender, ValueChangedArgs args)
        {
        }
    }
}
