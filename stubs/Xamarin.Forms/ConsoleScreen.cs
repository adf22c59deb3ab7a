// Stand-in for Xamarin.Forms (the real library can't be had here): the console screen draws the elements in place of
// the Android renderers (those the app exports are made by the platform, and add what their native views show). It
// prints the page on top, and a user's commands act on its elements on one UI thread: a SynchronizationContext whose
// queue the screen pumps until the app is idle (or waits for the user), 20 s at most.
// Printout: "== Page "Title" ==", "tabs: ...", one "[x:Name] Type: text" line per visible element (list rows as
// "  N: texts"), "[toolbar] text", "ALERT: title / message / [buttons]", "WAITING: ...", then "device:" lines.
// Commands (TARGET = x:Name or "visible text", #N picks the N-th match; numbers are 0-based):
//   tap TARGET | type TARGET TEXT | enter TARGET | toggle TARGET | pick TARGET N|"text" | item TARGET N |
//   slide TARGET V | time TARGET HH:mm | date TARGET yyyy-MM-dd (other stand-ins' controls) | tab [TARGET] N |
//   back | answer TEXT | show | quit, and the verbs other stand-ins add (AddCommand, Ask).
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;

namespace Xamarin.Forms;

// implemented by other stand-ins' controls (Syncfusion, ...) so that the screen can show and drive them
public interface IScreenElement
{
    // the text after "Type: " on the element's line; null prints no line
    string ScreenText { get; }

    // the elements shown inside it, in order
    IEnumerable<Element> ScreenChildren { get; }

    // a user's command on it (tap, type, toggle, pick, slide, date, time, tab, item): false if it has no such action
    bool ScreenCommand(string verb, string argument);
}

// the native view that the platform (stubs/Android) renders an element with: what it shows beyond the element, added
// to the element's line (what follows a line break prints on lines of its own), and the commands it takes first
public interface IScreenRenderer
{
    string ScreenText { get; }

    bool ScreenCommand(string verb, string argument);
}

public sealed class ConsoleScreen
{
    static readonly TimeSpan IdleLimit = TimeSpan.FromSeconds(20);
    static readonly object Gate = new object();
    static readonly List<string> DeviceLines = new List<string>();
    static readonly List<Question> Questions = new List<Question>();
    static readonly Dictionary<string, Func<string, Task>> Commands = new Dictionary<string, Func<string, Task>>(StringComparer.OrdinalIgnoreCase);
    static readonly string[] Targeted = { "tap", "type", "enter", "toggle", "pick", "item", "slide", "date", "time" };
    static readonly ConditionalWeakTable<VisualElement, IScreenRenderer> Renderers = new ConditionalWeakTable<VisualElement, IScreenRenderer>();
    static Func<VisualElement, IScreenRenderer> platform;
    static ConsoleScreen current;
    static volatile int pendingQuestions;
    List<string> messages = new List<string>();

    public ConsoleScreen()
    {
        current = this;
    }

    public static ConsoleScreen Current
    {
        get
        {
            lock (Gate)
                return current ??= new ConsoleScreen();
        }
    }

    // lines the device shows (toasts, launched URLs...): printed after the page, once
    public static void Print(string line)
    {
        lock (Gate)
            DeviceLines.Add(line);
    }

    // a stand-in's own command: the handler gets the rest of the line and runs on the UI thread
    public static void AddCommand(string verb, Func<string, Task> handler)
    {
        lock (Gate)
            Commands[verb] = handler;
    }

    public static void RunOnUiThread(Action action) => Device.BeginInvokeOnMainThread(action);

    // the platform: makes the renderer of an element (null if it has none) when the screen first shows the element
    public static void UseRenderers(Func<VisualElement, IScreenRenderer> createRenderer) => platform = createRenderer;

