/*
 * Bit flags: each named member holds a distinct power-of-two value from 0x01 to 0x200000, so
 * members can be combined with bitwise OR and tested with bitwise AND. None is zero.
 */
using System;


namespace LispExtension
{
    /// <summary>
    /// Flags makes a combined value such as Block | Layer (0x03) print as its member names rather
    /// than as a number.
    /// </summary>
    [Flags]
    public enum PurgeOption
    {
        None = 0,
        Block = 0x01,
        Layer = 0x02,
        Form = 0x04,
        Material = 0x08,
        DimStyle = 0x10,
        MLeaderStyle = 0x20,
        MlineStyle = 0x40,
        TableStyle = 0x80,
        TextStyle = 0x100,
        PlotStyle = 0x200,
        VisualStyle = 0x400,
        LineType = 0x800,
        RegApp = 0x1000,
        Group = 0x2000,
        Scale = 0x4000,
        EmptyText = 0x8000,
        ZeroLength = 0x10000,
        Xref = 0x20000,
        Raster = 0x40000,
        DWF = 0x80000,
        PDF = 0x100000,
        DGN = 0x200000
    }
}
