#region

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Talrenix.PcControls
{
    public class PopupForm : Form
    {
        #region Fields/Properties

        private IPopupSettings _settings;

        public IPopupControl PopupControl
        {
            get { return (_popup); }
        }

        public IPopupSettings PopupSettings
        {
            get { return _settings; }
        }

        /// <summary>
        /// gets/sets whether form can be moved
        /// </summary>
        public bool CanMove
        {
            get { return (_canmove); }
            // The lock button is shown or hidden with the flag, so _popup must be set before this
            // setter runs.
            set { _canmove = value; _popup.ShowLockButton(_canmove); }
        }

        /// <summary>
        /// keep track of canmove
        /// </summary>
        private bool _canmove = true;

        #endregion

        #region Initialization

        public PopupForm(IPopupControl popup, IPopupSettings settings, EventHandler onExpand)
        {
            // reference the settings
            _settings = settings;

            // reference the popup control
            _popup = popup;

            // fill the form with the popup control
            _popup.Control.Dock = DockStyle.Fill;

            // subscribe to expand messages
            _popup.Expanded += onExpand;

            // subscribe to other size messages
            _popup.OtherSizeChanged += OnOtherSizeChanged;

            // sync things up
            OnOtherSizeChanged(null, null);

            // set proper size
            Size = _popup.Control.Size;

            // set form's style
            FormBorderStyle = FormBorderStyle.SizableToolWindow;

            // start with popup filled
            Controls.Add(_popup.Control);

            // always on top
            TopMost = true;

            // don't allow window in taskbar
            ShowInTaskbar = false;

            // make semi-transparent
            double alpha = settings.PopupOpacity / 100.0;

            if (alpha > 1.0)
            {
                alpha = 1.0;
            }

            if (alpha < 0.1)
            {
                alpha = 0.1;
            }

            // Layered-window transparency is turned on only when the form is actually translucent.
            AllowTransparency = (alpha < 1.0);
            Opacity = alpha;
            _popup.SetOpacity((alpha));

            // whether buttons are visible
            _popup.ButtonsVisible = settings.ShowButtons;

            // sync reverse plot setting
            _settings.ReversePlot = settings.ReversePlot;

            // check popup location (make sure it's not unreachable)
            int x = _settings.PopupLocation.X;
            int y = _settings.PopupLocation.Y;

            // Negative saved coordinates are clamped to zero so the popup is not reopened off
            // screen to the left or top.
            if (x < 0) x = 0;
            if (y < 0) y = 0;

            _settings.PopupLocation = new Point(x, y);

            // check popup location2 (make sure it's not unreachable)
            x = _settings.PopupLocation2.X;
            y = _settings.PopupLocation2.Y;

            if (x < 0) x = 0;
            if (y < 0) y = 0;

            _settings.PopupLocation2 = new Point(x, y);

            // check popup size
            if ((_settings.PopupSize.Width < 1) || (_settings.PopupSize.Height < 1))
            {
                _settings.PopupSize = DefaultPopupSize;
            }

            // check popup size2
            if ((_settings.PopupSize2.Width < 1) || (_settings.PopupSize2.Height < 1))
            {
                _settings.PopupSize2 = DefaultPopupSize;
            }
        }
        #endregion

        #region Void/Bool Overrides

        protected override void OnResizeEnd(EventArgs e)
        {
            // save size/location based on form type
            if (_popup.IsOtherSize)
            {
                _settings.PopupSize2 = Size;
                _settings.PopupLocation2 = Location;
            }
            else
            {
                _settings.PopupSize = Size;
                _settings.PopupLocation = Location;
            }
        }

        protected override void WndProc(ref Message m)
        {
            #region allow movement?
            // While locked, dragging the caption and the system menu Move command are swallowed
            // before the default window procedure sees them.
            if (!_canmove)
            {
                // check for move system command
                if (m.Msg == WM_SYSCOMMAND)
                {
                    if (m.WParam.ToInt32() == SC_MOVE)
                    {
                        return;
                    }
                }

                // also check for left mouse button down on the caption
                if (m.Msg == WM_NCLBUTTONDOWN)
                {
                    if ((m.WParam.ToInt32() == HTCAPTION))
                    {
                        return;
                    }
                }
            }
            #endregion

            // use default window procedure
            base.WndProc(ref m);
        }
        #endregion

        #region Event Handlers

        private void OnOtherSizeChanged(object sender, EventArgs e)
        {
            // update title
            string title = _popup.Control + (_popup.IsOtherSize ? " [zoomed]" : "");

            // remove site name (go straight to channel name)
            if (!_settings.IsDoubles)
            {
                int x = title.IndexOf(':');

                if (x != -1)
                {
                    // Skips the colon and the space after it, so "site: channel" becomes "channel".
                    title = title.Substring(x + 2);
                }
            }

            Text = title;

            // update size/location based on form type
            Size = (_popup.IsOtherSize ? _settings.PopupSize2 : _settings.PopupSize);
            // Applies the saved bounds for whichever view is now active.
            Location = (_popup.IsOtherSize ? _settings.PopupLocation2 : _settings.PopupLocation);
        }
        #endregion

        #region Base Class Overrides

        protected override void Dispose(bool disposing)
        {
            // turn off the popup
            _settings.UsePopup = false;

            // save buttons
            _settings.PopupOpacity = Opacity * 100;
            _settings.ShowButtons = _popup.ButtonsVisible;

            // call base class dispose
            base.Dispose(disposing);
        }
        #endregion

        #region Public Methods

        public void Terminate(bool saveShow)
        {
            // keep track of whether popup was open
            bool b = _settings.UsePopup;

            // dispose of the form
            Dispose();

            // restore whether popup was open
            if (!saveShow)
            {
                _settings.UsePopup = b;
            }
        }
        #endregion

        /// <summary>
        /// this is the size that popup windows start with
        /// </summary>
        public static readonly Size DefaultPopupSize = new Size(192, 145);

        // used to provide move-lock ability
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int WM_SYSCOMMAND = 0x112;
        private const int HTCAPTION = 0x2;
        private const int SC_MOVE = 0xF010;

        private IPopupControl _popup;
    }
}
