// The phone's part: starts the app as Android starts it (the launcher activity's OnCreate), shows
// the current screen as text and what the app handed to the phone, turns each input line into a
// touch, and runs the scheduled jobs and taps the notifications as the phone does. No app logic
// goes in here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.App.Job;
using Android.Content;
using Plugin.Badge.Abstractions;
using Plugin.Share;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using Application = Xamarin.Forms.Application;

namespace RennoTo.Example
{
    /// <summary>
    /// The phone's UI thread: what the app posts to it (the rest of its awaits, the exceptions of
    /// its async void handlers) runs one at a time on the launcher's thread.
    /// </summary>
    class UiThread : SynchronizationContext
    {
        public static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback d, object state)
        {
            Work.Add(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public static void RunFor(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            Action action;
            while (DateTime.Now < end && Work.TryTake(out action, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                Run(action);
            }
        }

        public static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine("! " + ex.GetType().Name + ": " + ex.Message + " " + ex.StackTrace?.Split('\n')[0].Trim());
            }
        }
    }

    static class Program
    {
        static readonly Queue<string> lines = new Queue<string>();

        static readonly Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);

        /// <summary>What the app handed to the phone that was already printed: notifications, and a count of each list.</summary>
        static readonly HashSet<Notification> told = new HashSet<Notification>();
        static readonly Dictionary<string, int> printed = new Dictionary<string, int>();

        /// <summary>The view an empty list shows, made from its template once, as the platform does.</summary>
        static readonly Dictionary<ItemsView, (DataTemplate Template, object Context, View View)> empties = new Dictionary<ItemsView, (DataTemplate, object, View)>();

        static NotificationManager Notifications => (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);