    // waits for the user's `verb ARG` (the camera's scan, the gallery's pick); the app counts as idle meanwhile;
    // `back` answers null
    public static Task<string> Ask(string verb, string prompt)
    {
        var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        AddQuestion(new Question { Verb = verb, Line = $"WAITING: {prompt} ({verb} ...)", Complete = text => answer.TrySetResult(text) });
        return answer.Task;
    }

    internal static Task<bool> Alert(string title, string message, string accept, string cancel)
    {
        var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var buttons = accept == null ? new[] { cancel } : new[] { accept, cancel };
        var text = Regex.Replace(message ?? "", @"\s*\r?\n\s*", " / ").Trim(' ', '/');
        AddQuestion(new Question
        {
            Buttons = buttons,
            Line = $"ALERT: {title} / {text} / " + string.Join(" ", buttons.Select(b => "[" + b + "]")),
            Complete = choice => answer.TrySetResult(accept != null && choice == accept)
        });
        return answer.Task;
    }

    // back to the start: no application, no dependency instances, timers, posted work, alerts or printed lines
    public static void Reset()
    {
        UiContext.Instance.Reset();
        Application.Current = null;
        DependencyService.Reset();
        Device.RuntimePlatform = Device.Android;
        Device.Idiom = TargetIdiom.Phone;
        lock (Gate)
        {
            DeviceLines.Clear();
            Questions.Clear();
            pendingQuestions = 0;
        }
    }

    // runs code on the UI thread (e.g. creating the App) and waits until the app is idle
    public void Invoke(Action action)
    {
        UiContext.Instance.Post(_ => action(), null);
        UiContext.Instance.Pump(() => pendingQuestions > 0, IdleLimit, MakeRenderers);
    }

    // one command: runs on the UI thread, waits until idle, returns the printout
    public string Execute(string commandLine)
    {
        messages = new List<string>();
        UiContext.Instance.Post(_ => Command((commandLine ?? "").Trim()), null);
        if (!UiContext.Instance.Pump(() => pendingQuestions > 0, IdleLimit, MakeRenderers))
            messages.Add($"(still busy after {IdleLimit.TotalSeconds:0} s)");
        return Render();
    }

    public void Run(TextReader input, TextWriter output)
    {
        var echo = !ReferenceEquals(input, Console.In) || Console.IsInputRedirected;
        output.Write(Execute("show"));
        while (true)
        {
            output.Write(echo ? "" : "> ");
            output.Flush();
            var line = input.ReadLine()?.Trim();
            if (line == null || line == "quit")
                break;
            if (line.Length > 0)
                output.Write((echo ? "> " + line + Environment.NewLine : "") + Execute(line));
        }
    }

    static void AddQuestion(Question question)
    {
        lock (Gate)
        {
            Questions.Add(question);
            pendingQuestions = Questions.Count;
        }
    }

    static void Answer(Question question, string text)
    {
        lock (Gate)
        {
            Questions.Remove(question);
            pendingQuestions = Questions.Count;
        }
        question.Complete(text);
    }

    static Question FindQuestion(Func<Question, bool> which)
    {
        lock (Gate)
            return Questions.LastOrDefault(which);
    }

    internal static string Describe(Exception exception)
    {
        while ((exception is TargetInvocationException || exception is AggregateException) && exception.InnerException != null)
            exception = exception.InnerException;
        return $"[error] {exception.GetType().Name}: {exception.Message}";
    }

    // ---- commands ----

