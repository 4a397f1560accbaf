// Stand-in for the device's screen and touch. It starts the activity marked MainLauncher in the
// app's assembly as Android would, shows the screen as text and takes commands from standard
// input: tap N, type N TEXT, pick N INDEX, back, show, quit (end of input quits too); open
// notifications are listed last and a tap clicks one. The screen is
// printed after each command once the main queue is idle, and again when the page, a popup or an
// alert changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Plugin.Toasts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Mp3Mp4U.Launcher
{
    static class Program
    {
        static readonly List<Action<string>> targets = new List<Action<string>>();
        static readonly SemaphoreSlim printed = new SemaphoreSlim(0);
        static bool printWanted = true;
        static (object, object, object) shown;

        static void Main(string[] args)
        {
            var app = Assembly.Load(args.Length > 0 ? args[0] : "Mp3Mp4U.Droid");
            // The start activity is the first type in the assembly whose ActivityAttribute sets
            // MainLauncher, found by reflection; Android instead reads it from the manifest that
            // this attribute produces.
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

            DeviceHost.BecomeMainThread();
            DeviceHost.Post(() => Activity.Launch(launcher));
            new Thread(ReadInput) { IsBackground = true }.Start();

            while (true)
            {
                if (DeviceHost.RunNext(TimeSpan.FromMilliseconds(30)))
                {
                    continue;
                }
                DeviceHost.SendAppearing();
                if (DeviceHost.RunNext(TimeSpan.Zero))
                {
                    continue;
                }
                (object, object, object) now = (DeviceHost.CurrentPage, PopupNavigation.PopupStack.LastOrDefault(), DeviceHost.Alerts.FirstOrDefault());
                if (printWanted || !now.Equals(shown))
                {
                    shown = now;
                    Console.Write(Render());
                    if (printWanted)
                    {
                        printWanted = false;
                        printed.Release();
                    }
                }
            }
        }

        static void ReadInput()
        {
            // Each command waits for the screen that the one before it printed, so its numbers
            // are the ones shown.
            printed.Wait();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var command = line;
                DeviceHost.Post(() =>
                {
                    Execute(command);
                    printWanted = true;
                });
                printed.Wait();
            }
            DeviceHost.Post(DeviceHost.Quit);
        }

        static void Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            switch (parts[0])
            {
                case "tap":
                case "type":
                case "pick":
                    if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || number < 1 || number > targets.Count)
                    {
                        Console.WriteLine("no control " + (parts.Length > 1 ? parts[1] : string.Empty));
                        return;
                    }
                    targets[number - 1](parts.Length > 2 ? parts[2] : string.Empty);
                    break;
                case "back":
                    DeviceHost.SendBackButton();
                    break;
                case "show":
                    break;
                case "quit":
                    DeviceHost.Quit();
                    break;
                default:
                    Console.WriteLine("commands: tap N, type N TEXT, pick N INDEX, back, show, quit");
                    break;
            }
        }

        static string Render()
        {
            targets.Clear();
            var screen = new StringBuilder();
            var page = DeviceHost.CurrentPage;
            var popup = PopupNavigation.PopupStack.LastOrDefault();
            var alert = DeviceHost.Alerts.FirstOrDefault();
            screen.AppendLine("== " + page?.Title + " ==");
            if (alert != null)
            {
                screen.AppendLine("alert: " + alert.Title + " | " + alert.Message);
                if (alert.Accept != null)
                {
                    Add(screen, "button " + alert.Accept, _ => Answer(alert, true));
                }
                Add(screen, "button " + alert.Cancel, _ => Answer(alert, false));
            }
            else if (popup != null)
            {
                screen.AppendLine("popup " + popup.GetType().Name + ":");
                Walk(popup, screen, "  ");
                Add(screen, "outside the popup", _ => popup.SendBackgroundClick());
            }
            else if (page != null)
            {
                foreach (var item in page.ToolbarItems)
                {
                    Add(screen, "menu " + (item.Text ?? (item.IconImageSource as FileImageSource)?.File), _ => ((IMenuItemController)item).Activate());
                }
                Walk(page, screen, string.Empty);
            }
            lock (ToastNotification.Open)
            {
                foreach (var open in ToastNotification.Open)
                {
                    Add(screen, "notification " + open.Options.Title + ": " + open.Options.Description, _ => Click(open));
                }
            }
            screen.AppendLine("-- end of screen --");
            return screen.ToString();
        }

        static void Answer(AlertArguments alert, bool accepted)
        {
            DeviceHost.Alerts.Remove(alert);
            alert.SetResult(accepted);
        }

        static void Click((NotificationOptions Options, TaskCompletionSource<NotificationResult> Answer) open)
        {
            lock (ToastNotification.Open)
            {
                ToastNotification.Open.Remove(open);
            }
            open.Answer.SetResult(new NotificationResult { Action = NotificationAction.Clicked });
        }

        static void Add(StringBuilder screen, string text, Action<string> action)
        {
            targets.Add(action);
            screen.AppendLine("[" + targets.Count + "] " + text);
        }

        static void Walk(Element element, StringBuilder screen, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Button button:
                    Add(screen, indent + "button " + button.Text, _ => ((IButtonController)button).SendClicked());
                    return;
                case Entry entry:
                    Add(screen, indent + "entry \"" + entry.Text + "\" (" + entry.Placeholder + ")", text => entry.Text = text);
                    return;
                case Editor editor:
                    Add(screen, indent + "editor \"" + editor.Text + "\" (" + editor.Placeholder + ")", text => editor.Text = text);
                    return;
                case CheckBox box:
                    Add(screen, indent + "checkbox " + (box.IsChecked ? "[x] " : "[ ] ") + box.ClassId, _ => box.IsChecked = !box.IsChecked);
                    return;
                case Picker picker:
                    var items = string.Join(", ", picker.ItemsSource.Cast<object>().Select((item, index) => index + "=" + item));
                    Add(screen, indent + "picker " + picker.Title + ": " + (picker.SelectedItem ?? "-") + " {" + items + "}", index => picker.SelectedIndex = int.Parse(index));
                    return;
                case Label label:
                    var tap = label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        Add(screen, indent + "label " + label.Text, _ => tap.SendTapped(label));
                    }
                    else
                    {
                        screen.AppendLine(indent + label.Text);
                    }
                    return;
                case Image image:
                    screen.AppendLine(indent + "image " + (image.Source as FileImageSource)?.File);
                    return;
                case ImageButton imageButton:
                    screen.AppendLine(indent + "image " + (imageButton.Source as FileImageSource)?.File);
                    return;
                case ActivityIndicator indicator:
                    screen.AppendLine(indent + (indicator.IsRunning ? "(loading...)" : string.Empty));
                    return;
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (var row = 0; row < cells.Count; row++)
                    {
                        var cell = cells[row];
                        var index = row;
                        Add(screen, indent + "row " + (row + 1), _ => list.NotifyRowTapped(index, cell));
                        Walk(((ViewCell)cell).View, screen, indent + "  ");
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, screen, indent);
            }
        }
    }
}
