/*
 * Drives a custom form through its Xamarin.Forms pages with no device. Each test starts a fresh
 * form from one JSON definition, finds controls by walking the logical tree, and presses buttons
 * through their controller interface as a tap would. The workflow begins at p1 and branches on
 * p1's kind: "b" goes to p3 and anything else to p2, and both of those end the form. Completion
 * runs the on_complete trigger, whose call passes the macro's CompanyId argument and p2's note.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CustomForms.Core.Extensions;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace CustomForms.XamarinForms.Tests
{
    /// <summary>The form as the app drives it (Helpers/CustomForm.cs, ViewModels/Appointment.cs): create, start, fill, submit.</summary>
    public class CustomFormTests
    {
        const string Definition = @"{
          ""workflow"": { ""#start"": ""#p1"", ""p1"": [""switch"", [[""eq"", ""$p1.kind"", ""b""], ""#p3""], [true, ""#p2""]], ""p2"": ""end"", ""p3"": ""end"" },
          ""app_triggers"": { ""on_complete"": [""call"", ""create_appointment"", ""%CompanyId"", ""$p2.note""] },
          ""pages"": {
            ""p1"": { ""title"": ""Dados"", ""fields"": [
              { ""type"": ""text"", ""name"": ""name"", ""label"": ""Nome"", ""required"": true },
              { ""type"": ""single-choice"", ""name"": ""kind"", ""label"": ""Tipo"", ""options"": [ { ""option"": ""Tipo A"", ""value"": ""a"" }, { ""option"": ""Tipo B"", ""value"": ""b"" } ] } ] },
            ""p2"": { ""title"": ""Nota"", ""fields"": [ { ""type"": ""text"", ""name"": ""note"", ""label"": ""Nota"", ""required"": true } ] },
            ""p3"": { ""title"": ""Outro"", ""fields"": [ { ""type"": ""boolean"", ""name"": ""ok"", ""label"": ""Ok"" } ] } } }";

        /// <summary>
        /// TestPlatform.Init must run before any page is built, because Xamarin.Forms reads its
        /// platform services from Device. The default context fills p1's name field before the
        /// first page shows.
        /// </summary>
        static CustomForm Start(string context = @"{ ""p1"": { ""name"": ""Ana"" } }")
        {
            TestPlatform.Init();
            var form = CustomForm.Create();
            form.Start(Definition, "7", context);
            return form;
        }

        /// <summary>
        /// Pre-order walk: the element itself first, then each logical child's subtree, filtered by
        /// type. This reaches controls nested inside layouts at any depth.
        /// </summary>
        static IEnumerable<T> Find<T>(Element element) where T : Element =>
            ((IElementController)element).LogicalChildren.SelectMany(Find<T>).Prepend(element).OfType<T>();

        /// <summary>
        /// Single throws when no visible button carries the text, or when more than one does. A
        /// hidden button with the same text is therefore never pressed.
        /// </summary>
        static void Tap(Page page, string text) => ((IButtonController)Find<Button>(page).Single(b => b.Text == text && b.IsVisible)).SendClicked();

        [Fact]
        public void StartShowsTheFirstPageWithItsFieldsAndContext()
        {
            var page = Start().CurrentPage;

            Assert.Equal("Dados", page.Title);
            Assert.Contains(Find<Label>(page), l => l.Text == "Nome");
            Assert.Contains(Find<Label>(page), l => l.Text == "Tipo");
            Assert.Equal("Ana", Find<Entry>(page).Single().Text);
            Assert.Equal(new[] { "Tipo A", "Tipo B" }, Find<Picker>(page).Single().ItemsSource.Cast<string>());
        }

        [Fact]
        public void NextFollowsTheWorkflowAndPreviousGoesBack()
        {
            var form = Start();
            // Index 1 is "Tipo B", whose value is "b", so the switch sends Next to p3, titled
            // "Outro", instead of p2.
            Find<Picker>(form.CurrentPage).Single().SelectedIndex = 1;

            Tap(form.CurrentPage, "Próximo");
            Assert.Equal("Outro", form.CurrentPage.Title);
            // The navigation state lists the names of the visited pages in order, and Previous
            // drops the last one.
            Assert.Equal(new[] { "p1", "p3" }, form.GetNavigationState());

            Tap(form.CurrentPage, "Anterior");
            Assert.Equal("Dados", form.CurrentPage.Title);
            Assert.Equal(new[] { "p1" }, form.GetNavigationState());
        }

        [Fact]
        public void MissingRequiredFieldRaisesValidationErrorAndStays()
        {
            // With no context the required name field is empty, so Next must raise the error and
            // stay on p1.
            var form = Start(context: null);
            var errors = 0;
            form.OnWorkflowValidationError += (s, e) => errors++;

            Tap(form.CurrentPage, "Próximo");

            Assert.Equal(1, errors);
            Assert.Equal("Dados", form.CurrentPage.Title);
            Assert.Contains(Find<Label>(form.CurrentPage), l => l.IsVisible && l.Text == "Campo obrigatório");
        }

        [Fact]
        public void FinishThenSubmitHandsOnTheAnswersAndRunsTheTrigger()
        {
            var form = Start();
            // The labels are set before any tap, and the buttons are then found by these new
            // texts.
            form.FinishButton.Label = "Encerrar reunião";
            form.SubmissionButton.Label = "Enviar relatório";
            var macro = new Macro();
            form.AddTriggerMacros(new Dictionary<string, IMacroCallHandler> { ["create_appointment"] = macro });
            var finished = 0;
            string result = null;
            form.OnFinish += (s, e) => finished++;
            form.OnReportSubmission += (s, e) => result = ((CustomForm)s).GetResultData();

            Tap(form.CurrentPage, "Próximo");
            Find<Entry>(form.CurrentPage).Single().Text = "Voltar dia 5";
            // The submission button stays hidden until the form has been finished.
            Assert.DoesNotContain(Find<Button>(form.CurrentPage), b => b.Text == "Enviar relatório" && b.IsVisible);
            Tap(form.CurrentPage, "Encerrar reunião");
            Tap(form.CurrentPage, "Enviar relatório");

            Assert.Equal(1, finished);
            Assert.Equal("Voltar dia 5", (string)JObject.Parse(result)["p2"]["note"]);
            Assert.Equal("Ana", (string)JObject.Parse(result)["p1"]["name"]);
            // %CompanyId resolves through the macro's Arguments to "12", and $p2.note to the text
            // typed on p2, giving these two arguments in that order.
            Assert.Equal(new object[] { "12", "Voltar dia 5" }, macro.Received);
        }

        /// <summary>
        /// Records the arguments the on_complete call hands over, so the test can compare them.
        /// </summary>
        sealed class Macro : IMacroCallHandler
        {
            public object[] Received;
            public string TriggerType => "on_complete";
            public IDictionary<string, string> Arguments { get; } = new Dictionary<string, string> { ["CompanyId"] = "12" };
            public Task Handle(object[] arguments) { Received = arguments; return Task.CompletedTask; }
        }
    }
}
