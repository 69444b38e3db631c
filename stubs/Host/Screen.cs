// Part of the host stand-in for Android: the screen and the fingers. `show` prints the top page as
// text; the other commands find their target on it by x:Name, text or placeholder and act on it as a
// finger would.
using System.Reflection;
using System.Text;
using Microsoft.Maui.Controls.Internals;

namespace Albelio.Solrimex.Host;

public sealed class Screen
{
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    private readonly AppHost host;
    private Element lastTapped;
    private DateTime lastTapTime;

    public Screen(AppHost host) => this.host = host;

    // ---- reading the screen

    public string Show() => host.Loop.Invoke(() =>
    {
        var page = host.TopPage;
        var text = new StringBuilder();
        text.AppendLine($"== {page?.GetType().Name} \"{page?.Title}\"");
        if (page != null)
        {
            // A tappable view prints the texts inside it, so its plain labels are not printed again.
            var covered = new HashSet<Element>();
            foreach (var element in visible(page))
            {
                if (covered.Contains(element))
                    continue;
                var line = describe(element);
                if (line == null)
                    continue;
                text.AppendLine(new string(' ', 2 * depth(element, page)) + line);
                if (line.StartsWith("tap") && element is not Label and not Image)
                    foreach (var label in visible(element).OfType<Label>().Where(l => !tapsOf(l).Any()))
                        covered.Add(label);
            }
        }
        foreach (var alert in host.Alerts.Describe())
            text.AppendLine(alert);
        if (host.Camera.IsWaiting)
            text.AppendLine("camera is open: answer with `photo <file>` or `back`");
        return text.ToString().TrimEnd();
    });

    private static int depth(Element element, Element top)
    {
        int d = 0;
        for (var e = element.Parent; e != null && e != top; e = e.Parent)
            if (e is ListView or Layout)
                d++;
        return Math.Min(d, 6);
    }

    /// <summary>The visible elements under the root, in the order they stand on the screen.</summary>
    private static IEnumerable<Element> visible(Element root)
    {
        foreach (var child in children(root))
        {
            // Only IsVisible is checked, so elements scrolled out of view or covered by others
            // still count, unlike a real screen, which shows only what lies in its viewport.
            if (child is VisualElement { IsVisible: false })
                continue;
            yield return child;
            // A list's rows are read from its templated items rather than walked here, so every
            // row is listed, not only the ones a real list would have on screen at that moment.
            if (child is ListView)
                continue;
            foreach (var grandchild in visible(child))
                yield return grandchild;
        }
    }

    private static IEnumerable<Element> children(Element element)
    {
        switch (element)
        {
            case ContentPage page: return page.Content == null ? Array.Empty<Element>() : new Element[] { page.Content };
            case Page: return Array.Empty<Element>();
            default:
                return ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();
        }
    }

    private static string name(Element element) => string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId;

