using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CustomForms.Core;
using CustomForms.Core.Constants;
using CustomForms.Core.Events;
using CustomForms.Core.Expressions;
using CustomForms.Core.Extensions;
using CustomForms.Core.Fields;
using CustomForms.MediaPicker;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace CustomForms.XamarinForms
{
    /// <summary>
    /// A label and an on/off state for one of the form's closing buttons (shown on the last page).
    /// </summary>
    public class FormButton : BindableObject
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(FormButton));
        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(FormButton));

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
    }

    /// <summary>
    /// Shows a custom form: the engine's WorkflowController drives it, and each form page it reaches is pushed here as
    /// the page its [FormRenderer] names. Next validates the page; the back button goes to the previous page; on the
    /// last page Finish ends the meeting and Submit validates and submits the report.
    /// </summary>
    public class CustomForm : NavigationPage
    {
        /// <summary>
        /// The answers of the forms that sent the user to the camera, by their identification: the platform may drop
        /// the form's screen meanwhile and the app start the form again, which then carries on from them.
        /// </summary>
        static readonly Dictionary<string, JObject> drafts = new Dictionary<string, JObject>();
        readonly Dictionary<PageController, Page> pages = new Dictionary<PageController, Page>();
        string identification;
        /// <summary>True while this class pops pages itself, so Popped only follows the user's back button.</summary>
        bool popping;

        public FormButton FinishButton { get; } = new FormButton { Label = "Finalizar", IsActive = true };
        public FormButton SubmissionButton { get; } = new FormButton { Label = "Enviar" };
        internal WorkflowController Workflow { get; private set; }

        public event EventHandler OnWorkflowValidationError;
        public event EventHandler OnTakingPhoto;
        public event EventHandler OnPhotoTaken;
        public event EventHandler OnFinish;
        public event EventHandler OnReportSubmission;

        CustomForm()
        {
            Popped += (s, e) => { if (!popping && e.Page is FormPage) Workflow?.Previous(true); };
            FinishButton.PropertyChanged += (s, e) => (CurrentPage as FormPage)?.UpdateButtons();
            SubmissionButton.PropertyChanged += (s, e) => (CurrentPage as FormPage)?.UpdateButtons();
        }

        public static CustomForm Create() => new CustomForm();

        /// <summary>
        /// Starts the form: <paramref name="context"/> (answers keyed by page, then field) is merged over the
        /// definition's own "context", and its first page is shown.
        /// </summary>
        public void Start(string formDefinition, string formIdentification, string context)
        {
            var definition = JObject.Parse(formDefinition);
            var data = definition[CustomFormKeys.CONTEXT] as JObject ?? new JObject();
            if (!string.IsNullOrEmpty(context)) data.Merge(JObject.Parse(context));
            identification = formIdentification ?? string.Empty;
            if (drafts.TryGetValue(identification, out var draft)) data.Merge(draft);
            definition[CustomFormKeys.CONTEXT] = data;
            definition[CustomFormKeys.FORM_IDENTIFICATION] = formIdentification;

            Workflow = new WorkflowController(definition.ToString());
            Workflow.PageCreated += (s, e) => GetPage((PageController)s);
            Workflow.Started += (s, e) => Show();
            Workflow.Advanced += (s, e) => Show();
            Workflow.Back += OnBack;
            Workflow.Finished += OnFinished;
            Workflow.ReportSubmitted += OnReportSubmitted;
            Workflow.Start();
        }

        public void AddTriggerMacros(Dictionary<string, IMacroCallHandler> macros) => Workflow.Context.AddTriggers(macros);

        public string GetResultData() => Workflow.Context.GetResultData();

        public List<string> GetNavigationState() => Workflow?.GetNavigationState() ?? new List<string>();

        public double GetCurrentPageScroll() => (CurrentPage as FormPage)?.Scroll.ScrollY ?? 0;

        public Task ScrollTo(double y) => (CurrentPage as FormPage)?.Scroll.ScrollToAsync(0, y, false) ?? Task.CompletedTask;

        /// <summary>
        /// Walks the form forward through the named pages (a state from GetNavigationState), behind the loading
        /// overlay; it stops at the first page that can't be reached (its predecessor fails validation).
        /// </summary>
        public void FastForward(List<string> pageNames)
        {
            LoadingOverlay.Show(CurrentPage as FormPage);
            foreach (var name in pageNames)
            {
                if (Workflow.CurrentPage.PageName == name) continue;
                Workflow.Push(name);
                if (Workflow.CurrentPage.PageName != name) break;
            }
        }

        internal void Next() => Workflow.Next();

        internal void Previous() => Workflow.Previous();

        internal void Finish() => Workflow.Finish();

        /// <summary>The engine's SubmitReport doesn't validate the last page, so it is validated here first.</summary>
        internal void Submit()
        {
            if (Workflow.CurrentPage.Validate()) Workflow.SubmitReport();
        }

        internal void RaiseValidationError() => OnWorkflowValidationError?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Takes a picture through the platform's IMediaPicker (DependencyService) into a photo or signature field,
        /// with OnTakingPhoto / OnPhotoTaken around the camera.
        /// </summary>
        internal async Task TakePhoto(MediaField field, int quality, int size)
        {
            var picker = DependencyService.Get<IMediaPicker>();
            if (picker == null) return;
            OnTakingPhoto?.Invoke(this, EventArgs.Empty);
            drafts[identification] = Workflow.Context.Data;
            var capture = picker.AllocatePhotoCaptureContext();
            try
            {
                if (await picker.CapturePhotoAsync(capture))
                {
                    LoadingOverlay.Show(CurrentPage as FormPage);
                    var options = new ImageReadOptions { Quality = quality, Size = size, ScaleType = ImageScaleType.Resolution };
                    field.UpdateValue(Convert.ToBase64String(picker.ResizeAndRead(capture, options)), Actor.Element);
                }
            }
            finally
            {
                picker.ClearContext(capture);
                await LoadingOverlay.Hide();
                OnPhotoTaken?.Invoke(this, EventArgs.Empty);
            }
        }

        Page GetPage(PageController controller)
        {
            if (!pages.TryGetValue(controller, out var page))
            {
                page = Renderers.CreatePage(controller, this);
                pages[controller] = page;
            }
            return page;
        }

        async void Show()
        {
            var page = GetPage(Workflow.CurrentPage);
            (page as FormPage)?.UpdateButtons();
            if (page.Parent == null) await PushAsync(page);
        }

        /// <summary>Pops the pages the engine went back over (the back button has already popped one).</summary>
        async void OnBack(object sender, BackNavigationArgs args)
        {
            popping = true;
            try
            {
                for (var i = args.StartIndex - args.EndIndex - (args.WasBackButtonPressed ? 1 : 0); i > 0; i--) await PopAsync();
            }
            finally
            {
                popping = false;
            }
            (CurrentPage as FormPage)?.UpdateButtons();
        }

        /// <summary>Once the meeting is finished, the form is in submission mode.</summary>
        void OnFinished(object sender, EventArgs e)
        {
            OnFinish?.Invoke(this, e);
            FinishButton.IsActive = false;
            SubmissionButton.IsActive = true;
        }

        /// <summary>Runs the form's "on_complete" app trigger (a "call" expression gives the handler's task), then tells the app.</summary>
        async void OnReportSubmitted(object sender, EventArgs e)
        {
            drafts.Remove(identification);
            var trigger = Workflow.Context.FormDefinition[CustomFormKeys.APP_TRIGGERS]?[CustomFormKeys.ON_COMPLETE_TRIGGER];
            if (trigger != null && Factory.CreateNode(Workflow.Context, trigger)?.Evaluate(CustomFormKeys.ON_COMPLETE_TRIGGER) is Task task)
            {
                await task;
            }
            OnReportSubmission?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The activity indicator shown while the form replays its pages or reads a picture.</summary>
    public static class LoadingOverlay
    {
        static View shown;

        internal static void Show(FormPage page)
        {
            if (page == null) return;
            shown = page.Overlay;
            shown.IsVisible = true;
        }

        public static Task Hide() => Device.InvokeOnMainThreadAsync(() =>
        {
            if (shown != null) shown.IsVisible = false;
            shown = null;
        });
    }
}
