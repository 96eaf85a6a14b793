// Stand-in for Xamarin.Forms.Platform.Android (and the AndroidX activity it builds on): Forms.Init installs the
// headless platform of PhoneStandIn; the renderer base classes keep a native stand-in control for their element.
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PhoneStandIn;
using Xamarin.Forms.Platform.Android;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// GetUriForFile ignores the provider's file_paths configuration and always builds a root-path
    /// URI here, unlike AndroidX, which maps the file through the matching configured entry and
    /// throws when no entry covers it.
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>content://authority/root/absolute-path, the form of a "root-path" entry of file_paths.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/root" + file.AbsolutePath);
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        /// <summary>Installs the headless platform: UI dispatcher, timers, resources, renderers and dependencies.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            Headless.Install();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        bool started, paused;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            // As on Android, a new main page goes on a new platform: the modal pages over the old one go.
            application.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    for (var n = application.NavigationProxy.ModalStack.Count; n > 0; n--) application.NavigationProxy.PopModalAsync(false);
            };
            Screen.Current.Show(application, this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started && application != null) { started = true; application.SendStart(); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused && application != null) { paused = false; application.SendResume(); }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (application != null) { paused = true; application.SendSleep(); }
        }

        /// <summary>Back goes to the page on top (modal pages first); when no page takes it, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!Screen.Current.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }
        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName) UpdateBackgroundColor();
        }
        /// <summary>
        /// Does nothing in this stub, whereas the Xamarin.Forms base renderer sets its own
        /// background from the element's color; here only the ViewRenderer override shows a
        /// background, and only on the control.
        /// </summary>
        protected virtual void UpdateBackgroundColor() { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : Xamarin.Forms.View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        protected virtual TNativeView CreateNativeControl() => default;
        /// <summary>
        /// Only stores the control, unlike Xamarin.Forms, which also adds it to the renderer as a
        /// child view.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;

        /// <summary>Creates the native control for the first element, as the stock renderers do.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            // Stock Xamarin.Forms ViewRenderer leaves creating the control to each derived
            // renderer, while this base creates it for any renderer whose CreateNativeControl
            // returns one.
            if (e.NewElement != null && Control == null && CreateNativeControl() is TNativeView control)
                SetNativeControl(control);
            base.OnElementChanged(e);
        }

        protected override void UpdateBackgroundColor() => Control?.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
    }

    public class FormsEditText : EditText { public FormsEditText(Context context) : base(context) { } }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }
        protected override TextView CreateNativeControl() => new TextView(Context);
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
    {
        public ProgressBarRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.ProgressBar CreateNativeControl() => new global::Android.Widget.ProgressBar(Context);
    }

    public class ListViewRenderer : ViewRenderer<Xamarin.Forms.ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);
    }

    public class CellRenderer : IRegisterable
    {
        protected virtual global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context) =>
            new TextView(context);
    }

    public class EntryCellEditText : EditText { public EntryCellEditText(Context context) : base(context) { } }

    public class EntryCellView : LinearLayout
    {
        public EntryCellView(Context context) : base(context) { EditText = new EntryCellEditText(context); }
        public EntryCellEditText EditText { get; }
    }

    public class EntryCellRenderer : CellRenderer
    {
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context) =>
            new EntryCellView(context);
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, global::Android.Views.View> { }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) => self.IsDefault
            ? global::Android.Graphics.Color.Black
            : global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
    }
}
