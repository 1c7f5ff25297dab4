/*
 * Builds a colour chooser that reports its outcome only through the Done event. Clicking a swatch
 * sends that swatch's code as listed, OK or Enter sends the typed text after ColourHex.Normalise,
 * and Cancel or Esc sends null. Every edit of the code field redraws a sample square through
 * ShowSample, which also clears the red mark Choose puts on unreadable text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using LanleVan.SettingsCenter.Model;

namespace LanleVan.SettingsCenter.Ui
{
    /// <summary>
    /// The colour pop-up: a grid of colours (common ones, then every palette's shades) and a
    /// code field. <see cref="Done"/> gives the canonical RRGGBB chosen, or null when cancelled.
    /// </summary>
    public sealed class ColourPicker : UserControl
    {
        /// <summary>
        /// Shown first in the grid; Distinct later drops any palette shade that repeats one of
        /// these, but only when the spelling matches exactly.
        /// </summary>
        private static readonly string[] Common =
            { "000000", "FFFFFF", "7F7F7F", "C00000", "FF0000", "FFC000", "FFFF00", "92D050", "00B050", "00B0F0", "0070C0", "002060", "7030A0" };

        private readonly TextBox code;
        private readonly Border sample;

        public event EventHandler<string> Done;

        public ColourPicker(string hex)
        {
            // Nine columns, forced left to right so the swatch order is not mirrored when the
            // hosting dialog runs right to left.
            var grid = new UniformGrid { Columns = 9, Margin = new Thickness(10, 10, 10, 6), FlowDirection = FlowDirection.LeftToRight };
            foreach (var c in Common.Concat(Palettes.All.SelectMany(p => p.Codes)).Distinct())
            {
                var swatch = new Border { Width = 22, Height = 22, Margin = new Thickness(2), CornerRadius = new CornerRadius(4),
                    Background = SettingsBody.Hex(c), BorderBrush = new SolidColorBrush(Color.FromArgb(38, 0, 0, 0)),
                    BorderThickness = new Thickness(1), Cursor = Cursors.Hand, ToolTip = "#" + c };
                swatch.MouseLeftButtonUp += (s, e) => Done?.Invoke(this, c);
                grid.Children.Add(swatch);
            }
            sample = new Border { Width = 26, Height = 26, CornerRadius = new CornerRadius(5), Margin = new Thickness(0, 0, 6, 0),
                BorderBrush = new SolidColorBrush(Color.FromArgb(38, 0, 0, 0)), BorderThickness = new Thickness(1) };
            code = new TextBox { Text = "#" + hex, Width = 96, Height = 26, VerticalContentAlignment = VerticalAlignment.Center,
                FlowDirection = FlowDirection.LeftToRight };
            code.TextChanged += (s, e) => ShowSample();
            // Enter takes the typed code, Esc cancels.
            code.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) { Choose(); e.Handled = true; }
                else if (e.Key == Key.Escape) { Done?.Invoke(this, null); e.Handled = true; }
            };
            var ok = new Button { Content = "تأیید", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(10, 2, 10, 3) };
            ok.Click += (s, e) => Choose();
            var cancel = new Button { Content = "انصراف", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(10, 2, 10, 3) };
            cancel.Click += (s, e) => Done?.Invoke(this, null);
            var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10, 0, 10, 10),
                Children = { sample, code, ok, cancel } };
            Content = new StackPanel { Children = { grid, line } };
            // Run once here so the sample shows the starting colour; it must follow the creation
            // of sample and code, since it reads both.
            ShowSample();
        }

        /// <summary>The typed code, read as colour text is everywhere in the dialog; unreadable text is marked and kept open.</summary>
        private void Choose()
        {
            string canon = ColourHex.Normalise(code.Text);
            // Unreadable text keeps the pop-up open: Done is not raised, so the caller still waits
            // for a choice.
            if (canon == null) { code.BorderBrush = Brushes.Red; return; }
            Done?.Invoke(this, canon);
        }

        private void ShowSample()
        {
            string canon = ColourHex.Normalise(code.Text);
            sample.Background = canon == null ? Brushes.Transparent : SettingsBody.Hex(canon);
            code.ClearValue(Control.BorderBrushProperty);
        }
    }
}
