using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Talrenix.Libraries.Properties;
using System.Linq;

namespace Talrenix.Imaging
{
  /// <summary>
  /// Generic graph to display a trend of readings.
  /// </summary>
  public class TrendGraph : Control, IDecorator
  {
    //==================================================================
    // Constants
    //==================================================================
    private const int PenWidth = 2;
    private const int TickInterval = 500;

    //==================================================================
    // Public fields
    //==================================================================
    public ToolTip TrendToolTip;

    //==================================================================
    // Public event delegates
    //==================================================================
    /// <summary>
    /// Event that is raised when decorators need to be repainted.
    /// </summary>
    public event EventHandler<DecoratorEventArgs> Decorators;

    //==================================================================
    // Public events
    //==================================================================

    /// <summary>
    /// Event that is raised when the advanced SPC chart is requested.
    /// </summary>
    public event EventHandler<EventArgs> ShowAdvancedSPC;

    /// <summary>
    /// Event that is triggered whenever the mouse is released.
    /// </summary>
    public event EventHandler<EventArgs> MouseUpCompleted;

    /// <summary>
    /// Event that is triggered whenever the tolerance band is dragged ends.
    /// </summary>
    public event EventHandler<DragEventArgs> Dragged;

    /// <summary>
    /// Event that is triggered whenever the tolerance band is dragged.
    /// </summary>
    public event EventHandler<DragEventArgs> Dragging;

    /// <summary>
    /// Event that is triggered whenever the tolerance band is let go without committing to the new values.
    /// </summary>
    public event EventHandler<DragEventArgs> DragCanceled;

    /// <summary>
    /// Event that is raised before the decorator event is raised.
    /// </summary>
    public event EventHandler<DecoratorEventArgs> PreDecorators;

    /// <summary>
    /// Event that is raised afer the decorator event is raised.
    /// </summary>
    public event EventHandler<DecoratorEventArgs> PostDecorators;

    //==================================================================
    // Private variables
    //==================================================================
    /// <summary>
    /// Value used to size the displayed fonts.
    /// </summary>
    private float _scaler = 0.125f;

    // The state of this control
    private TrendGraphState _state;

    // The scale factor for autosizing the fonts
    private float _fontFactor = 70f;

    /// <summary>
    /// If this is true then the graph will stretch to the size of its control.
    /// </summary>
    private bool _stretch;

    /// <summary>
    /// Select the type of trendgraph as peak tolerance.
    /// </summary>
    private bool _isPeakTrend;

    /// <summary>
    /// If this is true then the upper tolerance handle is drawn
    /// at the top regardless of where the drag begins.
    /// </summary>
    private bool _dragAlwaysUpper;

    /// <summary>
    /// A copy of the original size; only valid when Stretch is set to true.
    /// </summary>
    private Rectangle _originalSize;

    /// <summary>
    /// Text of the title.
    /// </summary>
    private string _title;

    /// <summary>
    /// The title bitmap that has been rotated.
    /// </summary>
    private Bitmap _rotatedBitmap;

    /// <summary>
    /// The drag interval; how many pixels to move for each "tick".
    /// </summary>
    private int _dragInterval = 1;

    /// <summary>
    /// Timer used for dragging the tolerance handles.
    /// </summary>
    private Timer _dragTimer = new Timer();

    // Indicates whether the control is being dragged or not
    private bool _dragging;

    // Indicates whether this control can be dragged or not
    private bool _canDrag;

    // Indicates whether the mouse is down or up
    private bool _mouseDown;

    // Indicates whether the drag is for the top handle (utl) or bottom handle (ltl)
    private bool _top;

    //Determines whether the control has been tic'ed while dragging
    private bool _ticked;

    // The last Y position of the mouse
    private int _lastY;

    // The maximum positions the control can be dragged to
    private int _maxLowerLower;
    private int _maxLowerUpper;
    private int _maxUpperLower;
    private int _maxUpperUpper;

    private TrendGraphValues _dragStartValues;

    // The advamced spc chart button
    private bool _spcAdvEnabled;
    private Button _spcAdvancedBtn;
    private NumericUpDown _numCtrl;

    /// <summary>
    /// The constructor.
    /// </summary>
    public TrendGraph()
      : this(new TrendGraphState(), "")
    {
      
    }

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="state">The state to initialize the trend graph with.</param>
    /// <param name="title">The title of the graph.</param>
    public TrendGraph(TrendGraphState state, string title)
    {
      _state = state;

      // Subscribe to state changes
      _state.Parameters.ParameterChanged += ResetAfterTargetChange;
      _state.ColorsChanged += OnColorsChanged;

      _title = title;

      // Set up drag timer
      _dragTimer.Interval = TickInterval;
      _dragTimer.Tick += OnDragTimerTick;

      // Subscribe to events
      Resize += OnResize;
      Resize += OnAutoFontSize;
      Paint += OnPaint;

      // Subscribe to predecorator to allow the calculation of values without repetition
      this.PreDecorators += TrendGraphPreDecorators.CalculateValues;
      this.IsDataNormalised = false;
    }

    /// <summary>
    /// Gets or sets the scale factor used to stretch or shrink the displayed fonts.
    /// </summary>
    public float Scaler
    {
      get { return _scaler; }
      set { _scaler = value; }
    }

    /// <summary>
    /// Gets or sets the auto resize factor for the text labels.
    /// </summary>
    public float AutoFontSizeFactor
    {
      get
      {
        return _fontFactor;
      }
      set
      {
        _fontFactor = value;
      }
    }

    /// <summary>
    /// Event handler that resizes the labels depending on the cantrol size.
    /// </summary>
    /// <param name="o">The object to handle (ignored).</param>
    /// <param name="e">Event parameter (ignored).</param>
    private void OnAutoFontSize(object o, EventArgs e)
    {
      if (Width > 0 && Height > 0)
      {
        var labels = new[] { _state.Fonts.XAxis, _state.Fonts.YAxis, _state.Fonts.Title };
        // The font size grows with the width and is capped at 26. For example, a width of 700 with
        // the default factor of 70 gives a size of 10.
        var factor = Width / _fontFactor;

        factor = factor > 26f ? 26f : factor;       // Do not exceed a maximum size; fix for TL1 to avoid taking up too much space to display reading labels

        _state.Fonts.XAxis = new Font(labels[0].Name, factor, labels[0].Style);
        _state.Fonts.YAxis = new Font(labels[1].Name, factor, labels[1].Style);
        _state.Fonts.Title = new Font(labels[2].Name, factor, labels[2].Style);

        // The previous fonts are disposed only after their replacements have been built from their
        // name and style.
        foreach (var l in labels)
        {
          if (l != null)
            l.Dispose();
        }
      }
    }

    /// <summary>
    /// Gets or sets the state of the trend graph.
    /// </summary>
    public State State
    {
      get { return _state; }
      set
      {
        // Preserve the old image
        var oldBitmap = _state.Bitmap;
        var oldGraphics = _state.Graphics;
        var oldValues = _state.Values;

        // The new state takes over the old bitmap and graphics, so the drawing surface survives
        // the swap. Layout is recalculated only when a surface already exists.
        _state = (TrendGraphState)value;
        _state.Bitmap = oldBitmap;
        _state.Graphics = oldGraphics;

        // Redimension the drawing areas
        if (oldBitmap != null)
        {
          SetTarget(oldValues.Target, oldValues.LowerLimit, oldValues.UpperLimit);
          ResetAfterTargetChange(null, null);
        }

        // Subscribe to events
        _state.ColorsChanged -= OnColorsChanged;
        _state.ColorsChanged += OnColorsChanged;
      }
    }

