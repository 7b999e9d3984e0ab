// Part of the stand-in for the Android host: the phone's screen and fingers, as a console. "show" prints the
// current page (title, labels, entries, pickers, list rows, buttons, toolbar and flyout items), numbering what can
// be touched; "tap TEXT|#N" taps it, "set #N VALUE" fills an entry or chooses in a picker, "yes"/"no" answer a
// confirm, "back" is the phone's back button, "quit" ends. Dialogs are printed as they come.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace Headless
{
    public class Screen
    {
        class Control
        {
            public string Text;
            public Action Tap;
            public Action<string> Set;
        }

        readonly List<Control> controls = new List<Control>();
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, ViewCell> cells = new System.Runtime.CompilerServices.ConditionalWeakTable<object, ViewCell>();
        readonly StringBuilder output = new StringBuilder();

        /// <summary>The page the user sees now.</summary>
        public static Page CurrentPage
        {
            get
            {
                Page page = Application.Current?.MainPage;
                if (page is Shell shell) page = shell.CurrentPage;
                if (page is NavigationPage navigation) page = navigation.CurrentPage;
                return page;
            }
        }

        /// <summary>Prints the current page; must run on the UI thread.</summary>
        public string Show()
        {
            controls.Clear();
            output.Clear();
            Page page = CurrentPage;
            if (page == null) return "(no page)";
            if (Application.Current.MainPage is Shell shell)
            {
                foreach (ShellItem item in shell.Items)
                {
                    var menuItem = item.GetType().GetProperty("MenuItem")?.GetValue(item) as MenuItem;
                    if (menuItem != null) { Add("[menu] ", menuItem.Text, () => ((IMenuItemController)menuItem).Activate()); continue; }
                    foreach (ShellSection section in item.Items)
                        foreach (ShellContent content in section.Items)
                        {
                            string title = section.Items.Count > 1 ? item.Title + " / " + content.Title : item.Title;
                            Add(shell.CurrentItem?.CurrentItem?.CurrentItem == content ? "[menu*] " : "[menu] ", title, () =>
                            {
                                // Innermost first, so only the chosen page is created.
                                section.CurrentItem = content;
                                item.CurrentItem = section;
                                shell.CurrentItem = item;
                            });
                        }
                }
            }
            Line("== " + page.Title);
            foreach (ToolbarItem item in page.ToolbarItems) Add("[toolbar] ", item.Text, () => ((IMenuItemController)item).Activate());
            if (page is TabbedPage tabbed)
            {
                foreach (Page tab in tabbed.Children) Add(tab == tabbed.CurrentPage ? "[tab*] " : "[tab] ", tab.Title, () => tabbed.CurrentPage = tab);
                page = tabbed.CurrentPage;
            }
            if (page is ContentPage contentPage) Walk(contentPage.Content, "");
            return output.ToString();
        }

        void Line(string text) => output.AppendLine(text);

        void Add(string kind, string text, Action tap, Action<string> set = null, bool enabled = true, string indent = "")
        {
            if (!enabled) { Line(indent + kind + text + " (disabled)"); return; }
            controls.Add(new Control { Text = text, Tap = tap, Set = set });
            Line($"{indent}#{controls.Count} {kind}{text}");
        }

        void Walk(Element element, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case Label label:
                    if (label.FormattedText != null)
                        foreach (Span span in label.FormattedText.Spans)
                        {
                            var tapGesture = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                            if (tapGesture != null) Add("[link] ", span.Text.Trim(), () => tapGesture.Command?.Execute(tapGesture.CommandParameter), indent: indent);
                            else if (!string.IsNullOrWhiteSpace(span.Text)) Line(indent + span.Text.Trim());
                        }
                    else if (!string.IsNullOrWhiteSpace(label.Text)) Line(indent + label.Text);
                    return;
                case Entry entry:
                    // Setting replaces the whole Text at once, so TextChanged fires once and
                    // Focused, Unfocused and Completed are not raised, whereas typing on a phone
                    // changes Text with each keystroke.
                    Add("[entry] ", entry.Text + Mark(entry), null, v => entry.Text = v, entry.IsEnabled, indent);
                    return;
                case Picker picker:
                    Add("[picker] ", (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + Mark(picker) + "  (" + string.Join(" | ", picker.Items) + ")",
                        null, v => picker.SelectedIndex = int.TryParse(v, out int i) ? i : picker.Items.IndexOf(v), picker.IsEnabled, indent);
                    return;
                case DatePicker date:
                    Add("[date] ", date.Date.ToString("dd.MM.yyyy"), null, v => date.Date = DateTime.ParseExact(v, "dd.MM.yyyy", CultureInfo.InvariantCulture), date.IsEnabled, indent);
                    return;
                case TimePicker time:
                    Add("[time] ", time.Time.ToString(@"hh\:mm"), null, v =>
                    {
                        // As the phone's time dialog: the picker gains focus, the time is set, and it loses focus.
                        ((IVisualElementController)time).SetValueFromRenderer(IsFocusedKey, true);
                        time.Time = TimeSpan.Parse(v, CultureInfo.InvariantCulture);
                        ((IVisualElementController)time).SetValueFromRenderer(IsFocusedKey, false);
                    }, time.IsEnabled, indent);
                    return;
                case CheckBox check:
                    Add(check.IsChecked ? "[x] " : "[ ] ", "", () => check.IsChecked = !check.IsChecked, null, check.IsEnabled, indent);
                    return;
                case RadioButton radio:
                    // A radio button is printed but not added as a control, so it cannot be tapped
                    // or set, unlike on a phone, where touching it checks it.
                    Line(indent + (radio.IsChecked ? "(*) " : "( ) ") + radio.Content);
                    return;
                case Button button:
                    // A tap raises only Clicked, through SendClicked; a finger on a phone's button
                    // also raises Pressed and Released.
                    Add("[button] ", button.Text, () => ((IButtonController)button).SendClicked(), null, button.IsEnabled, indent);
                    return;
                case WebView web:
                    if (web.Source is HtmlWebViewSource html) Line(indent + Regex.Replace(html.Html ?? "", "<[^>]+>", " ").Trim());
                    return;
                case ListView list:
                    WalkList(list, indent);
                    return;
                case ContentView content:
                    Walk(content.Content, indent);
                    return;
                case ScrollView scroll:
                    Walk(scroll.Content, indent);
                    return;
                case Layout<View> layout:
                    foreach (View child in layout.Children) Walk(child, indent);
                    return;
            }
        }

        void WalkList(ListView list, string indent)
        {
            if (list.ItemsSource == null) return;
            foreach (object item in list.ItemsSource)
            {
                if (list.IsGroupingEnabled && item is IEnumerable group)
                {
                    Line(indent + "-- " + item.GetType().GetProperty("GroupName")?.GetValue(item));
                    foreach (object row in group) WalkRow(list, row, indent + "  ");
                }
                else WalkRow(list, item, indent);
            }
        }

        /// <summary>
        /// Rows are printed but never registered as controls, so ItemTapped and ItemSelected are
        /// never raised, unlike touching a row on a phone.
        /// </summary>
        void WalkRow(ListView list, object row, string indent)
        {
            // A row keeps its cell, as on screen, so what the user typed stays in it.
            if (!cells.TryGetValue(row, out ViewCell cell))
            {
                cell = list.ItemTemplate?.CreateContent() as ViewCell;
                if (cell == null) { Line(indent + row); return; }
                cell.BindingContext = row;
                cell.Parent = list;
                cells.Add(row, cell);
            }
            Walk(cell.View, indent);
        }

        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(null);

        static string Mark(VisualElement element) =>
            element.BackgroundColor == Color.Red ? " (invalid)" : element.BackgroundColor == Color.Yellow ? " (changed)" : "";

        /// <summary>Carries out one typed command; returns what to print. Must run on the UI thread.</summary>
        public string Do(string command)
        {
            command = command.Trim();
            string verb = command.Split(' ')[0], rest = command.Length > verb.Length ? command.Substring(verb.Length + 1).Trim() : "";
            switch (verb)
            {
                case "show": return Show();
                case "tap":
                    {
                        Control control = Find(rest);
                        if (control?.Tap == null) return "nothing to tap: " + rest;
                        control.Tap();
                        return "";
                    }
                case "set":
                    {
                        string target = rest.Split(' ')[0], value = rest.Length > target.Length ? rest.Substring(target.Length + 1) : "";
                        Control control = Find(target);
                        if (control?.Set == null) return "nothing to set: " + target;
                        control.Set(value);
                        return "";
                    }
                case "back":
                    {
                        // The phone's back button: pops the page on top of the current navigation stack.
                        INavigation navigation = CurrentPage?.Navigation;
                        if (navigation == null || navigation.NavigationStack.Count < 2) return "nothing to go back to";
                        // The page's OnBackButtonPressed is not consulted before popping, unlike
                        // the phone's back button, which lets the page cancel it; the pop is also
                        // not awaited.
                        navigation.PopAsync();
                        return "";
                    }
                case "yes": case "no":
                    return Acr.UserDialogs.UserDialogs.Answer(verb == "yes") ? "" : "no question is open";
                default:
                    return "commands: show | tap TEXT|#N | set #N VALUE | back | yes | no | lose | quit";
            }
        }

        Control Find(string target)
        {
            if (target.StartsWith("#") && int.TryParse(target.Substring(1), out int n))
                return n >= 1 && n <= controls.Count ? controls[n - 1] : null;
            Show();
            return controls.FirstOrDefault(c => c.Text == target) ?? controls.FirstOrDefault(c => c.Text != null && c.Text.Contains(target));
        }
    }
}