    void Command(string line)
    {
        var match = Regex.Match(line, @"^(\S*)\s*(.*)$");
        var verb = match.Groups[1].Value.ToLowerInvariant();
        var rest = match.Groups[2].Value;
        try
        {
            if (verb == "" || verb == "show" || verb == "quit")
                return;
            // an open alert (or the camera, the gallery...) covers the page
            if ((verb == "tab" || Targeted.Contains(verb)) && FindQuestion(q => true) is Question open)
                messages.Add(open.Buttons != null ? "an alert is open: answer it first" : $"waiting for {open.Verb} (or back)");
            else if (verb == "back")
                Back();
            else if (verb == "answer")
                AnswerAlert(Unquote(rest));
            else if (verb == "tab")
                Tab(rest);
            else if (Targeted.Contains(verb))
                Act(verb, FindTarget(ref rest), rest);
            else if (FindQuestion(q => q.Verb?.ToLowerInvariant() == verb) is Question asked)
                Answer(asked, Unquote(rest));
            else if (Commands.TryGetValue(verb, out var handler))
                Track(handler(rest));
            else
                messages.Add($"unknown command \"{verb}\"; commands: {string.Join(", ", Targeted.Concat(new[] { "tab", "back", "answer", "show", "quit" }).Concat(Commands.Keys))}");
        }
        catch (Exception exception)
        {
            Print(Describe(exception));
        }
    }

    static void Track(Task task)
    {
        UiContext.Instance.OperationStarted();
        task.ContinueWith(t =>
        {
            if (t.IsFaulted)
                Print(Describe(t.Exception));
            UiContext.Instance.OperationCompleted();
        });
    }

    void Act(string verb, Element element, string rawArgument)
    {
        if (element == null)
            return;
        var name = element.StyleId ?? "\"" + VisibleText(element) + "\"";
        var argument = Unquote(rawArgument);
        if (element is IScreenElement custom && custom.ScreenCommand(verb, argument) || RendererOf(element)?.ScreenCommand(verb, argument) == true)
            return;
        if (element is VisualElement visual && !visual.IsEnabled)
        {
            messages.Add($"{name} is disabled");
            return;
        }
        var invariant = CultureInfo.InvariantCulture;
        switch (verb)
        {
            case "tap" when element is Button button:
                button.SendClicked();
                return;
            case "tap" when element is ImageButton imageButton:
                imageButton.SendClicked();
                return;
            case "tap" when element is ToolbarItem toolbarItem:
                toolbarItem.SendClicked();
                return;
            case "toggle" or "tap" when element is Switch toggle:
                toggle.IsToggled = !toggle.IsToggled;
                return;
            case "tap":
                // the finger lands on the element: its own taps or its container's, else the list row it is in
                for (var at = element; at != null && !(at is Page); at = at.Parent)
                {
                    var taps = (at as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps?.Count > 0)
                    {
                        taps.ForEach(t => t.SendTapped((View)at));
                        return;
                    }
                    if (at.Parent is ListView rows && rows.Rows.FindIndex(r => r.Row == at) is var index && index >= 0)
                    {
                        rows.TapItem(index);
                        return;
                    }
                }
                break;
            case "type" when element is Entry entry:
                entry.Text = argument.Length > entry.MaxLength ? argument.Substring(0, entry.MaxLength) : argument;
                return;
            case "enter" when element is Entry entry:
                entry.SendCompleted();
                return;
            case "pick" when element is Picker picker:
                var choice = !rawArgument.StartsWith("\"") && int.TryParse(argument, out var number) ? number
                    : picker.Choices.Cast<object>().Select(c => c?.ToString()).ToList().IndexOf(argument);
                if (choice < 0 || choice >= picker.Choices.Count)
                    messages.Add($"{name} has no item {argument}");
                else
                    picker.SelectedIndex = choice;
                return;
            case "item" when element is ListView list:
                if (int.TryParse(argument, out var row) && row >= 0 && row < list.Rows.Count)
                    list.TapItem(row);
                else
                    messages.Add($"{name} has no item {argument}");
                return;
            case "slide" when element is Slider slider:
                slider.Value = double.Parse(argument, invariant);
                return;
            case "time" when element is TimePicker timePicker:
                timePicker.Time = TimeSpan.ParseExact(argument, @"h\:mm", invariant);
                return;
        }
        messages.Add($"can't {verb} {name}");
    }