    /// <summary>
    /// Gets or sets the flag whether to use the Advanced view of this control.
    /// </summary>
    public bool DisplayAdvancedView { get; set; }

    /// <summary>
    /// Gets or sets the unit range.
    /// </summary>
    public string RangeUnits { get; set; }

    /// <summary>
    /// Gets or sets the flag whether is data is normalised (PointView) or unormalised (TL1).
    /// </summary>
    public bool IsDataNormalised { get; set; }

    /// <summary>
    /// Gets or set the peak target.
    /// </summary>
    public int PeakTarget { get; set; }

    /// <summary>
    /// If this is true then the graph will stretch to the size of its control.
    /// </summary>
    public bool Stretch
    {
      get
      {
        return _stretch;
      }
      set
      {
        // Unsubscribe here to prevent deadlock.
        Resize -= OnAutoFontSize;
        _stretch = value;

        // Stretch mode draws onto a fixed 400x150 bitmap that is scaled to the client area when
        // painted. Resizing therefore leaves the bitmap alone, and automatic font sizing is
        // switched off.
        if (_stretch)
        {
          _state.Graphics?.Dispose();
          _state.Bitmap?.Dispose();
          _state.Bitmap = new Bitmap(400, 150);
          _state.Graphics = Graphics.FromImage(_state.Bitmap);
          _originalSize = new Rectangle(0, 0, _state.Bitmap.Width, _state.Bitmap.Height);
          SetTarget(_state.Values.Target, _state.Values.LowerLimit, _state.Values.UpperLimit);
          ResetAfterTargetChange(null, null);
        }
        else
        {
          Resize += OnAutoFontSize;
        }
      }
    }

    /// <summary>
    /// Gets or sets the flag to indicate whether this is peak tolerance trend graph or not.
    /// </summary>
    public bool IsPeakTrend
    {
      get
      {
        return _isPeakTrend;
      }
      set
      {
        _isPeakTrend = value;
      }
    }

    /// <summary>
    /// If this is true then the upper tolerance handle is drawn
    /// at the top regardless of where the drag begins.
    /// </summary>
    public bool DragAlwaysUpper
    {
      get
      {
        return _dragAlwaysUpper;
      }
      set
      {
        _dragAlwaysUpper = value;
      }
    }

    /// <summary>
    /// Disposes any resources used by the instance.
    /// </summary>
    /// <param name="disposing">Determines whether resources are to be disposed or not.</param>
    protected override void Dispose(bool disposing)
    {
      Decorators = null;
      Dragged = null;
      _state.Dispose();
      _dragTimer.Dispose();
      ShowSPCAdvanceBtn(false);

      base.Dispose(disposing);
    }

    /// <summary>
    /// Event handler that redraws the control when the colors has been changed.
    /// </summary>
    /// <param name="sender">The object that sends the color change event (ignored).</param>
    /// <param name="e">Parameters for the event (ignored).</param>
    private void OnColorsChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Event handler that re-calculates the positioning of the elements after
    /// the parameters have been changed.
    /// </summary>
    /// <param name="sender">The object that sends the event (ignored).</param>
    /// <param name="e">The arguments for the event (ignored).</param>
    private void ResetAfterTargetChange(object sender, EventArgs e)
    {
      // Skip if not initialized
      if (_state.Bitmap != null)
      {
        SetOutterSpace(_state.Parameters.OutterSpace);
        SetReadingCount(_state.Parameters.ReadingCount);
        SetSeperatorSpace(_state.Parameters.SeperatorSpace);
      }
    }

    /// <summary>
    /// Event handler when the control is being resized.
    /// </summary>
    /// <param name="o">Object sending the event (ignored).</param>
    /// <param name="e">Arguments for the event (ignored).</param>
    private void OnResize(object o, EventArgs e)
    {
      // Resizing abandons any drag that is in progress without raising drag events.
      ResetDrag();

      // Stretching has no effect on resize
      if (_stretch || Width <= 0 || Height <= 0)
      {
        return;
      }

      if (_state.Bitmap != null)
      {
        _state.Bitmap.Dispose();
      }

      if (_state.Graphics != null)
      {
        _state.Graphics.Dispose();
      }

      // The bitmap and graphics are rebuilt at the new size, and all pixel positions are derived
      // again from it.
      _state.Bitmap = new Bitmap(Width, Height);
      _state.Graphics = Graphics.FromImage(_state.Bitmap);

      SetTarget(_state.Values.Target, _state.Values.LowerLimit, _state.Values.UpperLimit);
      ResetAfterTargetChange(null, null);
    }

    /// <summary>
    /// Overridden event handler overridden to prevent flickering.
    /// </summary>
    /// <param name="e">The paint event's arguments (ignored).</param>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
      // Do nothing; the onpaint event handles this
    }

    /// <summary>
    /// Event handler that draws the elements within this control.
    /// </summary>
    /// <param name="o">The object that sent the event (ignored).</param>
    /// <param name="e">The event's parameters.</param>
    private void OnPaint(object o, PaintEventArgs e)
    {
      var s = _state;

      // Drawing goes to the off-screen bitmap, which is copied to the screen in the finally block.
      // The background is not painted separately, which avoids flicker.
      s.Graphics.Clear(s.Colors.Background);

      try
      {
        // Draw separator lines
        s.Graphics.DrawLine(
          s.Pens.Seperator,
          s.Positions.SeperatorPosition,
          s.Positions.TolerancePosition,
          s.Positions.SeperatorPosition,
          _state.Bitmap.Height - s.Positions.TolerancePosition);

        // Draw target
        s.Graphics.DrawLine(
          s.Pens.Target,
          s.Positions.SeperatorPosition,
          s.Positions.TargetPosition,
          _state.Bitmap.Width,
          s.Positions.TargetPosition);

        // Draw title
        if (_rotatedBitmap != null)
        {
          s.Graphics.DrawImage(
            _rotatedBitmap,
            new Rectangle(0, 0, s.Positions.TitlePosition, s.Bitmap.Height),
            new Rectangle(0, 0, _rotatedBitmap.Width, _rotatedBitmap.Height),
            GraphicsUnit.Pixel);
        }

        // Draw the readings
        if (!s.TrendDisabled)
        {
          if (Contains(TrendGraphType.SingleLine, s.Type)
          || Contains(TrendGraphType.SingleLineUpperTolerance, s.Type))
          {
            DrawSingleLineReadings();
          }

          if (Contains(TrendGraphType.DoubleBar, s.Type))
          {
            DrawDoubleBarReadings();
          }

          if (Contains(TrendGraphType.SingleBar, s.Type))
          {
            DrawSingleBarReadings();
          }
        }

        // Draw "decorators"
        var d = new DecoratorEventArgs(_state);
        DrawPreDecorators(d);
        DrawDecorators(d);
        DrawPostDecorators(d);

      }
      catch
      {
      }
      finally
      {
        // Draw to form
        if (!_stretch)
        {
          e.Graphics.DrawImage(_state.Bitmap, 0, 0);
        }
        else
        {
          e.Graphics.DrawImage(
            _state.Bitmap,
            ClientRectangle,
            _originalSize,
            GraphicsUnit.Pixel);
        }
      }
    }

