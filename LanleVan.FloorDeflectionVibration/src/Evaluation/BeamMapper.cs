using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Evaluation;

/// <summary>Turns a harvested beam, the panels around it, and the project settings into an engine input. The mapping is explainable: every choice that changed the answer (ψ, the effective-width rule, the ribs
/// direction, the construction-load relief, which panel governed) is recorded, and whatever could not be mapped is written down in a note instead of being left for the report author to guess.</summary>
public static class BeamMapper
{
    public const string NoteNonDeck = "تیر مختلط زیر دالی که عرشه نیست: فقط مقطع فولادی بررسی شد";
    public const string NoteCantilever = "طره مختلط: لنگر منفی، فقط مقطع فولادی";
    public const string NoteNoShearArea = "سطح برشی مقطع در مدل نیست: تغییرشکل برشی منظور نشد";
    public const string NoteSection = "مرکز سطح مقطع فولادی معلوم نیست: فقط مقطع فولادی بررسی شد";
    public const string NotePercent = "درصد عملکرد مختلط خوانده نشد؛ عملکرد مختلط کامل فرض شد (بند 10-2-8-3-4)";
    public const string NoteThinSolid = "دال کمتر از 80 میلی‌متر (بند 10-2-8-3-1 ب)";
    public const string ReasonNoPsi = "سهم دائمی بار زنده تعیین نشده";

    public static string NoteSupports(IEnumerable<double> supportsMm) =>
        "تکیه‌گاه میانی در طول تیر (ستون یا مهاربند) در فاصله " +
        string.Join(" و ", supportsMm.Select(v => v.ToString("0", CultureInfo.InvariantCulture))) +
        " میلی‌متری از ابتدای تیر: هر دهانه با طول و وتر خودش کنترل شد (بند 10-2-10-2)";

    /// <summary>Shortest span between consecutive supports along the beam.</summary>
    public static double ShortestSubSpan(SteelBeam b)
    {
        var supports = BeamDeflection.SubSpans(b.LengthMm, b.InteriorSupportsMm);
        var span = double.MaxValue;
        // Returns double.MaxValue when fewer than two support positions come back, so callers only
        // use it when interior supports exist.
        for (var i = 0; i + 1 < supports.Count; i++) span = Math.Min(span, supports[i + 1] - supports[i]);
        return span;
    }

    /// <summary>Beam settings: occupancy and partitions from the <i>carried</i> floors, shoring from the <i>deck</i> floors.</summary>
    public static BeamSettings SettingsFor(IEnumerable<FloorSettings> carried, IEnumerable<FloorSettings> decks,
        double? psi, double? constructionKPa)
    {
        var list = carried.ToList();
        var s = new BeamSettings { Psi = psi, ConstructionKPa = constructionKPa };
        {
            var occupancies = list.Where(x => x.Occupancy.HasValue).Select(x => x.Occupancy!.Value).ToList();
            // Sorting by the minimum frequency the engine requires picks the occupancy with the
            // highest threshold; floors without an occupancy are ignored, and if none has one the
            // result is null.
            s.Occupancy = occupancies.Count > 0 ? occupancies.OrderByDescending(FloorFrequency.MinimumHz).First() : null; // The most demanding occupancy governs.
        }
        // Partitions and shoring both need every floor to agree, and an empty list yields false
        // rather than true.
        s.FullHeightPartitions = list.Count > 0 && list.All(x => x.FullHeightPartitions);
        var above = decks.ToList();
        // Only an explicit true counts; an unknown shoring value is treated as unshored.
        s.Shored = above.Count > 0 && above.All(x => x.Shored == true);
        return s;
    }

