using System;
namespace Talrenix.Imaging
{
    /// <summary>
    /// Enumeration of trend graph types
    /// </summary>
    [Flags]
    public enum TrendGraphType:byte
    {
        /// <summary>
        /// A graph representing only one data per plotted position.
        /// </summary>
        SingleLine = 0x01,
        /// <summary>
        /// A graph representing two sets of data per plotted position, ideal for representing a stylized high and low value.
        /// </summary>
        DoubleBar = 0x02,
        /// <summary>
        /// A graph representing one data per plotted position, extending vertically below the axis.
        /// </summary>
        SingleBar = 0x04,
        /// <summary>
        /// A graph representing two sets of data per plotted position, the upper of which extends beyond the upper 
        /// confidence interval to represent an out of tolerance alert.
        /// </summary>
        SingleLineUpperTolerance = 0x08
    }
}
