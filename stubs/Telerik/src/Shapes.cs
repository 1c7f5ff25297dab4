// Stand-in for Telerik UI for WinForms' element shapes and RootRadElement (Telerik.WinControls,
// Telerik.WinControls.Shapes, Telerik.WinControls.Tests, Telerik.WinControls.UI, .UI.Callout):
// the types CynoVo's designer code declares; they hold nothing here.
using System.ComponentModel;

namespace Telerik.WinControls
{
    /// <summary>
    /// These shape classes are empty, so setting one changes nothing about how a control is drawn
    /// here, whereas in Telerik a shape sets an element's outline.
    /// </summary>
    public enum BorderBoxStyle { SingleBorder, FourBorders, OuterInnerBorders }

    public class ElementShape : Component { }
    public class CircleShape : ElementShape { }
    public class ChamferedRectShape : ElementShape { }
    public class RoundRectShape : ElementShape { }
    public class EllipseShape : ElementShape { }
    public class RootRadElement { }
}

namespace Telerik.WinControls.Shapes
{
    public class PathElementShape : ElementShape { }
}

namespace Telerik.WinControls.Tests
{
    public class QAShape : ElementShape { }
    public class DonutShape : ElementShape { }
    public class MediaShape : ElementShape { }
}

namespace Telerik.WinControls.UI
{
    public class DiamondShape : ElementShape { }
    public class TrackBarRThumbShape : ElementShape { }
    public class TrackBarDThumbShape : ElementShape { }
    public class TrackBarUThumbShape : ElementShape { }
    public class TabVsShape : ElementShape { }
    public class TabIEShape : ElementShape { }
    public class TabItemShape : ElementShape { }
    public class HeartShape : ElementShape { }
}

namespace Telerik.WinControls.UI.Callout
{
    public class CalloutElementShape : ElementShape { }
}
