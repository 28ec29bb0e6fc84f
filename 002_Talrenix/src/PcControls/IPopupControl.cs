using System.Windows.Forms;
using System;

namespace Talrenix.PcControls
{
    public interface IPopupControl
    {
        /// <summary>
        /// Gives the UserControl that the popup shows.
        /// </summary>
        UserControl Control { get; }

        /// <summary>
        /// Occurs when toggled between normal and expanded
        /// </summary>
        event EventHandler Expanded;
        /// <summary>
        /// Occurs when toggled from other size to normal, and vice versa.
        /// </summary>
        event EventHandler OtherSizeChanged;

        bool ButtonsVisible { get; set; }
        /// <summary>
        /// Indicates the user toggled to other size.
        /// </summary>
        bool IsOtherSize { get; }

        void SetOpacity(double value);
        void ShowLockButton(bool fShow);
        void SetProfileName(string profName);
    }
    /// <summary>
    /// Keeps two independent location and size pairs, PopupLocation with PopupSize and
    /// PopupLocation2 with PopupSize2, each stored and set separately.
    /// </summary>
    public interface IPopupSettings
    {
        double PopupOpacity { get; set; }
        bool UsePopup { get; set; }
        bool ShowButtons { get; set; }
        bool ReversePlot { get; set; }
        bool IsDoubles { get; set; }
        System.Drawing.Point PopupLocation { get; set; }
        System.Drawing.Point PopupLocation2 { get; set; }
        System.Drawing.Size PopupSize { get; set; }
        System.Drawing.Size PopupSize2 { get; set; }
    }
}
