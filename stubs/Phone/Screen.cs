// The phone stand-in's screen and finger: lists what the current page shows, and taps, types,
// swipes, selects and answers dialogs as a user would. Program reads these as typed commands;
// tests call them in-process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using footprint;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Screen : IDisposable
    {
        class Dialog
        {
            public string Text;
            public Action<string> Answer;
        }

        public class Item
        {
            public Element Element;
            public int Depth;
            public Rectangle Bounds;
            public string Text;
            public bool TakesTaps, Transparent;

            /// <summary>
            /// Shows NAME exactly, or is a field with NAME as its placeholder.
            /// </summary>
            public bool Names(string name) => Text == name || (Element as Entry)?.Placeholder == name;

            public override string ToString()
            {
                return $"{new string(' ', Depth)}{Element.GetType().Name}{(TakesTaps && !Transparent ? "*" : "")}" +
                       $"{(Text == null ? "" : " \"" + Text + "\"")} ({Bounds.X:0},{Bounds.Y:0} {Bounds.Width:0}x{Bounds.Height:0})";
            }
        }

        static readonly PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly Rectangle screenRect = new Rectangle(0, 0, Platform.ScreenWidth, Platform.ScreenHeight);

        public App App { get; private set; }
        readonly UiThread ui;
        Page shownPage, mainPage;
        Dialog openDialog;
        readonly Queue<string> answers = new Queue<string>();
        readonly object dialogLock = new object();
        List<Item> lastListing = new List<Item>();
        readonly HashSet<Page> watched = new HashSet<Page>();

        /// <summary>
        /// Starts the app as the platform does: new App(), then OnStart.
        /// </summary>
        public Screen()
        {
            Platform.Init();
            ui = Platform.Ui;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                show($"[alert] {args.Title}: {args.Message} [{args.Accept}/{args.Cancel}]",
                    answer => args.SetResult(answer == "yes" || answer == args.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                show($"[action sheet] {args.Title}: {string.Join(" / ", new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Append(args.Cancel).Where(b => !string.IsNullOrEmpty(b)))}",
                    answer => args.SetResult(answer)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
                show($"[prompt] {args.Title}: {args.Message} [{args.Accept}/{args.Cancel}]",
                    answer => args.SetResult(string.IsNullOrEmpty(answer) ? null : answer)));
            ui.Processed += update;
            ui.Invoke(() =>
            {
                App = new App();
                enable(App);
                App.SendStart();
                update();
            });
            settle();
        }

        public void Dispose()
        {
            ui.Processed -= update;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            lock (dialogLock)
                openDialog?.Answer(null);
        }

        /// <summary>
        /// On a device each renderer sets IsPlatformEnabled when it is created. Here this walk does
        /// it for an element and all its logical children, because Forms does not measure an
        /// element without it.
        /// </summary>
        static void enable(Element element)
        {
            if (element is VisualElement visual && !(bool)isPlatformEnabled.GetValue(visual))
                isPlatformEnabled.SetValue(visual, true);
            foreach (var child in ((IElementController)element).LogicalChildren)
                enable(child);
        }

        public Page CurrentPage => App.MainPage is NavigationPage navigation ? navigation.CurrentPage : App.MainPage;

        /// <summary>
        /// After the UI thread's work: a new main page of the application is enabled, as the
        /// start's is; the page on top gets Appearing (the one it covers gets Disappearing) and is
        /// laid out at the screen's size.
        /// </summary>
        void update()
        {
            if (App == null)
                return;
            if (App.MainPage != mainPage)
                enable(mainPage = App.MainPage);
            var top = CurrentPage;
            if (top == null)
                return;
            if (top != shownPage && watched.Add(top))
            {
                top.DescendantAdded += (sender, e) => enable(e.Element);
                enable(top);
            }
            if (top.Bounds != screenRect)
                top.Layout(screenRect);
            if (top != shownPage)
            {
                var covered = shownPage;
                shownPage = top;
                covered?.SendDisappearing();
                top.SendAppearing();
            }
        }

        #region dialogs

        void show(string text, Action<string> answer)
        {
            Platform.Print(text);
            lock (dialogLock)
            {
                var dialog = new Dialog { Text = text, Answer = answer };
                if (answers.Count > 0)
                    ui.Post(() => answer(answers.Dequeue()));
                else
                    openDialog = dialog;
            }
        }

        /// <summary>
        /// Answers the open dialog, or the next one to open.
        /// </summary>
        public void Answer(string value)
        {
            Dialog dialog;
            lock (dialogLock)
            {
                dialog = openDialog;
                openDialog = null;
                if (dialog == null)
                {
                    answers.Enqueue(value);
                    return;
                }
            }
            ui.Invoke(() => dialog.Answer(value));
            settle();
        }

        public string OpenDialog
        {
            get { lock (dialogLock) return openDialog?.Text; }
        }

        #endregion

        #region what the screen shows

        static string textOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text ?? label.FormattedText?.ToString();
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? (entry.Placeholder == null ? null : "[" + entry.Placeholder + "]") : (entry.IsPassword ? new string('•', entry.Text.Length) : entry.Text);
                case Button button: return button.Text;
                case Image image: return image.Source is FileImageSource file ? file.File : (image.Source as UriImageSource)?.Uri?.ToString();
                default: return null;
            }
        }

        static bool takesTaps(Element element)
        {
            return element is Button || (element is View view && view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is PanGestureRecognizer));
        }

        /// <summary>
        /// The current page's visible elements in tree order, as the user sees them.
        /// </summary>
        public List<Item> Items()
        {
            return ui.Invoke(() =>
            {
                var items = new List<Item>();
                var page = CurrentPage;
                if (page != null)
                    walk(page, 0, Point.Zero, 1, false, items);
                return lastListing = items;
            });
        }

        void walk(Element element, int depth, Point origin, double opacity, bool transparent, List<Item> items)
        {
            var visual = element as VisualElement;
            if (visual != null)
            {
                if (!visual.IsVisible || visual.Scale == 0)
                    return;
                opacity *= visual.Opacity;
                if (opacity <= 0.01)
                    return;
                if (!(bool)isPlatformEnabled.GetValue(visual))
                    isPlatformEnabled.SetValue(visual, true);
            }
            var bounds = visual == null || visual is Page ? new Rectangle(origin, screenRect.Size)
                : new Rectangle(origin.X + visual.X + visual.TranslationX, origin.Y + visual.Y + visual.TranslationY, visual.Width, visual.Height);
            bool selfTransparent = transparent || (visual?.InputTransparent ?? false) || !(visual?.IsEnabled ?? true);
            bool leaf = element is View && !(element is Layout) && !(element is ListView);
            bool taps = takesTaps(element);
            bool coloured = !(element is BoxView box) || box.Color != Color.Default || box.BackgroundColor != Color.Default || (box as RBoxView)?.StartColor != Color.Default;
            if ((leaf && coloured || taps && (leaf || !selfTransparent) || element is ListView) && bounds.Width > 0 && bounds.Height > 0 && bounds.IntersectsWith(screenRect))
                items.Add(new Item { Element = element, Depth = depth, Bounds = bounds, Text = textOf(element)?.Replace("\n", " "), TakesTaps = taps, Transparent = selfTransparent });

            bool childTransparent = transparent || (visual != null && visual.InputTransparent && ((visual as Layout)?.CascadeInputTransparent ?? true));
            if (element is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                double y = 0;
                for (int i = 0; i < cells.Count; i++)
                {
                    var cell = cells[i];
                    // Rows do not measure their content: without RowHeight or a cell Height each
                    // row is 44 high, even with HasUnevenRows set, where a device sizes uneven
                    // rows to their views.
                    double height = list.RowHeight > 0 ? list.RowHeight : cell.Height > 0 ? cell.Height : 44;
                    if (cell is ViewCell viewCell && viewCell.View != null)
                    {
                        enable(viewCell.View);
                        viewCell.View.Layout(new Rectangle(0, 0, list.Width, height));
                        walk(viewCell.View, depth + 1, new Point(bounds.X, bounds.Y + y), opacity, childTransparent, items);
                    }
                    y += height;
                }
                return;
            }
            var childOrigin = visual is Page ? origin : bounds.Location;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                walk(child, depth + 1, childOrigin, opacity, childTransparent, items);
        }

        public List<string> Lines()
        {
            return Items().Select((item, i) => $"{i + 1,3} {item}").ToList();
        }

        /// <summary>
        /// Element N of the last listing, or the topmost one showing TEXT (exactly, or a field's
        /// placeholder, else in part).
        /// </summary>
        public Item Find(string target)
        {
            var items = lastListing.Count > 0 ? lastListing : Items();
            if (int.TryParse(target, out int n) && n >= 1 && n <= items.Count)
                return items[n - 1];
            items = Items();
            return items.LastOrDefault(i => i.Names(target))
                ?? items.LastOrDefault(i => i.Text != null && i.Text.Contains(target))
                ?? throw new ArgumentException("nothing on screen shows " + target);
        }

        Item hit(Item target, Func<Item, bool> takes)
        {
            var centre = target.Bounds.Center;
            return Items().LastOrDefault(i => takes(i) && !i.Transparent && i.Bounds.Contains(centre))
                ?? throw new ArgumentException("nothing there takes it: " + target);
        }

        #endregion

        #region the finger

        public void Tap(string target)
        {
            var item = hit(Find(target), i => i.TakesTaps);
            ui.Invoke(() =>
            {
                // Only Clicked and the command run, through SendClicked; Pressed and Released,
                // which a real touch also raises, are not sent.
                if (item.Element is Button button)
                    ((IButtonController)button).SendClicked();
                else
                    foreach (var tap in ((View)item.Element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped((View)item.Element);
            });
            settle();
        }

        Entry entry(string target)
        {
            return Find(target).Element as Entry ?? throw new ArgumentException(target + " is not a text field");
        }

        public void Type(string target, string value)
        {
            var field = entry(target);
            // The whole value is set at once, so TextChanged fires once, where typing on a device
            // changes the text, and raises the event, once per character.
            ui.Invoke(() => field.Text = value);
            settle();
        }

        public void Enter(string target)
        {
            var field = entry(target);
            ui.Invoke(() => ((IEntryController)field).SendCompleted());
            settle();
        }

        public void Swipe(string target, string direction)
        {
            var item = hit(Find(target), i => ((View)i.Element).GestureRecognizers.OfType<PanGestureRecognizer>().Any());
            var view = (View)item.Element;
            // The pan goes only along x: ten updates 16 ms apart, each reporting the total so far
            // (20, 40, up to 200 points right, or negative for left), all with gesture id 1.
            double distance = direction == "left" ? -200 : 200;
            void pan(Action<IPanGestureController> send) => ui.Invoke(() =>
            {
                foreach (var gesture in view.GestureRecognizers.OfType<PanGestureRecognizer>().ToList())
                    send(gesture);
            });
            pan(g => g.SendPanStarted(view, 1));
            for (int step = 1; step <= 10; step++)
            {
                pan(g => g.SendPan(view, distance * step / 10, 0, 1));
                Thread.Sleep(16);
            }
            pan(g => g.SendPanCompleted(view, 1));
            settle();
        }

        public void Select(string target, int row)
        {
            var item = Find(target);
            var list = item.Element as ListView ?? parents(item.Element).OfType<ListView>().FirstOrDefault()
                ?? Items().Select(i => i.Element).OfType<ListView>().LastOrDefault(l => lastListing.Any(x => x.Element == l && x.Bounds.Contains(item.Bounds.Center)))
                ?? throw new ArgumentException(target + " is not in a list");
            ui.Invoke(() => list.NotifyRowTapped(row, ((ITemplatedItemsView<Cell>)list).TemplatedItems[row]));
            settle();
        }

        static IEnumerable<Element> parents(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
                yield return parent;
        }

        public void Sleep()
        {
            ui.Invoke(() => App.SendSleep());
            settle();
        }

        public void Resume()
        {
            ui.Invoke(() => App.SendResume());
            settle();
        }

        /// <summary>
        /// Waits until TEXT is on screen (10 s at most) and the screen has settled, and returns its
        /// line, or null.
        /// </summary>
        public string Wait(string text, int milliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            do
            {
                var line = Lines().FirstOrDefault(l => l.Contains(text));
                if (line != null)
                {
                    settle();
                    return line;
                }
                Thread.Sleep(50);
            } while (clock.ElapsedMilliseconds < milliseconds);
            return null;
        }

        /// <summary>
        /// Lets the app run until it is quiet (no request in flight, no animation) for a moment,
        /// 3 s at most, as a user waits for the screen to settle.
        /// </summary>
        public void settle()
        {
            var clock = Stopwatch.StartNew();
            int quiet = 0;
            while (quiet < 15 && clock.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(20);
                ui.Invoke(() => { });
                quiet = Platform.Quiet ? quiet + 1 : 0;
            }
        }

        #endregion
    }
}
