/*
 * Builds the Xamarin.Forms view for each kind of form field, and the assembly attributes pair each
 * field type with the view class that renders it. Every view derives from FieldView, which adds
 * the caption, tracks the field's visible, enabled and read-only flags, and shows validation
 * messages. Changes that come from the engine arrive as field events and are run on the main
 * thread. What the user enters goes back through Update, which is ignored while Refresh is writing
 * the field's value into the controls. Modal pages and repeat-group items build views for their
 * own child fields through Renderers.CreateView.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CustomForms.Core;
using CustomForms.Core.Constants;
using CustomForms.Core.Events;
using CustomForms.Core.Fields;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.TextView), typeof(TextField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.TextView), typeof(TextareaField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.BooleanView), typeof(BooleanField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.ChoiceView), typeof(SingleChoiceField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.MultipleChoiceView), typeof(MultipleChoiceField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.ListFieldView), typeof(BaseDynamicListField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.DateView), typeof(DateField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.DateView), typeof(TimeField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.DateView), typeof(DateTimeField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.RatingView), typeof(RatingField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.MessageView), typeof(MessageField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.MessageView), typeof(TimerField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.ButtonView), typeof(ButtonField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.ButtonView), typeof(ModalField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.MediaView), typeof(MediaField))]
[assembly: ElementRenderer(typeof(CustomForms.XamarinForms.GroupView), typeof(RepeatGroupField))]

namespace CustomForms.XamarinForms
{
    /// <summary>
    /// A field's view: its label, its input (added by the subclass through Show), and its validation errors. It
    /// follows the field's visible, enabled and read-only flags, and shows values that the engine sets (loaded or
    /// calculated); what the user enters goes to the field through Update.
    /// </summary>
    public abstract class FieldView : StackLayout
    {
        /// <summary>
        /// Stays hidden until validation reports messages; Show adds it last, so it sits below the
        /// field's input.
        /// </summary>
        readonly Label errors = new Label { IsVisible = false };
        /// <summary>
        /// Set only while OnRefresh runs, so the change events that controls raise when their value
        /// is set in code are not sent back to the field.
        /// </summary>
        bool refreshing;

        protected CustomField Field { get; }
        protected CustomForm Form { get; }

        /// <summary>
        /// Message and button views pass caption false because they show the label themselves.
        /// </summary>
        protected FieldView(CustomField field, CustomForm form, bool caption = true)
        {
            Field = field;
            Form = form;
            if (caption && !string.IsNullOrEmpty(field.Label)) Children.Add(new Label { Text = field.Label });
            field.VisibleChanged += (s, e) => OnMain(UpdateFlags);
            field.EnabledChanged += (s, e) => OnMain(UpdateFlags);
            field.ReadOnlyChanged += (s, e) => OnMain(UpdateFlags);
            // Values this view wrote itself (Actor.Element) are not redrawn, so the control the
            // user is editing is not reset; values set by the engine are.
            field.ValueChanged += (s, e) => { if (e.Actor != Actor.Element) OnMain(Refresh); };
            // The messages are joined one per line, and the label is hidden again once a
            // validation finds no errors.
            field.Validated += (s, e) => OnMain(() =>
            {
                errors.Text = string.Join("\n", field.Errors.Select(m => m.Message));
                errors.IsVisible = field.Errors.Count > 0;
            });
        }

        /// <summary>
        /// Field events may be raised off the UI thread; the action is posted to the main thread
        /// when needed and runs at once otherwise.
        /// </summary>
        protected static void OnMain(Action action)
        {
            if (Device.IsInvokeRequired) Device.BeginInvokeOnMainThread(action);
            else action();
        }

        /// <summary>
        /// Each subclass constructor calls this after building its controls; the flags and the
        /// first value are applied only once the controls are in place.
        /// </summary>
        protected void Show(params View[] views)
        {
            foreach (var view in views) Children.Add(view);
            Children.Add(errors);
            UpdateFlags();
            Refresh();
        }

        void UpdateFlags()
        {
            IsVisible = Field.IsVisible;
            // A read-only field stays visible but can't be edited.
            IsEnabled = Field.IsEnabled && !Field.IsReadOnly;
        }

        /// <summary>Puts the field's value on the screen; what the controls raise meanwhile isn't taken as input.</summary>
        protected void Refresh()
        {
            refreshing = true;
            try { OnRefresh(); }
            finally { refreshing = false; }
        }

        protected virtual void OnRefresh() { }

        /// <summary>
        /// Actor.Element marks the change as the user's, so the ValueChanged handler above skips
        /// redrawing this view.
        /// </summary>
        protected void Update(object value)
        {
            if (!refreshing) Field.UpdateValue(value, Actor.Element);
        }

        /// <summary>
        /// Uses the current culture; a null value gives an empty string.
        /// </summary>
        protected static string Text(object value) => Convert.ToString(value, CultureInfo.CurrentCulture);

        /// <summary>Rows of check boxes, one per item; a change hands the checked indexes on.</summary>
        protected static void FillChecks(StackLayout rows, IEnumerable<object> items, Func<int, bool> isChecked, Action<List<int>> changed)
        {
            // The rows are rebuilt on every call, so a box's index in boxes matches its item's
            // index; isChecked is given boxes.Count before the box is added.
            rows.Children.Clear();
            var boxes = new List<CheckBox>();
            foreach (var item in items)
            {
                var box = new CheckBox { IsChecked = isChecked(boxes.Count) };
                // Every box reports the whole checked set: with three items where the second and
                // third are checked, changed gets [1, 2].
                box.CheckedChanged += (s, e) => changed(boxes.Select((b, i) => b.IsChecked ? i : -1).Where(i => i >= 0).ToList());
                boxes.Add(box);
                rows.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { box, new Label { Text = Text(item) } } });
            }
        }
    }

    /// <summary>Text, integer, numeric and textarea fields: an entry (numeric keyboard for numbers) or an editor.</summary>
    public class TextView : FieldView
    {
        readonly InputView input;

        public TextView(CustomField field, CustomForm form) : base(field, form)
        {
            // Anything that isn't a TextField (textarea) is multiline and gets an Editor; a Text
            // input gets the default keyboard and every other input type the numeric one.
            var type = (field as TextField)?.InputType ?? TextInputType.Multiline;
            input = type == TextInputType.Multiline ? new Editor { AutoSize = EditorAutoSizeOption.TextChanges } : (InputView)new Entry
            {
                Placeholder = field.FieldDefinition.Value<string>("placeholder"),
                Keyboard = type == TextInputType.Text ? Keyboard.Default : Keyboard.Numeric,
            };
            // Setting Text in OnRefresh raises this as well; the refreshing flag keeps that from
            // reaching the field.
            input.TextChanged += (s, e) => Update(e.NewTextValue);
            Show(input);
        }

        /// <summary>
        /// With DecimalPlaces 2, the value 3.5 is shown as "3.50" (using the culture's decimal
        /// separator); other values are shown as plain text.
        /// </summary>
        protected override void OnRefresh() =>
            input.Text = Field is NumericField numeric && numeric.DecimalPlaces is int places && Field.Value is IFormattable number
                ? number.ToString("F" + places, CultureInfo.CurrentCulture)
                : Text(Field.Value);
    }

    /// <summary>Boolean fields: a switch, or a check box for "checkbox".</summary>
    public class BooleanView : FieldView
    {
        readonly Switch toggle;
        readonly CheckBox box;

        public BooleanView(CustomField field, CustomForm form) : base(field, form)
        {
            if (field is CheckboxField)
            {
                box = new CheckBox();
                box.CheckedChanged += (s, e) => Update(e.Value);
                Show(box);
            }
            else
            {
                toggle = new Switch();
                toggle.Toggled += (s, e) => Update(e.Value);
                Show(toggle);
            }
        }

        protected override void OnRefresh()
        {
            var value = ((BooleanField)Field).Value;
            if (box != null) box.IsChecked = value;
            else toggle.IsToggled = value;
        }
    }

    /// <summary>Single-choice and dropdown fields: a picker of the options (fixed or from options_data).</summary>
    public class ChoiceView : FieldView
    {
        readonly Picker picker = new Picker();

        public ChoiceView(CustomField field, CustomForm form) : base(field, form)
        {
            // SelectedIndex is -1 when nothing is chosen, for example just after ItemsSource is
            // replaced, and that case is ignored; otherwise the value at the same index is used,
            // so Options and Values must line up.
            picker.SelectedIndexChanged += (s, e) => { if (picker.SelectedIndex >= 0) Update(Choice.Values[picker.SelectedIndex]); };
            // Options loaded later from options_data rebuild the picker.
            Choice.OptionsChanged += (s, e) => OnMain(Refresh);
            Show(picker);
        }

        BaseChoiceField Choice => (BaseChoiceField)Field;

        protected override void OnRefresh()
        {
            // Values are matched by their text, so a stored 1 selects the option whose value is
            // "1"; no match gives -1 and leaves the picker empty.
            picker.ItemsSource = Choice.Options.Select(Text).ToList();
            picker.SelectedIndex = Choice.Values.FindIndex(v => Text(v) == Text(Field.Value));
        }
    }

    /// <summary>Multiple-choice fields: a check box per option; the value is the list of checked values.</summary>
    public class MultipleChoiceView : FieldView
    {
        readonly StackLayout rows = new StackLayout();

        public MultipleChoiceView(CustomField field, CustomForm form) : base(field, form)
        {
            ((BaseChoiceField)field).OptionsChanged += (s, e) => OnMain(Refresh);
            Show(rows);
        }

        protected override void OnRefresh()
        {
            var choice = (MultipleChoiceField)Field;
            var values = choice.Values;
            var selected = choice.SelectedValues.Select(Text).ToList();
            // The checked indexes are turned back into option values, so the field's value is the
            // list of checked values in option order.
            FillChecks(rows, choice.Options, i => selected.Contains(Text(values[i])), checkedIndexes => Update(checkedIndexes.Select(i => values[i]).ToList()));
        }
    }

    /// <summary>Opportunity and contact lists: a check box per item that the app hands in (Options); one at most unless is_multiple_choice.</summary>
    public class ListFieldView : FieldView
    {
        readonly StackLayout rows = new StackLayout();

        public ListFieldView(CustomField field, CustomForm form) : base(field, form) => Show(rows);

        protected override void OnRefresh()
        {
            var list = (BaseDynamicListField)Field;
            // An item that isn't a dictionary gets an empty label, and a null Options gives no
            // rows.
            var items = (list.Options ?? Enumerable.Empty<object>()).Select(o => (o as IDictionary<string, object>)?["name"]);
            FillChecks(rows, items, i => list.SelectedIndeces?.Contains(i) == true, checkedIndexes =>
            {
                // For a single choice only the newly checked index is kept: with [0] selected,
                // checking item 2 gives [0, 2] minus [0], which is [2]; unchecking the only box
                // gives [].
                list.SelectedIndeces = list.IsMultipleChoice ? checkedIndexes : checkedIndexes.Except(list.SelectedIndeces).Take(1).ToList();
                // The rows are rebuilt so that the box that is no longer selected shows as
                // unchecked.
                if (!list.IsMultipleChoice) Refresh();
            });
        }
    }

    /// <summary>Date (a date picker), time (a time picker, value "HH:mm") and datetime (both) fields.</summary>
    public class DateView : FieldView
    {
        readonly DatePicker date;
        readonly TimePicker time;

        public DateView(CustomField field, CustomForm form) : base(field, form)
        {
            var views = new List<View>();
            // A TimeField gets only the time picker, a DateField only the date picker, and a
            // DateTimeField both.
            if (!(field is TimeField))
            {
                date = new DatePicker();
                // Dates before today can't be picked for a future-only datetime.
                if ((field as DateTimeField)?.FutureDateTimesOnly == true) date.MinimumDate = DateTime.Today;
                date.DateSelected += (s, e) => Changed();
                views.Add(date);
            }
            if (!(field is DateField))
            {
                time = new TimePicker();
                // Changes to the time are caught through PropertyChanged, filtered to the Time
                // property.
                time.PropertyChanged += (s, e) => { if (e.PropertyName == TimePicker.TimeProperty.PropertyName) Changed(); };
                views.Add(time);
            }
            Show(views.ToArray());
        }

        void Changed()
        {
            // A time-only field stores text: 9 hours 5 minutes becomes "09:05". A date field
            // stores the date at midnight, and a datetime field stores the date plus the time.
            if (date == null) Update(time.Time.ToString(@"hh\:mm"));
            else Update(time == null ? date.Date : date.Date + time.Time);
        }

        protected override void OnRefresh()
        {
            // A value loaded from JSON may be a JValue; it is unwrapped before its type is tested.
            var value = Field.Value is JValue token ? token.Value : Field.Value;
            if (date == null)
            {
                // Text such as "14:30" sets the picker to 14:30; text that can't be parsed leaves
                // the picker unchanged.
                if (TimeSpan.TryParse(Text(value), out var span)) time.Time = span;
            }
            else if (value is DateTime at || DateTime.TryParse(Text(value), out at))
            {
                date.Date = at.Date;
                if (time != null) time.Time = at.TimeOfDay;
            }
        }
    }

    /// <summary>Rating fields: a button per star (number-stars); tapping one sets that many.</summary>
    public class RatingView : FieldView
    {
        readonly StackLayout stars = new StackLayout { Orientation = StackOrientation.Horizontal };

        public RatingView(CustomField field, CustomForm form) : base(field, form)
        {
            // Without number-stars there are five buttons; rating is a copy made in each pass, so
            // each button sets its own number.
            for (var i = 1; i <= (((RatingField)field).NumberStars ?? 5); i++)
            {
                var rating = i;
                // Refresh is called here because the ValueChanged handler skips the view's own
                // changes.
                stars.Children.Add(new Button { Command = new Command(() => { Update(rating); Refresh(); }) });
            }
            Show(stars);
        }

        protected override void OnRefresh()
        {
            var value = ((RatingField)Field).Value ?? 0;
            // The stars below the value are filled: a value of 3 out of 5 shows ★★★☆☆.
            for (var i = 0; i < stars.Children.Count; i++) ((Button)stars.Children[i]).Text = i < value ? "★" : "☆";
        }
    }

    /// <summary>Message fields (their label) and timer fields (their label, which the timer rewrites as it runs).</summary>
    public class MessageView : FieldView
    {
        readonly Label text = new Label();

        public MessageView(CustomField field, CustomForm form) : base(field, form, caption: false) => Show(text);

        /// <summary>
        /// Posted to the main thread even when already on it, so the label updates after the
        /// current work, including updates from the running timer.
        /// </summary>
        protected override void OnRefresh() => Device.BeginInvokeOnMainThread(() => text.Text = Field.Label);
    }

    /// <summary>Button fields (raise Clicked) and modal fields (open a page with the modal's fields until it is closed).</summary>
    public class ButtonView : FieldView
    {
        public ButtonView(CustomField field, CustomForm form) : base(field, form, caption: false)
        {
            // A modal field opens its page; any other field is taken as a ButtonField and raises
            // Clicked.
            Show(new Button { Text = field.Label, Command = new Command(field is ModalField modal ? (Action)(() => Open(modal)) : ((ButtonField)field).RaiseClicked) });
        }

        /// <summary>
        /// The modal's page is kept for this view and reused on every later open.
        /// </summary>
        ContentPage page;

        /// <summary>The modal's page is built once; its close button (CloseModal) takes it off again.</summary>
        async void Open(ModalField modal)
        {
            var controller = modal.Controller;
            if (page == null)
            {
                // The modal's fields are initialized only on the first open, together with the
                // views built for them.
                controller.InitializeFields();
                var content = new StackLayout { Padding = 10 };
                foreach (var view in controller.Fields.Select(f => Renderers.CreateView(f, Form)).Where(v => v != null)) content.Children.Add(view);
                content.Children.Add(new Button { Text = "Fechar", Command = new Command(controller.CloseModal) });
                page = new ContentPage { Title = modal.Label, Content = new ScrollView { Content = content } };
                // The page is popped only while it is on top, so closing the modal never pops a
                // different page.
                controller.AttachCloseEvent(async (s, e) =>
                {
                    controller.IsModalOpen = false;
                    if (Form.CurrentPage == page) await Form.PopAsync();
                });
            }
            // A page already on the stack, for example after a double tap, is not pushed again.
            if (page.Parent != null) return;
            controller.IsModalOpen = true;
            await Form.PushAsync(page);
        }
    }

    /// <summary>Photo and signature fields: a button that takes the picture through the media picker, the picture, and for a signature its clear button.</summary>
    public class MediaView : FieldView
    {
        readonly Image image = new Image();

        public MediaView(CustomField field, CustomForm form) : base(field, form)
        {
            var photo = field as PhotoField;
            var signature = field as SignatureField;
            // A signature isn't a PhotoField, so it uses the photo defaults for quality and
            // resolution; Refresh afterwards shows the picture, since TakePhoto sets it as the
            // user's own change.
            var take = new Button
            {
                Text = signature?.SignLabel ?? "Tirar foto",
                Command = new Command(async () => { await Form.TakePhoto((MediaField)field, photo?.Quality ?? PhotoField.DefaultQuality, photo?.Resolution ?? PhotoField.DefaultResolution); Refresh(); }),
            };
            if (signature == null)
            {
                Show(take, image);
                return;
            }
            // A signature's image keeps the signature's height.
            image.HeightRequest = signature.Height;
            // The clear button is hidden when there is no ClearLabel; it sets the value to null,
            // and Refresh then hides the image.
            Show(take, image, new Button { Text = signature.ClearLabel, IsVisible = signature.ClearLabel != null, Command = new Command(() => { Update(null); Refresh(); }) });
        }

        protected override void OnRefresh()
        {
            var data = ((MediaField)Field).MediaData;
            // An empty value hides the image; otherwise the base64 data is decoded again each time
            // the source opens its stream.
            image.IsVisible = !string.IsNullOrEmpty(data);
            image.Source = image.IsVisible ? ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(data))) : null;
        }
    }

    /// <summary>Repeat groups: each item's fields with a remove button, and an add button while max-items allows; min-items are there from the start.</summary>
    public class GroupView : FieldView
    {
        readonly StackLayout items = new StackLayout();
        readonly Button add;

        public GroupView(CustomField field, CustomForm form) : base(field, form)
        {
            // Items up to min-items are added before Show, so they are part of the first render.
            var group = (RepeatGroupField)field;
            while (group.GetChildren().Count() < (group.MinItems ?? 0)) Add();
            add = new Button { Text = group.AddLabel ?? "+", Command = new Command(() => { Add(); Refresh(); }) };
            Show(items, add);
        }

        RepeatGroupField Group => (RepeatGroupField)Field;

        void Add()
        {
            // After adding, the group's value is passed back to the field as the user's change.
            Group.Add();
            Group.UpdateValue(Group.Value, Actor.Element);
        }

        protected override void OnRefresh()
        {
            var children = Group.GetChildren().ToList();
            add.IsEnabled = Group.CanAdd;
            // Items are rebuilt only when the count changes; otherwise only the add button is
            // updated. Remove clears the items first, so the counts differ and the list is
            // rebuilt.
            if (items.Children.Count == children.Count) return;
            items.Children.Clear();
            for (var i = 0; i < children.Count; i++)
            {
                var child = children[i];
                // Items are numbered from 1: the second item is labeled with ChildLabel followed
                // by 2.
                var item = new StackLayout { Children = { new Label { Text = $"{Group.ChildLabel} {i + 1}" } } };
                foreach (var view in child.Fields.Where(f => f != null).Select(f => Renderers.CreateView(f, Form)).Where(v => v != null)) item.Children.Add(view);
                // Remove is disabled while the group is at min-items, so it can't drop below that
                // count.
                item.Children.Add(new Button
                {
                    Text = "Remover",
                    IsEnabled = children.Count > (Group.MinItems ?? 0),
                    Command = new Command(() => { Group.Remove(child); items.Children.Clear(); Refresh(); }),
                });
                items.Children.Add(item);
            }
        }
    }
}
