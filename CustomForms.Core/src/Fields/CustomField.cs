using CustomForms.Core.Events;
using CustomForms.Core.Expressions;
using CustomForms.Core.Extensions;
using CustomForms.Core.Helpers;
using CustomForms.Core.Validations.Messages;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json.Linq;

using Sentry;

using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CustomForms.Core.Fields
{
    /// <summary>
    /// Base class for all custom fields.
    /// </summary>
    public abstract class CustomField
    {
        #region Fields

        /// <summary>
        /// Expression for the ReadOnly property.
        /// </summary>
        private Node isReadOnlyExpression;

        /// <summary>
        /// Whether or not the field is read only.
        /// </summary>
        private bool isReadOnly;

        /// <summary>
        /// The expression for the is_enabled path.
        /// </summary>
        private Node isEnabledExpression;

        /// <summary>
        /// The expression for the is_visible path.
        /// </summary>
        private Node isVisibleExpression;

        /// <summary>
        /// The expression for the is_required path.
        /// </summary>
        private Node isRequiredExpression;

        /// <summary>
        /// Whether or not the field is required.
        /// </summary>
        private bool isRequired;

        #endregion Fields

        #region Events

        /// <summary>
        /// Bubbles up the Validated event from its FieldValidator.
        /// </summary>
        public event ValidatedHandler Validated;

        /// <summary>
        /// Invoked when the Value has changed.
        /// </summary>
        public event ValueChangedHandler ValueChanged;

        /// <summary>
        /// Invoked when the IsReadOnly value changes.
        /// </summary>
        public event ReadOnlyChangedHandler ReadOnlyChanged;

        /// <summary>
        /// Invoked when the IsEnabled value changes.
        /// </summary>
        public event EnabledChangedHandler EnabledChanged;

        /// <summary>
        /// Invoked when the IsVisible value changes.
        /// </summary>
        public event VisibleChangedHandler VisibleChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// The definition of the field within the form definition.
        /// </summary>
        public JToken FieldDefinition { get; set; }

        /// <summary>
        /// Who triggered the current value change.
        /// Set this to Actor.User when handling user input.
        /// </summary>
        protected Actor Source { get; set; }

        /// <summary>
        /// The context the form is part of.
        /// </summary>
        public Context Context { get; private set; }

        /// <summary>
        /// The parent field which contains this field.
        /// </summary>
        public CustomField Parent { get; private set; }

        /// <summary>
        /// Generated string path which based on the form name, page name and field name and unique index if field in a group.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Path to the item within its parent if it has one.
        /// </summary>
        public string FieldPath { get; private set; }

        /// <summary>
        /// The name of the page the field is a part of.
        /// </summary>
        public string PageName { get; private set; }

        /// <summary>
        /// The raw name as defined within the form definition.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The label for the field.
        /// </summary>
        public string Label { get; protected set; }

        /// <summary>
        /// Whether or not the field is read only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                isReadOnly = value;
                // Raised on every assignment, even when the value is unchanged, so handlers run
                // each time UpdateState re-evaluates the rule.
                ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether or not the field is enabled.
        /// </summary>
        private bool isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                // Unlike ReadOnlyChanged and VisibleChanged, handlers receive a ValueChangedArgs,
                // always marked as Actor.Automatic.
                EnabledChanged?.Invoke(this, new ValueChangedArgs(Actor.Automatic));
            }
        }

        /// <summary>
        /// Whether or not the field is visible.
        /// </summary>
        private bool isVisible = true;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                // Raised on every assignment, whether or not visibility actually changed.
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The page-level is_required expression.
        /// </summary>
        internal Node PageLevelIsRequiredExpression { get; set; }

        /// <summary>
        /// Whether or not the field is required.
        /// </summary>
        public bool IsRequired
        {
            get
            {
                return isRequired;
            }
            set
            {
                // No event is raised, so listeners learn about required changes only through
                // Validate or by reading the flag.
                isRequired = value;
            }
        }

        /// <summary>
        /// Whether or not the field is valid.
        /// </summary>
        public bool IsValid => Errors?.Count == 0;

        /// <summary>
        /// The current BaseMessages for the object.
        /// </summary>
        public List<BaseMessage> Errors { get; private set; }

        /// <summary>
        /// The expression for the value property.
        /// </summary>
        private Node CalculatedValueExpression { get; set; }

        /// <summary>
        /// The value of the field. Setting this property also sets the form's temporary data.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The index position of the field. Used when a field is created within a Group.
        /// </summary>
        public int? Index { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Create a field from a formDefinition within a Context.
        /// </summary>
        /// <param name="context">The context of the entire form.</param>
        /// <param name="pageName">The page name this field is a part of.</param>
        /// <param name="fieldDefinition">The definition of the field within the form definition.</param>
        /// <param name="parent">Optional parent if this field is part of a repeat group.</param>
        /// <param name="index">Optional index position if this field is part of a repeat group.</param>
        public CustomField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
        {
            Context = context;
            FieldDefinition = fieldDefinition;
            Name = fieldDefinition.Value<string>("name");
            Label = fieldDefinition.Value<string>("label");
            Parent = parent;
            Index = index;
            // Parsed once here; a "value" key makes the field calculated for its whole lifetime.
            CalculatedValueExpression = ParseCalculatedValueExpression();
            PageName = pageName;

            // Runs last because the path is built from Name, Parent, Index and PageName. Rules and
            // data are not touched until Initialize.
            GetPath();
        }

        #region Internal Fields

        /// <summary>
        /// Perform initialization operations.
        /// </summary>
        internal virtual void Initialize()
        {
            // The flags are evaluated before data is loaded. If LoadData sets a value, UpdateValue
            // evaluates them again, so they end up matching the loaded data.
            UpdateReadOnly();
            UpdateEnabled();
            UpdateIsVisible();
            UpdateIsRequired();

            LoadData(pageName: PageName);
        }

        #endregion Internal Fields

        /// <summary>
        /// Factory method to instantiate a custom field.
        /// </summary>
        /// <remarks> Still might be a good use case for using Reflection. </remarks>
        /// <param name="context">The context of the entire form.</param>
        /// <param name="pageName">The page name this field is a part of.</param>
        /// <param name="fieldDefinition">The definition of the field within the form definition.</param>
        /// <param name="parent">Optional parent if this field is within a repeat group.</param>
        /// <param name="index">Optional index of this field instance (if part of a repeat group).</param>
        public static CustomField CreateField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null)
        {
            // A missing or unknown type falls to the default case and returns null, so callers
            // must cope with a null field.
            var type = fieldDefinition.Value<string>("type");
            switch (type)
            {
                case "text":
                    return new TextField(context, pageName, fieldDefinition, parent, index);

                case "date":
                    return new DateField(context, pageName, fieldDefinition, parent, index);

                case "time":
                    return new TimeField(context, pageName, fieldDefinition, parent, index);

                case "integer":
                    return new IntegerField(context, pageName, fieldDefinition, parent, index);

                case "numeric":
                    return new NumericField(context, pageName, fieldDefinition, parent, index);

                case "boolean":
                    return new SwitchField(context, pageName, fieldDefinition, parent, index);

                case "message":
                    return new MessageField(context, pageName, fieldDefinition, parent, index);

                case "checkbox":
                    return new CheckboxField(context, pageName, fieldDefinition, parent, index);

                case "dropdown":
                    return new DropdownField(context, pageName, fieldDefinition, parent, index);

                case "datetime":
                    return new DateTimeField(context, pageName, fieldDefinition, parent, index);

                case "textarea":
                    return new TextareaField(context, pageName, fieldDefinition, parent, index);

                case "single-choice":
                    return new SingleChoiceField(context, pageName, fieldDefinition, parent, index);

                case "multiple-choice":
                    return new MultipleChoiceField(context, pageName, fieldDefinition, parent, index);

                case "timer":
                    return new TimerField(context, pageName, fieldDefinition, parent, index);

                case "photo":
                    return new PhotoField(context, pageName, fieldDefinition, parent, index);

                case "signature":
                    return new SignatureField(context, pageName, fieldDefinition, parent, index);

                case "modal":
                    return new ModalField(context, pageName, fieldDefinition, parent, index);

                case "rating":
                    return new RatingField(context, pageName, fieldDefinition, parent, index);

                case "button":
                    return new ButtonField(context, pageName, fieldDefinition, parent, index);

                // Both list types share one implementation.
                case "opportunity-list":
                    return new InjectedDataListField(context, pageName, fieldDefinition, parent, index);

                case "contact-list":
                    return new InjectedDataListField(context, pageName, fieldDefinition, parent, index);

                case "repeat-group":
                    return new RepeatGroupField(context, pageName, fieldDefinition, parent, index);

                default:
                    return null;
            }
        }

        #endregion Constructors

        /// <summary>
        /// Worked example: on page "p1", a page-level field "qty" gives FieldPath "qty" and Path
        /// "p1.qty". Inside group "items" at index 2 it gives FieldPath "items[2].qty" and Path
        /// "p1.items[2].qty".
        /// </summary>
        public virtual void GetPath()
        {
            var fieldPath = GetFieldPath(this);
            FieldPath = string.IsNullOrEmpty(fieldPath) ? Name : $"{fieldPath}.{Name}";
            Path = $"{PageName}.{FieldPath}";
        }

        /// <summary>
        /// Walks up the parents, recursing once per nesting level. Each level adds its parent's
        /// name and, if set, its own index in brackets. Example: "c" at index 1 in group "b", where
        /// "b" is at index 0 in page-level group "a", gives "a[0].b[1]".
        /// </summary>
        private string GetFieldPath(CustomField field)
        {
            if (field.Parent == null)
            {
                // This is a page-level element.
                return string.Empty;
            }

            string fieldName = string.Empty;
            if (!field.Index.HasValue)
            {
                // This element is part of a group (not an array), not need to add the index path.
                fieldName = $"{field.Parent.Name}";
            }
            else
            {
                // This field is part of an array within a group.
                fieldName = $"{field.Parent.Name}[{field.Index}]";
            }

            var parentPath = GetFieldPath(field.Parent);
            if (string.IsNullOrEmpty(parentPath))
            {
                return fieldName;
            }
            else
            {
                return $"{parentPath}.{fieldName}";
            }
        }

        /// <summary>
        /// Gets the data object for the field if its available.
        /// </summary>
        /// <returns>The field value if it exists; otherwise null.</returns>
        protected virtual JToken GetTemporaryData(string path)
        {
            // SelectToken returns null when nothing matches the path.
            var tmp_data = Context.TempData.SelectToken(path);
            return tmp_data;
        }

        /// <summary>
        /// Stores data for this field in the form's temporary data, where GetTemporaryData(Path) finds it.
        /// </summary>
        protected virtual void UpdateTemporary(JToken data)
        {
            Context.UpdateTemporary(Path, data);
        }

        /// <summary>
        /// Handles setting and invoking ChangedEvent.
        /// </summary>
        protected void OnValueChanged(ValueChangedArgs args)
        {
            // Logged before the handlers run, so the log shows the value they receive.
            DebugFieldChange(this, args.Actor);
            ValueChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Updates the value of the field and raises the ValueChanged event.
        /// </summary>
        /// <param name="value">The value of the field.</param>
        /// <param name="actor">The actor initiating the value change.</param>
        public virtual void UpdateValue(object value, Actor actor)
        {
            // Assigned before the state update so the events that follow carry the new value.
            Value = value;
            // isUpdatingValue: true keeps the calculated-value expression from overwriting the
            // value just assigned.
            UpdateState(isUpdatingValue: true);
            // Raised after the flags are refreshed, so handlers see the state that matches the new
            // value.
            OnValueChanged(new ValueChangedArgs(actor));
        }

        /// <summary>
        /// Updates whether this field is Visible, Enabled or Required.
        /// </summary>
        /// <param name="isUpdatingValue">Indicates that the value is being updated. This prevents recalculating the value. </param>
        public virtual void UpdateState(bool isUpdatingValue = false)
        {
            UpdateReadOnly();
            UpdateEnabled();
            UpdateIsVisible();
            UpdateIsRequired();

            // Calculated values are re-evaluated only on state refreshes, never during an explicit
            // UpdateValue.
            if (!isUpdatingValue)
            {
                // ValueChanged is raised only when the calculation actually changed Value, which
                // avoids redundant notifications.
                if (UpdateCalculatedValue())
                {
                    OnValueChanged(new ValueChangedArgs(Actor.Automatic));
                }
            }
        }

        /// <summary>
        /// Loads the initial value or, if no initial value is set, attempt to load data from the api using the initial expression if specified.
        /// </summary>
        protected virtual void LoadData(string pageName)
        {
            try
            {
                //first try to get the value from the temp data
                var value = Context.GetFieldValue(Path)?.ToObject<object>();
                // A stored value takes precedence. The "initial" expression is tried only when no
                // stored value exists.
                if (value != null)
                {
                    UpdateValue(value, actor: Actor.Automatic);
                    return;
                }

                var initialExpression = FieldDefinition.SelectToken("initial");
                if (initialExpression != null)
                {
                    //there is an initial expression so evaluate it
                    var node = Factory.CreateNode(Context, initialExpression);
                    value = node?.Evaluate(Path);
                    // Called even when the node or its result is null, so ValueChanged can fire
                    // with a null value.
                    UpdateValue(value, actor: Actor.Automatic);
                }
            }
            catch (Exception ex)
            {
                // Failures are tracked and swallowed, so Initialize completes with whatever value
                // and state the field had.
                ExceptionTracker.Track(ex);
            }
        }

        /// <summary>
        /// Parses for ReadOnlyExpression, IsRequiredExpression, and IsVisibleExpression.
        /// </summary>
        /// <param name="token">The raw expression string.</param>
        /// <param name="defaultValue">The value to set if the parsed expression yields a null value.</param>
        private Node ParseExpression(JToken token, bool defaultValue)
        {
            // A missing key and an explicit JSON null both become a constant literal holding the
            // default.
            if (token == null || token.Type == JTokenType.Null)
            {
                token = JToken.FromObject(defaultValue);
                return new BooleanLiteral(Context, token);
            }
            else
            {
                return Factory.CreateNode(Context, token);
            }
        }

        /// <summary>
        /// If readonly is true the field will only display the value (disabled).
        /// </summary>
        protected void UpdateReadOnly()
        {
            ParseReadOnly();
            // The expression is parsed once but evaluated on every call, so the result follows the
            // current form data.
            IsReadOnly = isReadOnlyExpression.ToBoolean(Path);
        }

        /// <summary>
        /// Parses the readonly expression.
        /// </summary>
        private void ParseReadOnly()
        {
            // Already parsed: reuse it so repeated state updates don't re-parse the definition.
            if (isReadOnlyExpression != null)
            {
                return;
            }

            var token = FieldDefinition.SelectToken("readonly");
            isReadOnlyExpression = ParseExpression(token, false);
        }

        /// <summary>
        /// If is_enabled is true the field can be modified.
        /// </summary>
        protected void UpdateEnabled()
        {
            ParseEnabled();
            IsEnabled = isEnabledExpression.ToBoolean(Path);
        }
        
        /// <summary>
        /// Parses the is_enabled expression.  Needed to avoid parsing on the initialization.
        /// </summary>
        private void ParseEnabled()
        {
            if (isEnabledExpression != null)
            {
                return;
            }

            var token = FieldDefinition.SelectToken("is_enabled");
            isEnabledExpression = ParseExpression(token, true);
        }

        /// <summary>
        /// Updates Visible if the field is not visible.
        /// </summary>
        protected void UpdateIsVisible()
        {
            ParseIsVisible();
            IsVisible = isVisibleExpression.ToBoolean(Path);
        }

        /// <summary>
        /// Parses the is_visible expression if it has not yet been defined.
        /// </summary>
        private void ParseIsVisible()
        {
            if (isVisibleExpression != null)
            {
                return;
            }

            var token = FieldDefinition.SelectToken("is_visible");
            isVisibleExpression = ParseExpression(token, true);
        }

        /// <summary>
        /// Decides whether or not the field is required.
        /// </summary>
        private void UpdateIsRequired()
        {
            ParseIsRequired();
            var fieldLevelIsRequired = isRequiredExpression.ToBoolean(Path);
            // The page-level expression is optional. When absent it counts as not required.
            var pageLevelIsRequired = PageLevelIsRequiredExpression?.ToBoolean(Path) ?? false;

            // Required if either the field-level or the page-level rule says so.
            IsRequired = fieldLevelIsRequired || pageLevelIsRequired;
        }

        /// <summary>
        /// Parses the is_required expression only if it hasn't yet been parsed.
        /// </summary>
        private void ParseIsRequired()
        {
            if (isRequiredExpression != null)
            {
                return;
            }

            // "is_required" wins over "required". A key that is present but null still wins, and
            // then yields the default false.
            var token = FieldDefinition.SelectToken("is_required") ?? FieldDefinition.SelectToken("required");
            isRequiredExpression = ParseExpression(token, false);
        }

        /// <summary>
        /// Validates the field if it is visible and required.
        /// </summary>
        public void Validate()
        {
            // Reset on every call, so IsValid reflects only the latest run. Before the first run
            // Errors is null and IsValid is false.
            Errors = new List<BaseMessage>();

            // Only the required flag is refreshed here; visibility comes from the last
            // UpdateState.
            UpdateIsRequired();
            // Hidden or optional fields always pass. Validated is still raised so listeners see
            // every run.
            if (!isVisible || !isRequired)
            {
                Validated?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (!IsValueSet())
            {
                Errors.Add(new Required(Name));
            }

            Validated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns whether or not the field has a value.
        /// </summary>
        internal virtual bool IsValueSet()
        {
            // Anything with non-empty text counts as set, such as 0, false or an empty JArray
            // ("[]"). Null and "" do not count.
            return !string.IsNullOrEmpty(Value?.ToString());
        }

        /// <summary>
        /// Parses for ValueExpression.  This is called on the constructor.
        /// </summary>
        private Node ParseCalculatedValueExpression()
        {
            var valueExpression = FieldDefinition.SelectToken("value");
            if (valueExpression != null && valueExpression.Type != JTokenType.Null)
            {
                return Factory.CreateNode(Context, valueExpression);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Evaluates CalculatedValueExpression against the form context and updates the value.
        /// </summary>
        protected bool UpdateCalculatedValue()
        {
            if (CalculatedValueExpression != null)
            {
                var evaluated = EvaluateCalculatedValue();
                // Both null: nothing changed.
                if (evaluated == null && Value == null)
                {
                    return false;
                }

                // Exactly one side is null: always a change.
                if (evaluated == null || Value == null)
                {
                    Value = evaluated;
                    return true;
                }

                // Uses the boxed value's Equals, so an int 5 and a long 5 compare unequal and are
                // reported as a change.
                if (!evaluated.Equals(Value))
                {
                    Value = evaluated;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates CalculatedValueExpression against the form context.
        /// </summary>
        protected virtual object EvaluateCalculatedValue()
        {
            return CalculatedValueExpression.Evaluate(Path);
        }

        /// <summary>
        /// Return a summary of this custom field.
        /// </summary>
        public override string ToString()
        {
            var type = GetType().Name;
            var name = Name;
            var value = Value?.ToString();
            // Example output: "TextField - qty: 5".
            return $"{type} - {name}: {value}";
        }

        /// <summary>
        /// Only compiles in debug mode to log the value change of the field.
        /// </summary>
        /// <param name="field">The field whos value is changing.</param>
        /// <param name="actor">Optional instigator of the change.</param>
        [Conditional("DEBUG")]
        private static void DebugFieldChange(CustomField field, Actor? actor = null)
        {
            // The Conditional attribute removes calls from builds without DEBUG, so this body runs
            // only in debug builds.
            string value;
            if (field.Value == null)
            {
                value = "null";
            }
            else if (field.Value is JToken token)
            {
                // JSON is rendered on one line so each change stays a single log entry.
                value = token.ToString(Newtonsoft.Json.Formatting.None);
            }
            else if (field.Value is string str)
            {
                // Strings are quoted to tell "5" apart from the number 5.
                value = $"\"{str}\"";
            }
            else
            {
                value = field.Value.ToString();
            }

            var message = $"CustomField.DebugFieldChange [debug] {field.Path} = {value}";
            // The actor suffix is omitted when none is given.
            if (actor != null)
            {
                message += $" ({actor.Value})";
            }

            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
