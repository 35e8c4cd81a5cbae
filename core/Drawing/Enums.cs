using System;
using VectorEditor.Core.VectorObjects;

namespace VectorEditor.Core.Drawing
{
    public enum ArrowheadType
    {
        None,
        Solid,
        Empty,
        HalfSolid,
        HalfEmpty
    }

    /// <summary>
    /// None is the "no single value" of a mixed selection; Default is the plain line.
    /// </summary>
    public enum DashStyleType
    {
        None,
        Default,
        Solid,
        Dash,
        Dot,
        DashDot,
        LongDash
    }

    public static class DashStyleFactory
    {
        public static DashStyle Create(DashStyleType type)
        {
            switch (type)
            {
                case DashStyleType.Dash:
                    return new DashStyle(new float[] { 4, 2 });
                case DashStyleType.Dot:
                    return new DashStyle(new float[] { 1, 2 });
                case DashStyleType.DashDot:
                    return new DashStyle(new float[] { 4, 2, 1, 2 });
                case DashStyleType.LongDash:
                    return new DashStyle(new float[] { 8, 3 });
                default:
                    return new DashStyle(null);
            }
        }
    }

    public enum AlignType
    {
        Left,
        HorizontalCenter,
        Right,
        Top,
        VerticalCenter,
        Bottom
    }

    public enum ArrangeAction
    {
        BringToTop,
        MoveForward,
        MoveBackward,
        SendToBack
    }

    public enum DistributeAction
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// A drawing is either edited with the tools or produced by its Lua program. CommandMode is
    /// the program mode's other name.
    /// </summary>
    public enum DrawingMode
    {
        NormalMode,
        ProgramMode,
        CommandMode = ProgramMode
    }

    [Flags]
    public enum SnapEnableMask
    {
        None = 0,
        Point = 1,
        Alignment = 2,
        PathNode = 4,
        All = Point | Alignment | PathNode
    }
}