        /// <summary>
        /// Sets up the phone before the app exists, starts the launcher activity, then loops
        /// forever: it runs the app's queued work until an input line arrives, handles that line as
        /// a command and prints the settled screen.
        /// </summary>
        static void Main()
        {
            // The phone's language is Brazilian Portuguese, as the app's users have it.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
            // StartAsync is waited on here, before UiThread is installed, so its continuations
            // never land on a queue that nothing drains yet. The resulting URL is placed in
            // RENNOTO_NET before the activity is created, and an existing value is kept as it is.
            if (Environment.GetEnvironmentVariable("RENNOTO_NET") == null)
            {
                var url = Servers.ReplacementServers.StartAsync(0).GetAwaiter().GetResult();
                Environment.SetEnvironmentVariable("RENNOTO_NET", url);
            }
            // From here on, every await the app starts on this thread resumes through
            // UiThread.Work instead of on a pool thread.
            SynchronizationContext.SetSynchronizationContext(new UiThread());
            // OnCreate gets no saved state, as on a cold start. Run prints a crash in it instead
            // of ending the program, so the main loop still starts.
            UiThread.Run(() => new Android.App.Instrumentation().CallActivityOnCreate(new Droid.MainActivity(), null));
            // The first screen gets a full second of work before Show starts checking whether the
            // screen has settled.
            Show(1000);
            // Console.ReadLine blocks, so input is read on its own thread. Each line is handed
            // over as a work item, which also wakes the main loop blocked in Work.Take. At end of
            // input, "quit" is queued. IsBackground keeps this thread from holding the process
            // open.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // The loop variable is shared by every iteration, so each closure gets its own
                    // copy of the line.
                    var command = line;
                    UiThread.Work.Add(() => lines.Enqueue(command));
                }
                UiThread.Work.Add(() => lines.Enqueue("quit"));
            }) { IsBackground = true }.Start();
            // While no line is waiting, the loop blocks on the queue and runs app work, so timers
            // and awaits keep going between commands. A line therefore waits until the work item
            // that delivered it has run.
            while (true)
            {
                while (lines.Count == 0)
                {
                    UiThread.Run(UiThread.Work.Take());
                }
                var line = lines.Dequeue().Trim();
                // With piped input, nothing is echoed to the console, so the command is printed to
                // keep each input beside its output.
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }
                // Show(0) skips the initial wait, because RunFor(0) runs nothing, and goes
                // straight to the stability check.
                UiThread.Run(() => Command(line));
                Show(0);
            }
        }

        /// <summary>
        /// Lets the app work until its screen has not changed for 300 ms (10 s at most) and prints it.
        /// </summary>
        static void Show(int first)
        {
            // The first slice has no deadline check for stability. For the startup call, the queue
            // simply drains for that long.
            UiThread.RunFor(first);
            string screen = null, last = null;
            var stable = 0;
            // The screen is rendered every 100 ms and counts as stable after three identical
            // renders following a change. For example, renders A, B, B, B, B give stable 0, 0,
            // 100, 200, 300, so the loop stops after about 500 ms. At most 100 rounds run, which
            // is 10 s, and then whatever the last render was gets printed.
            for (var waited = 0; waited < 10000 && stable < 300; waited += 100)
            {
                UiThread.RunFor(100);
                screen = Screen();
                stable = screen == last ? stable + 100 : 0;
                last = screen;
            }
            // What was handed to the phone prints above the screen it led to.
            Handed();
            Console.Write(screen);
        }

        /// <summary>
        /// Prints, one line each, what the app handed to the phone since the last screen.
        /// </summary>
        static void Handed()
        {
            List<Notification> shown;
            // The app may add notifications from other threads, so the list is copied under its
            // own lock and the loop works on that snapshot.
            lock (Notifications.Notifications)
            {
                shown = Notifications.Notifications.ToList();
            }
            // A notification's number is its 1-based position in the current list, the same number
            // TapNotification takes. told makes each notification print only once, even after
            // earlier ones are removed and its number shifts.
            for (var i = 0; i < shown.Count; i++)
            {
                if (told.Add(shown[i]))
                {
                    Console.WriteLine("[notification " + (i + 1) + "] " + shown[i].Title + ": " + shown[i].Text);
                }
            }
            // Each call pairs a kind with a formatter that turns one handed item into one line.
            // Flat joins multi-line text with " / ".
            New("shared", CrossShare.Current.Shared, m => Flat(m.Text));
            New("clipboard", Clipboard.Copied, Flat);
            // An e-mail prints as its recipients and subject, plus only the file names of its
            // attachments.
            New("e-mail", Email.Composed, m => "to " + string.Join(", ", m.To) + ", subject " + m.Subject
                + (m.Attachments.Any() ? ", attached " + string.Join(", ", m.Attachments.Select(a => System.IO.Path.GetFileName(a.FullPath))) : ""));
            New("browser", Browser.Opened, u => u);
            New("opened", Launcher.Opened, u => u);
            // A started activity is shown by its action, or by its component class when it has no
            // action, followed by its data if any.
            New("started", Context.StartedActivities, i => (i.Action ?? i.Component?.ClassName) + (i.Data == null ? "" : " " + i.Data));
        }

        /// <summary>
        /// Copies the list under its lock, then prints only the items past the count recorded for
        /// this kind, so each item prints once. The count is then set to the current length. If a
        /// list shrinks, the count follows it down, and later additions print again from there.
        /// </summary>
        static void New<T>(string kind, List<T> list, Func<T, string> line)
        {
            List<T> items;
            lock (list)
            {
                items = list.ToList();
            }
            printed.TryGetValue(kind, out var count);
            foreach (var item in items.Skip(count))
            {
                Console.WriteLine("[" + kind + "] " + line(item));
            }
            printed[kind] = items.Count;
        }

        /// <summary>
        /// Builds the screen text from top to bottom: the first pending dialog, the top popup and
        /// then the page beneath it. An exception thrown while the view tree is being changed
        /// becomes a single line, which also tells Show that the screen has not settled.
        /// </summary>
        static string Screen()
        {
            var text = new List<string>();
            try
            {
                // Names is rebuilt on each render so that the lines can show the field names of
                // the current page and popup.
                Names();
                // The dialog that answer answers; the others wait behind it.
                lock (Dialogs.Answers)
                {
                    var dialog = Dialogs.Pending.FirstOrDefault();
                    if (dialog != null)
                    {
                        text.Add("[dialog] " + dialog.Title);
                        if (!string.IsNullOrEmpty(dialog.Message))
                        {
                            text.Add("  " + Flat(dialog.Message));
                        }
                        if (dialog.Text != null)
                        {
                            text.Add("  text: " + dialog.Text);
                        }
                        // Buttons are joined with " | ". With three dialogs pending, the note
                        // reads "(2 more dialog(s) waiting)".
                        text.Add("  buttons: " + string.Join(" | ", dialog.Buttons) + (Dialogs.Pending.Count > 1 ? "  (" + (Dialogs.Pending.Count - 1) + " more dialog(s) waiting)" : ""));
                    }
                }
                // The popup is printed first because it lies over the page, but the page is still
                // described beneath it.
                var popup = TopPopup();
                if (popup != null)
                {
                    text.Add("[popup] " + Title(popup));
                    Describe(popup, text, "  ");
                }
                var page = CurrentPage();
                if (page != null)
                {
                    text.Add("[page] " + Title(page));
                    // Tabs are listed only when the current shell item has more than one section.
                    // The current section is bracketed and each section carries its badge, as in
                    // "[Home] | Orders (3)".
                    if (Shell.Current?.CurrentItem is IShellItemController tabs && tabs.GetItems().Count > 1)
                    {
                        text.Add("  tabs: " + string.Join(" | ", tabs.GetItems().Select(s => (s == Shell.Current.CurrentItem.CurrentItem ? "[" + s.Title + "]" : s.Title) + Badge(s))));
                    }
                    if (page.ToolbarItems.Count > 0)
                    {
                        // A toolbar item with no text is shown by its icon's name from Icon.
                        text.Add("  toolbar: " + string.Join(" | ", page.ToolbarItems.Select(t => string.IsNullOrEmpty(t.Text) ? Icon(t.IconImageSource) : t.Text)));
                    }
                    Describe(page, text, "  ");
                }
            }
            catch (Exception ex)
            {
                text.Add("(screen changing: " + ex.Message + ")");
            }
            return string.Join("\n", text) + "\n";
        }

        /// <summary>The badge the app set on a tab's page, as " (text)".</summary>
        static string Badge(ShellSection tab)
        {
            // When the section has no current content or that content has no page, the tab shows
            // no badge. An empty badge text is also left out.
            var page = ((IShellContentController)tab.CurrentItem)?.Page;
            return page != null && TabBadge.Badges.TryGetValue(page, out var badge) && !string.IsNullOrEmpty(badge) ? " (" + badge + ")" : "";
        }

        static string Title(Page page)
        {
            // An empty title leaves just the type, as "(SettingsPage)". Otherwise the result reads
            // "Settings (SettingsPage)".
            return (string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ") + "(" + page.GetType().Name + ")";
        }

        static string Flat(string text)
        {
            // Lines are trimmed and blank ones are dropped. For example, "Hello\n  world\n\n"
            // gives "Hello / world". Null stays null.
            return text == null ? null : string.Join(" / ", text.Split('\n').Select(l => l.Trim()).Where(l => l != ""));
        }

        static string Icon(ImageSource source)
        {
            // GetValue returns object, so == here compares references: the name is found only when
            // a public static IconFont field holds this very source object. Otherwise a
            // FontImageSource gives its glyph, and anything else gives null.
            return typeof(IconFont).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.GetValue(null) == source)?.Name ?? (source as FontImageSource)?.Glyph;
        }

        static string LabelText(Label label)
        {
            // FormattedText, when it is set, is used instead of Text.
            return Flat(label.FormattedText != null ? label.FormattedText.ToString() : label.Text);
        }

        /// <summary>The x:Name of the element (the field of the page or popup holding it), or else its StyleId.</summary>
        static string Name(Element element)
        {
            // Fields found by Names take precedence over StyleId.
            return names.TryGetValue(element, out var name) ? name : element.StyleId;
        }

        static void Names()
        {
            // The map is rebuilt from scratch, so elements of a screen that has been left no
            // longer keep their names.
            names.Clear();
            foreach (var owner in new object[] { CurrentPage(), TopPopup() })
            {
                // The types are walked from the most derived down to the first type from the
                // Xamarin.Forms assembly, so only fields the app itself declared are read. A null
                // owner, meaning no page or no popup, skips the walk.
                for (var type = owner?.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                {
                    // DeclaredOnly reads each level's fields exactly once. When two fields hold
                    // the same element, the first one seen keeps it, which means derived types
                    // come first and the page comes before the popup.
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element element && !names.ContainsKey(element))
                        {
                            names[element] = field.Name;
                        }
                    }
                }
            }
        }

        static PopupPage TopPopup()
        {
            var stack = PopupNavigation.Instance.PopupStack;
            // The last entry of the popup stack is the one on top.
            return stack.Count > 0 ? stack[stack.Count - 1] : null;
        }

        /// <summary>
        /// The page on the screen. A shell tab's page is made when it is first shown, as the
        /// platform's shell renderer does.
        /// </summary>
        static Page CurrentPage()
        {
            // The top of the main page's modal stack takes the place of the main page. The loop
            // then unwraps containers until it reaches a plain page. For example, a Shell whose
            // tab holds a NavigationPage resolves to that navigation's current page. If nothing
            // resolves, the result is null.
            var page = Application.Current?.MainPage;
            var modal = page?.Navigation.ModalStack;
            if (modal?.Count > 0)
            {
                page = modal[modal.Count - 1];
            }
            while (true)
            {
                if (page is Shell shell)
                {
                    // Before a section's content has been shown, CurrentPage is null, so the page
                    // is created through its content controller. If that is also missing, page
                    // becomes null and the next round returns null.
                    page = shell.CurrentPage ?? (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
                }
                else if (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is TabbedPage tabbed)
                {
                    page = tabbed.CurrentPage;
                }
                else if (page is FlyoutPage flyout)
                {
                    page = flyout.Detail;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>The visible elements under this one, in order; lists are not entered.</summary>
        static IEnumerable<Element> Visible(Element element)
        {
            // An invisible element hides its whole subtree, itself included.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            // An empty ItemsView yields its empty view as if it were a child. The rows are not
            // walked here; Describe prints them through Rows right after the list's own line.
            if (element is ItemsView items && EmptyView(items) is View empty)
            {
                foreach (var inner in Visible(empty))
                {
                    yield return inner;
                }
            }
            if (element is ItemsView || element is ListView)
            {
                yield break;
            }
            // The walk is lazy and runs interleaved with the caller's work, so the children are
            // copied first rather than enumerated live.
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var inner in Visible(child))
                {
                    yield return inner;
                }
            }
        }

        static void Describe(Element root, List<string> text, string indent)
        {
            foreach (var element in Visible(root))
            {
                // Elements with nothing to say, such as layouts, return null from Line and add no
                // line.
                var line = Line(element);
                if (!string.IsNullOrWhiteSpace(line))
                {
                    text.Add(indent + line);
                }
                if (element is ItemsView || element is ListView)
                {
                    Rows(element, text, indent);
                }
            }
        }

        /// <summary>
        /// One line of text per kind of element. A picker reads, for example, "Picker colorPicker
        /// "Color": Red (0 Red | 1 Blue)", and the numbers shown are the indexes that "pick" takes.
        /// An element of any other kind returns null.
        /// </summary>
        static string Line(Element element)
        {
            switch (element)
            {
                case Label label:
                    return LabelText(label);
                case Button button:
                    return "[" + button.Text + "]" + Off(button);
                case ImageButton image:
                    return "[" + Icon(image.Source) + "]";
                case InputView input:
                    return input.GetType().Name + " " + Name(input) + " \"" + input.Placeholder + "\": " + Flat(input.Text) + Off(input);
                case Switch toggle:
                    return "Switch " + Name(toggle) + ": " + (toggle.IsToggled ? "on" : "off") + Off(toggle);
                case Picker picker:
                    return "Picker " + Name(picker) + " \"" + picker.Title + "\": " + picker.SelectedItem
                        + " (" + string.Join(" | ", picker.Items.Select((item, i) => i + " " + item)) + ")" + Off(picker);
                case TextCell cell:
                    return cell.Text + " " + cell.Detail;
                case WebView web:
                    // The WebView is shown by the URL of the page it shows, followed by that
                    // page's heading when one is found.
                    var page = WebViewRenderer.Get(web);
                    return "WebView " + Name(web) + ": " + page?.Url + (Heading(page?.Html) is string heading ? " · " + heading : "");
                case ZXingBarcodeImageView barcode:
                    return "Barcode " + Name(barcode) + ": " + barcode.BarcodeValue;
                default:
                    return null;
            }
        }

        static string Off(Element element)
        {
            return Disabled(element) ? " (disabled)" : "";
        }

        /// <summary>The text of a page's first heading, or else its title.</summary>
        static string Heading(string html)
        {
            // The alternation matches whichever of an h1 or a title element comes first in the
            // HTML. Tags inside the match are then removed and the text flattened, so "<h1>Hi
            // <b>there</b></h1>" gives "Hi there". Null HTML gives no match and so null.
            var match = Regex.Match(html ?? "", "<h1[^>]*>(.*?)</h1>|<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return match.Success ? Flat(Regex.Replace(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value, "<[^>]*>", "")) : null;
        }

        /// <summary>
        /// The view an empty list shows: its EmptyView, or the one made from its EmptyViewTemplate
        /// (kept while the template and the EmptyView stay), joined to the list as the platform does.
        /// </summary>
        static View EmptyView(ItemsView list)
        {
            // When the list has no entry yet, TryGetValue leaves the tuple at its default, with
            // all three parts null.
            empties.TryGetValue(list, out var shown);
            View view = null;
            // With a template, the view made before is reused only while both the template and
            // EmptyView are the same objects; otherwise a new view is created. Either way, its
            // binding context is set to EmptyView again. Once the list has items, view stays null.
            if (Items(list).Count == 0 && list.EmptyViewTemplate != null)
            {
                view = shown.View != null && shown.Template == list.EmptyViewTemplate && shown.Context == list.EmptyView ? shown.View : (View)list.EmptyViewTemplate.CreateContent();
                view.BindingContext = list.EmptyView;
            }
            else if (Items(list).Count == 0)
            {
                view = list.EmptyView as View;
            }
            // The logical children change only when the shown view changes, so the same view is
            // never added twice. The old view is removed before the new one is added, and the
            // cache then records the new state, which is null once items appear.
            if (shown.View != view)
            {
                if (shown.View != null)
                {
                    list.RemoveLogicalChild(shown.View);
                }
                if (view != null)
                {
                    list.AddLogicalChild(view);
                }
                empties[list] = (list.EmptyViewTemplate, list.EmptyView, view);
            }
            return view;
        }

        static List<object> Items(Element list)
        {
            // Every caller passes an ItemsView or a ListView, so the cast handles the second case.
            var source = list is ItemsView view ? view.ItemsSource : ((ListView)list).ItemsSource;
            // A null source counts as no items. The copy keeps the count and the indexes
            // consistent within one call.
            return source?.Cast<object>().ToList() ?? new List<object>();
        }

        /// <summary>Each row built from the list's ItemTemplate for its item, on one line.</summary>
        static void Rows(Element list, List<string> text, string indent)
        {
            // Each item gets a freshly built row from the item's template, or from the one its
            // selector picks. The row's text is joined with " · " onto one line, as in "*2. Coffee
            // · 3.50". A leading "*" marks a selected item, and the numbers are the ones "row"
            // takes.
            var items = Items(list);
            var template = list is ItemsView view ? view.ItemTemplate : ((ListView)list).ItemTemplate;
            for (var i = 0; i < items.Count; i++)
            {
                var cells = new List<string>();
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(items[i], list) : template;
                if (chosen == null)
                {
                    // With no template, the item prints as its ToString.
                    cells.Add(items[i]?.ToString());
                }
                else
                {
                    var row = (BindableObject)chosen.CreateContent();
                    row.BindingContext = items[i];
                    Describe(row is ViewCell cell ? cell.View : (Element)row, cells, "");
                    // Clearing the context unhooks the throwaway row's bindings from the item.
                    row.BindingContext = null;
                }
                var selected = list is SelectableItemsView selectable && (selectable.SelectedItem == items[i] || selectable.SelectedItems?.Contains(items[i]) == true)
                    || list is ListView listView && listView.SelectedItem == items[i];
                text.Add(indent + (selected ? "*" : "") + (i + 1) + ". " + string.Join(" · ", cells));
            }
            // An EmptyView that is not a view and has no template is printed as its text, such as
            // a plain string. View-based empty views were already walked by Visible.
            if (items.Count == 0 && list is ItemsView empty && empty.EmptyViewTemplate == null && !(empty.EmptyView is View) && !string.IsNullOrWhiteSpace(empty.EmptyView?.ToString()))
            {
                text.Add(indent + empty.EmptyView);
            }
        }

        /// <summary>What a finger can reach: the top popup, or else the page and its toolbar.</summary>
        static IEnumerable<Element> Touchable()
        {
            // An open popup takes every touch, so the page is left out entirely. Without a popup,
            // the page's toolbar items come ahead of its views.
            var popup = TopPopup();
            if (popup != null)
            {
                return Visible(popup);
            }
            var page = CurrentPage();
            return page == null ? Enumerable.Empty<Element>() : page.ToolbarItems.Cast<Element>().Concat(Visible(page));
        }

        /// <summary>
        /// An element's name comes first, then whatever text it shows: label text, button text,
        /// menu item text or icon, image button icon, input placeholder or picker title. A key may
        /// be null when the element has no such text.
        /// </summary>
        static IEnumerable<string> Keys(Element element)
        {
            yield return Name(element);
            switch (element)
            {
                case Label label:
                    yield return LabelText(label);
                    break;
                case Button button:
                    yield return button.Text;
                    break;
                case MenuItem item:
                    yield return item.Text;
                    yield return Icon(item.IconImageSource);
                    break;
                case ImageButton image:
                    yield return Icon(image.Source);
                    break;
                case InputView input:
                    yield return input.Placeholder;
                    break;
                case Picker picker:
                    yield return picker.Title;
                    break;
            }
        }

        /// <summary>
        /// Matching ignores case. Labels are sorted after everything else, so a button and a label
        /// with the same text resolve to the button. The sort keeps tree order within each group.
        /// </summary>
        static Element Find(string key, Func<Element, bool> kind)
        {
            return Touchable().Where(kind).OrderBy(e => e is Label ? 1 : 0)
                .FirstOrDefault(e => Keys(e).Any(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The element named by the first words of the text, and the words after its name.</summary>
        static Element Find(string text, Func<Element, bool> kind, out string rest)
        {
            // Shorter prefixes are tried first. For "Name John Smith", an entry named "Name" wins
            // and rest becomes "John Smith". When the whole text names the element, rest is empty.
            var words = text.Split(' ');
            for (var n = 1; n <= words.Length; n++)
            {
                var element = Find(string.Join(" ", words.Take(n)), kind);
                if (element != null)
                {
                    rest = string.Join(" ", words.Skip(n));
                    return element;
                }
            }
            rest = null;
            return null;
        }

        static void Command(string line)
        {
            // The first word is the verb and the rest, trimmed, is the argument. A line without a
            // space is all verb with an empty argument.
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            // Names is rebuilt here because the screen may have changed since it was last printed.
            Names();
            // An open dialog covers the screen: only its buttons can be touched.
            if (Dialogs.Pending.Count > 0 && verb != "answer" && verb != "quit" && verb != "")
            {
                Console.WriteLine("a dialog is open: answer it first");
                return;
            }
            switch (verb)
            {
                case "":
                    break;
                case "tap":
                    Tap(arg);
                    break;
                case "type":
                    // Everything after the entry's key replaces the entry's whole text. Naming the
                    // entry with no text after it clears the entry.
                    var input = (InputView)Find(arg, e => e is InputView, out var typed);
                    if (input == null)
                    {
                        Console.WriteLine("no entry: " + arg);
                    }
                    else if (Disabled(input))
                    {
                        Console.WriteLine("disabled: " + arg);
                    }
                    else
                    {
                        input.Text = typed;
                    }
                    break;
                case "enter":
                    // Here the whole argument must be the entry's key. An Entry gets its Completed
                    // event and a SearchBar gets a search button press.
                    var entry = Find(arg, e => e is Entry || e is SearchBar);
                    if (entry != null && Disabled(entry))
                    {
                        Console.WriteLine("disabled: " + arg);
                    }
                    else if (entry is Entry completed)
                    {
                        completed.SendCompleted();
                    }
                    else if (entry is SearchBar search)
                    {
                        search.OnSearchButtonPressed();
                    }
                    else
                    {
                        Console.WriteLine("no entry: " + arg);
                    }
                    break;
                case "pick":
                    // The last word is the item index and everything before it names the picker.
                    // For example, "pick Color 1" picks the second item. A single word has no
                    // picker part and is refused.
                    var last = arg.LastIndexOf(' ');
                    var picker = last < 0 ? null : (Picker)Find(arg.Substring(0, last), e => e is Picker);
                    if (picker == null || !int.TryParse(arg.Substring(last + 1), out var index) || index < 0 || index >= picker.Items.Count)
                    {
                        Console.WriteLine("no picker or item: " + arg);
                    }
                    else if (Disabled(picker))
                    {
                        Console.WriteLine("disabled: " + arg);
                    }
                    else
                    {
                        picker.SelectedIndex = index;
                    }
                    break;
                case "row":
                    Row(arg);
                    break;
                case "refresh":
                    // Sets IsRefreshing as a pull would, then keeps running app work for up to a
                    // minute until the app sets it back to false. Only the first enabled
                    // RefreshView is used.
                    var refresh = Touchable().OfType<RefreshView>().FirstOrDefault(r => !Disabled(r));
                    if (refresh == null)
                    {
                        Console.WriteLine("nothing to refresh here");
                    }
                    else
                    {
                        refresh.IsRefreshing = true;
                        RunUntil(() => !refresh.IsRefreshing);
                    }
                    break;
                case "job":
                    Job();
                    break;
                case "notification":
                    TapNotification(arg);
                    break;
                case "back":
                    // Back goes to the top popup when one is open, otherwise to the main page.
                    if (TopPopup() != null)
                    {
                        Rg.Plugins.Popup.Popup.SendBackPressed();
                    }
                    else
                    {
                        Application.Current.MainPage.SendBackButtonPressed();
                    }
                    break;
                case "tab":
                    var tabs = Shell.Current?.CurrentItem as IShellItemController;
                    // A tab is matched by its title, ignoring case, among the sections of the
                    // current shell item.
                    var tab = tabs?.GetItems().FirstOrDefault(s => string.Equals(s.Title, arg, StringComparison.OrdinalIgnoreCase));
                    if (tab == null)
                    {
                        Console.WriteLine("no tab: " + arg);
                    }
                    else
                    {
                        tabs.ProposeSection(tab, true);
                    }
                    break;
                case "menu":
                    Menu(arg);
                    break;
                case "scan":
                    if (CurrentPage() is ZXingScannerPage scanner)
                    {
                        // The argument is handed to the open scanner page as the scanned text.
                        scanner.Deliver(arg);
                    }
                    else
                    {
                        Console.WriteLine("no scanner open");
                    }
                    break;
                case "answer":
                    if (!Dialogs.Answer(arg))
                    {
                        Console.WriteLine("no dialog open");
                    }
                    break;
                case "quit":
                    // Exit ends the process at once, the reader thread included.
                    Environment.Exit(0);
                    break;
                default:
                    Console.WriteLine("unknown command: " + verb + " (tap, type, enter, pick, row, refresh, job, notification, back, tab, menu, scan, answer, quit)");
                    break;
            }
        }

        /// <summary>Lets the app work until the condition holds (a minute at most).</summary>
        static void RunUntil(Func<bool> done)
        {
            // The condition is checked before each 100 ms slice, so a condition that already holds
            // runs no work at all.
            for (var end = DateTime.Now.AddMinutes(1); !done() && DateTime.Now < end;)
            {
                UiThread.RunFor(100);
            }
        }

        /// <summary>
        /// The job scheduler runs each scheduled job once, as when its interval has passed: it
        /// creates the job's service and starts the job, which runs until the service finishes it.
        /// </summary>
        static void Job()
        {
            // Every pending job runs once, one after another. Its service type is found by class
            // name among the loaded assemblies, and a new instance is created for each run.
            var scheduler = (JobScheduler)Android.App.Application.Context.GetSystemService(Context.JobSchedulerService);
            if (!scheduler.AllPendingJobs.Any())
            {
                Console.WriteLine("no job scheduled");
            }
            foreach (var job in scheduler.AllPendingJobs)
            {
                var service = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(job.Service.ClassName)).First(t => t != null);
                var run = new JobParameters(job.Id);
                // OnStartJob returning true means the work goes on after it returns, so the loop
                // waits, for at most a minute, until the job's Finished task completes. Returning
                // false means the job is already done.
                if (((JobService)Activator.CreateInstance(service)).OnStartJob(run))
                {
                    RunUntil(() => run.Finished.IsCompleted);
                }
            }
        }

        /// <summary>Taps the Nth notification shown: it sends its intent and, if it cancels itself, goes.</summary>
        static void TapNotification(string arg)
        {
            // The list is copied under its lock, and the index is 1-based as printed by Handed.
            // The intent is sent even when AutoCancel has already removed the notification.
            List<Notification> shown;
            lock (Notifications.Notifications)
            {
                shown = Notifications.Notifications.ToList();
            }
            if (!int.TryParse(arg, out var n) || n < 1 || n > shown.Count)
            {
                Console.WriteLine("no notification " + arg + " (" + shown.Count + " shown)");
                return;
            }
            if (shown[n - 1].AutoCancel)
            {
                lock (Notifications.Notifications)
                {
                    Notifications.Notifications.Remove(shown[n - 1]);
                }
            }
            shown[n - 1].ContentIntent?.Send();
        }

        /// <summary>A disabled view, or one inside a disabled layout, takes no touch.</summary>
        static bool Disabled(Element element)
        {
            // The element's own enabled state and every ancestor's are checked. MenuItem is not a
            // VisualElement, so it gets its own test. A null element counts as enabled.
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsEnabled || e is MenuItem item && !item.IsEnabled)
                    return true;
            }
            return false;
        }

        /// <summary>A button, toolbar item, switch, or a view under a tap gesture.</summary>
        static void Tap(string key)
        {
            // Any kind of element can be named. A name that matches nothing while a popup is open
            // counts as a touch on its background.
            var element = Find(key, e => true);
            if (element == null && Outside())
            {
                return;
            }
            if (Disabled(element))
            {
                Console.WriteLine("disabled: " + key);
            }
            else if (element is Button button)
            {
                button.SendClicked();
            }
            else if (element is ImageButton image)
            {
                image.SendClicked();
            }
            else if (element is MenuItem item)
            {
                ((IMenuItemController)item).Activate();
            }
            else if (element is Switch toggle)
            {
                toggle.IsToggled = !toggle.IsToggled;
            }
            else
            {
                // The walk goes up from the element to the nearest view with a tap gesture,
                // stopping at the page, so naming a label inside a tappable frame taps the frame.
                // A null element skips the walk and reports "not found".
                for (var e = element; e != null && !(e is Page); e = e.Parent)
                {
                    var gesture = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (gesture != null)
                    {
                        gesture.SendTapped((View)e);
                        return;
                    }
                }
                Console.WriteLine((element == null ? "not found: " : "nothing to tap on: ") + key);
            }
        }

        /// <summary>A touch that misses the open popup lands on its background.</summary>
        static bool Outside()
        {
            var popup = TopPopup();
            if (popup == null)
            {
                return false;
            }
            Console.WriteLine("touched outside the popup");
            // The returned task is discarded; whatever the popup does shows up on the next screen.
            _ = popup.SendBackgroundClick();
            return true;
        }

        static void Row(string arg)
        {
            // Only the first list a finger can reach is used, and the argument is the 1-based row
            // number printed by Rows.
            var list = Touchable().FirstOrDefault(e => e is ItemsView || e is ListView);
            var items = list == null ? new List<object>() : Items(list);
            if (list == null && Outside())
            {
            }
            else if (list != null && Disabled(list))
            {
                Console.WriteLine("disabled: the list");
            }
            else if (!int.TryParse(arg, out var n) || n < 1 || n > items.Count)
            {
                Console.WriteLine("no row " + arg);
            }
            else if (list is ListView listView)
            {
                // A ListView gets a row tap at the zero-based index.
                listView.NotifyRowTapped(n - 1, null);
            }
            else if (list is SelectableItemsView view && view.SelectionMode == SelectionMode.Single)
            {
                view.SelectedItem = items[n - 1];
            }
            else if (list is SelectableItemsView many && many.SelectionMode == SelectionMode.Multiple)
            {
                // In multiple selection, Remove returning false means the item was not selected,
                // so it gets added. Each "row" therefore toggles that item.
                if (!many.SelectedItems.Remove(items[n - 1]))
                {
                    many.SelectedItems.Add(items[n - 1]);
                }
            }
            else
            {
                Console.WriteLine("the rows cannot be selected");
            }
        }

        /// <summary>The flyout: taps the entry with this text, or lists the entries.</summary>
        static void Menu(string text)
        {
            // The flyout groups are flattened into one list of entries. Each entry's title is a
            // menu item's text or a shell item's title. When nothing matches, including an empty
            // argument, the titles are listed instead. With no shell, the list is empty and only
            // "menu: " is printed.
            var shell = (IShellController)Shell.Current;
            var entries = shell?.GenerateFlyoutGrouping().SelectMany(g => g).ToList() ?? new List<Element>();
            Func<Element, string> title = e => (e as MenuItem)?.Text ?? (e as BaseShellItem)?.Title;
            var entry = entries.FirstOrDefault(e => string.Equals(title(e), text, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                Console.WriteLine("menu: " + string.Join(" | ", entries.Select(title)));
            }
            else
            {
                shell.OnFlyoutItemSelected(entry);
            }
        }
    }
}
