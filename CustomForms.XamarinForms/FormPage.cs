using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CustomForms.Core;
using CustomForms.Core.Fields;
using Xamarin.Forms;

[assembly: FormRenderer(typeof(CustomForms.XamarinForms.FormPage))]

namespace CustomForms.XamarinForms
{
    /// <summary>
    /// Finds the renderers that assemblies declare with the engine's [FormRenderer] (the page for one form page) and
    /// [ElementRenderer] (the view for a field type and its subtypes); another assembly's declaration wins over this one's.
    /// </summary>
    static class Renderers
    {
        static List<Assembly> assemblies;

        static IEnumerable<T> Declared<T>() where T : Attribute
        {
            assemblies = assemblies ?? AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == typeof(Renderers).Assembly ? 0 : 1).ToList();
            return assemblies.SelectMany(a => a.GetCustomAttributes<T>());
        }

        internal static Page CreatePage(PageController controller, CustomForm form) =>
            (Page)Activator.CreateInstance(Declared<FormRendererAttribute>().Last().Handler, controller, form);

        /// <summary>The view for a field, or null for a field type that nothing renders.</summary>
        internal static View CreateView(CustomField field, CustomForm form)
        {
            var renderers = Declared<ElementRendererAttribute>().ToList();
            for (var type = field.GetType(); type != null; type = type.BaseType)
            {
                var handler = renderers.LastOrDefault(r => r.TargetType == type)?.HandlerType;
                if (handler != null) return (View)Activator.CreateInstance(handler, field, form);
            }
            return null;
        }
    }

    /// <summary>
    /// One form page: its title, a view per field, and the buttons Previous, Next, or on the last page the form's
    /// Finish and Submit buttons that are active.
    /// </summary>
    public class FormPage : ContentPage
    {
        readonly CustomForm form;
        readonly Button previous, next, finish, submit;

        public PageController Controller { get; }
        public ScrollView Scroll { get; }
        internal View Overlay { get; } = new ActivityIndicator { IsRunning = true, IsVisible = false };

        public FormPage(PageController controller, CustomForm form)
        {
            this.form = form;
            Controller = controller;
            Title = controller.Title;

            var content = new StackLayout { Padding = 10 };
            foreach (var field in controller.Fields)
            {
                var view = Renderers.CreateView(field, form);
                if (view != null) content.Children.Add(view);
                field.ValueChanged += (s, e) => UpdateButtons();
            }

            previous = new Button { Text = "Anterior", Command = new Command(form.Previous) };
            next = new Button { Text = "Próximo", Command = new Command(form.Next) };
            finish = new Button { BindingContext = form.FinishButton, Command = new Command(form.Finish) };
            submit = new Button { BindingContext = form.SubmissionButton, Command = new Command(form.Submit) };
            finish.SetBinding(Button.TextProperty, nameof(FormButton.Label));
            submit.SetBinding(Button.TextProperty, nameof(FormButton.Label));
            content.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { previous, next, finish, submit } });

            controller.ValidationFailed += (s, e) => form.RaiseValidationError();
            Scroll = new ScrollView { Content = content };
            Content = new Grid { Children = { Scroll, Overlay } };
        }

        /// <summary>Shows the buttons that fit where the form is (the last page can change with the answers).</summary>
        internal void UpdateButtons()
        {
            if (form.Workflow.CurrentPage != Controller) return;
            var last = form.Workflow.IsLastPage;
            previous.IsVisible = form.Workflow.GetNavigationState().Count > 1;
            next.IsVisible = !last;
            finish.IsVisible = last && form.FinishButton.IsActive;
            submit.IsVisible = last && form.SubmissionButton.IsActive;
        }
    }
}
