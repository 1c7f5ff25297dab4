namespace LanleVan.FloorDeflectionVibration.Report;

using System.Collections.Generic;
using System.Linq;
using LanleVan.FloorDeflectionVibration.Ui;

/// <summary>The shared Persian captions of the evidence tables. The header items and the row cells
/// are kept side by side here so that they follow the same column order.</summary>
public static class FdvTableText
{
    public const string Storey = "طبقه";
    public const string Panel = "پانل";
    public const string Beam = "تیر";
    public const string Section = "مقطع";
    public const string Kind = "نوع";
    public const string Span = "دهانه";
    public const string Verdict = "نتیجه";
    public const string Support = "تکیه\u200Cگاه";
    public const string Value = "مقدار";
    public const string Allowed = "حد مجاز";
    public const string FrequencyMinimum = "حداقل فرکانس";
    public const string LiveTitle = "خیز آنی بار زنده";
    public const string AfterTitle = "خیز پس از اتصال یا کل";
    public const string TotalTitle = "خیز کل";
    public const string Stage1Title = "مرحله 1";
    public const string FrequencyTitle = "فرکانس";

    public sealed class Col
    {
        /// <summary>
        /// Latin flags a column whose text runs left to right within the Persian table, such as the
        /// Δis caption.
        /// </summary>
        public Col(string head, string unit = "", bool latin = false)
        {
            Head = head;
            Unit = unit;
            Latin = latin;
        }

        public string Head { get; }
        public string Unit { get; }
        public bool Latin { get; }
    }

    public sealed class Item
    {
        public Item(string title, params Col[] cols)
        {
            Title = title;
            Cols = cols;
        }

        public string Title { get; }
        public IReadOnlyList<Col> Cols { get; }
        /// <summary>
        /// A null title marks a lone column with no group caption above it; One() always builds
        /// these, Pair and Frequency never do.
        /// </summary>
        public bool IsGroup => Title != null;
    }

    /// <summary>
    /// Flattens groups into the actual cell columns; a panel header yields 13 leaves (5 singles,
    /// two pairs, Δis, frequency pair, verdict), the count PanelCells must return.
    /// </summary>
    public static IEnumerable<Col> Leaves(IEnumerable<Item> items)
        => items.SelectMany(i => i.Cols);

    /// <summary>The panel table's cells, one per leaf column of <see cref="PanelItems"/>, in the
    /// same order. Each value is followed by its allowed limit.</summary>
    public static IReadOnlyList<(string Text, bool Latin)> PanelCells(FdvRow r)
        => new[]
        {
            (r.Story, false), (r.Label, false), (r.Property, false), (r.Span, false), (r.Support, true),
            (r.DeltaLive, false), (r.LimitLive, false), (r.DeltaAfter, false), (r.LimitAfter, false),
            (r.DeltaIs, false), (r.Frequency, false), (r.FrequencyMin, false), (r.Verdict, true)
        };

    /// <summary>
    /// Default unit is millimetres, used by every deflection pair; both columns of a pair share the
    /// unit.
    /// </summary>
    private static Item Pair(string title, string unit = "mm")
        => new Item(title, new Col(Value, unit), new Col(Allowed, unit));
    private static Item Frequency()
        => new Item(FrequencyTitle, new Col(Value, "Hz"), new Col(FrequencyMinimum, "Hz"));
    private static Item One(string head, string unit = "", bool latin = false)
        => new Item(null, new Col(head, unit, latin));

    /// <summary>The panel evidence table header. Deflections and frequency are grouped as pairs of
    /// value and limit.</summary>
    public static IReadOnlyList<Item> PanelItems { get; } = new Item[]
    {
        One(Storey), One(Panel), One(Section), One(Span, "m"), One(Support),
        Pair(LiveTitle), Pair(AfterTitle), One("Δis", "mm", latin: true), Frequency(), One(Verdict)
    };

    /// <summary>The beam evidence table header. The Δis column is included only when
    /// <paramref name="withDeltaIs"/> is true.</summary>
    public static IReadOnlyList<Item> BeamItems(bool withDeltaIs)
    {
        // Leaf order here must match BeamCells exactly: 5 single columns, then three value/limit
        // pairs, giving 11 leaves before the optional Δis column.
        var items = new List<Item>
        {
            One(Storey), One(Beam), One(Section), One(Kind), One(Span, "m"),
            Pair(Stage1Title), Pair(LiveTitle), Pair(TotalTitle)
        };
        // Δis sits between the deflection pairs and the frequency pair, the same place as in the
        // panel header.
        if (withDeltaIs) { items.Add(One("Δis", "mm", latin: true)); }
        items.Add(Frequency());
        items.Add(One(Verdict));
        return items;
    }

    /// <summary>The beam table's cells, matching the leaf columns of <see cref="BeamItems"/>.</summary>
    public static IReadOnlyList<(string Text, bool Latin)> BeamCells(FdvBeamRow r, bool withDeltaIs)
    {
        var cells = new List<(string, bool)>
        {
            (r.Story, false), (r.Label, false), (r.Section, false), (r.Kind, true), (r.Span, false),
            (r.Stage1, false), (r.Stage1Limit, false), (r.Live, false), (r.LiveLimit, false),
            (r.Total, false), (r.TotalLimit, false)
        };
        // Added under the same condition as in BeamItems, so the row has 15 cells with Δis and 14
        // without, matching the header's leaf count.
        if (withDeltaIs) { cells.Add((r.DeltaIs, false)); }
        // Frequency value then its minimum fill the two leaves of the Frequency() group, in that
        // order.
        cells.Add((r.Frequency, false));
        cells.Add((r.FrequencyMin, false));
        cells.Add((r.Verdict, true));
        return cells;
    }
}
