/*
 * Tests that drive a form engine's WorkflowController through its public calls, starting it from
 * form.json or from inline JSON and then setting field values, navigating, evaluating triggers and
 * submitting. Start, Field and Set are the shared helpers, and SlipTests imports them with a using
 * static. Set goes through Field, which only searches the controller's current page, so a test
 * must navigate to a field's page before setting it. Each test builds its own controller, so no
 * state passes between tests, but they all read form.json from the working directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CustomForms.Core;
using CustomForms.Core.Abstractions;
using CustomForms.Core.Events;
using CustomForms.Core.Expressions;
using CustomForms.Core.Extensions;
using CustomForms.Core.Fields;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Tests
{
    /// <summary>
    /// The engine's jobs, driven through WorkflowController the way a front end drives it.
    /// </summary>
    public class FormTests
    {
        internal static WorkflowController Start(string json = null)
        {
            var workflow = new WorkflowController(json ?? File.ReadAllText("form.json"));
            workflow.Start();
            return workflow;
        }

        /// <summary>
        /// Single throws when the current page has no field of that name, or more than one, so a
        /// misspelled name fails the test at once.
        /// </summary>
        internal static CustomField Field(WorkflowController workflow, string name) =>
            workflow.CurrentPage.Fields.Single(field => field.Name == name);

        /// <summary>
        /// Writes with Actor.Element, the same path an on-screen element takes when the user edits
        /// a value.
        /// </summary>
        internal static void Set(WorkflowController workflow, string name, object value) =>
            Field(workflow, name).UpdateValue(value, Actor.Element);

        [Fact]
        public void WalksTheWorkflowAlongTheSwitchBranch()
        {
            var workflow = Start();
            Assert.Equal("p1", workflow.CurrentPage.PageName);
            Assert.Equal("Ana", Field(workflow, "name").Value);

            // With kind "a" the walk goes p1, p2, picture-1. With kind "b" it skips p2, and the
            // navigation state lists only the pages actually visited.
            Set(workflow, "kind", "a");
            workflow.Next();
            Assert.Equal("p2", workflow.CurrentPage.PageName);
            workflow.Next();
            Assert.Equal("picture-1", workflow.CurrentPage.PageName);
            Assert.True(workflow.IsLastPage);

            var other = Start();
            Set(other, "kind", "b");
            other.Next();
            Assert.Equal(new[] { "p1", "picture-1" }, other.GetNavigationState());
        }

        [Fact]
        public void RequiredFieldStopsNext()
        {
            var workflow = Start();
            var failed = false;
            // The handler must be attached before Next, because Next is what raises the event.
            workflow.CurrentPage.ValidationFailed += (sender, args) => failed = true;

            // An empty string counts as a missing required answer: Next stays on p1 and records
            // exactly one error, for this field.
            Set(workflow, "name", "");
            workflow.Next();

            Assert.True(failed);
            Assert.Equal("p1", workflow.CurrentPage.PageName);
            Assert.Equal("name", Assert.Single(workflow.CurrentPage.Errors).FieldName);
        }

        [Fact]
        public void ComputedFieldsFollowTheirInputs()
        {
            var workflow = Start();
            // The asserts show plus following qty plus one: 12 gives 13, 3 gives 4, and 123456788
            // gives 123456789 exactly as a double.
            Set(workflow, "qty", "12");
            Set(workflow, "uf", "L");
            var items = (RepeatGroupField)Field(workflow, "items");
            // Add returns the new row. Its fields 0 and 1 are inputs and field 2 is computed from
            // them: 2 and 2.5 give 5, and the group total is also 5.
            var item = items.Add();
            item.Fields[0].UpdateValue("2", Actor.Element);
            item.Fields[1].UpdateValue("2.5", Actor.Element);

            Assert.Equal(13d, Field(workflow, "plus").Value);
            Assert.Equal("big", Field(workflow, "size").Value);
            Assert.Equal(new object[] { "Lisboa", "Sintra" }, ((BaseChoiceField)Field(workflow, "names")).Values);
            Assert.Equal(new object[] { "L", "P" }, ((BaseChoiceField)Field(workflow, "ufs")).Values);
            Assert.Equal(5d, item.Fields[2].Value);
            Assert.Equal(5d, Field(workflow, "items_total").Value);

            Set(workflow, "qty", "3");
            Assert.Equal(4d, Field(workflow, "plus").Value);
            Assert.Equal("small", Field(workflow, "size").Value);
            Set(workflow, "qty", "123456788");
            Assert.Equal(123456789d, Field(workflow, "plus").Value);

            // the items after a removed one move up, and their fields with them
            var second = items.Add();
            second.Fields[0].UpdateValue("1", Actor.Element);
            second.Fields[1].UpdateValue("4", Actor.Element);
            // After the first row is removed, the second row (1 and 4, giving 4) moves to index 0,
            // and the total drops from 9 to 4.
            items.Remove(item);
            Assert.Equal(4d, Field(workflow, "items_total").Value);
        }

        /// <summary>
        /// Trigger handler that records the arguments it receives. Handle waits 10 ms before
        /// storing them, so a non-null Received right after evaluation shows that the evaluation
        /// waited for the handler to finish.
        /// </summary>
        internal class Macro : IMacroCallHandler
        {
            public string TriggerType => "on_complete";
            public IDictionary<string, string> Arguments { get; } = new Dictionary<string, string> { ["AppointmentName"] = "Visita" };
            public object[] Received { get; private set; }

            public async Task Handle(object[] arguments)
            {
                await Task.Delay(10);
                Received = arguments;
            }
        }

        [Fact]
        public void CallReachesTheRegisteredHandlerWithItsArguments()
        {
            var workflow = Start();
            var macro = new Macro();
            // The form's on_complete expression calls the trigger by this key. Its Arguments map
            // supplies the first argument, "Visita".
            workflow.Context.AddTriggers(new Dictionary<string, IMacroCallHandler> { ["create_appointment"] = macro });
            Set(workflow, "qty", "7");

            var onComplete = workflow.Context.FormDefinition["app_triggers"]["on_complete"];
            var result = Expression.ParseSingle(workflow.Context, onComplete).Evaluate("on_complete");

            Assert.Equal(true, result);
            // The second argument comes from qty. It was set as the string "7" and arrives as the
            // integer 7.
            Assert.Equal(new object[] { "Visita", 7 }, macro.Received);
        }

        [Fact]
        public void SubmitReportGivesTheValuesAndTheMedia()
        {
            var workflow = Start();
            // Kind "b" makes Next go straight to picture-1, where the photo field is.
            Set(workflow, "kind", "b");
            workflow.Next();
            Set(workflow, "photo", "QUJD");
            var submitted = false;
            workflow.ReportSubmitted += (sender, args) => submitted = true;

            workflow.SubmitReport();

            // The result is grouped by page name. The photo field's own entry holds the media
            // type, while its data sits under media, then page, then field.
            var result = JObject.Parse(workflow.Context.GetResultData());
            Assert.True(submitted && workflow.IsFormSubmitted);
            Assert.Equal("b", (string)result["p1"]["kind"]);
            Assert.Equal("image/jpeg", (string)result["picture-1"]["photo"]);
            Assert.Equal("QUJD", (string)result["media"]["picture-1"]["photo"]);
        }

        [Fact]
        public void ReopeningFromSavedAnswersRestoresValuesMediaAndStrokes()
        {
            var workflow = Start();
            Set(workflow, "kind", "b");
            workflow.Next();
            Set(workflow, "photo", "QUJD");
            var strokes = new[] { new[] { new Point { X = 1.5, Y = 2 }, new Point { X = 3, Y = 4 } } };
            ((SignatureField)Field(workflow, "sig")).Strokes = strokes;

            // The saved answers replace the definition's context key, so the new controller starts
            // with those values already filled in.
            var definition = JObject.Parse(File.ReadAllText("form.json"));
            definition["context"] = workflow.Context.GetFormAnswer();
            var reopened = Start(definition.ToString());
            // GoToPage jumps straight to the photo page without walking p1's branch.
            reopened.GoToPage("picture-1");

            Assert.Equal("picture-1", reopened.CurrentPage.PageName);
            Assert.Equal("QUJD", ((PhotoField)Field(reopened, "photo")).MediaData);
            Assert.Equal(strokes, ((SignatureField)Field(reopened, "sig")).Strokes);
        }
    }
}