    /// <summary>Deck panel self-weight plus superimposed dead load per unit area, in kPa.</summary>
    public static double DeadAreaKPa(FloorPanel p)
    {
        // Ribbed deck adds the trapezoidal rib area spread over the rib spacing to the slab depth,
        // e.g. depth 75, widths 150 and 110, spacing 300 adds 75·130/300 = 32.5. A solid deck or
        // missing rib data adds nothing.
        var nominal = p.SlabDepth + (p.RibSpacing > 0 && p.RibDepth > 0 && p.Kind != FloorKind.DeckSolid ? p.RibDepth * (p.RibWidthTop + p.RibWidthBottom) / 2 / p.RibSpacing : 0);
        var self = (p.WeightPerVolume * nominal + p.DeckUnitWeight) * p.SelfWeightMultiplier;
        // Only panel load patterns marked Dead count as superimposed dead load; live and other
        // patterns on the panel are left out here.
        var sdl = p.Loads.Where(l => l.PatternType == PanelLoadPattern.Dead).Sum(l => l.Value);
        // The harvest reads in N and mm, so scaling the sum by 1000 turns N/mm² into kPa, e.g.
        // 0.0035 becomes 3.5 kPa.
        return (self + sdl) * 1000.0;
    }

    public static BeamMapping Map(SteelBeam b, IReadOnlyDictionary<string, FloorPanel> panels, BeamSettings s)
    {
        if (b is null) throw new ArgumentNullException(nameof(b));
        if (panels is null) throw new ArgumentNullException(nameof(panels));
        if (s is null) throw new ArgumentNullException(nameof(s));
        var m = new BeamMapping(b);
        // Panel names missing from the dictionary are skipped silently, so a beam can end up with
        // fewer panels than it lists.
        var around = b.PanelsOn.Concat(b.PanelsIn).Where(panels.ContainsKey).Select(n => panels[n]).ToList();
        // The property list is filled before the early returns below, so even an unevaluated beam
        // reports which floor properties it touches.
        foreach (var p in around.Select(p => p.Property).Distinct(StringComparer.Ordinal)) m.Properties.Add(p);

        if (b.ResultsReason is not null) { m.Reason = b.ResultsReason; return m; }
        if (s.Psi is null) { m.Reason = ReasonNoPsi; return m; }

        var deck = around.Where(p => p.System == FloorSystem.SteelDeck && p.NotHarvestedReason is null).ToList();
        var composite = b.CompositeDesign;
        FloorPanel? steel = null;
        if (composite)
        {
            if (deck.Count == 0) { composite = false; m.Notes.Add(NoteNonDeck); }
            else if (b.Cantilever) { composite = false; m.Notes.Add(NoteCantilever); }
            else if (double.IsNaN(b.CentroidMm) || !(b.DepthMm > 0)) { composite = false; m.Notes.Add(NoteSection); }
            else
            {
                // The thinnest deck governs, with the name as a tie-break so the choice does not
                // depend on panel order.
                steel = deck.OrderBy(p => p.SlabDepth).ThenBy(p => p.Name, StringComparer.Ordinal).First();
                if (steel.Kind != FloorKind.DeckSolid)
                {
                    var outside = DeckLimits.Violations(steel.RibDepth, (steel.RibWidthTop + steel.RibWidthBottom) / 2, steel.SlabDepth);
                    if (outside.Count > 0) { composite = false; m.Notes.Add("عرشه خارج از محدودیت‌های عرشه فولادی بند 10-2-8-3-3 (" + string.Join("، ", outside) + "): فقط مقطع فولادی بررسی شد"); }
                }
                // This check runs only while composite is still true, so a deck already rejected
                // by the geometry limits gets a single note.
                if (composite && !(steel.FcMpa > 0)) { composite = false; m.Notes.Add("مقاومت بتن دال عرشه خوانده نشد: فقط مقطع فولادی بررسی شد"); }
            }
        }

        var input = new SteelBeamInput
        {
            LengthMm = b.LengthMm, Cantilever = b.Cantilever, RootAtStart = b.RootAtStart,
            Dead = b.Dead, SuperDead = b.SuperDead, Live = b.Live, Snow = b.Snow,
            RootRotationDead = b.RootRotationDead, RootRotationSuperDead = b.RootRotationSuperDead,
            RootRotationLive = b.RootRotationLive, RootRotationSnow = b.RootRotationSnow,
            Is = b.I33, Psi = s.Psi, Occupancy = s.Occupancy, FullHeightPartitions = s.FullHeightPartitions,
            ShearAreaMm2 = b.ShearAreaMm2, RigidStartMm = b.RigidStartMm, RigidEndMm = b.RigidEndMm,
        };
        if (!(b.ShearAreaMm2 > 0)) m.Notes.Add(NoteNoShearArea);

        // A column or brace under the beam divides the deflection span; not for a cantilever.
        var supported = !b.Cantilever && b.InteriorSupportsMm.Count > 0;
        if (supported)
        {
            input.InteriorSupportsMm = b.InteriorSupportsMm.ToArray();
            m.Notes.Add(NoteSupports(b.InteriorSupportsMm));
        }
        // The effective width uses the shortest sub-span when interior supports exist, which gives
        // the narrowest slab width.
        var defl = supported ? ShortestSubSpan(b) : b.LengthMm;

        if (composite && steel is not null)
        {
            var data = new CompositeData { DeckProperty = steel.Property, SolidSlab = steel.Kind == FloorKind.DeckSolid, Tc = steel.SlabDepth };
            data.Gap = data.SolidSlab ? 0 : steel.RibDepth;
            data.RibsPerpendicular = RibsPerpendicular(b, steel);
            data.FcMpa = steel.FcMpa;
            data.UnitWeightKgM3 = steel.UnitWeightKgM3;
            data.EcRule = PanelMapper.EcRuleFor(data.UnitWeightKgM3);
            data.Ec = ConcreteMaterial.Ec(data.FcMpa, data.EcRule, data.UnitWeightKgM3);
            data.N = ConcreteMaterial.ModularRatio(input.EsMpa, data.Ec);
            data.BeLeft = EffectiveWidth.Side(defl, b.NeighbourLeft, b.FreeEdgeLeft);
            data.BeRight = EffectiveWidth.Side(defl, b.NeighbourRight, b.FreeEdgeRight);
            data.LeftRule = Rule(defl, b.NeighbourLeft, b.FreeEdgeLeft);
            data.RightRule = Rule(defl, b.NeighbourRight, b.FreeEdgeRight);
            var (ipos, ybar) = CompositeSection.Positive(b.AreaMm2, b.I33, b.DepthMm, b.CentroidMm, data.Be, data.Tc, data.Gap, data.N);
            data.IPos = ipos; data.YBar = ybar;
            // Only a beam released at both ends with no interior support is treated as simply
            // supported for the equivalent inertia.
            data.Simple = b.ReleasedI && b.ReleasedJ && !supported;
            data.IEq = CompositeSection.Equivalent(data.Simple, ipos, b.I33);
            if (data.SolidSlab && data.Tc < DeckLimits.MinSolidSlab) m.Notes.Add(NoteThinSolid);
            m.Notes.Add(NotePercent);
            input.Composite = true;
            input.IEq = data.IEq;
            input.Shored = s.Shored;
            if (!s.Shored)
            {
                // Construction load as a factor of the lightest deck panel's dead load.
                data.QDeadAreaKPa = deck.Min(DeadAreaKPa);
                // With a zero dead load or no construction load set, the factor keeps its default
                // value.
                if (s.ConstructionKPa is { } c && data.QDeadAreaKPa > 0) data.ConstructionFactor = c / data.QDeadAreaKPa;
                input.ConstructionFactor = data.ConstructionFactor;
            }
            m.Composite = data;
        }

        m.Input = input;
        return m;
    }

    public static bool RibsPerpendicular(SteelBeam b, FloorPanel deck)
    {
        var dx = b.Xj - b.Xi; var dy = b.Yj - b.Yi;
        var len = Math.Sqrt(dx * dx + dy * dy);
        // A zero-length beam has no direction and counts as ribs perpendicular.
        if (!(len > 0)) return true;
        var a = deck.LocalAngleDeg * Math.PI / 180;
        var cos = Math.Abs((dx * Math.Cos(a) + dy * Math.Sin(a)) / len);
        // The cosine is taken against the deck's local angle, so anything more than 45° from the
        // rib direction counts as perpendicular.
        return cos < Math.Cos(Math.PI / 4);
    }

    private static string Rule(double span, double? neighbour, double freeEdge)
    {
        // With a neighbouring beam, the side is limited to L/8 or half the centre spacing,
        // whichever is smaller. At a free edge it is limited by the edge distance, and the rule is
        // "—" when neither exists.
        if (neighbour is not null) return span / 8 <= neighbour.Value / 2 ? "L/8" : "s/2";
        if (!(freeEdge > 0)) return "—";
        return span / 8 <= freeEdge ? "L/8" : "edge";
    }
}
