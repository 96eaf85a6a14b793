// The phone's screen, as text: it shows the page on top (title, labels, fields, buttons, list rows, map pins, menu, toolbar,
// tabs, alerts and action sheets) and takes commands (README "The app on the phone stand-in"):
//   tap <text> | type <field> = <text> | back | wait <seconds or text> | pause | resume | hangup | scroll | screen
// Tests drive it in-process through Render() and Execute(line); the launcher through RunConsole.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using TextView = Android.Widget.TextView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace PhoneStandIn
{
    /// <summary>
    /// Shows the Xamarin.Forms app on view as lines of text and carries out text commands against
    /// it, reading and changing its elements through UiThread.Run. Show subscribes to the alert and
    /// action-sheet messages and makes Sync the UI thread's idle hook, so each idle sends Appearing
    /// and Disappearing to the pages that entered or left the chain of pages on view. Build walks
    /// that chain into Items, each holding a printed line, a name and an optional tap or type
    /// action. Render prints those items, and Execute's verbs pick an item by exact, then prefix,
    /// then substring match on its name, retrying for up to 10 s before acting. While a dialog is
    /// pending, every other item loses its actions until one of the dialog's buttons or "back"
    /// answers it, and RunConsole reprints the screen after each command and, between commands,
    /// every 300 ms when it has changed.
    /// </summary>
    public sealed class Screen
    {
        public static Screen Current { get; } = new Screen();

        Application app;
        Activity activity;
        readonly List<object> dialogs = new List<object>();
        HashSet<Page> shown = new HashSet<Page>();
        readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        Screen() { }

        /// <summary>The application on the screen (set by LoadApplication).</summary>
        public Application App => app;

        /// <summary>The innermost page on view: the top modal page, or the current page inside the main page.</summary>
        public Page TopPage => UiThread.Run(() => Chain().LastOrDefault()).Result;

        internal void Show(Application application, Activity owner)
        {
            app = application;
            activity = owner;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (_, a) => dialogs.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (_, a) => dialogs.Add(a));
            UiThread.Idle = Sync;
            application.DescendantAdded += (_, e) =>
            {
                // The handler is removed before it is added, so a scroll view that is added again
                // still gets only one handler.
                if (e.Element is ScrollView scroll) { scroll.ScrollToRequested -= ScrollTo; scroll.ScrollToRequested += ScrollTo; }
            };
            Sync();
        }

        /// <summary>A scroll view scrolls at once and says so (its ScrollToAsync waits for that).</summary>
        static void ScrollTo(object sender, ScrollToRequestedEventArgs e)
        {
            var scroll = (IScrollViewController)sender;
            // Only a position request moves the offset, and nothing is animated. A request to
            // scroll to an element only reports the scroll as finished, whereas Xamarin.Forms on
            // Android scrolls that element into view.
            if (e.Mode == ScrollToMode.Position) scroll.SetScrolledPosition(e.ScrollX, e.ScrollY);
            scroll.SendScrollFinished();
        }

        /// <summary>The pages on view, outermost first.</summary>
        List<Page> Chain()
        {
            if (app?.MainPage == null) return new List<Page>();
            var modals = app.NavigationProxy.ModalStack;
            return Chain(modals.Count > 0 ? modals[^1] : app.MainPage);
        }

        static bool IsPopup(Page page)
        {
            for (var type = page.GetType(); type != null; type = type.BaseType)
                if (type.FullName == "Rg.Plugins.Popup.Pages.PopupPage") return true;
            return false;
        }

        /// <summary>The pages on view from <paramref name="root"/> inwards.</summary>
        static List<Page> Chain(Page root)
        {
            var chain = new List<Page>();
            for (var page = root; page != null;)
            {
                chain.Add(page);
                if (page is FlyoutPage flyout) chain.Add(flyout.Flyout);
                page = page switch
                {
                    NavigationPage nav => nav.CurrentPage,
                    FlyoutPage flyout2 => flyout2.Detail,
                    TabbedPage tabs => tabs.CurrentPage,
                    _ => null,
                };
            }
            return chain;
        }

        /// <summary>What a platform does for the pages it shows: enables them and sends Appearing/Disappearing.</summary>
        void Sync()
        {
            var chain = Chain();
            // A popup floats over the page beneath it, which stays on view (no Disappearing/Appearing for it).
            var modals = app.NavigationProxy.ModalStack;
            for (int i = modals.Count - 1; i >= 0 && IsPopup(modals[i]); i--)
                chain.AddRange(Chain(i > 0 ? modals[i - 1] : app.MainPage));
            // Pages are enabled and sent Appearing here without being measured or laid out, so
            // sizes and layout events stay at their unset values, unlike on a device.
            foreach (var page in chain.Where(p => !p.IsPlatformEnabled)) page.IsPlatformEnabled = true;
            foreach (var page in shown.Where(p => !chain.Contains(p))) page.SendDisappearing();
            foreach (var page in chain.Where(p => !shown.Contains(p))) page.SendAppearing();
            shown = chain.ToHashSet();
        }

        internal bool SendBackButtonPressed()
        {
            var modals = app.NavigationProxy.ModalStack;
            if (modals.Count == 0) return app.MainPage?.SendBackButtonPressed() == true;
            if (!modals[^1].SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
            return true;
        }

        sealed class Item
        {
            public string Line, Name;
            public bool IsText, InMenu;
            public Action Tap;
            public Action<string> Type;
        }

        /// <summary>The screen as text.</summary>
        public string Render() => UiThread.Run(() => string.Join("\n", Build().Where(i => i.Line != null).Select(i => i.Line))).Result;

        /// <summary>The native lists on view (from the app's list renderers), for "scroll".</summary>
        readonly List<(Android.Widget.AbsListView Native, int Rows)> nativeLists = new List<(Android.Widget.AbsListView, int)>();

        List<Item> Build()
        {
            nativeLists.Clear();
            var items = new List<Item>();
            var chain = Chain();
            if (chain.Count == 0) { items.Add(new Item { Line = "(nothing on the screen)" }); return items; }
            var top = chain[^1];
            var title = chain.AsEnumerable().Reverse().Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            items.Add(new Item { Line = $"== {title} ==  [{top.GetType().Name}{(app.NavigationProxy.ModalStack.Count == 0 ? "" : IsPopup(top) ? ", popup" : ", modal")}]" });
            foreach (var page in chain)
            {
                if (page is FlyoutPage flyout) Inline(items, "menu", Visit(flyout.Flyout, new List<Item>()).Select(i => Opening(flyout, i)).ToList());
                if (page is TabbedPage tabs)
                    Inline(items, "tabs", tabs.Children.Select(t => new Item { Line = t == tabs.CurrentPage ? "*" + t.Title + "*" : t.Title, Name = t.Title, Tap = () => tabs.CurrentPage = t }).ToList());
            }
            Inline(items, "toolbar", chain.SelectMany(p => p.ToolbarItems).Where(t => t.IsEnabled)
                .Select(t => new Item { Line = "(" + t.Text + ")", Name = t.Text, Tap = ((IMenuItemController)t).Activate }).ToList());
            Visit(top, items);
            if (dialogs.Count > 0) Dialog(dialogs[^1], items);
            return items;
        }

        /// <summary>A menu item is tapped with the flyout open: the user opens it first (the app reads its badges then).</summary>
        static Item Opening(FlyoutPage flyout, Item item)
        {
            var tap = item.Tap;
            if (tap != null) item.Tap = () => { flyout.IsPresented = true; tap(); };
            return item;
        }

        static void Inline(List<Item> items, string label, List<Item> inline)
        {
            if (inline.Count == 0) return;
            items.Add(new Item { Line = label + ": " + string.Join(" / ", inline.Where(i => i.Line != null).Select(i => i.Line.Trim().TrimStart('-', ' '))) });
            foreach (var i in inline) { i.Line = null; i.InMenu = label == "menu"; }
            items.AddRange(inline);
        }

        /// <summary>A dialog over the page: only its buttons can be tapped.</summary>
        void Dialog(object dialog, List<Item> items)
        {
            foreach (var item in items) { item.Tap = null; item.Type = null; }
            int first = items.Count;
            void Button(string text, Action answer)
            {
                if (text != null) items.Add(new Item { Name = text, Tap = () => { dialogs.Remove(dialog); answer(); } });
            }
            if (dialog is AlertArguments alert)
            {
                items.Add(new Item { Line = "+-- " + alert.Title });
                if (!string.IsNullOrEmpty(alert.Message)) items.Add(new Item { Line = "| " + alert.Message.Replace("\n", "\n| ") });
                Button(alert.Cancel, () => alert.SetResult(false));
                Button(alert.Accept, () => alert.SetResult(true));
            }
            else if (dialog is ActionSheetArguments sheet)
            {
                items.Add(new Item { Line = "+-- " + (sheet.Title ?? "choose") });
                foreach (var b in (sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Destruction).Append(sheet.Cancel))
                    Button(b, () => sheet.SetResult(b));
            }
            items.Add(new Item { Line = "| " + string.Join(" ", items.Skip(first).Where(i => i.Tap != null).Select(i => "(" + i.Name + ")")) });
        }

        List<Item> Visit(Element element, List<Item> items, Action inheritedTap = null)
        {
            string lastLabel = null;
            Walk(element, items, inheritedTap, ref lastLabel);
            return items;
        }

        void Walk(Element element, List<Item> items, Action tap, ref string lastLabel)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer gesture)
                tap = () => gesture.SendTapped(view);
            var renderer = element is VisualElement v2 ? Renderer(v2) : null;
            string name = lastLabel;
            // A star bar (a native RatingBar behind the app's renderer): typing a number taps that star.
            if (renderer?.GetType().GetProperty("Control")?.GetValue(renderer) is Android.Widget.RatingBar stars)
            {
                name = "rating";
                Add($"{stars.Rating:0} of {stars.NumStars}", v => stars.Rating = float.Parse(v, CultureInfo.InvariantCulture));
                return;
            }
            switch (element)
            {
                case Label label:
                    // Icon-font glyphs (private use area) show nothing here.
                    var text = new string((label.FormattedText?.ToString() ?? label.Text ?? "").Where(c => c < '\ue000' || c > '\uf8ff').ToArray()).Trim();
                    if (text.Length == 0) return;
                    items.Add(new Item { Line = "  " + text.Replace("\n", "\n  "), Name = text, IsText = true, Tap = tap });
                    lastLabel = text;
                    return;
                case Button button:
                    items.Add(new Item { Line = $"  ({button.Text}){(button.IsEnabled ? "" : " disabled")}", Name = button.Text, Tap = button.IsEnabled ? ((IButtonController)button).SendClicked : null });
                    return;
                case ImageButton imageButton:
                    var id = imageButton.AutomationId ?? (imageButton.Source as FileImageSource)?.File;
                    items.Add(new Item { Line = $"  ({id})", Name = id, Tap = ((IButtonController)imageButton).SendClicked });
                    return;
                case InputView input:
                    Field(items, (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder ?? name, input, renderer);
                    return;
                case Switch toggle:
                    Add(toggle.IsToggled ? "on" : "off", v => toggle.IsToggled = On(v), () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox check:
                    Add(check.IsChecked ? "x" : " ", v => check.IsChecked = On(v), () => check.IsChecked = !check.IsChecked);
                    return;
                case Picker picker:
                    name = string.IsNullOrEmpty(picker.Title) ? name : picker.Title;
                    Add($"{(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")} v {string.Join(" | ", picker.Items)}", v => picker.SelectedIndex = Index(picker.Items, v));
                    return;
                case DatePicker date:
                    Add($"{date.Date:yyyy-MM-dd}", v => date.Date = DateTime.Parse(v, CultureInfo.InvariantCulture));
                    return;
                case TimePicker time:
                    // A date and a time picker under one label: the time is "<label> time".
                    if (items.LastOrDefault() is Item before && before.Name == name && before.Type != null) name += " time";
                    Add($"{time.Time:hh\\:mm}", v => time.Time = TimeSpan.Parse(v, CultureInfo.InvariantCulture));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) items.Add(new Item { Line = "  (busy...)" });
                    return;
                case ProgressBar progress:
                    items.Add(new Item { Line = $"  [progress {progress.Progress:P0}]" });
                    return;
                case Xamarin.Forms.ListView list:
                    if (renderer?.GetType().GetProperty("Control")?.GetValue(renderer) is Android.Widget.AbsListView native) nativeLists.Add((native, ((IReadOnlyCollection<Cell>)((ITemplatedItemsView<Cell>)list).TemplatedItems).Count));
                    Rows(list, items);
                    return;
                case Xamarin.Forms.Maps.Map map:
                    foreach (var pin in map.Pins)
                        items.Add(new Item { Line = $"  (pin {pin.Label} at {pin.Position.Latitude:0.####}, {pin.Position.Longitude:0.####})", Name = pin.Label, Tap = pin.SendMarkerClick });
                    return;
                case Image when tap != null:
                    items.Add(new Item { Line = "  (image)", Name = "image", Tap = tap });
                    return;
                case Image { Source: StreamImageSource }:
                    items.Add(new Item { Line = "  [picture]" });
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, items, tap, ref lastLabel);

            void Add(string value, Action<string> type, Action toggle = null) =>
                items.Add(new Item { Line = $"  [{name}: {value}]", Name = name, Type = type, Tap = toggle });
        }

        static bool On(string s) => s.Trim().ToLowerInvariant() is "on" or "true" or "yes" or "x" or "1";

        static int Index(IList<string> options, string s)
        {
            int i = options.ToList().FindIndex(o => string.Equals(o, s.Trim(), StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new ArgumentException($"no option \"{s}\" (options: {string.Join(" | ", options)})");
        }

        /// <summary>A text field; its native control (when the app has a renderer for it) may refuse typing, take
        /// taps and show an error, as on the phone.</summary>
        void Field(List<Item> items, string name, InputView input, IVisualElementRenderer renderer)
        {
            var native = renderer?.GetType().GetProperty("Control")?.GetValue(renderer) as TextView;
            var value = input.Text ?? "";
            bool password = input is Entry { IsPassword: true };
            items.Add(new Item
            {
                Line = $"  [{name}: {(password ? new string('*', value.Length) : value)}]" + (native?.Error is string error ? "  ! " + error : ""),
                Name = name,
                Tap = native == null ? null : () => native.PerformClick(),
                Type = s =>
                {
                    if (input.IsReadOnly || native?.Focusable == false) throw new ArgumentException($"\"{name}\" is read-only");
                    input.Text = s;
                    if (input is SearchBar search) ((ISearchBarController)search).OnSearchButtonPressed();
                },
            });
        }

        IVisualElementRenderer Renderer(VisualElement element)
        {
            if (renderers.TryGetValue(element, out var renderer)) return renderer;
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) return null;
            // A renderer is made only for an element that the text walk reaches. The weak table
            // keeps it for as long as the element lives, so later renders reuse it. Unlike the
            // real platform, nothing here lays out or draws it.
            renderer = (IVisualElementRenderer)Activator.CreateInstance(type, activity);
            renderers.Add(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        void Rows(Xamarin.Forms.ListView list, List<Item> items)
        {
            if (list.Header is View header) Visit(header, items);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var title = group.Name ?? CellText(group.HeaderContent, new List<Item>());
                    if (!string.IsNullOrEmpty(title)) items.Add(new Item { Line = "  [" + title + "]" });
                    for (int i = 0; i < ((IReadOnlyCollection<Cell>)group).Count; i++)
                        Row(items, ((IReadOnlyList<Cell>)group)[i], list, g, i);
                }
            else
                for (int i = 0; i < ((IReadOnlyCollection<Cell>)templated).Count; i++)
                    Row(items, ((IReadOnlyList<Cell>)templated)[i], list, -1, i);
            if (list.IsRefreshing) items.Add(new Item { Line = "  (refreshing...)" });
            if (list.Footer is View footer) Visit(footer, items);
        }

        void Row(List<Item> items, Cell cell, Xamarin.Forms.ListView list, int group, int index)
        {
            var inner = new List<Item>();
            var text = CellText(cell, inner);
            // A tap on the row reaches a gesture on its content first, as a finger would.
            Action tap = inner.FirstOrDefault(i => i.IsText && i.Tap != null)?.Tap
                ?? (() => { if (group < 0) list.NotifyRowTapped(index, cell); else list.NotifyRowTapped(group, index, cell); });
            if (text.Length > 0 || tap != null) items.Add(new Item { Line = "  - " + text, Name = text, Tap = cell.IsEnabled ? tap : null });
            // Each tappable text inside the row (e.g. one of a day's appointments) is tapped by its own text.
            if (cell.IsEnabled) items.AddRange(inner.Where(i => i.IsText && i.Tap != null).Select(i => new Item { Name = i.Name, Tap = i.Tap }));
            Controls(items, inner);
        }

        string CellText(Cell cell, List<Item> inner)
        {
            switch (cell)
            {
                case TextCell t: return string.IsNullOrEmpty(t.Detail) ? t.Text : t.Text + " | " + t.Detail;
                case SwitchCell s:
                    inner.Add(new Item { Line = $"  [{s.Text}: {(s.On ? "on" : "off")}]", Name = s.Text, Tap = () => s.On = !s.On, Type = v => s.On = On(v) });
                    return s.Text;
                case EntryCell e:
                    inner.Add(new Item { Line = $"  [{e.Label ?? e.Placeholder}: {e.Text}]", Name = e.Label ?? e.Placeholder, Type = v => e.Text = v });
                    return e.Label;
                case ViewCell v when v.View != null:
                    return Text(Visit(v.View, inner));
                default: return cell?.ToString() ?? "";
            }
        }

        static string Text(List<Item> inner) => string.Join(" | ", inner.Where(i => i.IsText).Select(i => i.Line.Trim()));

        /// <summary>The buttons and fields inside a row, shown under it.</summary>
        static void Controls(List<Item> items, List<Item> inner) =>
            items.AddRange(inner.Where(i => !i.IsText && (i.Tap != null || i.Type != null)).Select(i => { i.Line = "  " + i.Line; return i; }));

        /// <summary>Runs one command and completes when the app is idle again.</summary>
        public async Task Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    await Act(rest, "tap", i => i.Tap != null, i => i.Tap());
                    break;
                case "type":
                    int eq = rest.IndexOf('=');
                    if (eq < 0) throw new ArgumentException("type <field> = <text>");
                    var value = rest.Substring(eq + 1).Trim();
                    await Act(rest.Substring(0, eq).Trim(), "type into", i => i.Type != null, i => i.Type(value));
                    break;
                case "back":
                    await UiThread.Run(Back);
                    break;
                case "wait":
                    if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                        await Task.Delay(TimeSpan.FromSeconds(seconds));
                    else if (!await WaitFor(rest, TimeSpan.FromSeconds(30)))
                        throw new ArgumentException($"\"{rest}\" did not appear within 30 s");
                    break;
                case "pause": await UiThread.Run(() => Phone.Background(true)); break;
                case "resume": await UiThread.Run(() => Phone.Background(false)); break;
                case "hangup": await UiThread.Run(Phone.HangUp); break;
                case "scroll": await UiThread.Run(ScrollToEnd); break;
                case "screen": break;
                default: throw new ArgumentException($"unknown command \"{verb}\" (tap, type, back, wait, pause, resume, hangup, scroll, screen)");
            }
            await UiThread.WhenIdle();
        }

        /// <summary>The user scrolls the lists on view to their last row, which comes to rest there.</summary>
        void ScrollToEnd()
        {
            Build();
            foreach (var (list, rows) in nativeLists.Where(l => l.Native.ScrollListener != null))
            {
                // Every row is reported as visible, with first 0 and both the visible count and
                // the total set to the row count. A listener that loads more rows once the last
                // one shows therefore sees the end reached, and the idle state then ends the
                // scroll.
                list.ScrollListener.OnScroll(list, 0, rows, rows);
                list.ScrollListener.OnScrollStateChanged(list, Android.Widget.ScrollState.Idle);
            }
        }

        void Back()
        {
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[^1];
                dialogs.Remove(dialog);
                if (dialog is AlertArguments alert) alert.SetResult(false);
                else if (dialog is ActionSheetArguments sheet) sheet.SetResult(sheet.Cancel);
            }
            else Phone.CurrentActivity?.OnBackPressed();
        }

        /// <summary>Acts on the item named <paramref name="name"/>; one that is not on the screen yet (a list still loading)
        /// is waited for, as a user waits, for up to 10 s.</summary>
        async Task Act(string name, string verb, Func<Item, bool> usable, Action<Item> act)
        {
            for (var until = DateTime.UtcNow.AddSeconds(10); ; await Task.Delay(100))
            {
                // The last look, after the 10 s, throws when the item is still not there.
                var last = DateTime.UtcNow >= until;
                var done = await UiThread.Run(() =>
                {
                    var item = Find(name, verb, usable, last);
                    if (item != null) act(item);
                    return item != null;
                });
                if (done) return;
            }
        }

        Item Find(string name, string verb, Func<Item, bool> usable, bool required = true)
        {
            // The page's own items come before the menu's (on a phone the menu is hidden until it is opened).
            var candidates = Build().Where(i => usable(i) && !string.IsNullOrEmpty(i.Name)).OrderBy(i => i.InMenu).ToList();
            return candidates.FirstOrDefault(i => string.Equals(i.Name.Trim(), name, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(i => i.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(i => i.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
                ?? (required ? throw new ArgumentException($"nothing named \"{name}\" to {verb} (there is: {string.Join(", ", candidates.Select(i => i.Name))})") : null);
        }

        /// <summary>Waits until the screen shows <paramref name="text"/>; false after the timeout.</summary>
        public async Task<bool> WaitFor(string text, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (!Render().Contains(text, StringComparison.OrdinalIgnoreCase))
            {
                if (DateTime.UtcNow > until) return false;
                await Task.Delay(100);
            }
            return true;
        }

        /// <summary>The console: prints the screen after each change and runs the commands read from input.</summary>
        public async Task RunConsole(TextReader input, TextWriter output)
        {
            string shown = null;
            int notesShown = 0;
            var gate = new object();
            void Print(bool always)
            {
                lock (gate)
                {
                    for (; notesShown < Phone.Notes.Count; notesShown++) output.WriteLine("(phone) " + Phone.Notes[notesShown]);
                    var text = Render();
                    if (always || text != shown) output.WriteLine(text + "\n");
                    shown = text;
                    output.Flush();
                }
            }
            await UiThread.WhenIdle();
            Print(true);
            bool busy = false;
            var tick = new object();
            using var watcher = new Timer(_ =>
            {
                if (Volatile.Read(ref busy) || !Monitor.TryEnter(tick)) return;
                try { Print(false); } catch (Exception e) { output.WriteLine("?? " + e.Message); } finally { Monitor.Exit(tick); }
            }, null, 300, 300);
            string line;
            while (!Phone.Closed && (line = await input.ReadLineAsync()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                Volatile.Write(ref busy, true);
                lock (gate) output.WriteLine("> " + line.Trim());
                try { await Execute(line); }
                catch (Exception e) { lock (gate) output.WriteLine("?? " + (e is AggregateException a ? a.InnerException : e).Message); }
                Print(true);
                Volatile.Write(ref busy, false);
            }
        }
    }
}
