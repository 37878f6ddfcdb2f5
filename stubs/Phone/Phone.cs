// Stand-in phone: starts the real App on a database path, shows the current page as text (its
// controls and bound values, list rows and alerts) and takes typed taps, as a program or in-process.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PelnoVo.Phone
{
    public class Phone
    {
        static readonly PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>The app's state as a new process has it, before any phone started.</summary>
        static readonly Dictionary<PropertyInfo, object> FreshState = typeof(GlobalVariables).GetProperties(BindingFlags.Public | BindingFlags.Static).ToDictionary(p => p, p => p.GetValue(null));

        readonly UiThread ui = new UiThread();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        Page shown;

        /// <summary>The last address the app handed to the phone to open.</summary>
        public string OpenedUri { get; private set; }

        /// <summary>
        /// Starts the app as a phone starts it: fresh app state, the settings given, then App with
        /// the database path. A lookup address of null keeps the app's own.
        /// </summary>
        public static Phone Start(string dbPath, string lookup = null, string cameraImage = null)
        {
            var phone = new Phone();
            // A real phone gets fresh app state only from a new process. Here, Start instead
            // copies back every public static GlobalVariables property captured when this class
            // was first used, so phones started one after another in one process each begin alike.
            foreach (var setting in FreshState)
                setting.Key.SetValue(null, setting.Value);
            if (lookup != null)
                GlobalVariables.CarrierLookup = lookup;
            Plugin.Media.CrossMedia.CameraImage = cameraImage;
            phone.OnUiThread(() =>
            {
                // Device.OpenUri here only records the address in OpenedUri, while on a real phone
                // the system opens it.
                Device.PlatformServices = new PlatformServices(phone.ui, Thread.CurrentThread) { OpenUri = uri => phone.OpenedUri = uri.ToString(), Storage = System.IO.Path.GetDirectoryName(dbPath) };
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                // DisplayAlert shows no dialog here. Its arguments are queued, only the first is
                // drawn by Screen, and it stays unanswered until an answer command calls
                // SetResult.
                MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (page, args) => phone.alerts.Add(args));
                new App(dbPath);
            });
            return phone;
        }

        /// <summary>Stops the phone listening for the app's alerts.</summary>
        public void Stop() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);

        /// <summary>Carries out one typed command and returns the screen after it.</summary>
        public string Do(string command)
        {
            string answer = null;
            OnUiThread(() => answer = Run(command.Trim()));
            return answer == null ? Screen : answer + "\n" + Screen;
        }

        /// <summary>The current page as text, with the alert on top of it if one is open.</summary>
        public string Screen
        {
            get
            {
                var text = new StringBuilder();
                var tabs = Path().OfType<TabbedPage>().LastOrDefault();
                if (tabs != null)
                    text.AppendLine("Tabs: " + string.Join(" ", tabs.Children.Select(t => t == tabs.CurrentPage ? "[" + t.Title + "]" : t.Title)));
                var page = Path().Last();
                text.AppendLine("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
                foreach (var line in Lines(page))
                    text.AppendLine(line);
                if (OpenedUri != null)
                    text.AppendLine("Opened: " + OpenedUri);
                if (alerts.Count > 0)
                {
                    var alert = alerts[0];
                    text.AppendLine("!! " + alert.Title + ": " + alert.Message + (alert.Accept == null ? "" : " [" + alert.Accept + "]") + " [" + alert.Cancel + "]");
                }
                return text.ToString();
            }
        }

        string Run(string command)
        {
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            if (alerts.Count > 0 && verb != "answer" && verb != "screen")
                return "An alert is open: answer it first.";
            switch (verb)
            {
                case "screen":
                    return null;
                case "answer":
                    var alert = alerts.FirstOrDefault();
                    if (alert == null)
                        return "No alert is open.";
                    if (!Same(rest, alert.Accept) && !Same(rest, alert.Cancel))
                        return "The alert has no button " + rest + ".";
                    alerts.RemoveAt(0);
                    alert.SetResult(Same(rest, alert.Accept));
                    return null;
                case "type":
                case "pick":
                    var (name, value) = Split(rest, '=');
                    return Input(name, value, verb == "pick");
                case "switch":
                    var (switchName, onOff) = SplitLast(rest);
                    var toggle = Inputs().FirstOrDefault(i => i.Item2 is Switch && Same(i.Item1, switchName)).Item2 as Switch;
                    if (toggle == null || !toggle.IsEnabled)
                        return "No switch " + switchName + " to change.";
                    toggle.IsToggled = onOff == "on";
                    return null;
                case "tap":
                    return Tap(rest);
                case "row":
                    var list = Visible(Path().Last()).OfType<ListView>().FirstOrDefault();
                    var cell = Row(list, rest);
                    if (cell == null)
                        return "No row " + rest + ".";
                    list.NotifyRowTapped(Rows(list).IndexOf(cell), cell);
                    return null;
                case "pull":
                    var pulled = Visible(Path().Last()).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled);
                    if (pulled == null)
                        return "Nothing here refreshes.";
                    ((IListViewController)pulled).SendRefreshing();
                    return null;
                case "tab":
                    var tabs = Path().OfType<TabbedPage>().LastOrDefault();
                    var tab = tabs?.Children.FirstOrDefault(t => Same(t.Title, rest));
                    if (tab == null)
                        return "No tab " + rest + ".";
                    tabs.CurrentPage = tab;
                    return null;
                case "back":
                    var modal = Application.Current.MainPage.Navigation.ModalStack;
                    if (modal.Count > 0)
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    else
                        Application.Current.MainPage.SendBackButtonPressed();
                    return null;
                default:
                    return "Commands: type NAME = TEXT, pick NAME = ITEM, switch NAME on|off, tap BUTTON [#ROW], row N, pull, tab NAME, back, answer BUTTON, screen.";
            }
        }

        string Input(string name, string value, bool pick)
        {
            var input = Inputs().FirstOrDefault(i => Same(i.Item1, name) && (pick ? i.Item2 is Picker : i.Item2 is InputView)).Item2;
            if (input == null || !input.IsEnabled)
                return "No field " + name + " to fill.";
            if (input is Picker picker)
            {
                var item = picker.ItemsSource.Cast<object>().FirstOrDefault(o => Same(o.ToString(), value));
                if (item == null)
                    return name + " has no item " + value + ".";
                picker.SelectedItem = item;
            }
            else if (input is Entry entry)
                entry.Text = value;
            else
                ((Editor)input).Text = value;
            return null;
        }

        string Tap(string rest)
        {
            IEnumerable<Element> scope = Visible(Path().Last());
            int hash = rest.LastIndexOf(" #", StringComparison.Ordinal);
            if (hash >= 0)
            {
                var cell = Row(scope.OfType<ListView>().FirstOrDefault(), rest.Substring(hash + 2));
                if (cell == null)
                    return "No row " + rest.Substring(hash + 2) + ".";
                scope = Visible(((ViewCell)cell).View);
                rest = rest.Substring(0, hash);
            }
            var button = scope.OfType<Button>().FirstOrDefault(b => Same(b.Text, rest));
            if (button == null || !button.IsEnabled)
                return "No button " + rest + " to tap.";
            ((IButtonController)button).SendClicked();
            return null;
        }

        /// <summary>Runs the action on this phone's UI thread, then everything it sets off, until
        /// the app waits on the driver or the network is done.</summary>
        void OnUiThread(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                ui.BeginInvoke(action);
                var clock = Stopwatch.StartNew();
                // A platform UI thread runs for the life of the app, but this loop stops after 30
                // seconds of wall-clock time, even if work is still queued.
                while (clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    if (ui.RunNext(20))
                        continue;
                    if (Application.Current == null)
                        continue;
                    if (Show())
                        continue;
                    // Each open alert or prompt holds the async method that waits on it.
                    if (ui.Running <= alerts.Count + Application.Current.MainPage.Navigation.ModalStack.Count)
                        break;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Makes every page live, as a platform does, and sends Appearing and
        /// Disappearing when the page on screen changes; true when it did.</summary>
        bool Show()
        {
            foreach (var page in Pages(Application.Current.MainPage).Concat(Application.Current.MainPage.Navigation.ModalStack))
                if (!(bool)PlatformEnabled.GetValue(page))
                    PlatformEnabled.SetValue(page, true);
            var top = Path().Last();
            if (top == shown)
                return false;
            var old = shown;
            shown = top;
            // Appearing and Disappearing are sent only when the page on top differs from the one
            // last seen, after the queued work has run.
            old?.SendDisappearing();
            top.SendAppearing();
            return true;
        }

        static IEnumerable<Page> Pages(Page page)
        {
            yield return page;
            var children = page is NavigationPage nav ? nav.Navigation.NavigationStack : page is TabbedPage tabs ? tabs.Children : (IEnumerable<Page>)Array.Empty<Page>();
            foreach (var child in children.SelectMany(Pages))
                yield return child;
        }

        /// <summary>The pages from the root to the one on screen.</summary>
        static List<Page> Path()
        {
            var modal = Application.Current.MainPage.Navigation.ModalStack;
            var page = modal.Count > 0 ? modal.Last() : Application.Current.MainPage;
            var path = new List<Page> { page };
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                path.Add(page = container.CurrentPage);
            return path;
        }

        /// <summary>The cell of row N (from 1) of the list; null when there is no such row.</summary>
        static Cell Row(ListView list, string n) =>
            list != null && int.TryParse(n, out int row) && row >= 1 && row <= Rows(list).Count ? Rows(list)[row - 1] : null;

        static IList<Cell> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, items.Count).Select(i => items[i]).ToList();
        }

        /// <summary>Every visible element under the root, in screen order.</summary>
        static IEnumerable<Element> Visible(Element root)
        {
            if (root is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return root;
            foreach (var child in Children(root).SelectMany(Visible))
                yield return child;
        }

        static IEnumerable<Element> Children(Element element) => element switch
        {
            ContentPage page => new[] { page.Content },
            ScrollView scroll => new[] { scroll.Content },
            Grid grid => grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn),
            Layout<View> layout => layout.Children,
            _ => Array.Empty<Element>()
        };

        /// <summary>The inputs on screen, each named by its placeholder or the label before it.</summary>
        IEnumerable<(string, View)> Inputs()
        {
            string label = "";
            foreach (var element in Visible(Path().Last()))
            {
                if (element is Label l)
                    label = (l.Text ?? "").Trim().TrimEnd(':').Trim();
                else if (element is InputView || element is Picker || element is Switch)
                    yield return (element is Entry e && !string.IsNullOrEmpty(e.Placeholder) ? e.Placeholder : label, (View)element);
            }
        }

        /// <summary>The element as lines of text: a grid row or a horizontal stack is one line.</summary>
        static List<string> Lines(Element element)
        {
            var lines = new List<string>();
            if (element is VisualElement visual && !visual.IsVisible)
                return lines;
            switch (element)
            {
                case Grid grid:
                    foreach (var row in grid.Children.GroupBy(Grid.GetRow).OrderBy(g => g.Key))
                        lines.Add(string.Join(" ", row.OrderBy(Grid.GetColumn).SelectMany(Lines)));
                    lines.RemoveAll(line => line.Trim().Length == 0);
                    break;
                case StackLayout stack when stack.Orientation == StackOrientation.Horizontal:
                    lines.Add(string.Join(" ", stack.Children.SelectMany(Lines)));
                    break;
                case ListView list:
                    var rows = Rows(list);
                    for (int i = 0; i < rows.Count; i++)
                        lines.Add("#" + (i + 1) + " " + string.Join(" / ", Lines(((ViewCell)rows[i]).View).Where(s => s.Trim().Length > 0)));
                    if (rows.Count == 0)
                        lines.Add("(no rows)");
                    if (list.IsRefreshing)
                        lines.Add("(refreshing)");
                    break;
                case Label label:
                    lines.Add(label.Text ?? "");
                    break;
                case Entry entry:
                    string text = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                    lines.Add((string.IsNullOrEmpty(entry.Placeholder) ? "" : entry.Placeholder + ": ") + "[" + text + "]");
                    break;
                case Editor editor:
                    lines.Add("[" + editor.Text + "]");
                    break;
                case Button button:
                    lines.Add("(" + button.Text + (button.IsEnabled ? "" : ", disabled") + ")");
                    break;
                case Switch toggle:
                    lines.Add(toggle.IsToggled ? "<on>" : "<off>");
                    break;
                case Picker picker:
                    lines.Add("[" + picker.SelectedItem + " v]");
                    break;
                case DatePicker date:
                    lines.Add("[" + date.Date.ToString("M/d/yyyy") + "]");
                    break;
                case TimePicker time:
                    lines.Add("[" + time.Time.ToString(@"hh\:mm") + "]");
                    break;
                case Image image:
                    lines.Add("[image: " + Describe(image.Source) + "]");
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        lines.Add("(working)");
                    break;
                default:
                    lines.AddRange(Children(element).SelectMany(Lines));
                    break;
            }
            return lines;
        }

        static string Describe(ImageSource source) => source switch
        {
            null => "none",
            UriImageSource uri => uri.Uri.ToString(),
            StreamImageSource stream => stream.Stream(CancellationToken.None).Result is System.IO.Stream s ? "embedded, " + s.Length + " bytes" : "missing",
            _ => source.ToString()
        };

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        static (string, string) Split(string text, char at)
        {
            int i = text.IndexOf(at);
            return i < 0 ? (text.Trim(), "") : (text.Substring(0, i).Trim(), text.Substring(i + 1).Trim());
        }

        static (string, string) SplitLast(string text)
        {
            int i = text.LastIndexOf(' ');
            return i < 0 ? (text, "") : (text.Substring(0, i).Trim(), text.Substring(i + 1).Trim().ToLowerInvariant());
        }
    }
}
