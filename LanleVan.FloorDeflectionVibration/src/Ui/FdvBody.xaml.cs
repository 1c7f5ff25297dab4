/*
 * Code-behind for a WPF view that uses the view model as its DataContext and builds two-level
 * column headers for the panel and beam grids. It routes selection from the grid and from the plan
 * into the view model and scrolls the expanded property item into view. Toolbar clicks are
 * re-raised as plain events for the hosting window. ApplyHeads runs after InitializeComponent
 * because it reads the grid columns that the XAML defines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LanleVan.FloorDeflectionVibration.Report;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    public partial class FdvBody : UserControl
    {
        public FdvBody(FdvViewModel vm)
        {
            InitializeComponent();
            // A null view model throws before any handler is attached.
            DataContext = vm ?? throw new ArgumentNullException(nameof(vm));
            ApplyHeads(ResultGrid, PanelBand, PanelBandHost, FdvTableText.PanelItems);
            ApplyHeads(BeamGrid, BeamBand, BeamBandHost, FdvTableText.BeamItems(false));

            // Registered with handledEventsToo so Enter still arrives when a child has handled it;
            // it pushes the TextBox text to its binding source at once instead of waiting for the
            // binding's usual trigger.
            AddHandler(KeyDownEvent, new KeyEventHandler((s, e) =>
            {
                if (e.Key == Key.Enter && e.OriginalSource is TextBox tb)
                    tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }), true);
            // Clearing the selection passes null to the view model.
            ResultGrid.SelectionChanged += (s, e) => vm.SelectPanel(ResultGrid.SelectedItem as FdvRow);
            Plan.PanelClicked += (s, row) => vm.SelectPanel(row);
            vm.PropertyChanged += (s, e) =>
            {
                // Reacts only to Expanded changes that leave a non-null item.
                if (e.PropertyName != "Expanded" || vm.Expanded == null) return;
                // Deferred to Loaded priority so the list has generated the container; before that
                // ContainerFromItem returns null and nothing scrolls.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (PropertyList.ItemContainerGenerator.ContainerFromItem(vm.Expanded) is FrameworkElement fe)
                        fe.BringIntoView();
                }), DispatcherPriority.Loaded);
            };
        }

        /// <summary>
        /// سربرگ ستون‌های جدول و ردیف سربرگ گروه‌ها را می‌سازد؛ عرض هر ستون این ردیف به عرض ستون جدول بسته است.
        /// </summary>
        static void ApplyHeads(DataGrid grid, Grid band, Border host, IReadOnlyList<FdvTableText.Item> items)
        {
            var cols = grid.Columns;
            var leaves = FdvTableText.Leaves(items).ToList();
            // A mismatch between the XAML columns and the layout's leaves throws here rather than
            // mislabelling columns.
            if (cols.Count != leaves.Count)
                throw new InvalidOperationException(grid.Name + ": " + cols.Count + " columns, the table layout has " + leaves.Count);

            for (int i = 0; i < leaves.Count; i++)
                cols[i].Header = leaves[i].Unit.Length > 0 ? leaves[i].Head + "\n" + leaves[i].Unit : leaves[i].Head;

            // Clearing first keeps repeated calls from stacking columns and cells.
            band.ColumnDefinitions.Clear();
            band.Children.Clear();
            foreach (var col in cols)
            {
                var c = new ColumnDefinition();
                // Binding each band column to the grid column's ActualWidth makes the header band
                // follow column resizing.
                BindingOperations.SetBinding(c, ColumnDefinition.WidthProperty, new Binding("ActualWidth") { Source = col, Converter = PixelsToGridLength.Instance });
                band.ColumnDefinitions.Add(c);
            }

            var edge = new SolidColorBrush(Color.FromRgb(0xE3, 0xE7, 0xEC));
            // Running start column; items spanning 1, 3 and 2 columns start at 0, 1 and 4.
            int at = 0;
            foreach (var it in items)
            {
                var cell = new Border
                {
                    BorderBrush = edge,
                    BorderThickness = new Thickness(0, 0, 1, it.IsGroup ? 1 : 0)
                };
                if (it.IsGroup)
                    cell.Child = new TextBlock { Text = it.Title, FontWeight = FontWeights.SemiBold, FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center, Padding = new Thickness(6, 4, 6, 3) };
                Grid.SetColumn(cell, at);
                Grid.SetColumnSpan(cell, it.Cols.Count);
                band.Children.Add(cell);
                at += it.Cols.Count;
            }

            // The band sits outside the grid's scroller, so it is shifted by the negative
            // horizontal offset to stay aligned with the columns.
            var shift = new TranslateTransform();
            band.RenderTransform = shift;
            // Guards against subscribing twice, since both Loaded and visibility changes call
            // Hook; if the ScrollViewer is not in the visual tree yet, a later call retries.
            bool hooked = false;
            void Hook()
            {
                if (hooked) return;
                var sv = FindChild<ScrollViewer>(grid);
                if (sv == null) return;
                hooked = true;
                sv.ScrollChanged += (_, e) => shift.X = -e.HorizontalOffset;
            }
            grid.Loaded += (_, __) => Hook();
            grid.IsVisibleChanged += (_, __) => grid.Dispatcher.BeginInvoke((Action)Hook, DispatcherPriority.Loaded);
        }

        /// <summary>عرض پیکسلی ستون جدول را به GridLength می‌برد؛ مقدار غیرمثبت صفر می‌شود.</summary>
        sealed class PixelsToGridLength : IValueConverter
        {
            public static readonly PixelsToGridLength Instance = new PixelsToGridLength();
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => new GridLength(value is double d && d > 0 ? d : 0);
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }

        /// <summary>
        /// Depth-first search that returns the first match in child order, or null.
        /// </summary>
        static T FindChild<T>(DependencyObject d) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var ch = VisualTreeHelper.GetChild(d, i);
                if (ch is T t) return t;
                var r = FindChild<T>(ch);
                if (r != null) return r;
            }
            return null;
        }


        /// <summary>
        /// Each button handler re-raises its click for the host; with no subscriber it does
        /// nothing.
        /// </summary>
        public event EventHandler CloseRequested;
        void OnClose(object sender, RoutedEventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);

        public event EventHandler RereadRequested;
        void OnReread(object sender, RoutedEventArgs e) => RereadRequested?.Invoke(this, EventArgs.Empty);

        public event EventHandler ReportRequested;
        void OnReport(object sender, RoutedEventArgs e) => ReportRequested?.Invoke(this, EventArgs.Empty);

        public event EventHandler WordRequested;
        void OnWord(object sender, RoutedEventArgs e) => WordRequested?.Invoke(this, EventArgs.Empty);

        public event EventHandler PdfRequested;
        void OnPdf(object sender, RoutedEventArgs e) => PdfRequested?.Invoke(this, EventArgs.Empty);
    }
}
