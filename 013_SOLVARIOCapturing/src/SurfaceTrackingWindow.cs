/*
 * Shows a borderless, top-most, mostly transparent frame that marks a screen region, in one of two
 * modes kept in the shared SurfaceConfig: Fixed, where the user drags the frame or its corner
 * handles, and Follow, where the frame centres on the cursor and can be held inside the window
 * under it. Global mouse-hook moves call RefreshPosition, which computes a new rectangle and
 * passes it to ChangeLocation. The resulting size change runs RefreshRegion, which rebuilds the
 * _drawings list and cuts the window Region to the drawn border, handles and info panel.
 * Hit-testing for resizing reads both that Region and the handle entries in _drawings, so the list
 * order written by RefreshDrawings matters elsewhere. Ctrl+Alt+wheel scales the frame around the
 * cursor, a hotkey toggles the mode, and the constructor wires the events that Cleanup removes
 * when the form closes.
 */
namespace SOLVARIO.Capturing
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Globalization;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Windows;
  using System.Windows.Forms;
  using System.Windows.Input;
  using GalaSoft.MvvmLight;
  using SOLVARIO.Common;
  using SOLVARIO.Common.Data;
  using Se7enRedLines.UI;
  using Cursor = System.Windows.Forms.Cursor;
  using Cursors = System.Windows.Forms.Cursors;
  using FontStyle = System.Drawing.FontStyle;
  using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
  using Point = System.Drawing.Point;
  using Size = System.Drawing.Size;

  public class SurfaceTrackingWindow : Form, ICleanup
  {
    /// <summary>
    /// Rebuilt by RefreshDrawings on every refresh; entry 0 is the border and, in Fixed mode,
    /// entries 1–8 are the corner handles in pairs top-left, top-right, bottom-left, bottom-right,
    /// which GetResizeAction reads by position.
    /// </summary>
    protected List<SurfaceDrawing> _drawings = new List<SurfaceDrawing>();

    /// <summary>
    /// Smallest width and height, in pixels, that TranslatePosition allows when the frame is bound
    /// to a window.
    /// </summary>
    private const int _minRegionSize = 100;

    private bool _canBeResized;

    private Cursor _resizeCursor;

    /// <summary>
    /// Stamped with DateTime.Now by ChangeLocation and by the wheel resize.
    /// </summary>
    protected DateTime _lastResizedAt = DateTime.MinValue;

    /// <summary>
    /// Cursor position at the previous resize step; HandleDraggingAndResize overwrites it on every
    /// step, so Drag moves by the change since the last mouse event, not since the press.
    /// </summary>
    private System.Windows.Point? _resizeInitialPos;

    private HotkeyInfo _resizeHotKey;

    private ResizeAction _resizeAction;

    /// <summary>
    /// Side the info panel took last, used when the cursor is in neither the top nor the bottom
    /// strip so the panel stays put; starts false, meaning bottom.
    /// </summary>
    protected bool _lastInfoWasAtTop;

    /// <summary>
    /// Display text of the mode-switch hotkey in the current UI culture, shown in the info panel.
    /// </summary>
    private string _switchHotKeyCombination;

    private IContainer components;

    /// <summary>
    /// Marked obsolete with the error flag, so any code that calls it fails to compile; it leaves
    /// Config null.
    /// </summary>
    [Obsolete("You don't look like a serializer", true)]
    public SurfaceTrackingWindow()
    {
    }

    public SurfaceTrackingWindow(SurfaceConfig config)
    {
      // Config is assigned before InitializeComponent because the size set there can raise
      // OnSizeChanged, and the refresh that follows reads Config.
      this.Config = config;
      var rect = config.RegionBounds;
      this.InitializeComponent();
      this.SubscribeToEvents();
      this.RefreshDrawings();
      // Applies the stored bounds; this sets Location, Size and SelectedRegion and, through the
      // size change, rebuilds the drawings and window shape.
      this.ChangeLocation(rect);
      // Places the frame for the current cursor at once instead of waiting for the first hook
      // move.
      this.RefreshPosition();
      var hotkeyInfo = CoreGlobal.AppData.Options.Hotkeys.Hotkeys[PdHotkeyType.SwitchRegionMode];
      this._switchHotKeyCombination = hotkeyInfo.KeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
    }

    /// <summary>
    /// Which part of the Fixed frame a mouse press grabbed: one of the four corners, or Drag for
    /// any other visible part.
    /// </summary>
    public enum ResizeAction
    {
      None = 0,
      TopLeft = 1,
      TopRight = 2,
      BottomLeft = 3,
      BottomRight = 4,
      Drag = 5
    }

    public SurfaceConfig Config { get; protected set; }

    /// <summary>
    /// Frame bounds inset by the border, 3 px per side in Fixed and 1 in Follow, written by
    /// ChangeLocation and shown as the size in the info panel.
    /// </summary>
    public Rect SelectedRegion { get; set; }

    /// <summary>
    /// True from a press on a handle or the visible shape until the button is released.
    /// </summary>
    public bool ResizeMode { get; set; }

    /// <summary>
    /// Detaches all handlers; errors are logged rather than rethrown, so closing goes on.
    /// </summary>
    public void Cleanup()
    {
      try
      {
        this.UnsubscribeFromEvents();
      }
      catch (Exception ex)
      {
        PDLog.Error(ex);
      }
    }

    /// <summary>
    /// Must run once per instance and be paired with UnsubscribeFromEvents, otherwise handlers run
    /// twice or keep reaching a closed form; the hook handlers marshal onto the form's thread.
    /// </summary>
    protected internal void SubscribeToEvents()
    {
      MouseHook.MouseMove += this.OnGlobalMouseMove;
      MouseHook.MouseWheel += this.OnGlobalMouseWheel;
      this.MouseDown += this.OnMouseDownResize;
      this.MouseUp += this.OnMouseUpResize;
      this.MouseEnter += this.OnMouseEnterResize;
      this.MouseLeave += this.OnMouseLeaveResize;
      this.MouseMove += this.OnMouseMoveResize;
      var hotkeyInfo = CoreGlobal.AppData.Options.Hotkeys.Hotkeys[PdHotkeyType.SwitchRegionMode];
      // The hotkey subscription is keyed by this form, which is what Unsubscribe(this) removes.
      HotkeyManager.Subscribe(this, hotkeyInfo.KeyGesture, this.OnSwitchMode);
    }

    private void UnsubscribeFromEvents()
    {
      MouseHook.MouseMove -= this.OnGlobalMouseMove;
      MouseHook.MouseWheel -= this.OnGlobalMouseWheel;
      this.MouseDown -= this.OnMouseDownResize;
      this.MouseUp -= this.OnMouseUpResize;
      this.MouseEnter -= this.OnMouseEnterResize;
      this.MouseLeave -= this.OnMouseLeaveResize;
      this.MouseMove -= this.OnMouseMoveResize;
      HotkeyManager.Unsubscribe(this);
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Red is the transparency key, so every unpainted pixel shows the screen beneath and only
      // the drawn shapes are visible.
      this.AllowTransparency = true;
      this.BackColor = Color.Red;
      this.TransparencyKey = Color.Red;
      this.DoubleBuffered = true;
    }

    /// <summary>
    /// Hotkey callback; the toggle runs on the UI thread and only while the cursor is inside the
    /// frame's bounds.
    /// </summary>
    private void OnSwitchMode(HotkeyEventArgs e)
    {
      this.BeginInvoke(new Action(() =>
      {
        if (this.Bounds.Contains(Cursor.Position))
        {
          this.Config.PositionType = this.Config.PositionType == SurfacePositionType.Fixed 
            ? SurfacePositionType.Follow 
            : SurfacePositionType.Fixed;
          // The current bounds are saved first so the new mode starts where the frame is;
          // ChangeLocation reapplies them with the new mode's inset and RefreshRegion draws the
          // new mode's shapes.
          this.Config.RegionBounds = new Rect(this.Location.ToWpf(), this.Size.ToWpf());
          this.ChangeLocation(this.Config.RegionBounds);
          this.RefreshRegion();
        }
      }));
    }

    private void OnMouseEnterResize(object sender, EventArgs e)
    {
      // Rebuilds so the info panel can move away from the entering cursor.
      this.RefreshRegion();
    }

    private void OnMouseLeaveResize(object sender, EventArgs e)
    {
      // Only Fixed mode has resize cursors; the cursor is reset only when no resize is under way,
      // so a drag that leaves the shape keeps its arrow.
      if (this.Config.PositionType != SurfacePositionType.Fixed)
      {
        return;
      }
      this.RefreshRegion();

      if (this._resizeAction == ResizeAction.None)
      {
        this.Cursor = Cursors.Default;
      }
    }

    private void OnMouseMoveResize(object sender, MouseEventArgs e)
    {
      // Skipped during a resize because each refresh rebuilds drawings and region; otherwise it
      // lets the info panel flip away from the cursor.
      if (this._resizeAction == ResizeAction.None)
      {
        this.RefreshRegion();
      }

      if (this.Config.PositionType != SurfacePositionType.Fixed)
      {
        return;
      }
      try
      {
        if (this._resizeAction == ResizeAction.None)
        {
          // Cursor.Position is in screen coordinates, which GetResizeAction expects.
          this.Cursor = this.GetCursor(this.GetResizeAction(Cursor.Position.ToWpf()));
        }
      }
      catch (Exception ex)
      {
        PDLog.Error(ex);
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      // Drawing errors are logged so they do not propagate out of the paint event.
      try
      {
        var graphics = e.Graphics;
        graphics.SmoothingMode = SmoothingMode.HighSpeed;
        this.Draw(graphics);
      }
      catch (Exception ex)
      {
        PDLog.Error(ex);
      }
    }

    /// <summary>
    /// Builds the shapes for the current size, mode and cursor in a fixed order: border, then in
    /// Fixed mode eight handles, then the info panel last so it paints over the rest.
    /// </summary>
    private void RefreshDrawings()
    {
      var fillColor = Color.GreenYellow;
      var borderColor = Color.FromArgb(234, 111, 15);

      this._drawings.Clear();

      if (this.Config.PositionType == SurfacePositionType.Fixed)
      {
        // A 6 px dashed border; BuildRegion keeps only this band, so the interior is see-through
        // and mouse input there goes to the windows beneath.
        this._drawings.Add(new SurfaceDrawingRectangle(Color.Empty, borderColor, 6, DashStyle.Dash, this.ClientRectangle));
        // Each corner gets two 8 px bars 16 px long forming an L, added top-left, top-right,
        // bottom-left, bottom-right, the order GetResizeAction relies on.
        const int thin = 8, large = 16;
        this._drawings.Add(new SurfaceDrawingRectangle(fillColor, Color.Empty, 0, new Rectangle(0, 0, large, thin)));
        this._drawings.Add(new SurfaceDrawingRectangle(fillColor, Color.Empty, 0, new Rectangle(0, 0, thin, large)));
        this._drawings.Add(new SurfaceDrawingRectangle(fillColor, Color.Empty, 0, new Rectangle(this.ClientRectangle.Width - large, 0, large, thin)));
        this._drawings.Add(new SurfaceDrawingRectangle(fillColor, Color.Empty, 0, new Rectangle(this.ClientRectangle.Width - thin, 0, thin, large)));
        this._drawings.Add(new SurfaceDrawingRectangle(fillColor, Color.Empty, 0, new Rectangle(0, this.ClientRectangle.Height - large, thin, large)));
        this._drawings.Add(new SurfaceDrawingRectangle(fillColor, Color.Empty, 0, new Rectangle(0, this.ClientRectangle.Height - thin, large, thin)));
        this._drawings.Add(new SurfaceDrawingRectangle(fillColor, Color.Empty, 0, new Rectangle(this.ClientRectangle.Width - large, this.ClientRectangle.Height - thin, large, thin)));
        this._drawings.Add(new SurfaceDrawingRectangle(fillColor, Color.Empty, 0, new Rectangle(this.ClientRectangle.Width - thin, this.ClientRectangle.Height - large, thin, large)));
      }
      else
      {
        // Follow mode has no handles, only a 2 px solid border.
        this._drawings.Add(new SurfaceDrawingRectangle(Color.Empty, borderColor, 2, DashStyle.Solid, this.ClientRectangle));
      }

      var cursorPos = Cursor.Position;
      // Client coordinates of the cursor; with no form border the client area starts at
      // Bounds.Left and Bounds.Top.
      var cursorPoint = new Point(cursorPos.X - this.Bounds.Left, cursorPos.Y - this.Bounds.Top);

      var dpiScale = CaptureHelpers.DpiY;
      // Sizes scale with DpiY; at 1.5 the panel is 39 px tall, the text 18 px and the margin 15
      // px.
      var infoPanelHeight = (int)Math.Round(26d * dpiScale);
      var infoPanelTextSize = (int)Math.Round(12d * dpiScale);
      var infoPanelMargin = (int)Math.Round(10d * dpiScale);

      var infoString = string.Empty;

      var infoTopRect = new Rectangle(infoPanelMargin,
                                      infoPanelMargin,
                                      this.ClientRectangle.Width - infoPanelMargin * 2,
                                      infoPanelHeight);

      // Full-width strips, panel plus margin tall, at the top and bottom; the cursor is tested
      // against these so the panel moves before the cursor reaches it.
      var infoTopRectAnyPointAnyY = new Rectangle(0,
                                                  0,
                                                  this.ClientRectangle.Width,
                                                  infoPanelHeight + infoPanelMargin);

      var infoDownRect = new Rectangle(infoPanelMargin,
                                       this.ClientRectangle.Height - (infoPanelHeight + infoPanelMargin),
                                       this.ClientRectangle.Width - infoPanelMargin * 2,
                                       infoPanelHeight);

      var infoDownRectAnyPointAnyY = new Rectangle(0,
                                                   this.ClientRectangle.Height - (infoPanelHeight + infoPanelMargin),
                                                   this.ClientRectangle.Width,
                                                   infoPanelHeight + infoPanelMargin);

      Rectangle infoPanelRect;

      var primaryModeDescription = $"<{this._switchHotKeyCombination}> - change mode";
      var secondaryModeDescription = $"<Ctrl+Alt+Scroll> - resize";

      // The panel goes to the edge away from the cursor; at scale 1 a cursor within 36 px of the
      // top sends it to the bottom.
      if (infoTopRectAnyPointAnyY.Contains(cursorPoint))
      {
        infoPanelRect = infoDownRect;
        this._lastInfoWasAtTop = false;
      }
      else if (infoDownRectAnyPointAnyY.Contains(cursorPoint))
      {
        infoPanelRect = infoTopRect;
        this._lastInfoWasAtTop = true;
      }
      else
      {
        infoPanelRect = this._lastInfoWasAtTop ? infoTopRect : infoDownRect;
      }

      // Text shrinks with width, thresholds scaled by DPI: in Follow mode at scale 1, 460 px or
      // more shows size, mode hint and resize hint, 320 drops the resize hint, 200 keeps only the
      // size, narrower hides the panel; a frame shorter than two strips, 72 px at scale 1, hides
      // it too.
      if (this.Config.PositionType == SurfacePositionType.Follow)
      {
        if (this.ClientRectangle.Height < (infoPanelHeight + infoPanelMargin) * 2)
        {
          infoPanelRect = Rectangle.Empty;
        }
        else if (this.ClientRectangle.Width >= 460 * dpiScale)
        {
          infoString =
            $"{this.SelectedRegion.Width}x{this.SelectedRegion.Height}   |   {primaryModeDescription}   |   {secondaryModeDescription}";
        }
        else if (this.ClientRectangle.Width >= 320 * dpiScale)
        {
          infoString = $"{this.SelectedRegion.Width}x{this.SelectedRegion.Height}   |   {primaryModeDescription}";
        }
        else if (this.ClientRectangle.Width >= 200 * dpiScale)
        {
          infoString = $"{this.SelectedRegion.Width}x{this.SelectedRegion.Height}";
        }
        else
        {
          infoPanelRect = Rectangle.Empty;
        }
      }
      else
      {
        // Fixed mode needs 650 px for the extra Ctrl hint and otherwise uses the same 320 and 200
        // steps.
        if (this.ClientRectangle.Height < (infoPanelHeight + infoPanelMargin) * 2)
        {
          infoPanelRect = Rectangle.Empty;
        }
        else if (this.ClientRectangle.Width >= 650 * dpiScale)
        {
          infoString =
            $"{this.SelectedRegion.Width}x{this.SelectedRegion.Height}   |   {primaryModeDescription}   |   {secondaryModeDescription}   |   Hold <Ctrl> to follow a cursor";
        }
        else if (this.ClientRectangle.Width >= 320 * dpiScale)
        {
          infoString = $"{this.SelectedRegion.Width}x{this.SelectedRegion.Height}   |   {primaryModeDescription}";
        }
        else if (this.ClientRectangle.Width >= 200 * dpiScale)
        {
          infoString = $"{this.SelectedRegion.Width}x{this.SelectedRegion.Height}";
        }
        else
        {
          infoPanelRect = Rectangle.Empty;
        }
      }

      // The panel is filled, not stroked, so BuildRegion adds it to the visible shape; a hidden
      // panel has an empty rectangle.
      this._drawings.Add(new SurfaceDrawingRectangle(borderColor, Color.Empty, 0, DashStyle.Solid, infoPanelRect,
                                                            0, infoString, new Font("Segoe UI", infoPanelTextSize,
                                                                                    FontStyle.Bold, GraphicsUnit.Pixel), Color.White));

      this.Invalidate();
    }

    protected virtual void Draw(Graphics g)
    {
      this.DrawObjects(g);
    }

    protected void DrawObjects(Graphics g)
    {
      // Drawn in list order, so later entries cover earlier ones.
      foreach (var drawing in this._drawings.Where(drawing => drawing.Visible))
      {
        drawing.ReDraw(g);
      }
    }

    private void OnGlobalMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // Asynchronous so the hook callback does not wait for the UI thread.
      this.BeginInvoke(new Action(this.RefreshPosition));
    }

    private void OnGlobalMouseWheel(object sender, MouseWheelEventArgs e)
    {
      // Synchronous, unlike the move handler, so e.Handled is already set when this returns to the
      // hook.
      Invoke(new Action(() => this.HandleWheelResize(e)));

    }

    private void HandleWheelResize(MouseWheelEventArgs e)
    {
      try
      {
        var cursorPos = Cursor.Position.ToWpf();
        // Acts only with Ctrl and Alt held and the cursor inside the bounds but over the
        // transparent interior, not the border, handles or panel.
        if (this.Bounds.Contains(cursorPos.ToWinForms()) &&
            KeyboardHelper.IsCtrlKeyDown() && KeyboardHelper.IsAltKeyDown() &&
            !IsInResizeArea(new System.Windows.Point(cursorPos.X, cursorPos.Y)))
        {
          this._lastResizedAt = DateTime.Now;

          const int step = 12;
          // A standard 120 notch gives delta 10; negative deltas shrink the frame.
          int delta = e.Delta / step;

          // dx and dy run 0..2 and compX, compY are their complements, so each axis grows by 2 ×
          // delta while the origin moves by delta × comp, keeping the cursor at the same fraction
          // of the frame; width 200 with the cursor 50 px in gives dx 1.5, compX 0.5, so delta 10
          // yields width 220, X −5, cursor still a quarter in.
          double dy = Math.Round((this.Bounds.Bottom - cursorPos.Y) / (double)this.Bounds.Height * 2, 2);
          double dx = Math.Round((this.Bounds.Right - cursorPos.X) / (double)this.Bounds.Width * 2, 2);

          double compY = 2 - dy;
          double compX = 2 - dx;

          var newWidth = this.Size.Width + delta * dx + delta * compX;
          var newHeight = this.Size.Height + delta * dy + delta * compY;

          // Negative sizes are skipped; ChangeLocation still raises anything under 20 px to 20.
          if (newWidth >= 0 && newHeight >= 0)
          {
            var newRect = new Rect(this.Location.X - delta * compX,
                                                 this.Location.Y - delta * compY,
                                                 newWidth,
                                                 newHeight);
            this.ChangeLocation(newRect);
            this.Config.RegionBounds = newRect;
          }

          // Set whenever the modifier and position test passes, even if the new size was rejected.
          e.Handled = true;
        }
      }
      catch (Exception ex)
      {
        PDLog.Error(ex);
      }
    }

    /// <summary>
    /// Fixed mode only: a press on a handle starts that corner's resize, elsewhere on the visible
    /// shape a Drag; None starts nothing.
    /// </summary>
    private void OnMouseDownResize(object sender, MouseEventArgs e)
    {
      try
      {
        if (this.Config.PositionType != SurfacePositionType.Fixed)
        {
          return;
        }
        var point = Cursor.Position.ToWpf();
        var resizeAction = this.GetResizeAction(point);
        if (resizeAction != ResizeAction.None)
        {
          this.ResizeMode = true;
          var cursor = this.GetCursor(resizeAction);
          this._resizeCursor = cursor;
          this._resizeInitialPos = point;
          this._resizeAction = resizeAction;
        }
      }
      catch (Exception ex)
      {
        PDLog.Error(ex);
      }
    }

    private void OnMouseUpResize(object sender, MouseEventArgs e)
    {
      // Ends any resize or drag; later moves only refresh the hover cursor.
      this.ResizeMode = false;
      this._resizeAction = ResizeAction.None;
      this._resizeCursor = null;
      this._resizeInitialPos = null;
    }

    /// <summary>
    /// Runs on the UI thread after each global mouse move; any failure is logged and closes the
    /// window.
    /// </summary>
    private void RefreshPosition()
    {
      var cursorPos = Cursor.Position.ToWpf();
      try
      {
        if (this.Config.PositionType == SurfacePositionType.Fixed)
        {
          // A hover reaches HandleDraggingAndResize too, which does nothing until a press has set
          // _resizeAction.
          if (this.IsInResizeArea(cursorPos) || this._resizeAction != ResizeAction.None)
          {
            this.HandleDraggingAndResize(cursorPos);
          }
          // With Ctrl held the cursor pushes the frame: once it leaves the bounds grown by 2 px
          // per side, the frame moves by how far it is past that edge, so an inflated left edge at
          // 98 and a cursor at 90 move the frame 8 px left.
          if (KeyboardHelper.IsCtrlKeyDown())
          {
            var formArea = new Rect(this.Location.ToWpf(), this.Size.ToWpf());
            formArea.Inflate(2, 2);
            if (!formArea.Contains(cursorPos))
            {
              var loc = formArea.Location;
              var size = formArea.Size;
              double dx = 0;
              double dy = 0;
              if (cursorPos.X < loc.X)
              {
                dx = cursorPos.X - loc.X;
              }
              else if (cursorPos.X > loc.X + size.Width)
              {
                dx = cursorPos.X - (loc.X + size.Width);
              }

              if (cursorPos.Y < loc.Y)
              {
                dy = cursorPos.Y - loc.Y;
              }
              else if (cursorPos.Y > loc.Y + size.Height)
              {
                dy = cursorPos.Y - (loc.Y + size.Height);
              }
              var rect = new Rect(this.Location.ToWpf(), this.Size.ToWpf());
              rect.Offset((int)dx, (int)dy);
              this.ChangeLocation(rect);
            }
          }
        }
        else if (this.Config.PositionType == SurfacePositionType.Follow)
        {
          // Follow mode re-centres on every move.
          this.TranslatePosition(cursorPos);
        }
      }
      catch (Exception ex)
      {
        PDLog.Error(ex);
        this.Close();
      }
    }

    /// <summary>
    /// Corner actions rebuild the rectangle from the cursor and the opposite corner; the WPF Rect
    /// two-point constructor normalises them, so dragging past that corner flips the frame instead
    /// of giving a negative size.
    /// </summary>
    private void HandleDraggingAndResize(System.Windows.Point cursorPos)
    {
      var formRect = new Rect(this.Location.ToWpf(), this.Size.ToWpf());
      if (this._resizeAction != ResizeAction.None)
      {
        if (this._resizeAction == ResizeAction.Drag)
        {
          // _resizeInitialPos is set whenever _resizeAction is not None, so Value is present here.
          var delta = cursorPos - this._resizeInitialPos.Value;
          formRect.Offset(delta);
        }
        else if (this._resizeAction == ResizeAction.TopLeft)
        {
          formRect = new Rect(cursorPos, formRect.BottomRight);
        }
        else if (this._resizeAction == ResizeAction.TopRight)
        {
          formRect = new Rect(new System.Windows.Point(formRect.TopLeft.X, cursorPos.Y), new System.Windows.Point(cursorPos.X, formRect.BottomRight.Y));
        }
        else if (this._resizeAction == ResizeAction.BottomLeft)
        {
          formRect = new Rect(new System.Windows.Point(cursorPos.X, formRect.TopLeft.Y), new System.Windows.Point(formRect.BottomRight.X, cursorPos.Y));
        }
        else if (this._resizeAction == ResizeAction.BottomRight)
        {
          formRect = new Rect(formRect.TopLeft, cursorPos);
        }
        // Saved so the next Drag step is relative to this move.
        this._resizeInitialPos = cursorPos;
        this.ChangeLocation(formRect);
      }
    }

    /// <summary>
    /// Diagonal arrows match the corner pairs; Drag shows the four-way arrow.
    /// </summary>
    private Cursor GetCursor(ResizeAction resizeAction)
    {
      switch (resizeAction)
      {
        case ResizeAction.None:
          return Cursors.Default;
        case ResizeAction.TopLeft:
        case ResizeAction.BottomRight:
          return Cursors.SizeNWSE;
        case ResizeAction.TopRight:
        case ResizeAction.BottomLeft:
          return Cursors.SizeNESW;
        case ResizeAction.Drag:
          return Cursors.SizeAll;
        default:
          return Cursors.Default;
      }
    }

    /// <summary>
    /// Expects a screen point and the Fixed layout of _drawings, with handles at entries 1–8; both
    /// callers return early in other modes. Handle rectangles are client coordinates, so each is
    /// shifted by the form's location before the test; corners win over Drag, and any other visible
    /// part gives Drag.
    /// </summary>
    private ResizeAction GetResizeAction(System.Windows.Point point)
    {
      var cleanPoint = point.ToWinForms();
      var rects = this._drawings.Skip(1).Take(8).Cast<SurfaceDrawingRectangle>().ToArray();
      if (rects[0].Rect.LocationOffset(this.Location.X, this.Location.Y).Contains(cleanPoint) ||
          rects[1].Rect.LocationOffset(this.Location.X, this.Location.Y).Contains(cleanPoint))
      {
        return ResizeAction.TopLeft;
      }
      if (rects[2].Rect.LocationOffset(this.Location.X, this.Location.Y).Contains(cleanPoint) ||
          rects[3].Rect.LocationOffset(this.Location.X, this.Location.Y).Contains(cleanPoint))
      {
        return ResizeAction.TopRight;
      }
      if (rects[4].Rect.LocationOffset(this.Location.X, this.Location.Y).Contains(cleanPoint) ||
          rects[5].Rect.LocationOffset(this.Location.X, this.Location.Y).Contains(cleanPoint))
      {
        return ResizeAction.BottomLeft;
      }
      if (rects[6].Rect.LocationOffset(this.Location.X, this.Location.Y).Contains(cleanPoint) ||
          rects[7].Rect.LocationOffset(this.Location.X, this.Location.Y).Contains(cleanPoint))
      {
        return ResizeAction.BottomRight;
      }
      if (this.IsInResizeArea(point))
      {
        return ResizeAction.Drag;
      }
      return ResizeAction.None;
    }

    /// <summary>
    /// Tests the screen point against the window Region after moving it to form coordinates, so it
    /// is true over the border band, handles and panel and false over the hollow interior.
    /// </summary>
    public bool IsInResizeArea(System.Windows.Point point)
    {
      return this.Region.IsVisible((float)(point.X - this.Location.X), (float)point.Y - this.Location.Y);
    }

    /// <summary>
    /// Rectangle of the window under the point when the config binds the frame to windows;
    /// Rect.Empty when binding is off or no window or rectangle is found.
    /// </summary>
    private System.Windows.Rect GetHotRegion(System.Windows.Point point)
    {
      if (this.Config.BindRegionToWindow)
      {
        var hotWindow = OSWindowManager.GetWindowAtPointStatic(point);
        if (hotWindow != null)
        {
          var rect = hotWindow.Rect;
          if (rect != Rect.Empty)
          {
            return rect;
          }
        }
      }
      return Rect.Empty;
    }

    /// <summary>
    /// Centres a frame of Config.RegionBounds size on the point; when bound to a window, height is
    /// capped at the window height, width only when the window is wider than 100, neither goes
    /// below 100, and the frame is then pushed inside the window.
    /// </summary>
    public void TranslatePosition(System.Windows.Point point)
    {
      var hotRegionRect = this.GetHotRegion(point);
      double newWidth = this.Config.RegionBounds.Width, newHeight = this.Config.RegionBounds.Height;
      if (!hotRegionRect.IsEmpty)
      {
        if (newHeight > hotRegionRect.Height)
        {
          newHeight = hotRegionRect.Height;
        }
        if (newHeight < _minRegionSize)
        {
          newHeight = _minRegionSize;
        }
        if (newWidth > hotRegionRect.Width && hotRegionRect.Width > _minRegionSize)
        {
          newWidth = hotRegionRect.Width;
        }
        if (newWidth < _minRegionSize)
        {
          newWidth = _minRegionSize;
        }
      }

      point.Offset(-(newWidth / 2), -(newHeight / 2));
      if (!hotRegionRect.IsEmpty)
      {
        var maxX = false;
        if (point.X < hotRegionRect.X)
        {
          point.X = hotRegionRect.X;
          maxX = true;
        }

        var maxY = false;
        if (point.Y < hotRegionRect.Y)
        {
          point.Y = hotRegionRect.Y;
          maxY = true;
        }

        // Right and bottom are corrected only if left or top were not, so a frame larger than the
        // window stays on its left or top edge; in a window 0..800 a 300 wide frame at cursor 750
        // starts at 600, ends at 900, so X becomes 500.
        if (point.X + newWidth > hotRegionRect.X + hotRegionRect.Width && !maxX)
        {
          point.X = hotRegionRect.X + hotRegionRect.Width - newWidth;
        }

        if (point.Y + newHeight > hotRegionRect.Y + hotRegionRect.Height && !maxY)
        {
          point.Y = hotRegionRect.Y + hotRegionRect.Height - newHeight;
        }
      }
      this.ChangeLocation(new Rect(point, new System.Windows.Size(newWidth, newHeight)));
    }

    /// <summary>
    /// Single place that moves the form: enforces 20 px per side, recomputes SelectedRegion with
    /// the mode's inset and stamps _lastResizedAt.
    /// </summary>
    protected void ChangeLocation(Rect rect)
    {
      this.SuspendLayout();

      if (rect.Width < 20)
      {
        rect.Width = 20;
      }

      if (rect.Height < 20)
      {
        rect.Height = 20;
      }

      var newBounds = rect.ToWinForms();

      var fixOffset = this.Config.PositionType == SurfacePositionType.Fixed ? 3 : 1;
      // A Fixed frame at (10,10) sized 200×150 gives SelectedRegion at (13,13) sized 194×144.
      this.SelectedRegion = new Rect(rect.X + fixOffset, rect.Y + fixOffset, rect.Width - fixOffset * 2, rect.Height - fixOffset * 2);

      // Assigned only on change; a size change raises OnSizeChanged, which rebuilds drawings and
      // region.
      if (this.Location.X != newBounds.Location.X || this.Location.Y != newBounds.Location.Y)
      {
        this.Location = newBounds.Location;
      }
      if (this.Size.Width != newBounds.Size.Width || this.Size.Height != newBounds.Size.Height)
      {
        this.Size = newBounds.Size;
      }
      this.ResumeLayout();

      this._lastResizedAt = DateTime.Now;
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      // Keeps shapes and window region in step with every size change.
      this.RefreshRegion();
    }

    private void RefreshRegion()
    {
      try
      {
        // Order matters: the region is built from the list just rebuilt.
        this.RefreshDrawings();
        var region = this.BuildRegion();
        this.Region = region;

      }
      catch (Exception ex)
      {
        PDLog.Error(ex);
      }
    }

    private Region BuildRegion()
    {
      // The parameterless Region starts infinite; uniting the border keeps it so, and excluding
      // the border's inner rectangle cuts the hollow, leaving the stroke band plus filled shapes.
      // A 426×403 Fixed frame loses (6,6) sized 414×391, then regains the handles and panel.
      var region = new Region();

      // Stroke-only rectangles, that is, the border.
      var rectangles = from rect in this._drawings.OfType<SurfaceDrawingRectangle>() where rect.Fill.IsEmpty && !rect.Stroke.IsEmpty select rect;

      foreach (var rect in rectangles)
      {
        var r = new Rectangle(rect.Rect.Location, rect.Rect.Size);
        region.Union(r);

        r.Offset((int)rect.StrokeThickness, (int)rect.StrokeThickness);
        r.Width -= (int)rect.StrokeThickness * 2;
        r.Height -= (int)rect.StrokeThickness * 2;
        region.Exclude(r);
      }

      // Filled rectangles: the handles and the info panel, which lie inside the hollow.
      rectangles = from rect in this._drawings.OfType<SurfaceDrawingRectangle>() where !rect.Fill.IsEmpty select rect;

      foreach (var rect in rectangles)
      {
        region.Union(rect.Rect);
      }

      return region;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // Only Fixed mode stores the current bounds back into Config; Cleanup then detaches hook and
      // hotkey handlers before the base close.
      if (this.Config.PositionType == SurfacePositionType.Fixed)
      {
        this.Config.RegionBounds = new Rect(this.Location.ToWpf(), this.Size.ToWpf());
      }
      this.Cleanup();
      base.OnClosing(e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Borderless, top-most, kept off the taskbar and placed manually; OnLoad replaces the back
    /// colour and the constructor's ChangeLocation replaces the size.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();

      this.AutoScaleDimensions = new SizeF(9F, 20F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.FromArgb(234, 111, 15);
      this.ClientSize = new Size(426, 403);
      this.FormBorderStyle = FormBorderStyle.None;
      this.Margin = new Padding(4, 5, 4, 5);
      this.Name = "SurfaceTrackingWindow";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.Manual;
      this.Text = "SurfaceTrackingWindow";
      this.TopMost = true;

      this.ResumeLayout(false);
    }
  }
}