    // tab N: the TabbedPage on top (else a tab view on the page); tab TARGET N: that element's tabs
    void Tab(string argument)
    {
        var parts = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 2)
        {
            Act("tab", FindTarget(ref parts[0]), parts[1]);
            return;
        }
        var tabbed = Chain(out _).OfType<TabbedPage>().LastOrDefault();
        if (parts.Length != 1 || !int.TryParse(parts[0], out var index))
            messages.Add("usage: tab N or tab TARGET N");
        else if (tabbed != null && index >= 0 && index < tabbed.Children.Count)
            tabbed.CurrentPage = tabbed.Children[index];
        else if (tabbed != null || !VisibleElements().OfType<IScreenElement>().Any(e => e.ScreenCommand("tab", parts[0])))
            messages.Add($"no tab {parts[0]}");
    }

    void AnswerAlert(string text)
    {
        var alert = FindQuestion(q => q.Buttons != null);
        var button = alert == null ? null : text.Length == 0 && alert.Buttons.Length == 1 ? alert.Buttons[0]
            : alert.Buttons.FirstOrDefault(b => string.Equals(b?.Trim(), text, StringComparison.OrdinalIgnoreCase));
        if (button == null)
            messages.Add(alert == null ? "no alert to answer" : $"the alert has no button \"{text}\"");
        else
            Answer(alert, button);
    }

    // hardware back: cancels a question, else the page's OnBackButtonPressed, else pops
    void Back()
    {
        var app = Application.Current;
        if (FindQuestion(q => true) is Question question)
        {
            Answer(question, question.Buttons?.Last());
        }
        else if (app?.Modals.Count > 0)
        {
            var modal = app.Modals[app.Modals.Count - 1];
            if (!SendBack(modal))
            {
                app.Modals.Remove(modal);
                Application.NavigationChanged();
            }
        }
        else if (app?.MainPage != null && !SendBack(app.MainPage))
        {
            messages.Add("back: the app would close");
        }
    }

    static bool SendBack(Page page)
    {
        switch (page)
        {
            case NavigationPage navigation:
                return navigation.CurrentPage != null && SendBack(navigation.CurrentPage) || navigation.SendBackButtonPressed() || navigation.Pop() != null;
            case TabbedPage tabbed:
                return tabbed.CurrentPage != null && SendBack(tabbed.CurrentPage) || tabbed.SendBackButtonPressed();
            default:
                return page.SendBackButtonPressed();
        }
    }

    // ---- targets ----

    static string Unquote(string text)
    {
        text = text.Trim();
        return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
    }

    // TARGET: x:Name or "visible text", optionally #N for the N-th match (0-based); rest keeps what follows
    Element FindTarget(ref string rest)
    {
        var match = Regex.Match(rest, @"^(""[^""]*""|[^\s#]+)(?:#(\d+))?\s*(.*)$");
        if (!match.Success)
        {
            messages.Add("which element? give its name or \"its text\"");
            return null;
        }
        var target = match.Groups[1].Value;
        var nth = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
        rest = match.Groups[3].Value;
        var elements = VisibleElements();
        var found = elements.Where(e => e.StyleId == target).ToList();
        if (target.StartsWith("\""))
        {
            var text = target.Trim('"');
            found = elements.Where(e => string.Equals(VisibleText(e), text, StringComparison.OrdinalIgnoreCase)).ToList();
            if (found.Count == 0)
                found = elements.Where(e => VisibleText(e)?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }
        if (nth < found.Count)
            return found[nth];
        messages.Add(found.Count > 0 ? $"only {found.Count} elements match {target}" : $"no visible element {target}");
        return null;
    }

    static string VisibleText(Element element) => element switch
    {
        IScreenElement custom => custom.ScreenText,
        Label label => label.Text,
        Button button => button.Text ?? button.ImageSource?.ToString(),
        ToolbarItem item => item.Text ?? item.IconImageSource?.ToString(),
        Entry entry => string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text,
        ImageButton imageButton => imageButton.Source?.ToString(),
        Image image => image.Source?.ToString(),
        _ => null
    };

    // the pages shown, outermost first (navigation pages left out); leaf is the innermost
    static List<Page> Chain(out Page leaf)
    {
        var chain = new List<Page>();
        for (leaf = Application.Current?.TopPage; leaf != null; leaf = (leaf as NavigationPage)?.CurrentPage ?? (leaf as TabbedPage)?.CurrentPage)
        {
            if (!(leaf is NavigationPage))
                chain.Add(leaf);
            if (Application.Leaf(leaf) == leaf)
                break;
        }
        return chain;
    }

    // toolbar items show in a navigation bar only
    static IEnumerable<ToolbarItem> Toolbar(List<Page> chain, Page leaf)
    {
        var inNavigation = false;
        for (Element at = leaf; at != null; at = at.Parent)
            inNavigation |= at is NavigationPage;
        return inNavigation && NavigationPage.HasNavigationBar(leaf) ? chain.SelectMany(p => p.ToolbarItems) : Enumerable.Empty<ToolbarItem>();
    }

    static List<Element> VisibleElements()
    {
        var list = new List<Element>();
        var chain = Chain(out var leaf);
        if (leaf != null)
        {
            Walk(leaf, list.Add, true);
            list.AddRange(Toolbar(chain, leaf));
        }
        return list;
    }

    // visible elements in tree order; a list's rows only when intoRows (the printout shows rows itself).
    // An element moved a screen's width or height away (360 x 640, a phone's) is off the screen.
    static void Walk(Element element, Action<Element> visit, bool intoRows)
    {
        if (element is VisualElement visual && (!visual.IsVisible || Math.Abs(visual.TranslationX) >= 360 || Math.Abs(visual.TranslationY) >= 640))
            return;
        if (!(element is Page))
            visit(element);
        if (element is ListView list && (!intoRows || list.Rows.Count == 0))
            return;
        var children = element is IScreenElement custom ? custom.ScreenChildren ?? Enumerable.Empty<Element>() : element.LogicalChildren;
        foreach (var child in children.ToList())
            if (!(child is Page) && !(child is ToolbarItem))
                Walk(child, visit, intoRows);
    }

    // ---- renderers ----

    static IScreenRenderer RendererOf(Element element) => element is VisualElement visual && Renderers.TryGetValue(visual, out var renderer) ? renderer : null;

    // on the UI thread once the app is idle: the renderers of the elements shown that have none yet; true if any was made
    static bool MakeRenderers()
    {
        var made = false;
        if (platform == null)
            return false;
        foreach (var element in VisibleElements().OfType<VisualElement>().ToList())
        {
            if (Renderers.TryGetValue(element, out _))
                continue;
            Renderers.Add(element, null); // once: a renderer that throws is not made again
            Renderers.AddOrUpdate(element, platform(element));
            made |= RendererOf(element) != null;
        }
        return made;
    }

    // ---- printout ----

    string Render()
    {
        var output = new StringBuilder();
        messages.ForEach(m => output.AppendLine("! " + m));
        var chain = Chain(out var leaf);
        if (leaf == null)
            output.AppendLine("(no page)");
        else
        {
            var modal = Application.Current.Modals.Count > 0 ? " (modal)" : "";
            output.AppendLine("== " + string.Join(" > ", chain.Select(p => Prefix(p) + TypeName(p) + (p.Title == null ? "" : $" \"{p.Title}\""))) + modal + " ==");
            foreach (var tabbed in chain.OfType<TabbedPage>())
                output.AppendLine("tabs: " + string.Join(" | ", tabbed.Children.Select((c, i) => (c == tabbed.CurrentPage ? "*" : "") + i + " " + c.Title)));
            Walk(leaf, e => Line(e, output), false);
            foreach (var item in Toolbar(chain, leaf))
                output.AppendLine(Prefix(item) + "[toolbar] " + VisibleText(item));
        }
        lock (Gate)
        {
            Questions.ForEach(q => output.AppendLine(q.Line));
            if (DeviceLines.Count > 0)
                output.AppendLine("device:");
            DeviceLines.ForEach(l => output.AppendLine("  " + l));
            DeviceLines.Clear();
        }
        return output.ToString();
    }

    static void Line(Element element, StringBuilder output)
    {
        var text = Text(element);
        if (text != null)
            output.AppendLine(text);
        foreach (var line in RendererOf(element)?.ScreenText?.Split('\n').Skip(1) ?? Enumerable.Empty<string>())
            output.AppendLine("  " + line);
        var rows = (element as ListView)?.Rows;
        for (var i = 0; i < rows?.Count; i++)
        {
            var parts = new List<string>();
            if (rows[i].Row == null)
                parts.Add(rows[i].Item?.ToString());
            else
                Walk(rows[i].Row, e => parts.Add(e is Label label ? label.Text : Text(e)), true);
            output.AppendLine($"  {i}: " + string.Join(" | ", parts.Where(p => !string.IsNullOrEmpty(p))));
        }
    }

    static string Prefix(Element element) => element.StyleId == null ? "" : "[" + element.StyleId + "] ";

    static string TypeName(object value) => value.GetType().Name.Split('`')[0];

    // an element's line, [name] Type: what a user sees of it; null for plain containers
    static string Text(Element element)
    {
        var invariant = CultureInfo.InvariantCulture;
        var text = element switch
        {
            IScreenElement custom => custom.ScreenText,
            Label label => string.IsNullOrEmpty(label.Text) && label.StyleId == null ? null : label.Text ?? "",
            Button button => button.Text ?? button.ImageSource?.ToString() ?? "",
            Entry entry => Quoted(entry),
            Switch toggle => toggle.IsToggled ? "on" : "off",
            Picker picker => (picker.SelectedItem?.ToString() ?? $"({picker.Title ?? "none"})")
                + (picker.Choices.Count == 0 ? "" : "  {" + string.Join(" | ", picker.Choices.Cast<object>().Select((c, i) => (i == picker.SelectedIndex ? "*" : "") + i + " " + c)) + "}"),
            Slider slider => string.Format(invariant, "{0} ({1}..{2})", slider.Value, slider.Minimum, slider.Maximum),
            TimePicker timePicker => timePicker.Time.ToString(@"hh\:mm", invariant),
            ActivityIndicator indicator => indicator.IsRunning ? "running" : null,
            ImageButton imageButton => imageButton.Source?.ToString() ?? "",
            Image image => image.Source?.ToString() ?? "",
            WebView web => web.Source?.ToString() ?? "",
            Map map => (map.Region?.ToString() ?? "(no region)") + "; pins: " + string.Join("; ", map.Pins.Select(p => $"{p.Label} ({p.Address})")),
            ListView list => list.Rows.Count + " items",
            _ => null
        };
        var native = RendererOf(element)?.ScreenText?.Split('\n')[0];
        if (!string.IsNullOrEmpty(native))
            text = (text == null ? "" : text + " ") + native;
        var view = element as View;
        if (view?.GestureRecognizers.Count > 0)
            text = (text == null ? "" : text + " ") + "(tap)";
        if (text != null && view?.IsEnabled == false)
            text += " (disabled)";
        return text == null ? null : Prefix(element) + TypeName(element) + ":" + (text.Length == 0 ? "" : " " + text);
    }

    static string Quoted(Entry entry)
    {
        var text = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text ?? "";
        return "\"" + text + "\"" + (text.Length == 0 && entry.Placeholder != null ? $" ({entry.Placeholder})" : "");
    }

    sealed class Question
    {
        internal string Line;
        internal string Verb;
        internal string[] Buttons;
        internal Action<string> Complete;
    }
}