    /// <summary>
    /// Determines whether an instance of TrendGraphType contains a specific member
    /// </summary>
    /// <param name="instance">The calling instance of TrendGraphType.</param>
    /// <param name="value">The value to look for within the instance.</param>
    /// <returns>True if the value is contained within the instance of TrendGraphType.</returns>
    private static bool Contains(TrendGraphType instance, TrendGraphType value)
    {
      // This is true only when every bit of the first argument is also set in the second. Callers
      // pass the flag first and the graph type second. A zero flag always matches.
      return (((byte)instance & (byte)value) >= (byte)instance);
    }

    /// <summary>
    /// Draws "decorators" that sit atop the other elements of the graph.
    /// Note that the orders that these are drawn in is sometimes important; thus, they are
    /// drawn in the order that they have been added to the decorator event.
    /// </summary>
    /// <param name="e">Decorator event arguments.</param>
    private void DrawDecorators(DecoratorEventArgs e)
    {
      if (Decorators != null)
      {
        // Each handler is called separately so that an exception in one does not stop the rest.
        // They run in the order they were added.
        var eventList = Decorators.GetInvocationList();
        foreach (EventHandler<DecoratorEventArgs> de in eventList)
        {
          try
          {
            de(this, e);
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Draws the decorators that sit before the drawing event.
    /// </summary>
    /// <param name="e">Decorator event arguments.</param>
    private void DrawPreDecorators(DecoratorEventArgs e)
    {
      if (PreDecorators != null)
      {
        var eventList = PreDecorators.GetInvocationList();
        foreach (EventHandler<DecoratorEventArgs> de in eventList)
        {
          try
          {
            de(this, e);
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Draws the decorators that sit after the drawing event.
    /// </summary>
    /// <param name="e">Decorator event arguments.</param>
    private void DrawPostDecorators(DecoratorEventArgs e)
    {
      if (PostDecorators != null)
      {
        var eventList = PostDecorators.GetInvocationList();
        foreach (EventHandler<DecoratorEventArgs> de in eventList)
        {
          try
          {
            de(this, e);
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Draws the rotated text for the title from the trendgraph state parameter.
    /// </summary>
    /// <param name="s">The state from which to draw the rotated text to.</param>
    private void DrawRotatedText(TrendGraphState s)
    {
      if (s == null
       || _title == null
       || s.Bitmap == null
       || s.Bitmap.Height <= 0
       || s.Bitmap.Width <= 0)
      {
        return;
      }

      SetTitleSpace(s.Parameters.TitleSpace);

      if (s.Positions.TitlePosition <= 0)
      {
        return;
      }

      // The title bitmap height is TitleSpace percent of 400. For example, a TitleSpace of 10
      // gives 40 px.
      var height = (int)(s.Parameters.TitleSpace * 400 / 100);

      using (var tgtBmp = new Bitmap(150, height))
      {
        using (var titleGfx = Graphics.FromImage(tgtBmp))
        {
          try
          {
            titleGfx.DrawString(
              _title,
              s.Fonts.Title,
              s.Brushes.Title,
              new RectangleF(0, 0, tgtBmp.Width, tgtBmp.Height),
              ImagingOps.MiddleCenter);

            titleGfx.DrawLine(
              s.Pens.Title,
              0,
              tgtBmp.Height - 1,
              tgtBmp.Width,
              tgtBmp.Height - 1);
          }
          catch
          {
            //ignore
          }
        }

        // The temporary bitmap is disposed when the using block ends, so the kept title is either
        // a rotated copy or a new copy of it.
        if (_state.RotateTitle90)
        {
          _rotatedBitmap = ImagingOps.RotateUnsafe(tgtBmp);
        }
        else
        {
          _rotatedBitmap = new Bitmap(tgtBmp);
        }
      }
    }

    /// <summary>
    /// Sets the range of data that will be displayed in the graph.
    /// </summary>
    /// <param name="readings">Readings.</param>
    /// <param name="maxReadingNumber">The highest reading number to label.</param>
    public void SetRange(IEnumerable<TrendGraphReading> readings, int maxReadingNumber)
    {
      // Clear out all readings
      _state.Readings.Clear();

      // Add the readings
      foreach (var r in readings)
      {
        // Bulk-loaded readings go through AddReading, so ReadingLabelUpper also increases once per
        // reading. It is then overwritten with maxReadingNumber.
        AddReading(r, false);
      }

      // Update label count;
      _state.Positions.ReadingLabelUpper = maxReadingNumber;
    }

    /// <summary>
    /// Adds a reading to the state.
    /// </summary>
    /// <param name="reading">Reading to add.</param>
    public void AddReading(TrendGraphReading reading, bool isNewData = true)
    {
      // Learning flags are copied from the state only for new live data. Readings loaded in bulk,
      // in log view mode, or in app domains whose names contain these words keep their own flags.
      if (!AppDomain.CurrentDomain.FriendlyName.ToLower().Contains("forceview") && !AppDomain.CurrentDomain.FriendlyName.ToLower().Contains("cqsview") && !_state.IsLogViewMode && isNewData)
      {
        reading.Learned = _state.IsJustLearned;
        reading.Learning = _state.IsLearning;
      }

      _state.Readings.Add(reading);
      _state.Positions.ReadingLabelUpper++;

      // TL2-2320: Adjust position for historical analysis (HOLD)
      if (_state.IsHolding && _state.Positions.LogLineReading > 1 && _state.Readings.Count > _state.Parameters.ReadingCount)
        _state.Positions.LogLineReading--;

      // Remove the last reading when there is more than needed
      if (_state.Readings.Count > _state.Parameters.ReadingCount)
      {
        _state.Readings.RemoveAt(0);
        _state.ReadingOffsetMemory++;
      }

      // Redraw
      Invalidate();
    }

    /// <summary>
    /// Clears all readings.
    /// </summary>
    public void ClearReadings()
    {
      _state.Readings.Clear();
      _state.ReadingOffsetMemory = 0;
      _state.Positions.ReadingLabelUpper = 0;
      Invalidate();
    }

    /// <summary>
    /// Sets the space between the graph's outter limit and the tolerance lines.
    /// </summary>
    /// <param name="value">The percentage value to set.</param>
    private void SetOutterSpace(float value)
    {
      // Unsubscribe here to prevent deadlock.
      _state.Parameters.ParameterChanged -= ResetAfterTargetChange;

      _state.Parameters.OutterSpace = value;
      float percentage = _state.Parameters.OutterSpace / 100;
      // The outer space is split between the top and bottom margins. For example, 20% of 150 px
      // puts the tolerance line 15 px from the edge.
      _state.Positions.TolerancePosition = (int)(percentage / 2 * _state.Bitmap.Height + 0.5f);

      // Resubscribe here to prevent deadlock.
      _state.Parameters.ParameterChanged += ResetAfterTargetChange;
    }

    /// <summary>
    /// Sets the space between the area of the reading labels and the area of the graph.
    /// </summary>
    /// <param name="value">The percentage value to set.</param>
    public void SetSeperatorSpace(float value)
    {
      // Unsubscribe here to prevent deadlock.
      _state.Parameters.ParameterChanged -= ResetAfterTargetChange;

      _state.Parameters.SeperatorSpace = value;
      float percentage = (value) / 100;
      // The separator sits this percentage of the width from the left edge. For example, 10% of
      // 400 px is 40 px.
      _state.Positions.SeperatorPosition = (int)(_state.Bitmap.Width * percentage + 0.5f);

      // Resubscribe here to prevent deadlock.
      _state.Parameters.ParameterChanged += ResetAfterTargetChange;
    }

    /// <summary>
    /// Sets the space for the title.
    /// </summary>
    /// <param name="value">The percentage value to set.</param>
    private void SetTitleSpace(float value)
    {
      // Unsubscribe here to prevent deadlock.
      _state.Parameters.ParameterChanged -= ResetAfterTargetChange;

      _state.Parameters.TitleSpace = value;
      float percentage = value / 100;
      _state.Positions.TitlePosition = (int)(_state.Bitmap.Width * percentage + 0.5f);

      // Resubscribe here to prevent deadlock.
      _state.Parameters.ParameterChanged += ResetAfterTargetChange;
    }

    /// <summary>
    /// Sets the number of readings that fit in the graph.
    /// </summary>
    /// <param name="value">The number of readings to fit.</param>
    public void SetReadingCount(int value)
    {
      // Unsubscribe here to prevent deadlock.
      _state.Parameters.ParameterChanged -= ResetAfterTargetChange;

      _state.Parameters.ReadingCount = value;

      // Resubscribe here to prevent deadlock.
      _state.Parameters.ParameterChanged += ResetAfterTargetChange;
    }

    /// <summary>
    /// Gets the reading count displayed.
    /// </summary>
    /// <returns>Integer of the reading count</returns>
    public int GetReadingCount()
    {
      return _state.Parameters.ReadingCount;
    }

    /// <summary>
    /// Gets or sets the type of trend graph to display.
    /// </summary>
    public TrendGraphType TrendGraphType
    {
      get
      {
        return _state.Type;
      }
      set
      {
        _state.Type = value;
      }
    }

    /// <summary>
    /// Gets or sets the title of the graph.
    /// </summary>
    public string Title
    {
      get
      {
        return _title;
      }
      set
      {
        _title = value;
      }
    }

    /// <summary>
    /// Sets the colour of the background within the title (If enabled).
    /// </summary>
    /// <param name="bkgColour"></param>
    public void SetTitleBackgroundColour(Color bkgColour)
    {
      _state.TitleBackgroundColour = bkgColour;
    }

    /// <summary>
    /// Sets the target for this instance.
    /// </summary>
    /// <param name="target">The target, as an integer.</param>
    public void SetTarget(int target, int lower, int upper)
    {
      PeakTarget = target;
      if (IsPeakTrend)
      {
        // In peak mode the real target is kept in PeakTarget and the graph is drawn around 0.
        // During a mouse drag the new values are stored but the band is not moved.
        target = 0;
      }

      if (!_mouseDown)
      {
        SetTargetOverride(target, lower, upper);
      }
    }
    
    /// <summary>
    /// Sets the drag limits used when dragging.
    /// </summary>
    /// <param name="maxLowerLower">The lowest value of the lower limit.</param>
    /// <param name="maxLowerUpper">The highest value of the lower limit.</param>
    /// <param name="maxUpperLower">The lowest value of the upper limit.</param>
    /// <param name="maxUpperUpper">The highest value of the upper limit.</param>
    public void SetDragLimits(int maxLowerLower, int maxLowerUpper, int maxUpperLower, int maxUpperUpper)
    {
      _maxLowerLower = maxLowerLower;
      _maxLowerUpper = maxLowerUpper;
      _maxUpperLower = maxUpperLower;
      _maxUpperUpper = maxUpperUpper;
    }

    /// <summary>
    /// Overrides the target and limits.
    /// </summary>
    /// <param name="target">The target.</param>
    /// <param name="lower">The lower limit.</param>
    /// <param name="upper">The upper limit.</param>
    private void SetTargetOverride(int target, int lower, int upper)
    {
      // A missing bitmap or any arithmetic failure leaves the positions unchanged and is
      // swallowed, so callers never see an exception from here.
      try
      {
        // Limits are stored as magnitudes, so a negative lower limit passed in still describes a
        // distance below the target.
        _state.Values.LowerLimit = Math.Abs(lower);
        _state.Values.UpperLimit = Math.Abs(upper);
        _state.Values.Target = target;

        float percentage = _state.Parameters.OutterSpace / 100;
        float step = percentage / 2;
        int minPositionPixels = (int)(step * _state.Bitmap.Height + 0.5f);
        int maxPositionPixels = (int)(0.5f + _state.Bitmap.Height - (step * _state.Bitmap.Height));

        int totalLimit = _state.Values.LowerLimit + _state.Values.UpperLimit;
        // If both limits are zero the divisor becomes 1. The target then lands on
        // minPositionPixels and the whole height goes to the lower band.
        if (totalLimit == 0)
        {
          totalLimit = 1;
        }

        float upperPercentage = (float)_state.Values.UpperLimit / (float)totalLimit;

        // Initialise everything needed to draw
        _state.Positions.TotalPixelCount = maxPositionPixels - minPositionPixels;

        // The target sits at the boundary between the upper and lower bands, so the share of the
        // drawable height given to the upper band equals the upper limit's share of both limits.
        // For example, with OutterSpace 20 and a bitmap 150 high, the margin is 15, so
        // minPositionPixels is 15, maxPositionPixels is 135 and TotalPixelCount is 120. With a
        // lower limit of 30 and an upper limit of 10, upperPercentage is 0.25, so TargetPosition
        // is 45, UpperPixelCount is 30 and LowerPixelCount is 90.
        _state.Positions.TargetPosition =
          (int)(upperPercentage * _state.Positions.TotalPixelCount + 0.5f)
          + minPositionPixels;

        _state.Positions.UpperPixelCount =
          _state.Positions.TargetPosition - minPositionPixels;

        _state.Positions.LowerPixelCount =
          maxPositionPixels - _state.Positions.TargetPosition;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Creates the form for this control, ignored.
    /// </summary>
    private void InitializeComponent()
    {
      SuspendLayout();

      this.Margin = new Padding(0, 0, 0, 2);

      ResumeLayout(false);
    }

    /// <summary>
    /// Gets or sets the grosschg limit when dragging using the mouse, in PPM.
    /// </summary>
    public int GrossChgLimit { get; set; }

    /// <summary>
    /// Gets or sets whether dragging uses the gross chg limit or not.
    /// </summary>
    public bool UseGrossChgLimit { get; set; }

    /// <summary>
    /// Gets or sets the upper limit of the drag-mouse.
    /// </summary>
    public int InitialTarget { get; set; }

    /// <summary>
    /// Sets whether the tolerance band may be dragged or not.
    /// </summary>
    public bool CanDrag
    {
      get
      {
        return _canDrag;
      }
      set
      {
        _canDrag = value;

        // Always unsubscribe first
        MouseDown -= OnMouseDown;
        MouseMove -= OnMouseMove;
        MouseUp -= OnMouseUp;

        // Resubscribe
        if (value)
        {
          MouseDown += OnMouseDown;
          MouseMove += OnMouseMove;
          MouseUp += OnMouseUp;
        }
      }
    }

    /// <summary>
    /// Gets or sets the drag interval: how many pixels to move for each "tick".
    /// </summary>
    public int DragInterval
    {
      get
      {
        return _dragInterval;
      }
      set
      {
        _dragInterval = value;
      }
    }

    /// <summary>
    /// Gets or sets whether the control is being dragged or not.
    /// </summary>
    public bool IsDragging
    {
      set
      {
        _dragging = value;
      }
      get
      {
        return _dragging;
      }
    }
    public bool IsDraggingCommitted { get; set; }

    /// <summary>
    /// Resets the dragging operation.
    /// </summary>
    private void ResetDrag()
    {
      _ticked = false;
      _mouseDown = false;
      _dragTimer.Enabled = false;
    }

    /// <summary>
    /// Initializes the numeric up-down control.
    /// </summary>
    public void InitializeNumericUpDown()
    {
    }

    /// <summary>
    /// Shows or hides the spin controls used when leaving the mouse down
    /// for a few seconds.
    /// </summary>
    public void ShowSpinControls()
    {
      ShowSpinControls(true);
    }

    /// <summary>
    /// Shows or hides the spin controls used when leaving the mouse down
    /// for a few seconds.
    /// </summary>
    /// <param name="show">Whether to show the spin controls or not.</param>
    public void ShowSpinControls(bool show)
    {
    }

    /// <summary>
    /// Indicates whether showing of advanced SPC chart is enabled or not.
    /// </summary>
    public bool IsSPCAdvancedEnabled
    {
      get
      {
        return _spcAdvEnabled;
      }
    }

    /// <summary>
    /// Enables or disables showing of advanced SPC Chart.
    /// </summary>
    /// <param name="show">Whether to show the spin controls or not.</param>
    public void ShowSPCAdvanceBtn(bool show = true)
    {
      _spcAdvEnabled = show;

      if (show)
      {
        // The button is created once and reused. Hiding it disposes it and detaches its handler.
        if (_spcAdvancedBtn == null)
        {
          _spcAdvancedBtn = new Button();
          _spcAdvancedBtn.Parent = this;
          _spcAdvancedBtn.Click += OnShowAdvancedSPCChart;
        }

        _spcAdvancedBtn.Image = Resources.SPCicon32;
        _spcAdvancedBtn.BackColor = Color.WhiteSmoke;
        _spcAdvancedBtn.Visible = true;
      }
      else
      {
        if (_spcAdvancedBtn != null)
        {
          _spcAdvancedBtn.Click -= OnShowAdvancedSPCChart;
          _spcAdvancedBtn.Dispose();
          _spcAdvancedBtn = null;
        }
      }
    }

    /// <summary>
    /// Handles showing of the advanced SPC chart event.
    /// </summary>
    private void OnShowAdvancedSPCChart(object sender, EventArgs e)
    {
      if (ShowAdvancedSPC != null)
      {
        ShowAdvancedSPC(sender, e);
      }
    }

    /// <summary>
    /// Shows the number editor on the top or bottom of the trend graph
    /// that allows the user to adjust the tolerance.
    /// </summary>
    private void ShowNumEditBox()
    {
      // Only show the editor if specified so
      if (_numCtrl == null)
      {
        _numCtrl = new NumericUpDown();
        _numCtrl.Parent = this;

        _numCtrl.KeyDown += _numCtrl_KeyDown;
        _numCtrl.Leave += _numCtrl_Leave;
      }

      // The editor is at least 60 px wide, otherwise an eighth of the control width.
      int width = this.Width / 8;
      if (width < 60)
      {
        width = 60;
      }

      _numCtrl.Width = width;
      _numCtrl.DecimalPlaces = 1;

      double currentLimit;
      if (_top)
      {
        // The drag limits are in tenths, so they are divided by 10 to match the one-decimal
        // editor. In peak mode the maximum is raised to 100000 because the value shown is an
        // absolute level, not a limit.
        _numCtrl.Maximum = _maxUpperUpper / 10.0m;
        _numCtrl.Minimum = _maxUpperLower / 10.0m;
        _numCtrl.Location = new Point(this.Width / 7, this.Height / 8);
        if (IsPeakTrend)
        {
          _numCtrl.Maximum = 100000m;
          currentLimit = (this.PeakTarget + _dragStartValues.UpperLimit);
        }
        else
        {
          currentLimit = _dragStartValues.UpperLimit / 10.0;
        }
      }
      else
      {
        _numCtrl.Maximum = _maxLowerUpper / 10.0m;
        _numCtrl.Minimum = _maxLowerLower / 10.0m;
        _numCtrl.Location = new Point(this.Width / 5, this.Height - (this.Height / 8) - _numCtrl.Height);
        if (IsPeakTrend)
        {
          _numCtrl.Maximum = 100000m;
          currentLimit = (this.PeakTarget - _dragStartValues.LowerLimit);
        }
        else
        {
          currentLimit = _dragStartValues.LowerLimit / 10.0;
        }

      }
      // In peak mode the editor is shown only once a positive PeakTarget exists. The starting
      // value is clamped into the editor's range because assigning an out-of-range Value to a
      // NumericUpDown throws.
      if ((IsPeakTrend && PeakTarget > 0) || (!IsPeakTrend))
      {
        if (!double.IsNaN(currentLimit) && !double.IsInfinity(currentLimit))
        {
          if (currentLimit < (double)_numCtrl.Minimum)
          {
            currentLimit = (double)_numCtrl.Minimum;
          }
          if (currentLimit > (double)_numCtrl.Maximum)
          {
            currentLimit = (double)_numCtrl.Maximum;
          }
          _numCtrl.Value = (decimal)currentLimit;
          _numCtrl.Show();
          _numCtrl.Select();
          _numCtrl.Refresh();
        }
      }
    }

    /// <summary>
    /// Event handler that destroys the edit box once it loses focus.
    /// </summary>
    /// <param name="sender">The control sending the event.</param>
    /// <param name="e">Arguments for the event.</param>
    private void _numCtrl_Leave(object sender, EventArgs e)
    {
      var control = sender as NumericUpDown;

      if (control != null)
      {
        DestroyNumEditBox();
      }
    }

    /// <summary>
    /// Destroys the number editing control.
    /// </summary>
    private void DestroyNumEditBox()
    {
      if (_numCtrl != null)
      {
        _numCtrl.KeyDown -= _numCtrl_KeyDown;
        _numCtrl.Leave -= _numCtrl_Leave;
        _numCtrl.Dispose();
        _numCtrl = null;
      }
    }

    /// <summary>
    /// Event handler that handles when keys are pressed on the numeric control.
    /// </summary>
    /// <param name="sender">The control that's sending the event.</param>
    /// <param name="e">Arguments passed with the event.</param>
    private void _numCtrl_KeyDown(object sender, KeyEventArgs e)
    {
      var control = sender as NumericUpDown;

      if (control == null)
      {
        return;
      }

      if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
      {
        // The editor shows limits in tenths of the stored units, so the typed value is multiplied
        // by 10 and rounded. In peak mode the typed value is an absolute level, and the limit is
        // its distance from PeakTarget.
        double val = ((float)control.Value) * 10;
        if (_top)
        {
          if (IsPeakTrend)
          {
            val = Decimal.ToDouble(_numCtrl.Value) - PeakTarget;
          }
          _state.Values.UpperLimit = (int)(val + 0.5);
        }
        else
        {
          if (IsPeakTrend)
          {
            val = PeakTarget - Decimal.ToDouble(_numCtrl.Value);
          }
          _state.Values.LowerLimit = (int)(val + 0.5);
        }

        // Setting _ticked first lets the OnMouseUp call below take the commit path, as if the drag
        // had been held.
        _ticked = true;
        DestroyNumEditBox();
        OnMouseUp(null);
      }
      else if (e.KeyCode == Keys.Escape)
      {
        // Escape only closes the editor. The limits in the state are left as they are.
        _ticked = true;
        DestroyNumEditBox();
      }
    }

    /// <summary>
    /// Event handler for when a mouse button is pressed down in this control.
    /// </summary>
    /// <param name="sender">The object that has sent this event.</param>
    /// <param name="e">Parameters for the event.</param>
    private void OnMouseDown(object o, MouseEventArgs e)
    {
      // This is the snapshot that the mouse-up handler restores when the drag is cancelled or was
      // never held long enough to count.
      _dragStartValues = _state.Values;

      // TL1-394: progressive drag
      if ((_state as TrendGraphState).MeasureDrag)
      {
        if (InitialTarget == 0 && _dragStartValues.Target == 0)
          InitialTarget = _dragStartValues.UpperLimit;

        // In measure-drag mode the snapshot's Target is replaced by the upper limit. The
        // gross-change checks then measure against that value, and InitialTarget is kept only
        // while the gross-change limit is in use.
        _dragStartValues.Target = _dragStartValues.UpperLimit;

        if (!UseGrossChgLimit)
          InitialTarget = 0;
      };

      _ticked = false;

      // A press in the top-left area near the upper tolerance line, or in the bottom-left fifth,
      // is treated as a request to type a value. It opens the editor, in the upper half only, and
      // never starts a drag.
      if (_state.EnableTolEdit)
      {
        var topTolArea = new Rectangle(
          0,
          _state.Positions.TolerancePosition - 20,
          (int)(this.Width * 0.2),
          (int)(this.Height * 0.2));

        var botTolArea = (int)(this.Height * 0.8);

        if (topTolArea.Contains(e.X, e.Y) || ((e.X <= topTolArea.Width) && (e.Y >= botTolArea)))
        {
          _top = e.Y < this.Height / 2;
          if (_top)
          {
            // Show the editing control
            this.ShowNumEditBox();
          }

          return;
        }
      }

      // Otherwise, destroy any numeric control
      DestroyNumEditBox();

      // The drag timer starts here. The tick handler sets _ticked after TickInterval (500 ms), and
      // only a drag with _ticked set raises Dragged on release.
      _mouseDown = true;

      _lastY = e.Y;
      if (_dragAlwaysUpper)
      {
        _top = true;
      }
      else
      {
        _top = e.Y < Height / 2;
      }
      _dragTimer.Enabled = true;
    }

    /// <summary>
    /// Event handler for when a mouse button is let go in this control.
    /// </summary>
    /// <param name="sender">The object that has sent this event.</param>
    /// <param name="e">Parameters for the event.</param>
    private void OnMouseUp(object o, MouseEventArgs e)
    {
      // In the advanced view a release neither commits nor cancels, and the drag state is not
      // reset.
      if (DisplayAdvancedView)
        return;
             
      if ((_state as TrendGraphState).MeasureDrag)
        _dragStartValues.Target = _state.Values.Target;

      _dragging = false;

      // A drag is committed only when it was held past a tick and a Dragged subscriber leaves
      // Cancel false. Any other release restores the values captured at mouse-down.
      bool cancel = true;
      if (_ticked && Dragged != null)
      {
        var de = new DragEventArgs(
          _state.Values.Target,
          _state.Values.LowerLimit,
          _state.Values.UpperLimit,
          _top);

        Dragged(this, de);
        cancel = de.Cancel;
      }

      if (cancel)
      {
        // This restores the band positions to those captured at mouse-down.
        SetTargetOverride(_dragStartValues.Target, _dragStartValues.LowerLimit, _dragStartValues.UpperLimit);

        if (DragCanceled != null)
        {
          DragCanceled(this, new DragEventArgs(_dragStartValues.Target, _dragStartValues.LowerLimit, _dragStartValues.UpperLimit, _top));
        }
        Invalidate();
      }
      else
      {
        IsDraggingCommitted = true;
      }

      ResetDrag();

      // Notify subscribers that mouse has been released
      if (MouseUpCompleted != null)
      {
        // The key handler calls this method with a null argument, so subscribers can receive null
        // event args.
        MouseUpCompleted(o, (EventArgs)e);
      }
    }

    /// <summary>
    /// Event handler for when the mouse moves in this control.
    /// </summary>
    /// <param name="sender">The object that has sent this event.</param>
    /// <param name="e">Parameters for the event.</param>
    private void OnMouseMove(object o, MouseEventArgs e)
    {
      if (_mouseDown)
      {
        _dragging = true;
        this.IsDraggingCommitted = false;
        var grossChgReached = false;
        int tempDragInterval = 0;

        if (_top)
        {
          // For the upper handle, moving the mouse down shrinks the upper limit. For the lower
          // handle the signs are reversed, so moving down widens the lower limit. Each mouse event
          // changes the limit by at most one DragInterval, however far the mouse moved.
          if (e.Y > _lastY)
          {
            tempDragInterval = -_dragInterval;
          }
          else if (e.Y < _lastY)
          {
            tempDragInterval = _dragInterval;
          }

          int temp = _state.Values.UpperLimit + tempDragInterval;

          // Do not allow a gross chg above or below 10% of the TARGET --> targetread or 0PPM
          if (UseGrossChgLimit)   // Prevents abuse (_MTX2)
          {
            // When the drag started with a target of 0, the limit itself, read in tenths, is
            // compared with GrossChgLimit. A temp of 120 gives 12.
            if (_dragStartValues.Target == 0)
            {
              //When the FL is initially at 0, the tolerance slider can only be extended 10% instead of +/- 10%. TL1-54
              if (temp / 10f > GrossChgLimit)
                grossChgReached = true;
            }

            else
              if (_state.MeasureDrag)
              {
                // In measure-drag mode the new limit is compared with InitialTarget as a relative
                // change. For example, with InitialTarget 1000 and temp 1150 the change is 15%,
                // which is refused when GrossChgLimit is 10.
                if (Math.Abs((float)(InitialTarget - temp) / (float)InitialTarget) * 100 > GrossChgLimit)
                {
                  grossChgReached = true;
                }
              }
              else
              {
                // This works out to temp as a percentage of the drag-start target. For example,
                // with a target of 1000 and temp 120 the value is 12%, which is then compared with
                // GrossChgLimit.
                if ((1 - (float)(_dragStartValues.Target - temp) / (float)_dragStartValues.Target) * 100 > GrossChgLimit)
                {
                  grossChgReached = true;
                }
              }
          }

          // When the gross-change cap is hit, this move step is dropped entirely and the limit
          // keeps its previous value. Otherwise the new value is clamped into the range set by
          // SetDragLimits.
          if (!grossChgReached)
          {
            if (temp > _maxUpperUpper)
            {
              temp = _maxUpperUpper;
            }

            if (temp < _maxUpperLower)
            {
              temp = _maxUpperLower;
            }

            _state.Values.UpperLimit = temp;
          }
        }
        else
        {
          if (e.Y > _lastY)
          {
            tempDragInterval = _dragInterval;
          }
          else if (e.Y < _lastY)
          {
            tempDragInterval = -_dragInterval;
          }

          int temp = _state.Values.LowerLimit + tempDragInterval;

          // Do not allow a gross chg above or below  10% of the TARGET --> targetread or 0PPM
          if (UseGrossChgLimit)      // Prevents abuse  (_MTX2)
          {
            if (_dragStartValues.Target == 0)
            {
              //When the FL is initially at 0, the tolerance slider can only be extended 10% instead of +/- 10%. TL1-54
              if (temp / 10f > GrossChgLimit)
                grossChgReached = true;
            }

            else
              if (_state.MeasureDrag)
              {
                if (Math.Abs((float)(InitialTarget - temp) / (float)InitialTarget) * 100 > GrossChgLimit)
                {
                  grossChgReached = true;
                }
              }
              else
              {
                if ((1 - (float)(_dragStartValues.Target - temp) / (float)_dragStartValues.Target) * 100 > GrossChgLimit)
                {
                  grossChgReached = true;
                }
              }
          }

          if(!grossChgReached)
          {
            if (temp > _maxLowerUpper)
            {
              temp = _maxLowerUpper;
            }

            if (temp < _maxLowerLower)
            {
              temp = _maxLowerLower;
            }

            _state.Values.LowerLimit = temp;
          }
        }

        // Only the direction of movement relative to the last event matters, so the reference
        // point moves with every event.
        _lastY = e.Y;

        // Redraw the new positions
        SetTargetOverride(_state.Values.Target, _state.Values.LowerLimit, _state.Values.UpperLimit);
        Refresh();

        if (Dragging != null)
        {
          Dragging(this, new DragEventArgs(
            _state.Values.Target,
            _state.Values.LowerLimit,
            _state.Values.UpperLimit,
            _top));
        }
      }
    }

    /// <summary>
    /// Event handler for when the drag has ticked.
    /// </summary>
    /// <param name="sender">The object that has sent this event.</param>
    /// <param name="e">Parameters for the event.</param>
    private void OnDragTimerTick(object sender, EventArgs e)
    {
      // This is a one-shot timer, so it is disabled on its first tick.
      _dragTimer.Enabled = false;
      _ticked = true;
    }

    /// <summary>
    /// Gets the points that will be used to graph the results.
    /// </summary>
    /// <param name="readings">Readings to evaluate.</param>
    /// <param name="positive">Use the positive readings if true; negative if not.</param>
    /// <param name="points">Reference to a list of points.</param>
    /// <param name="heights">Array that holds the heights of each point.</param>
    /// <param name="interval">The interval in between readings.</param>
    /// <param name="barWidth">Width of a bar, if applicable.</param>
    private void GetPoints(List<TrendGraphReading> readings, bool positive,
      out Point[] points, out int[] heights,
      out float interval, out int barWidth)
    {
      // Check the numbers for division by zero
      float upper = (float)_state.Values.UpperLimit;
      float lower = (float)_state.Values.LowerLimit;
      // Limits and pixel counts of zero or less are replaced by 1 so the scaling above never
      // divides by zero.
      if (upper <= 0)
      {
        upper = 1;
      }

      if (lower <= 0)
      {
        lower = 1;
      }

      int upperPixelCount = _state.Positions.UpperPixelCount;
      int lowerPixelCount = _state.Positions.LowerPixelCount;

      if (upperPixelCount <= 0)
      {
        upperPixelCount = 1;
      }

      if (lowerPixelCount <= 0)
      {
        lowerPixelCount = 1;
      }

      // Get interval
      interval = (float)(_state.Bitmap.Width - _state.Positions.SeperatorPosition)
        / (float)_state.Parameters.ReadingCount;

      // Get bar width
      var ratio = _state.Parameters.BarRatio;
      // On narrow intervals the bar fills the whole slot so that it stays visible. barWidth is at
      // least 1.
      if (interval < 10)
      {
        ratio = 1; // need to see within the space ratio sets
      }

      barWidth = (int)(interval * ratio + 0.5f);
      if (barWidth == 0)
      {
        barWidth = 1;
      }

      // Get points
      points = new Point[readings.Count];
      heights = new int[readings.Count];
      for (int i = 0; i < readings.Count; i++)
      {
        int val = (positive ? readings[i].Value1 : readings[i].Value2) - _state.Values.Target;
        // A reading above the target is scaled by the upper band and one below by the lower band,
        // so each band maps its own limit to its full pixel height. With an upper limit of 10 and
        // 30 upper pixels, a reading 5 above the target is 15 px tall.
        float height = val >= 0 ? ((float)val / upper) * upperPixelCount : ((float)val / lower) * lowerPixelCount;
        heights[i] = (int)(height + 0.5f);

        // The reading at index i is drawn i intervals to the right of the separator. The Y value
        // is taken before the height is turned into a magnitude, so a reading below the target
        // gets a Y under TargetPosition.
        points[i].X = _state.Positions.SeperatorPosition + (int)(interval * i + 0.5f);
        points[i].Y = _state.Positions.TargetPosition - heights[i];

        // The height array is reused as a marker. Learned and learning readings get the negative
        // LearnState values in place of a height, and every other reading gets a non-negative
        // magnitude. The drawing methods rely on this to tell the two cases apart.
        if (readings[i].Learned)
          heights[i] = (int)LearnState.Learned;
        else if (readings[i].Learning)
          heights[i] = (int)LearnState.Learning;
        else
          heights[i] = Math.Abs(heights[i]);
      }
    }

    /// <summary>
    /// Draws the lines to illustrate the areas of the graph that have been failed.
    /// </summary>
    /// <param name="points">The points to draw the fail regions for.</param>
    /// <param name="barWidth">The width of the bars associated with the points.</param>
    private void DrawFailLines(Point[] points, int barWidth)
    {
      if (!_state.DrawFailLines)
        return;

      for (var i = 0; i < points.Length; i++)    // Analysis color segregation - Exception - Tolerance edit  (_MTX2)
      {
        // This shifts the point to the middle of its bar and changes the caller's array. The
        // single-bar path draws its bars before calling this, so the bars themselves stay in
        // place.
        points[i].X += barWidth / 2;
        if (_state.IsLogAnalysis)
        {
          // In log analysis mode, Pass is worked out again from the current limits and written
          // back to the reading. For normalised data, Value2 is checked against the lower limit.
          TrendGraphReading p = _state.Readings[i];
          p.Pass = true;

          if (!IsDataNormalised )
          {
            if (-p.Value1 > _state.Values.LowerLimit || (p.Value1 > _state.Values.UpperLimit))
            {
              _state.Graphics.DrawLine(_state.Pens.Fail, points[i].X, 0, points[i].X, _state.Bitmap.Height);
              p.Pass = false;
            }
          }
          else
          {
            if ((p.Value1 > _state.Values.UpperLimit) || (-p.Value2 > _state.Values.LowerLimit))
            { 
              _state.Graphics.DrawLine(_state.Pens.Fail, points[i].X, 0, points[i].X, _state.Bitmap.Height);
              p.Pass = false;
            }
          }

          _state.Readings[i] = p;
        }
        else
        {
          if (this._state.DrawFailLines || this._state.Readings[i].OtherFail)
          {
            bool failLine = !_state.Readings[i].Pass || _state.Readings[i].OtherFail;

            if (failLine)
            {
              _state.Graphics.DrawLine(_state.Pens.Fail, points[i].X, 0, points[i].X, _state.Bitmap.Height);
            }
          }
        }
      }
    }

    /// <summary>
    /// Draws this instance as single line readings.
    /// This method is called from the OnPaint event.
    /// </summary>
    private void DrawSingleLineReadings()
    {
      var s = _state;

      Point[] points;
      int[] heights;
      float interval;
      int barWidth;

      GetPoints(s.Readings, true, out points, out heights, out interval, out barWidth);

      DrawFailLines(points, barWidth);

      if (points.Length > 1)
      {
        s.Graphics.DrawLines(s.Pens.Readings, points);
      }
    }

    /// <summary>
    /// Draws this instance as single bars.
    /// This method is called from the OnPaint event.
    /// </summary>
    private void DrawSingleBarReadings()
    {
      var s = _state;

      Point[] points;
      int[] heights;
      float interval;
      int barWidth;

      GetPoints(s.Readings, true, out points, out heights, out interval, out barWidth);

      if (s.IsLogAnalysis)
      {
        DrawBarsAnalysis(points, heights, barWidth);
      }
      else
      {
        DrawBars(points, heights, barWidth);
      }

      DrawFailLines(points, barWidth);
    }

    /// <summary>
    /// Draws this instance as double bars.
    /// This method is called from the OnPaint event.
    /// </summary>
    private void DrawDoubleBarReadings()
    {
      Point[] points1, points2;
      int[] heights1, heights2;
      float interval;
      int barWidth;

      GetPoints(_state.Readings, true, out points1, out heights1, out interval, out barWidth);
      GetPoints(_state.Readings, false, out points2, out heights2, out interval, out barWidth);
      if (_state.IsLogAnalysis)
      {
        DrawBarsAnalysis(points1, heights1, barWidth);
        DrawBarsAnalysis(points2, heights2, barWidth);
      }
      else
      {
        DrawBars(points1, heights1, barWidth);
        DrawBars(points2, heights2, barWidth);
      }

      DrawFailLines(points1, barWidth);
    }

    /// <summary>
    /// Draws the bars given the information passed in.
    /// Note that heights[x] == -1 assumes a learned reading, heights[x] = -2 for learning state
    /// </summary>
    private void DrawBars(Point[] points, int[] heights, int barWidth)
    {
      for (int i = 0; i < points.Length; i++)
      {
        if (_state.UseHollowBars)       //Unpainted solid bars (_MTX2)
        {
          Pen myPen = new Pen(Color.Green);

          // Orange for CMMFail takes priority over red for a failed reading.
          if (_state.Readings[i].CMMFail)
            myPen.Color = Color.Orange;
          else if (!_state.Readings[i].Pass)
            myPen.Color = Color.Red;

          if (heights[i] != (int)LearnState.Learned && heights[i] != (int)LearnState.Learning)
          {
            // A reading above the target draws down from its Y value, and one below draws down
            // from the target line. A reading exactly on the target is drawn as a 1 px strip so
            // that it stays visible.
            if (_state.Positions.TargetPosition - points[i].Y > 0)
            {
              _state.Graphics.DrawRectangle(myPen, points[i].X, points[i].Y, barWidth, heights[i]);
            }
            else if (_state.Positions.TargetPosition - points[i].Y == 0)
            {
              _state.Graphics.DrawRectangle(myPen, points[i].X, _state.Positions.TargetPosition - 1, barWidth, 1);
            }
            else
            {
              _state.Graphics.DrawRectangle(myPen, points[i].X, _state.Positions.TargetPosition, barWidth, heights[i]);
            }
          }
          else
          {
            SolidBrush brush = new SolidBrush(Color.Yellow);
            // A learned reading fills the full height in yellow. A learning reading fills the
            // middle half of the height.
            if (heights[i] == (int)LearnState.Learned)
            {
              _state.Graphics.FillRectangle(brush, points[i].X, 0, barWidth, this.Height);
            }
            else
            {
              var middle = this.Height / 4;
              brush.Color = Color.Yellow;
              _state.Graphics.FillRectangle(brush, points[i].X, middle, barWidth, middle * 2);
            }

            brush.Dispose();
          }

          myPen.Dispose();
        }
        else
        {
          SolidBrush brush = new SolidBrush(Color.Lime); // Pass color

          if (_state.Readings[i].CMMFail)
            brush.Color = Color.Orange;
          else if (!_state.Readings[i].Pass)
            brush.Color = Color.Red;

          if (heights[i] != (int)LearnState.Learned && heights[i] != (int)LearnState.Learning)
          {
            if (_state.Positions.TargetPosition - points[i].Y > 0)
            {
              _state.Graphics.FillRectangle(brush, points[i].X, points[i].Y, barWidth, heights[i]);
            }
            else if (_state.Positions.TargetPosition - points[i].Y == 0)
            {
              _state.Graphics.FillRectangle(brush, points[i].X, _state.Positions.TargetPosition - 1, barWidth, 1);
            }
            else
            {
              _state.Graphics.FillRectangle(brush, points[i].X, _state.Positions.TargetPosition, barWidth, heights[i]);
            }
          }
          else
          {
            if (heights[i] == (int)LearnState.Learned)
            {
              brush.Color = Color.Yellow;
              _state.Graphics.FillRectangle(brush, points[i].X, 0, barWidth, this.Height);
            }
            else
            {
              var middle = this.Height / 4;
              brush.Color = Color.Yellow;
              _state.Graphics.FillRectangle(brush, points[i].X, middle, barWidth, middle * 2);
            }
          }

          brush.Dispose();
        }
      }
    }

    /// <summary>
    /// Draws the bars given the information passed in when in LOG ANALYSIS mode
    /// Note that heights[x] == -1 assumes a learned reading, heights[x] = -2 for learning state
    /// </summary>
    private void DrawBarsAnalysis(Point[] points, int[] heights, int barWidth)
    {
      for (int i = 0; i < points.Length; i++)
      {//Analysis color segregation (_MTX2)
        SolidBrush brush = new SolidBrush(Color.Gray);
        // Class colours are looked up by the same index as the points, so the classification list
        // is expected to line up with the readings.
        if (_state.DataClassification != null && _state.DataClassification.Count > 0)
          if (!_state.DataClassification[i].ClassColour.IsEmpty)
            brush.Color = _state.DataClassification[i].ClassColour;

        // TL2-2320: Learning reading highlighting if necessary
        if (heights[i] != (int)LearnState.Learned && heights[i] != (int)LearnState.Learning)
        {
          if (heights[i] == (int)LearnState.Learning)
            brush.Color = Color.DarkKhaki;

          if (_state.Positions.TargetPosition - points[i].Y > 0)
          {
            _state.Graphics.FillRectangle(brush, points[i].X, points[i].Y, barWidth, heights[i]);
          }
          else
          {
            _state.Graphics.FillRectangle(brush, points[i].X, _state.Positions.TargetPosition, barWidth, heights[i]);
          }
        }
        else
        {
          if (heights[i] == (int)LearnState.Learned)
          {
            brush.Color = Color.Yellow;
            _state.Graphics.FillRectangle(brush, points[i].X, 0, barWidth, this.Height);
          }
          else
          {
            var middle = this.Height / 4;
            brush.Color = Color.Yellow;
            _state.Graphics.FillRectangle(brush, points[i].X, middle, barWidth, middle * 2);
          }
        }

        brush.Dispose();
      }
    }

    /// <summary>
    /// Enum to identify whether or not a reading is from a learning state.. Denotes based off of negative heights, since heights will never reach a negative (nor should they)
    /// </summary>
    private enum LearnState
    {
      /// <summary>
      /// These values have to stay negative, because real bar heights are never negative after
      /// GetPoints.
      /// </summary>
      Learned = -1,
      Learning = -2,
    }
  }
}
