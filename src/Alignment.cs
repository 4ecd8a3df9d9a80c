using System;

namespace RadRiverRun
{
    /// <summary>
    /// Bitmask representing how the text should be aligned.
    /// </summary>
    [Flags]
    public enum Alignment
    {
        /// <summary>
        /// Text should draw aligned with the left.
        /// </summary>
        Left = 0x00,
        /// <summary>
        /// Text should draw aligned with the right.
        /// </summary>
        Right = 0x01,
        /// <summary>
        /// Text should draw aligned with the horizontal center.
        /// </summary>
        HorizontalCenter = 0x02,

        /// <summary>
        /// Text should draw aligned with the top.
        /// </summary>
        Top = 0x00,
        /// <summary>
        /// Text should draw aligned with the bottom.
        /// </summary>
        Bottom = 0x04,
        /// <summary>
        /// Text should draw aligned with the vertical center.
        /// </summary>
        VerticalCenter = 0x08,

        /// <summary>
        /// Text should draw aligned with left/top.
        /// </summary>
        TopLeft = Left | Top,
        /// <summary>
        /// Text should draw aligned with right/top.
        /// </summary>
        TopRight = Right | Top,
        /// <summary>
        /// Text should draw aligned with center/top.
        /// </summary>
        TopCenter = HorizontalCenter | Top,

        /// <summary>
        /// Text should draw aligned with left/bottom.
        /// </summary>
        BottomLeft = Left | Bottom,
        /// <summary>
        /// Text should draw aligned with right/bottom.
        /// </summary>
        BottomRight = Right | Bottom,
        /// <summary>
        /// Text should draw aligned with center/bottom.
        /// </summary>
        BottomCenter = HorizontalCenter | Bottom,

        /// <summary>
        /// Text should draw aligned with left/center
        /// </summary>
        CenterLeft = Left | VerticalCenter,
        /// <summary>
        /// Text should draw aligned with right/center
        /// </summary>
        CenterRight = Right | VerticalCenter,
        /// <summary>
        /// Text should draw aligned with center/center
        /// </summary>
        Center = HorizontalCenter | VerticalCenter,
    }
}