// the UI thread: work posted here runs on the thread that pumps (the screen's caller)
internal sealed class UiContext : SynchronizationContext
{
    internal static readonly UiContext Instance = new UiContext();
    int httpInFlight; // the app's HTTP calls on their way (an un-awaited load still changes the screen when it answers)
    readonly object gate = new object();
    readonly Queue<(SendOrPostCallback Callback, object State)> queue = new Queue<(SendOrPostCallback, object)>();
    int operations;
    int timerGeneration;
    Thread pumpThread;

    UiContext() => new HttpWatch();

    public override SynchronizationContext CreateCopy() => this;

    public override void Post(SendOrPostCallback d, object state)
    {
        lock (gate)
        {
            queue.Enqueue((d, state));
            Monitor.PulseAll(gate);
        }
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Thread.CurrentThread == pumpThread)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Post(s =>
        {
            try
            {
                d(s);
            }
            finally
            {
                done.Set();
            }
        }, state);
        done.Wait();
    }

    // async void methods started on this context count as work in progress
    public override void OperationStarted() => Interlocked.Increment(ref operations);

    public override void OperationCompleted()
    {
        lock (gate)
        {
            operations--;
            Monitor.PulseAll(gate);
        }
    }

    internal void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        var generation = timerGeneration;
        Task.Delay(interval).ContinueWith(_ => Post(__ =>
        {
            if (generation == timerGeneration && callback())
                StartTimer(interval, callback);
        }, null));
    }

    internal void Reset()
    {
        lock (gate)
        {
            queue.Clear();
            operations = 0;
            timerGeneration++;
        }
    }

    // runs posted work on this thread until nothing is queued and no async void work is left (or the user is
    // being asked something), and then whenIdle has nothing more to do; false if that took longer than the limit
    internal bool Pump(Func<bool> waitingForUser, TimeSpan limit, Func<bool> whenIdle)
    {
        var previous = Current;
        SetSynchronizationContext(this);
        pumpThread = Thread.CurrentThread;
        var deadline = DateTime.UtcNow + limit;
        DateTime? idleSince = null;
        var done = false;
        try
        {
            while (true)
            {
                (SendOrPostCallback Callback, object State) item;
                lock (gate)
                {
                    if (queue.Count == 0)
                    {
                        var idle = false;
                        if (operations <= 0 && httpInFlight <= 0 || waitingForUser())
                        {
                            // a short grace for continuations on their way (bounded: timers may tick forever)
                            idleSince ??= DateTime.UtcNow;
                            idle = DateTime.UtcNow - idleSince > TimeSpan.FromMilliseconds(250) || !Monitor.Wait(gate, 30) && queue.Count == 0;
                        }
                        else if (DateTime.UtcNow > deadline)
                            return false;
                        else
                            Monitor.Wait(gate, 100);
                        if (!idle)
                            continue;
                        // idle: the work that whenIdle starts runs too
                        item = (_ => (done, idleSince) = (!whenIdle(), null), null);
                    }
                    else
                        item = queue.Dequeue();
                }
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception exception)
                {
                    ConsoleScreen.Print(ConsoleScreen.Describe(exception));
                }
                if (done)
                    return true;
                if (DateTime.UtcNow > deadline)
                    return false;
            }
        }
        finally
        {
            pumpThread = null;
            SetSynchronizationContext(previous);
        }
    }

    // counts the HttpClient calls between the System.Net.Http telemetry's RequestStart and RequestStop: the
    // latter comes once the response's body is read, as the call returns (and posts its awaiting code here)
    sealed class HttpWatch : EventListener
    {
        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
                Interlocked.Increment(ref Instance.httpInFlight);
            else if (e.EventName == "RequestStop")
                lock (Instance.gate)
                {
                    Instance.httpInFlight--;
                    Monitor.PulseAll(Instance.gate);
                }
        }
    }
}