    private string describe(Element element)
    {
        bool tappable = tapsOf(element).Any() || element is MR.Gestures.IGestureView gesture && hasGestureHandlers(gesture);
        switch (element)
        {
            case Label label:
                var text = label.FormattedText?.ToString() ?? label.Text;
                if (string.IsNullOrWhiteSpace(text) && !tappable)
                    return null;
                return (tappable ? "tap" : "label") + name(label) + $" \"{text}\"";
            case Button button:
                return "button" + name(button) + $" \"{button.Text}\"" + (button.IsEnabled ? "" : " [disabled]");
            case ImageButton imageButton:
                return "button" + name(imageButton) + $" [{imageButton.Source}]" + (imageButton.IsEnabled ? "" : " [disabled]");
            case Entry entry:
                return "entry" + name(entry) + $" [{entry.Placeholder}] = \"{entry.Text}\"";
            case Editor editor:
                return "entry" + name(editor) + $" [{editor.Placeholder}] = \"{editor.Text}\"";
            case SearchBar search:
                return "entry" + name(search) + $" [{search.Placeholder}] = \"{search.Text}\"";
            case Picker picker:
                var items = picker.Items.Count > 0 ? picker.Items.ToList() : (picker.ItemsSource?.Cast<object>().Select(x => pickerText(picker, x)).ToList() ?? new List<string>());
                var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "";
                return "picker" + name(picker) + $" [{picker.Title}] = \"{selected}\": " + string.Join(" | ", items);
            case DatePicker date:
                return "date" + name(date) + $" = {date.Date:yyyy-MM-dd}";
            case Slider slider:
                return "slider" + name(slider) + $" [{slider.Minimum}-{slider.Maximum}] = {slider.Value}";
            case TimePicker time:
                return "time" + name(time) + $" = {time.Time}";
            case CheckBox check:
                return "check" + name(check) + (check.IsChecked ? " [x]" : " [ ]");
            case Switch toggle:
                return "check" + name(toggle) + (toggle.IsToggled ? " [x]" : " [ ]");
            case ListView list:
                return "list" + name(list) + ":" + listText(list);
            case ZXing.Net.Maui.Controls.CameraBarcodeReaderView scanner:
                return "scanner" + name(scanner) + ": answer with `scan <value>`";
            case WebView web:
                return "web" + name(web) + $" = {(web.Source as UrlWebViewSource)?.Url ?? (web.Source is HtmlWebViewSource ? "(page)" : "")}";
            case Image image when tappable:
                return "tap" + name(image) + $" [{image.Source}]";
            case View view when tappable:
                var texts = visible(view).OfType<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text).Where(t => !string.IsNullOrWhiteSpace(t));
                return "tap" + name(view) + " \"" + string.Join(" | ", texts) + "\"";
        }
        return null;
    }

    private static string pickerText(Picker picker, object item)
    {
        if (item == null)
            return "";
        if (picker.ItemDisplayBinding is Binding binding && !string.IsNullOrEmpty(binding.Path))
            return item.GetType().GetProperty(binding.Path)?.GetValue(item)?.ToString() ?? item.ToString();
        return item.ToString();
    }

    private static IEnumerable<(Cell cell, object item)> rows(ListView list)
    {
        var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
        if (list.IsGroupingEnabled)
        {
            for (int g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                for (int i = 0; i < group.Count; i++)
                    yield return (group[i], group.ListProxy[i]);
            }
        }
        else
        {
            for (int i = 0; i < templated.Count; i++)
                yield return (templated[i], templated.ListProxy[i]);
        }
    }

    /// <summary>The rows with their index and the views in them that a finger can use; a grouped list's group
    /// headers stand before their rows.</summary>
    private string listText(ListView list)
    {
        var text = new StringBuilder();
        int i = 0;
        if (list.IsGroupingEnabled)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                text.Append("\n    -- " + rowText(group.HeaderContent));
                for (int r = 0; r < group.Count; r++)
                    text.Append(rowLine(i++, group[r]));
            }
        }
        else
            foreach (var row in rows(list))
                text.Append(rowLine(i++, row.cell));
        return text.ToString();
    }

    private string rowLine(int index, Cell cell) => $"\n    [{index}] " + rowText(cell)
        + string.Concat(inRow(cell).Select(describe).Where(d => d != null && !d.StartsWith("label")).Select(d => "\n        " + d));

    private static string rowText(Cell cell)
    {
        switch (cell)
        {
            case TextCell textCell: return string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t)));
            case ViewCell viewCell when viewCell.View != null:
                var texts = new[] { viewCell.View }.Concat(visible(viewCell.View)).OfType<Label>()
                    .Where(l => l.IsVisible).Select(l => l.FormattedText?.ToString() ?? l.Text).Where(t => !string.IsNullOrWhiteSpace(t));
                return string.Join(" | ", texts);
        }
        return cell?.BindingContext?.ToString() ?? "";
    }

    // ---- finding a target

    private List<Element> onScreen()
    {
        var page = host.TopPage;
        return page == null ? new List<Element>() : visible(page).ToList();
    }

    private static IEnumerable<string> labelsOf(Element element)
    {
        yield return element.StyleId;
        switch (element)
        {
            case Label label: yield return label.FormattedText?.ToString() ?? label.Text; break;
            case Button button: yield return button.Text; break;
            case Entry entry: yield return entry.Placeholder; yield return entry.Text; break;
            case Editor editor: yield return editor.Placeholder; break;
            case SearchBar search: yield return search.Placeholder; break;
            case Picker picker: yield return picker.Title; break;
            case Image image: yield return image.Source?.ToString(); break;
        }
    }

    /// <summary>The visible views inside a list row.</summary>
    private static IEnumerable<Element> inRow(Cell cell) =>
        cell is ViewCell { View: { IsVisible: true } view } ? new Element[] { view }.Concat(visible(view)) : Enumerable.Empty<Element>();

    /// <summary>The first element on screen whose x:Name, text or placeholder is the target, exactly, then ignoring case;
    /// else the first such element in a list row; else the first such kind of element after a label that reads the
    /// target (an entry or picker without a name of its own). "[n] target" looks only in row n of the lists, and "[n]"
    /// alone takes that row's first element of the kind.</summary>
    private Element find(string target, Func<Element, bool> kind)
    {
        int? row = null;
        var close = target.IndexOf(']');
        if (target.StartsWith('[') && close > 0 && int.TryParse(target[1..close], out var n))
        {
            row = n;
            target = target[(close + 1)..].Trim().Trim('"');
        }
        var lists = onScreen().OfType<ListView>().ToList();
        var rowElements = lists.SelectMany(l => rows(l).Where((r, i) => row == null || i == row).SelectMany(r => inRow(r.cell))).ToList();
        if (row != null && target.Length == 0)
            return rowElements.FirstOrDefault(kind);
        var elements = row == null ? onScreen() : new List<Element>();
        return match(elements, target, kind) ?? match(rowElements, target, kind) ?? afterCaption(elements.Concat(rowElements).ToList(), target, kind);
    }

    private static Element afterCaption(List<Element> elements, string target, Func<Element, bool> kind)
    {
        var caption = elements.FindIndex(e => e is Label label && string.Equals(label.Text, target, StringComparison.OrdinalIgnoreCase));
        return caption < 0 ? null : elements.Skip(caption + 1).FirstOrDefault(kind);
    }

    private static Element match(IEnumerable<Element> elements, string target, Func<Element, bool> kind)
    {
        var candidates = elements.Where(kind).ToList();
        // "target#2" is the second of several elements that read the target.
        var hash = target.LastIndexOf('#');
        if (hash > 0 && int.TryParse(target[(hash + 1)..], out var nth) && !candidates.Any(e => labelsOf(e).Contains(target)))
            return candidates.Where(e => labelsOf(e).Contains(target[..hash])).ElementAtOrDefault(nth - 1);
        return candidates.FirstOrDefault(e => labelsOf(e).Any(l => l == target))
            ?? candidates.FirstOrDefault(e => labelsOf(e).Any(l => string.Equals(l, target, StringComparison.OrdinalIgnoreCase)));
    }

    // ---- acting on it

    public string Type(string argument)
    {
        var (target, text) = split(argument);
        return host.Loop.Invoke(() =>
        {
            var element = find(target, e => e is InputView or SearchBar);
            switch (element)
            {
                // The whole text is set in one step, so TextChanged fires once rather than once
                // per key as with a phone's keyboard, and Completed is always sent after it, as if
                // the user pressed Done.
                case Entry entry: entry.Text = text; entry.SendCompleted(); return "";
                case Editor editor: editor.Text = text; editor.SendCompleted(); return "";
                // Likewise the search button is always pressed after typing, which also runs the
                // SearchBar's search command.
                case SearchBar search: search.Text = text; search.OnSearchButtonPressed(); return "";
            }
            return "no entry " + target;
        });
    }

    /// <summary>Splits "target text": a target with spaces is written in quotes.</summary>
    private static (string target, string rest) split(string argument)
    {
        argument = argument.Trim();
        if (argument.StartsWith('"'))
        {
            var end = argument.IndexOf('"', 1);
            if (end > 0)
                return (argument[1..end], argument[(end + 1)..].Trim());
        }
        var space = argument.IndexOf(' ');
        return space < 0 ? (argument, "") : (argument[..space], argument[(space + 1)..]);
    }

    public string Tap(string argument)
    {
        var target = argument.Trim().Trim('"');
        Point? at = null;
        var atIndex = target.LastIndexOf(" at ", StringComparison.Ordinal);
        if (atIndex > 0)
        {
            var xy = target[(atIndex + 4)..].Split(',');
            if (xy.Length == 2 && double.TryParse(xy[0], System.Globalization.CultureInfo.InvariantCulture, out var x)
                && double.TryParse(xy[1], System.Globalization.CultureInfo.InvariantCulture, out var y))
            {
                at = new Point(x, y);
                target = target[..atIndex].Trim().Trim('"');
            }
        }
        return host.Loop.Invoke(() =>
        {
            var element = find(target, _ => true);
            if (element == null && onScreen().OfType<WebView>().FirstOrDefault() is WebView web)
                return followLink(web, target);
            if (element == null)
                return "nothing to tap: " + target;
            if (at != null && element is View { IsEnabled: true } view && !tapsOf(view).Any() && view is not MR.Gestures.IGestureView
                && view.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault() is { } pan)
            {
                drag(view, pan, at.Value);
                return "";
            }
            for (var e = element; e != null && e is not Page; e = e.Parent)
            {
                if (tapOne(e, at ?? center(e)))
                {
                    lastTapped = e;
                    lastTapTime = DateTime.UtcNow;
                    return "";
                }
            }
            return "not tappable: " + target;
        });
    }

    /// <summary>
    /// A tap at a point of a view that answers only a pan: the finger drags that point to the
    /// view's centre (where a plan's crosshair stands), on the page as the platform lays it out.
    /// </summary>
    private void drag(View view, PanGestureRecognizer pan, Point at)
    {
        arrange(host.TopPage, new Rect(0, 0, AppHost.ScreenWidth, AppHost.ScreenHeight));
        var to = center(view);
        IPanGestureController finger = pan;
        // The drag is sent as one start, two moves and a completion, where a real finger reports
        // many small moves in between.
        finger.SendPanStarted(view, 1);
        finger.SendPan(view, 0, 0, 1);
        finger.SendPan(view, to.X - at.X, to.Y - at.Y, 1);
        finger.SendPanCompleted(view, 1);
    }

    /// <summary>
    /// What the platform's layout pass does: each view measured and arranged in its bounds, and
    /// each layout's children arranged by MAUI's own layout managers (a leaf measures as its
    /// requested size, there being no platform views to measure).
    /// </summary>
    private static void arrange(IView view, Rect bounds)
    {
        view.Measure(bounds.Width, bounds.Height);
        view.Arrange(bounds);
        if (view is not ICrossPlatformLayout layout)
            return;
        layout.CrossPlatformMeasure(bounds.Width, bounds.Height);
        layout.CrossPlatformArrange(new Rect(0, 0, bounds.Width, bounds.Height));
        foreach (var child in ((IVisualTreeElement)view).GetVisualChildren().OfType<IView>())
            if (child.Visibility == Visibility.Visible)
                arrange(child, child.Frame);
    }

    /// <summary>
    /// A view with no width yet, one that has never been arranged, is tapped at (1,1) rather than
    /// at a point a finger would touch within its bounds.
    /// </summary>
    private static Point center(Element element) =>
        element is VisualElement v && v.Width > 0 ? new Point(v.Width / 2, v.Height / 2) : new Point(1, 1);

    private static IEnumerable<TapGestureRecognizer> tapsOf(Element element) =>
        element is View view ? view.GestureRecognizers.OfType<TapGestureRecognizer>() : Enumerable.Empty<TapGestureRecognizer>();

    private static bool hasGestureHandlers(MR.Gestures.IGestureView view)
    {
        foreach (var eventName in new[] { "Tapped", "LongPressed" })
            if (view.GetType().GetField(eventName, Any)?.GetValue(view) != null)
                return true;
        return false;
    }

    private bool tapOne(Element element, Point at)
    {
        if (element is VisualElement { IsEnabled: false })
            return false;
        switch (element)
        {
            // A finger presses, releases and so clicks a button.
            case Button button: button.SendPressed(); button.SendReleased(); button.SendClicked(); return true;
            case ImageButton imageButton: imageButton.SendPressed(); imageButton.SendReleased(); imageButton.SendClicked(); return true;
        }
        var taps = tapsOf(element).ToList();
        if (taps.Count > 0)
        {
            // Two taps on the same element less than two seconds apart make a double tap, a far
            // wider window than Android's double-tap timeout; the pair is then forgotten, so a
            // third tap starts a new pair.
            bool second = ReferenceEquals(lastTapped, element) && (DateTime.UtcNow - lastTapTime).TotalSeconds < 2;
            var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", Any);
            // A recognizer that needs three or more taps never fires here.
            foreach (var tap in taps.Where(t => t.NumberOfTapsRequired == 1 || t.NumberOfTapsRequired == 2 && second))
                send.Invoke(tap, new object[] { (View)element, new Func<IElement, Point?>(_ => at) });
            if (second)
                lastTapped = null;
            return true;
        }
        if (element is MR.Gestures.IGestureView gesture && hasGestureHandlers(gesture))
        {
            if (!gesture.RaiseTapped(at))
                gesture.RaiseLongPressed(at);
            return true;
        }
        if (element.Parent is ViewCell cell && cell.Parent is ListView list)
            return pickRow(list, rows(list).Select(r => r.cell).ToList().IndexOf(cell));
        return false;
    }

    public string Pick(string argument) => host.Loop.Invoke(() =>
    {
        var (target, rest) = split(argument);
        ListView list;
        string index;
        if (int.TryParse(target, out _) && rest.Length == 0)
        {
            list = onScreen().OfType<ListView>().FirstOrDefault();
            index = target;
        }
        else
        {
            list = find(target, e => e is ListView) as ListView;
            index = rest;
        }
        if (list == null)
            return "no list " + target;
        if (!int.TryParse(index, out var row) || !pickRow(list, row))
            return "no row " + index;
        return "";
    });

    private static bool pickRow(ListView list, int row)
    {
        var all = rows(list).ToList();
        if (row < 0 || row >= all.Count)
            return false;
        var (cell, item) = all[row];
        list.SelectedItem = item;
        if (list.IsGroupingEnabled)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int offset = 0;
            for (int g = 0; g < templated.Count; g++)
            {
                var group = templated.GetGroup(g);
                if (row < offset + group.Count)
                {
                    list.NotifyRowTapped(g, row - offset, cell);
                    break;
                }
                offset += group.Count;
            }
        }
        else
            list.NotifyRowTapped(row, cell);
        return true;
    }

    public string Select(string argument) => host.Loop.Invoke(() =>
    {
        var (target, choice) = split(argument);
        var element = find(target, e => e is Picker or Slider);
        if (element is Slider slider)
        {
            // A finger drags the slider from where it stands to the value, through the values between.
            if (!double.TryParse(choice, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var to))
                return "no value " + choice;
            var from = slider.Value;
            for (int step = 1; step <= 10; step++)
                slider.Value = from + (to - from) * step / 10;
            return "";
        }
        if (element is not Picker picker)
            return "no picker " + target;
        if (picker.ItemsSource != null)
        {
            var item = picker.ItemsSource.Cast<object>().FirstOrDefault(x => pickerText(picker, x) == choice);
            if (item == null)
                return "no choice " + choice;
            picker.SelectedItem = item;
            return "";
        }
        var index = picker.Items.IndexOf(choice);
        if (index < 0)
            return "no choice " + choice;
        picker.SelectedIndex = index;
        return "";
    });

    public string Check(string argument) => host.Loop.Invoke(() =>
    {
        switch (find(argument.Trim().Trim('"'), e => e is CheckBox or Switch))
        {
            // As the platform handler sets it on a tap: through the control's interface, with the
            // handler's precedence.
            case CheckBox check: ((ICheckBox)check).IsChecked = !check.IsChecked; return "";
            case Switch toggle: ((ISwitch)toggle).IsOn = !toggle.IsToggled; return "";
        }
        return "no check " + argument;
    });

    /// <summary>
    /// A tap on a link of the web page on screen (as a tap on a plan's marker makes its script
    /// follow one): the link is taken relative to the page's base address, and the web view is asked
    /// first, as the platform's web client does.
    /// </summary>
    private static string followLink(WebView web, string url)
    {
        if (web.Source is HtmlWebViewSource { BaseUrl: { Length: > 0 } baseUrl } && Uri.TryCreate(new Uri(baseUrl), url, out var full))
            url = full.ToString();
        var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
        ((IWebViewController)web).SendNavigating(navigating);
        if (!navigating.Cancel)
            web.Source = new UrlWebViewSource { Url = url };
        return "";
    }

    public string Scan(string value) => host.Loop.Invoke(() =>
    {
        var scanner = onScreen().OfType<ZXing.Net.Maui.Controls.CameraBarcodeReaderView>().FirstOrDefault();
        if (scanner == null)
            return "no scanner on screen";
        return scanner.Detect(value) ? "" : "the scanner is not listening";
    });
}
