/*
 * Regression tests that start small inline forms through FormTests' helpers. Each form carries
 * initial answers in context and a cities table in embedded_data. They check expression operators
 * (eq, in, lookup, val, call, and @value), default field settings, that a timer field is released
 * along with its form, and navigation by the walked path, by a direct jump and by "#last_page".
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CustomForms.Core.Expressions;
using CustomForms.Core.Extensions;
using CustomForms.Core.Fields;
using static CustomForms.Core.Tests.FormTests;

namespace CustomForms.Core.Tests
{
    /// <summary>
    /// Slips of the engine that gave wrong results.
    /// </summary>
    public class SlipTests
    {
        /// <summary>
        /// Doubled braces inside the interpolated strings produce literal braces. The workflow and
        /// pages arguments are pasted inside objects, while context is pasted as-is and defaults to
        /// an empty answer set.
        /// </summary>
        private static string Form(string workflow, string pages, string context = "{}") =>
            $"{{\"context\":{context},\"embedded_data\":{{\"cities\":[{{\"id\":1,\"name\":\"Lisboa\"}},{{\"id\":2,\"name\":\"Porto\"}}]}}," +
            $"\"workflow\":{{{workflow}}},\"pages\":{{{pages}}}}}";

        /// <summary>
        /// Page definition holding a single photo field named photo, reused for both photo pages.
        /// </summary>
        private const string Photo = "{\"fields\":[{\"type\":\"photo\",\"name\":\"photo\"}]}";

        [Fact]
        public void ExpressionsCompareNumbersAndValuesAndWaitForCalls()
        {
            // The context starts n at 1 and values at 2, so the computed fields are evaluated from
            // saved answers before any edit. Lookup finds the cities rows whose id equals n and
            // takes their name, so n = 1 gives one option.
            var workflow = Start(Form("\"#start\":\"#p1\",\"p1\":\"end\"", "\"p1\":{\"fields\":[" +
                "{\"type\":\"integer\",\"name\":\"n\"}," +
                "{\"type\":\"boolean\",\"name\":\"is_one\",\"value\":[\"eq\",\"$p1.n\",1]}," +
                "{\"type\":\"boolean\",\"name\":\"in_list\",\"value\":[\"in\",\"$p1.n\",[1,2]]}," +
                "{\"type\":\"multiple-choice\",\"name\":\"city\",\"options_data\":[\"lookup\",\"$p1.n\",\"id\",\"cities\",\"name\"]}," +
                "{\"type\":\"text\",\"name\":\"code\",\"readonly\":[\"eq\",\"@value\",\"locked\"]}," +
                "{\"type\":\"integer\",\"name\":\"values\"}," +
                "{\"type\":\"boolean\",\"name\":\"two_values\",\"value\":[\"eq\",\"$p1.values\",2]}]}", "{\"p1\":{\"n\":1,\"values\":2}}"));
            // readonly compares the field's own value through @value, so writing "locked" makes
            // the field read-only.
            Set(workflow, "code", "locked");

            Assert.Equal(true, Field(workflow, "is_one").Value);
            Assert.Equal(true, Field(workflow, "two_values").Value);
            Assert.Equal(true, Field(workflow, "in_list").Value);
            Assert.Equal(new object[] { "Lisboa" }, ((BaseChoiceField)Field(workflow, "city")).Values);
            Assert.True(Field(workflow, "code").IsReadOnly);

            var macro = new Macro();
            // Assigning into Triggers directly registers the handler without AddTriggers.
            workflow.Context.Triggers["go"] = macro;
            var call = Factory.CreateNode(workflow.Context, Newtonsoft.Json.Linq.JArray.Parse("[\"and\",[\"call\",\"go\",1],true]"));
            Assert.Equal(true, call.Evaluate("p1"));
            // Received is already set when Evaluate returns, so the and-node waited for the call's
            // delayed handler.
            Assert.Equal(new object[] { 1 }, macro.Received);
        }

        [Fact]
        public void EmptyListsValuesAndMissingHeightsKeepTheFormWorking()
        {
            var workflow = Start(Form("\"#start\":\"#p1\",\"p1\":\"end\"", "\"p1\":{\"fields\":[" +
                "{\"type\":\"signature\",\"name\":\"sign\"}," +
                "{\"type\":\"text\",\"name\":\"note\"}," +
                "{\"type\":\"boolean\",\"name\":\"in_none\",\"value\":[\"in\",\"$p1.note\",[]]}," +
                "{\"type\":\"text\",\"name\":\"copy\",\"value\":[\"val\",false,\"$p1.note\"]}]}"));

            // Setting "x" and then null checks that copy clears again instead of keeping "x".
            Set(workflow, "note", "x");
            Set(workflow, "note", null);

            // The signature field was given no height, so it falls back to 100.
            Assert.Equal(100f, ((SignatureField)Field(workflow, "sign")).Height);
            // Membership in an empty list evaluates to false rather than failing.
            Assert.Equal(false, Field(workflow, "in_none").Value);
            Assert.Null(Field(workflow, "copy").Value);
        }

        private static readonly string TimerForm = Form("\"#start\":\"#p1\",\"p1\":\"end\"",
            "\"p1\":{\"fields\":[{\"type\":\"timer\",\"name\":\"time\",\"interval\":10,\"label-format\":\"{0}\"}]}");

        [Fact]
        public async Task TimerTicksAndStopsWithItsForm()
        {
            // After about 100 ms of waiting, the timer's TIMER entry must hold a time later than
            // DateTime.MinValue.
            var shown = (TimerField)Field(Start(TimerForm), "time");
            await Task.Delay(100);
            Assert.True(shown.Value.Value<DateTime>(TimerField.TIMER) > DateTime.MinValue);
            shown.StopTimer();

            // a form that nothing holds any more lets its timer go
            var timer = StartedTimer();
            // Forces up to 10 collections, with finalizers and a 50 ms pause each time. The loop
            // stops early once the field is gone.
            for (var i = 0; i < 10 && timer.IsAlive; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(50);
            }
            Assert.False(timer.IsAlive);
        }

        /// <summary>
        /// Kept out of line so that neither the controller nor the field stays referenced from the
        /// test's own frame while it collects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference StartedTimer() => new WeakReference(Field(Start(TimerForm), "time"));

        [Fact]
        public void NavigationFollowsTheWalkedPath()
        {
            // back and branching elsewhere: the state is the path walked
            var branching = Start(Form("\"#start\":\"#p1\",\"p1\":[\"switch\",[[\"eq\",\"$p1.k\",\"a\"],\"#p2\"],[true,\"#p3\"]],\"p2\":\"#p3\",\"p3\":\"end\"",
                "\"p1\":{\"fields\":[{\"type\":\"text\",\"name\":\"k\"}]},\"p2\":{\"fields\":[]},\"p3\":{\"fields\":[]}"));
            Set(branching, "k", "a");
            // The visit to p2 is undone by Previous. After k becomes "b", the path is p1 then p3,
            // and Previous from p3 returns to p1, not p2.
            branching.Next();
            branching.Previous();
            Set(branching, "k", "b");
            branching.Next();
            Assert.Equal(new[] { "p1", "p3" }, branching.GetNavigationState());
            branching.Previous();
            Assert.Equal("p1", branching.CurrentPage.PageName);

            // the menu leaves out the second photo page, the workflow does not
            var photos = "\"#start\":\"#p1\",\"p1\":\"#picture-1\",\"picture-1\":\"#picture-2\",\"picture-2\":\"#p4\",\"p4\":\"end\"";
            var pages = $"\"p1\":{{\"fields\":[]}},\"picture-1\":{Photo},\"picture-2\":{Photo},\"p4\":{{\"fields\":[]}}";
            var jump = Start(Form(photos, pages, "{\"picture-1\":{\"photo\":\"image/jpeg\"},\"picture-2\":{\"photo\":\"image/jpeg\"}}"));
            // Both photo pages already have answers in context, so the jump to p4 goes through.
            jump.GoToPage("p4");
            Assert.Equal("p4", jump.CurrentPage.PageName);

            // "#last_page": the first photo page without its required answers, with or without required_fields
            var required = pages.Replace("\"picture-2\":{", "\"picture-2\":{\"required_fields\":{\"photo\":true},");
            // The Replace adds required_fields to picture-2 only. Picture-2 has an "other" answer
            // but no photo, so "#last_page" stops there.
            var last = Start(Form(photos, required, "{\"picture-1\":{\"photo\":\"image/jpeg\"},\"picture-2\":{\"other\":1}}"));
            last.GoToPage("#last_page");
            Assert.Equal("picture-2", last.CurrentPage.PageName);
            // Without required_fields, picture-2 has no saved answers at all and is still the page
            // chosen.
            var noRequired = Start(Form(photos, pages, "{\"picture-1\":{\"photo\":\"image/jpeg\"}}"));
            noRequired.GoToPage("#last_page");
            Assert.Equal("picture-2", noRequired.CurrentPage.PageName);
        }
    }
}
