using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using LanleVan.OrthogonalAxialCheck.Report;
using Dalnoro.FeatureKit.Ui;
using WinForms = System.Windows.Forms;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// Themed content of the result window, hosted inside a WinForms form.
    /// The table switches between a per-storey view and an aggregate view.
    /// The group header band follows the visible data columns.
    /// Button clicks are forwarded to the view model.
    /// Closing is only requested through CloseRequested.
    /// </summary>
    public partial class OacBody : UserControl
    {
        /// <summary>
        /// Order must match the groups array in BuildHeaderBand: capacities, demands, ratios,
        /// governing loads. GroupTitles[g] is indexed by that position.
        /// </summary>
        internal static readonly string[] GroupTitles =
            OacReportText.StackGroups.Select(static g => g.Item1).ToArray();

        public OacBody()
        {
            InitializeComponent();

            // با عوض شدن DataContext، رویداد از ViewModel قدیمی جدا می‌شود و به ViewModel تازه وصل می‌شود.
            // سپس چیدمان ستون‌ها دوباره اعمال می‌شود.
            DataContextChanged += (_, e) =>
            {
                // Unhooking the old view model keeps a replaced model from still driving this
                // control and from being kept alive by the handler.
                if (e.OldValue is OacViewModel oldVm)
                    oldVm.PropertyChanged -= OnVmChanged;
                if (e.NewValue is OacViewModel newVm)
                    newVm.PropertyChanged += OnVmChanged;
                ApplyPerStorey();
            };
            // PerStorey از DataContext می‌آید که در سازنده هنوز تنظیم نیست؛ بار اول بعد از Load.
            Loaded += (_, __) => { ApplyPerStorey(); HookScroll(); };
        }

        /// <summary>همان DataContext کنترل، به‌صورت OacViewModel.</summary>
        public OacViewModel? ViewModel
        {
            get => DataContext as OacViewModel;
            set => DataContext = value;
        }

        private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A null or empty PropertyName means all properties changed, so PerStorey is rechecked
            // then too.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(OacViewModel.PerStorey))
                ApplyPerStorey(onlyIfChanged: true);
        }

        // آخرین حالتِ اعمال‌شده؛ null یعنی هنوز اعمال نشده است.
        private bool? _appliedPerStorey;

        private void ApplyPerStorey(bool onlyIfChanged = false)
        {
            bool perStorey = ViewModel?.PerStorey ?? false;
            if (onlyIfChanged && _appliedPerStorey == perStorey)
                return;
            // The first apply, when _appliedPerStorey is still null, is not a switch. The window
            // is only refitted on a real change of mode, not on first load.
            bool switched = _appliedPerStorey.HasValue && _appliedPerStorey != perStorey;
            _appliedPerStorey = perStorey;
            StoreyCol.Visibility = perStorey ? Visibility.Visible : Visibility.Collapsed;
            CountCol.Visibility = perStorey ? Visibility.Collapsed : Visibility.Visible;
            GovStoryCol.Visibility = perStorey ? Visibility.Collapsed : Visibility.Visible;
            BuildHeaderBand();
            if (switched) RefitHostWindow();
        }

        // با عوض شدن حالت نمایش، ستون‌های جدول تغییر می‌کنند.
        // پس از بیکار شدن چیدمان، فرم میزبان دوباره با محتوا هم‌اندازه می‌شود.
        private void RefitHostWindow()
        {
            // This is checked inside the deferred action path. The flag is static and applies to
            // every instance.
            if (!RefitWindowOnModeSwitch) return;
            // ContextIdle runs after layout and rendering have settled. Measuring earlier would
            // see the old column set.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // This walks from the WPF source HWND to the hosting WinForms Form. Refitting
                    // is skipped if the control is not yet in a visible form.
                    if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource src
                        && WinForms.Control.FromChildHandle(src.Handle)?.FindForm() is { } form
                        && form.Visible)
                        HostedWindowFit.Fit(form, this);
                }
                catch (Exception ex)
                {
                    // A failed refit is only logged. The window keeps its current size, and the
                    // exception does not escape the dispatcher callback.
                    System.Diagnostics.Debug.WriteLine("OacBody refit: " + ex.Message);
                }
            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>سر ستون در عرض نیز عیناً ستون‌های داده را پی می‌کند تا مفاد سربرگ روی مفاد ستون بیفتد.</summary>
        private void BuildHeaderBand()
        {
            HeaderBand.Children.Clear();
            HeaderBand.ColumnDefinitions.Clear();
            // Header columns mirror only visible data columns, in display order, so positions line
            // up with what the grid shows.
            var cols = ResultGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
            foreach (var col in cols)
            {
                var cd = new ColumnDefinition();
                // Each header column binds to its data column's ActualWidth, so resizing a data
                // column resizes the band live.
                BindingOperations.SetBinding(cd, ColumnDefinition.WidthProperty,
                    new Binding("ActualWidth") { Source = col, Converter = PixelsToGridLength.Instance });
                HeaderBand.ColumnDefinitions.Add(cd);
            }
            // GovStoryCol is hidden in per-storey mode. The load group then spans one column so it
            // does not overlap missing cells.
            var loads = GovStoryCol.Visibility == Visibility.Visible ? new[] { GovCaseCol, GovStoryCol } : new[] { GovCaseCol };
            var groups = new[]
            {
                new[] { CapCCol, CapTCol },
                new[] { DemXCol, DemYCol },
                new[] { RXcCol, RXtCol, RYcCol, RYtCol },
                loads,
            };
            var covered = groups.SelectMany(g => g).ToList();
            var line = new SolidColorBrush(Color.FromRgb(0xE3, 0xE7, 0xEC));
            for (int i = 0; i < cols.Count; i++)
            {
                // Columns outside any group get just a right border, keeping separators aligned
                // across the band.
                if (covered.Contains(cols[i])) continue;
                Place(new Border { BorderBrush = line, BorderThickness = new Thickness(0, 0, 1, 0) }, i, 1);
            }
            for (int g = 0; g < groups.Length; g++)
            {
                // A group starts at its leftmost visible member. This assumes the group's columns
                // are adjacent and visible.
                int firstColumn = groups[g].Min(c => cols.IndexOf(c));
                var tb = new TextBlock { Text = GroupTitles[g], FontWeight = FontWeights.SemiBold, FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Center, Padding = new Thickness(6, 4, 6, 3) };
                Place(new Border { BorderBrush = line, BorderThickness = new Thickness(0, 0, 1, 1), Child = tb }, firstColumn, groups[g].Length);
            }
            void Place(UIElement e, int column, int span)
            {
                Grid.SetColumn(e, column);
                Grid.SetColumnSpan(e, span);
                HeaderBand.Children.Add(e);
            }
        }

        // ابعاد ستون
        private sealed class PixelsToGridLength : IValueConverter
        {
            public static readonly PixelsToGridLength Instance = new PixelsToGridLength();
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => new GridLength(value is double w && w > 0 ? w : 0);
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        private void HookScroll()
        {
            // نوار سرگروه همراه با اسکرول افقی جدول جابه‌جا می‌شود.
            if (FindChild<ScrollViewer>(ResultGrid) is not { } sv) return;
            var shift = new TranslateTransform();
            HeaderBand.RenderTransform = shift;
            // The band sits outside the grid's ScrollViewer. It is shifted opposite the horizontal
            // offset so group titles stay over their columns.
            sv.ScrollChanged += (_, e) => shift.X = -e.HorizontalOffset;
        }

        private static T? FindChild<T>(DependencyObject d) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var c = VisualTreeHelper.GetChild(d, i);
                if (c is T hit) return hit;
                if (FindChild<T>(c) is { } deeper) return deeper;
            }
            return null;
        }

        /// <summary>درخواست بستن برای فرم میزبان؛ خود بدنه پنجره را نمی‌بندد.</summary>
        public event EventHandler? CloseRequested;

        private void Compute_Click(object sender, RoutedEventArgs e) => ViewModel?.RequestRecompute();
        private void Close_Click(object sender, RoutedEventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);
        private void Report_Click(object sender, RoutedEventArgs e) => ViewModel?.RequestReport();
        private void Word_Click(object sender, RoutedEventArgs e) => ViewModel?.RequestWordReport();
        private void Group_Click(object sender, RoutedEventArgs e) => ViewModel?.RequestGroup();

        /// <summary>
        /// اگر true باشد، پس از تغییر حالت نمایش، فرم میزبان دوباره با محتوا هم‌اندازه می‌شود.
        /// </summary>
        public static bool RefitWindowOnModeSwitch { get; set; } = true;
    }
}
