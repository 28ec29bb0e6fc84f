/*
 * Shows a control enlarged in a modal window by moving it into a temporary form and then back.
 * OnMouseDown arms a set of controls: it saves the form, controls, border style and dispose
 * handler in static fields, hooks one shared MouseDown handler and shows a cross cursor. The first
 * click on any armed control runs OnZoomed, which unhooks them all, restores the cursor and passes
 * the clicked control to Zoom. Zoom can also be called directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Talrenix.Imaging;

namespace Talrenix.PcControls {
	/// <summary>
	/// Shows a control enlarged in its own dialog
	/// </summary>
	public static class Zoomer {
		private static Form _senderForm;
		private static Control[] _controls;
		private static FormBorderStyle _style;
		private static MouseEventHandler _onzoomed = OnZoomed;
		private static EventHandler _disposeHandler;
		
		public static void OnMouseDown (Form sender, Control[] controls) { OnMouseDown(sender, controls, FormBorderStyle.Sizable, null); }
		public static void OnMouseDown (Form sender, Control[] controls, EventHandler disposeHandler) { OnMouseDown(sender, controls, FormBorderStyle.Sizable, disposeHandler); }
		public static void OnMouseDown (Form sender, Control[] controls, FormBorderStyle style) { OnMouseDown(sender, controls, style, null); }
		/// <summary>
		/// Synchronized locks on the Zoomer type, so arming and OnZoomed cannot interleave across
		/// threads.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void OnMouseDown (Form sender, Control[] controls, FormBorderStyle style, EventHandler disposeHandler) {
			_senderForm = sender;
			_controls = controls;
			_style = style;
			_disposeHandler = disposeHandler;
			
			foreach (Control c in controls)
				if (c != null) {
					// Removing before adding keeps a control from collecting a second handler when
					// it is armed again.
					c.MouseDown -= _onzoomed;
					c.MouseDown += _onzoomed;
				}
		
			_senderForm.Cursor = Cursors.Cross;
		}
		
		public static void Zoom (Control control) { Zoom(control, FormBorderStyle.Sizable, null); }
		public static void Zoom (Control control, EventHandler disposeHandler) { Zoom(control, FormBorderStyle.Sizable, disposeHandler); }
		public static void Zoom (Control control, FormBorderStyle style) { Zoom(control, style, null); }
		public static void Zoom (Control control, FormBorderStyle style, EventHandler disposeHandler) {
			// Save old control properties
			Point oldLoc  = control.Location;
			Size  oldSize = control.Size;

			DockStyle    oldDock   = control.Dock;
			AnchorStyles oldAnchor = control.Anchor;

			Control oldParent = control.Parent;

			Form zoomForm = new Form();

			zoomForm.MinimizeBox = false;
			zoomForm.FormBorderStyle = style;
			zoomForm.Resize += delegate {
				if (zoomForm.Controls.Count > 0)
					zoomForm.Controls[0].Invalidate();
			};

			Button close = new Button();
			close.Click += delegate { zoomForm.DialogResult = DialogResult.Cancel; };
			zoomForm.CancelButton   = close;
			zoomForm.ShowInTaskbar  = false;
			zoomForm.WindowState    = FormWindowState.Normal;
			// Starts at twice the control's size, e.g. a 300×200 control gives a 600×400 window,
			// which is maximized below if it comes within 20 pixels of the primary screen's
			// working area.
			zoomForm.Size           = new Size(control.Width * 2, control.Height * 2);

			TrendGraph tg = control as TrendGraph;
			if (tg != null)
				zoomForm.Text = tg.Title;

			// The control leaves its original container while the dialog is open; Fill makes it
			// track the window size, and the Resize handler above repaints it.
			control.Parent = zoomForm;

			control.Dock = DockStyle.Fill;

			Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
			if (zoomForm.Width > workingArea.Width - 20 || zoomForm.Height > workingArea.Height - 20)
				zoomForm.WindowState = FormWindowState.Maximized;

			zoomForm.StartPosition = FormStartPosition.CenterScreen;
			zoomForm.ShowDialog();

			// Restore old control and form properties;
			control.Parent   = oldParent;
			// Dock is restored before Size and Location so that Fill layout does not override the
			// saved bounds.
			control.Dock     = oldDock;
			control.Anchor   = oldAnchor;
			control.Size     = oldSize;
			control.Location = oldLoc;

			// Hooking the caller's handler just before Dispose makes it run as the temporary form
			// is torn down, after the control is back in its parent.
			zoomForm.Disposed += disposeHandler;
			zoomForm.Dispose();
			close.Dispose();
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static void OnZoomed (object sender, MouseEventArgs e) {
			_senderForm.Cursor = Cursors.Default;

			foreach (Control c in _controls)
				if (c != null)
					c.MouseDown -= _onzoomed;

			Control f = sender as Control;
			f.MouseDown -= _onzoomed;
			
			Zoom(f, _style, _disposeHandler);
		}
	} //End Zoomer Class
} //End Project namespace
