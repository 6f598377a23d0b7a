// Stand-in for the phone's screen and touch input, which this machine has not: shows the top page as
// text whenever the UI is idle, and takes one command a line on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.OS;
using Plugin.Connectivity;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class PhoneScreen
    {
        /// <summary>
        /// Every page is given this fixed 360 by 640 size whatever the machine, where a phone lays
        /// pages out to its own display.
        /// </summary>
        public const double Width = 360, Height = 640;
        static readonly TimeSpan WaitingOnUser = TimeSpan.FromSeconds(3);

        readonly Looper looper;
        readonly List<Page> shown = new List<Page>();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly List<(VisualElement Element, Action<string> Act)> controls = new List<(VisualElement, Action<string>)>();
        readonly List<string> lines = new List<string>();
        readonly HashSet<NavigationPage> navigationPages = new HashSet<NavigationPage>();
        Application app;
        bool dirty = true;

        public static PhoneScreen Current { get; internal set; }

        internal PhoneScreen(Looper looper)
        {
            this.looper = looper;
            looper.IdleHandler = OnIdle;
            looper.AfterWork = () => { dirty = true; UpdatePages(); };
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Alert(args));
        }

        /// <summary>As on the phone, a dialog is built on the UI thread only: asked for from another
        /// thread, it throws there.</summary>
        void Alert(AlertArguments args)
        {
            if (!looper.IsCurrentThread)
                throw new InvalidOperationException("An alert can only be shown from the UI thread: this thread has no looper.");
            looper.Post(() => alerts.Add(args));
        }

        internal void Load(Application application)
        {
            app = application;
            app.SendStart();
            UpdatePages();
        }

        /// <summary>Idle: nothing queued, and every handler finished or waiting on an open alert, or on
        /// the user (nothing else happening for a while). Then the screen is shown and the next command read.</summary>
        bool OnIdle(int running, TimeSpan quiet)
        {
            if (app == null)
                return false;
            bool idle = running == 0 || (alerts.Count > 0 && running <= alerts.Count) || (quiet > WaitingOnUser && NoBackgroundWork());
            if (!idle)
                return false;
            if (dirty)
                Print();
            dirty = false;
            // This blocks the UI thread until a line arrives on standard input, where a phone
            // receives touch events without stalling its loop.
            string command = Console.In.ReadLine();
            if (command == null)
            {
                looper.Quit();
                return true;
            }
            if (Console.IsInputRedirected)
                Console.WriteLine("> " + command);
            string refusal = Execute(command);
            if (refusal != null)
                Console.WriteLine("?? " + refusal);
            dirty = refusal == null;
            UpdatePages();
            return true;
        }

        /// <summary>No worker thread busy and none queued: a handler still running waits on the user.</summary>
        static bool NoBackgroundWork()
        {
            System.Threading.ThreadPool.GetMaxThreads(out int max, out _);
            System.Threading.ThreadPool.GetAvailableThreads(out int available, out _);
            return available == max && System.Threading.ThreadPool.PendingWorkItemCount == 0;
        }

        // ---- pages: each that becomes visible is enabled and laid out once, and sent Appearing ----

        void UpdatePages()
        {
            if (app == null)
                return;
            for (int pass = 0; pass < 10; pass++)
            {
                var visible = VisiblePages();
                var gone = shown.Where(p => !visible.Contains(p)).ToList();
                var added = visible.Where(p => !shown.Contains(p)).ToList();
                if (gone.Count == 0 && added.Count == 0)
                    return;
                shown.Clear();
                shown.AddRange(visible);
                foreach (var page in gone)
                    page.SendDisappearing();
                foreach (var page in added)
                {
                    if (page is NavigationPage navigation && navigationPages.Add(navigation))
                    {
                        INavigationPageController controller = navigation;
                        controller.PushRequested += Transition;
                        controller.PopRequested += Transition;
                        controller.PopToRootRequested += Transition;
                    }
                    if (!page.IsPlatformEnabled)
                    {
                        page.IsPlatformEnabled = true;
                        // The page is given the whole fixed screen once, when it is first shown.
                        page.Layout(new Rectangle(0, 0, Width, Height));
                    }
                    page.SendAppearing();
                }
            }
        }

        /// <summary>As the phone's page transition does, a push or pop ends on a later turn of the UI thread.</summary>
        void Transition(object sender, NavigationRequestedEventArgs e)
        {
            var done = new TaskCompletionSource<bool>();
            looper.Post(() => done.SetResult(true));
            e.Task = done.Task;
        }

        List<Page> VisiblePages()
        {
            var pages = new List<Page>();
            void Add(Page page)
            {
                if (page == null || pages.Contains(page))
                    return;
                pages.Add(page);
                if (page is MasterDetailPage md)
                {
                    if (md.IsPresented)
                        Add(md.Master);
                    Add(md.Detail);
                }
                else if (page is IPageContainer<Page> container)
                    Add(container.CurrentPage);
            }
            Add(app.MainPage);
            foreach (var modal in app.MainPage?.Navigation.ModalStack ?? new List<Page>())
                Add(modal);
            return pages;
        }

        Page TopPage()
        {
            Page Leaf(Page page) => page is IPageContainer<Page> container && container.CurrentPage != null ? Leaf(container.CurrentPage) : page;
            var modals = app.MainPage?.Navigation.ModalStack;
            if (modals != null && modals.Count > 0)
                return Leaf(modals[modals.Count - 1]);
            if (app.MainPage is MasterDetailPage md)
                return md.IsPresented ? md.Master : Leaf(md.Detail);
            return Leaf(app.MainPage);
        }

        // ---- input ----

        string Execute(string command)
        {
            string word = command.Trim();
            if (word.Length == 0)
                return null;
            if (word == "exit")
            {
                looper.Quit();
                return null;
            }
            // An open alert takes every command but exit and is answered by typing one of its
            // buttons' texts in any letter case, where the phone's dialog is tapped.
            if (alerts.Count > 0)
            {
                var alert = alerts[0];
                if (alert.Accept != null && string.Equals(word, alert.Accept, StringComparison.OrdinalIgnoreCase))
                    alert.SetResult(true);
                else if (string.Equals(word, alert.Cancel, StringComparison.OrdinalIgnoreCase))
                    alert.SetResult(false);
                else
                    return "an alert is open: answer " + string.Join(" or ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null));
                alerts.RemoveAt(0);
                return null;
            }
            switch (word)
            {
                case "offline":
                    // This flips the state that the connectivity plugin reports, standing in for
                    // the phone losing or regaining its network.
                    CrossConnectivity.Current.IsConnected = false;
                    return null;
                case "online":
                    CrossConnectivity.Current.IsConnected = true;
                    return null;
                case "menu":
                    if (!(app.MainPage is MasterDetailPage menu))
                        return "this app has no side menu";
                    menu.IsPresented = !menu.IsPresented;
                    return null;
                case "back":
                    return Back();
            }
            int space = command.TrimStart().IndexOf(' ');
            string head = space < 0 ? word : command.TrimStart().Substring(0, space);
            string text = space < 0 ? null : command.TrimStart().Substring(space + 1);
            if (!int.TryParse(head, NumberStyles.None, CultureInfo.InvariantCulture, out int number))
                return "unknown command '" + word + "': a number, 'N text', menu, back, offline, online or exit";
            if (number < 1 || number > controls.Count)
                return "there is no element " + number + " on the screen";
            var control = controls[number - 1];
            if (!IsEnabled(control.Element))
                return "element " + number + " is disabled";
            try
            {
                control.Act(text);
            }
            catch (ArgumentException e)
            {
                return e.Message;
            }
            return null;
        }

        /// <summary>
        /// This follows the phone's back key: an open side menu is closed; else the top modal is
        /// offered the press and popped if it does not handle it; else the main page is offered it,
        /// and the app ends when the page does not handle it.
        /// </summary>
        string Back()
        {
            if (app.MainPage is MasterDetailPage md && md.IsPresented)
            {
                md.IsPresented = false;
                return null;
            }
            var modals = app.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                var modal = modals[modals.Count - 1];
                if (!modal.SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return null;
            }
            if (!app.MainPage.SendBackButtonPressed())
                looper.Quit();
            return null;
        }

        static bool IsEnabled(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsEnabled)
                    return false;
            return true;
        }

        // ---- output ----

        void Print()
        {
            controls.Clear();
            lines.Clear();
            var page = TopPage();
            if (page == null)
                return;
            lines.Add("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title) + " ==");
            foreach (var item in page.ToolbarItems)
            {
                string name = !string.IsNullOrEmpty(item.Text) ? item.Text : ImageName(item.IconImageSource);
                // Toolbar items are listed first as numbered controls and are activated by number,
                // where on the phone they sit in the action bar.
                Tappable(item.IsEnabled, "toolbar " + name, 0, null, () => ((IMenuItemController)item).Activate());
            }
            Walk(page, 0, false);
            if (alerts.Count > 0)
            {
                var alert = alerts[0];
                lines.Add("-- alert: " + alert.Title + " --");
                if (!string.IsNullOrEmpty(alert.Message))
                    lines.Add("  " + alert.Message);
                lines.Add("  answer: " + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
            }
            lines.Add("");
            Console.Write(string.Join("\n", lines) + "\n");
        }

        /// <summary>A control that is tapped; it takes no text.</summary>
        void Tappable(bool enabled, string text, int depth, VisualElement element, Action tap) =>
            Control(enabled, text, depth, element, typed =>
            {
                if (typed != null)
                    throw new ArgumentException("this element takes no text: give its number alone");
                tap();
            });

        void Control(bool enabled, string text, int depth, VisualElement element, Action<string> act)
        {
            controls.Add((element, act));
            lines.Add(new string(' ', depth * 2) + "[" + controls.Count + "] " + text + (enabled ? "" : " (disabled)"));
        }

        void Line(string text, int depth) => lines.Add(new string(' ', depth * 2) + text);

        /// <summary>Prints an element and what it holds; inside a list row only what can be acted on,
        /// since the row's texts stand on its own line.</summary>
        void Walk(Element element, int depth, bool inRow)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            bool enabled = IsEnabled(element);
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
            if (taps.Count > 0)
            {
                var view = (View)element;
                string what = element is Image image ? "image " + ImageName(image.Source) : string.Join(" | ", Texts(element));
                Tappable(enabled, what, depth, view, () => taps.ForEach(t => t.SendTapped(view)));
                return;
            }
            switch (element)
            {
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        int index = i;
                        // A row is chosen by its number, which calls the list's row-tapped notice
                        // with that row's index as a touch on the phone's row would.
                        Tappable(enabled && cell.IsEnabled, "row: " + string.Join(" | ", Texts(cell)), depth, list, () => list.NotifyRowTapped(index, cell));
                        Walk(cell, depth + 1, true);
                    }
                    return;
                case Button button:
                    Tappable(enabled, "button " + button.Text, depth, button, () => ((IButtonController)button).SendClicked());
                    return;
                case Entry entry:
                    Control(enabled, "entry" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " " + entry.Placeholder) + ": " + Shown(entry.Text, entry.IsPassword), depth, entry, text => Type(entry, text));
                    return;
                case Editor editor:
                    Control(enabled, "editor" + (string.IsNullOrEmpty(editor.Placeholder) ? "" : " " + editor.Placeholder) + ": " + Shown(editor.Text, false), depth, editor, text => Type(editor, text));
                    return;
                case Switch toggle:
                    Tappable(enabled, "switch " + (toggle.IsToggled ? "on" : "off"), depth, toggle, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case Picker picker:
                    Control(enabled, "picker" + (string.IsNullOrEmpty(picker.Title) ? "" : " " + picker.Title) + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-") + " (" + string.Join(" | ", picker.Items) + ")", depth, picker, text => Pick(picker, text));
                    return;
                case DatePicker date:
                    Control(enabled, "date " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), depth, date, text => date.Date = Parse(text, "yyyy-MM-dd", "a date as yyyy-MM-dd"));
                    return;
                case TimePicker time:
                    Control(enabled, "time " + new DateTime(time.Time.Ticks).ToString("HH:mm", CultureInfo.InvariantCulture), depth, time, text => time.Time = Parse(text, "HH:mm", "a time as HH:mm").TimeOfDay);
                    return;
                case WebView web:
                    if (web.Source is UrlWebViewSource url)
                        Line("web: " + url.Url, depth);
                    else if (web.Source is HtmlWebViewSource html)
                        Line("web: " + PlainText(html.Html), depth);
                    return;
                case Map map:
                    var region = map.VisibleRegion;
                    // The map is only listed as text: the centre of its visible region, the radius
                    // rounded to whole metres, then one line per pin; nothing is drawn.
                    Line("map" + (region == null ? "" : " at " + Coordinates(region.Center) + ", radius " + Math.Round(region.Radius.Meters) + " m"), depth);
                    foreach (var pin in map.Pins)
                        Line("pin " + pin.Label + " at " + Coordinates(pin.Position) + (string.IsNullOrEmpty(pin.Address) ? "" : ": " + pin.Address), depth + 1);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Line("(loading...)", depth);
                    return;
                case StackLayout row when row.Orientation == StackOrientation.Horizontal && !inRow
                    && row.Children.Where(c => c.IsVisible).All(c => c is Label && c.GestureRecognizers.Count == 0):
                    string joined = string.Join(" ", row.Children.Where(c => c.IsVisible).Select(c => LabelText((Label)c)?.Trim()).Where(t => !string.IsNullOrEmpty(t)));
                    if (joined.Length > 0)
                        Line(joined, depth);
                    return;
                case Label label:
                    if (!inRow)
                    {
                        string text = LabelText(label);
                        if (!string.IsNullOrWhiteSpace(text))
                            Line(text, depth);
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, depth, inRow);
        }

        static void Type(InputView input, string text)
        {
            if (text == null)
                throw new ArgumentException("type the text after the number");
            input.Text = text;
        }

        static void Pick(Picker picker, string text)
        {
            if (text == null)
                throw new ArgumentException("give the item after the number");
            int index = int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int n) && n >= 0 && n < picker.Items.Count ? n : picker.Items.IndexOf(text);
            if (index < 0)
                throw new ArgumentException("the picker has no item '" + text + "'");
            picker.SelectedIndex = index;
        }

        static DateTime Parse(string text, string format, string wanted)
        {
            if (!DateTime.TryParseExact(text ?? "", format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                throw new ArgumentException("give " + wanted);
            return value;
        }

        static string Shown(string text, bool password) => string.IsNullOrEmpty(text) ? "" : password ? new string('*', text.Length) : "\"" + text + "\"";

        static string Coordinates(Position position) => position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + position.Longitude.ToString(CultureInfo.InvariantCulture);

        /// <summary>The texts an element shows, in order: its labels' texts; a button's own stay out.</summary>
        static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            string own = element is Label label ? LabelText(label) : null;
            if (!string.IsNullOrWhiteSpace(own))
                yield return own;
            if (element is Button)
                yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var text in Texts(child))
                    yield return text;
        }

        static string LabelText(Label label)
        {
            string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            if (label is LabelHtml.Forms.Plugin.Abstractions.HtmlLabel)
                text = PlainText(text);
            return text?.Replace("\r", "").Replace("\n", " / ");
        }

        /// <summary>HTML as the phone would show it, in plain text.</summary>
        static string PlainText(string html)
        {
            if (html == null)
                return "";
            // Unlike the phone, no styling survives: tags that end a line become " / " separators,
            // so <p>Hi<br>there</p> gives Hi / there.
            string text = Regex.Replace(html, @"<\s*(br|/p|/div|/li|/h\d)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return string.Join(" / ", text.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0));
        }

        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.Segments.LastOrDefault() ?? "";
                case null: return "(no image)";
                default: return "(image)";
            }
        }
    }
}
