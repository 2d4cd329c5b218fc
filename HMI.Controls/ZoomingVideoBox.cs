/*
 * A WinForms image view that turns mouse input into zoom and pan on its base class, or into events
 * in image coordinates. With ManualZoomEnabled on, a left or middle drag pans, the wheel and left
 * double-click zoom, and a right click opens a zoom menu; with it off, presses, releases and
 * double-clicks go out as ImageMouseDown/Up/DoubleClick instead. The moving flag is shared by the
 * down, move, up, capture-change and image-size handlers, and hover tracking pauses while it is
 * set. A click is a release close to the press point, and it raises ImageMouseClick in either
 * mode. The LeftClick and MouseMove properties are read-once: each read returns the pending pixel
 * and then clears it.
 */
using AvlNet;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HMI.Controls
{
    public enum ZoomingVideoBoxSizeMode { OriginalSize, FitToWindow };

    [LocalizedDescriptionAttribute("ZoomingVideoBox.Desc")]
    [System.Drawing.ToolboxBitmap(typeof(VideoBox), "VideoBox.png")]
    [DefaultEvent("ImageMouseClick")]
    public class ZoomingVideoBox : VideoBoxBase.ZoomingVideoBoxBase
    {

        /// <summary>
        /// Created once in the constructor with this control as owner and returned unchanged by the
        /// Image property.
        /// </summary>
        private VideoBoxImage image;
        /// <summary>
        /// Gates panning, zooming and the context menu; when false, raw press, release and
        /// double-click events are forwarded in image coordinates instead.
        /// </summary>
        private bool manualZoomEnabled = true;
        /// <summary>
        /// Read only in OnCreateControl, so setting InitialSizeMode after the control is created
        /// does not change SizeMode by itself.
        /// </summary>
        private ZoomingVideoBoxSizeMode startupMode;
        /// <summary>
        /// True while a left or middle drag is panning; cleared on release, on loss of capture, on
        /// a press of another button and when the image goes away.
        /// </summary>
        private bool moving = false;
        /// <summary>
        /// Last position handled by OnMouseMove, or the press point when a pan starts; each pan
        /// step is measured from it.
        /// </summary>
        private Point prevMousePos = Point.Empty;
        /// <summary>
        /// The press location and button; OnMouseUp compares against them to decide whether a
        /// release is a click.
        /// </summary>
        private Point mouseDownPos = Point.Empty;
        private MouseButtons mouseDownButton;
        /// <summary>
        /// Pending left-click pixel, set by OnImageLeftClicked and cleared by the LeftClick getter.
        /// </summary>
        private Point? mouseLeftClickPos = null;
        /// <summary>
        /// Pending hover pixel, set by SetImageMouseMovePos and cleared by the MouseMove getter.
        /// </summary>
        private Point? mouseMovePos = null;
        /// <summary>
        /// Last hover pixel reported; (-1,-1) means none, so a pixel reached again after leaving or
        /// panning is reported again.
        /// </summary>
        private Point prevMouseMovePos = new Point(-1, -1);

        /// <summary>
        /// Built lazily on the first right click; the two size items are kept so their check marks
        /// can be refreshed.
        /// </summary>
        private ContextMenuStrip contextMenu = null;
        private ToolStripMenuItem zoomToFitMenuItem;
        private ToolStripMenuItem zoomToSizeMenuItem;

        private Cursor openHandCursor = null;
        private Cursor closedHandCursor = null;


        public ZoomingVideoBox()
            : base()
        {
            this.image = new VideoBoxImage(this);

            // UserMouse and the standard click styles let the overrides below receive every press,
            // release, click and double-click; Selectable lets the control take focus, and TabStop
            // stays false to match the DefaultValue on the TabStop override.
            SetStyle(ControlStyles.UserMouse, true);
            SetStyle(ControlStyles.StandardClick, true);
            SetStyle(ControlStyles.StandardDoubleClick, true);
            SetStyle(ControlStyles.Selectable, true);
            this.TabStop = false;

        }

        protected override void Dispose(bool disposing)
        {
            // Fields are set to null after disposal so a second Dispose call skips them.
            if (disposing)
            {
                if (contextMenu != null)
                {
                    contextMenu.Dispose();
                    contextMenu = null;
                }
                if (openHandCursor != null)
                {
                    openHandCursor.Dispose();
                    openHandCursor = null;
                }
                if (closedHandCursor != null)
                {
                    closedHandCursor.Dispose();
                    closedHandCursor = null;
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Any InitialSizeMode other than FitToWindow maps to the base OriginalSize mode.
            if (startupMode == ZoomingVideoBoxSizeMode.FitToWindow)
                SizeMode = VideoBoxBase.ZoomingVideoBoxMode.FitToWindow;
            else
                SizeMode = VideoBoxBase.ZoomingVideoBoxMode.OriginalSize;
        }

        private void ShowContextMenu(Point location)
        {
            // The menu is built once, but the check marks are recomputed on each show.
            if (contextMenu == null)
            {
                contextMenu = new ContextMenuStrip();

                contextMenu.Items.Add(LocalizationManager.GetString("VideoBox.ZoomIn"), null, ContextMenu_ZoomIn);
                contextMenu.Items.Add(LocalizationManager.GetString("VideoBox.ZoomOut"), null, ContextMenu_ZoomOut);
                contextMenu.Items.Add("-");
                zoomToSizeMenuItem = new ToolStripMenuItem(LocalizationManager.GetString("VideoBox.ZoomToSize"), null, ContextMenu_ZoomToOriginalSize);
                contextMenu.Items.Add(zoomToSizeMenuItem);
                zoomToFitMenuItem = new ToolStripMenuItem(LocalizationManager.GetString("VideoBox.ZoomToFit"), null, ContextMenu_ZoomToFit);
                contextMenu.Items.Add(zoomToFitMenuItem);
            }

            // In FixedTranslation mode, which panning or zooming may set, neither item is checked.
            zoomToSizeMenuItem.Checked = (SizeMode == VideoBoxBase.ZoomingVideoBoxMode.OriginalSize);
            zoomToFitMenuItem.Checked = (SizeMode == VideoBoxBase.ZoomingVideoBoxMode.FitToWindow);

            contextMenu.Show(this, location);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (manualZoomEnabled)
            {
                if (Enabled)
                {
                    // Left or middle with an image starts a pan; any other button, or a press with
                    // no image, cancels a pan already running.
                    if ((e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle) && HasImage)
                    {
                        // Keeps the original anchor when a second button is pressed during a drag.
                        if (!moving)
                        {
                            prevMousePos = e.Location;
                            moving = true;
                        }
                    }
                    else if (moving)
                    {
                        moving = false;
                    }
                }
            }
            else if (HasImage && ImageMouseDown != null)
            {
                ImageMouseDown(this, MouseArgsToImage(e));
            }

            // Stored in both modes, since click detection in OnMouseUp runs whether or not manual
            // zoom is on.
            mouseDownPos = e.Location;
            mouseDownButton = e.Button;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // moving must be cleared before SetImageMouseMovePos, which ignores positions while a
            // pan runs; the hover pixel is then refreshed at the release point.
            if (moving)
            {
                moving = false;
                SetImageMouseMovePos(e.Location);
            }
            else if (!manualZoomEnabled && ImageMouseUp != null)
            {
                ImageMouseUp(this, MouseArgsToImage(e));
            }

            // A click needs capture still held, the same button as the press, release inside the
            // client area and an image loaded.
            if (Capture && e.Button == mouseDownButton && ClientRectangle.Contains(e.Location) && HasImage)
            {
                Size dragSize = SystemInformation.DragSize;

                // Tolerance is half the system drag size on each axis: with a 4x4 drag size, a
                // release 2 pixels from the press counts as a click, but 3 pixels away does not,
                // so a very short pan can also count as a click.
                if ((Math.Abs(e.X - mouseDownPos.X) <= dragSize.Width / 2) &&
                    (Math.Abs(e.Y - mouseDownPos.Y) <= dragSize.Height / 2))
                {
                    Point imageLocation = PointToImageSpace(e.Location);
                    // Only releases over an actual image pixel produce a click.
                    if (imageLocation.X >= 0 && imageLocation.Y >= 0 && imageLocation.X < ImageWidth && imageLocation.Y < ImageHeight)
                    {
                        // Raised with float image coordinates whatever ManualZoomEnabled is, while
                        // OnImageLeftClicked receives the truncated integer pixel.
                        if (ImageMouseClick != null)
                            ImageMouseClick(this, MouseArgsToImage(e));

                        if (e.Button == MouseButtons.Left)
                            OnImageLeftClicked(imageLocation);
                    }
                }
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            // Losing capture to another window ends the pan, so a release that never arrives
            // cannot leave moving stuck on.
            if (!Capture)
                moving = false;

            base.OnMouseCaptureChanged(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Resetting lets the first pixel after re-entry be reported even if it equals the last
            // one.
            prevMouseMovePos = new Point(-1, -1);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Repeated events at the same position are skipped, so no zero-length pan step or
            // duplicate move event happens.
            if (e.X != prevMousePos.X || e.Y != prevMousePos.Y)
            {
                if (moving)
                {
                    // If mouse moving is enabled and image is partially off-screen and the view mode is set to "Original size",
                    // change view mode to FixedTranslation, to preserve scale
                    if (SizeMode == VideoBoxBase.ZoomingVideoBoxMode.OriginalSize)
                    {
                        Size clientSize = ClientSize;
                        // If the whole image fits in the client area, the mode stays OriginalSize
                        // and the drag below moves nothing.
                        if (ImageWidth > clientSize.Width || ImageHeight > clientSize.Height)
                        {
                            SizeMode = VideoBoxBase.ZoomingVideoBoxMode.FixedTranslation;
                        }
                    }

                    // Translation shifts by the mouse delta: with prevMousePos (100,50), a move to
                    // (110,45) and Translation (0,0), the new Translation is (10,-5); in
                    // FitToWindow mode a drag has no effect.
                    if (SizeMode == VideoBoxBase.ZoomingVideoBoxMode.FixedTranslation)
                        Translation = new Point(Translation.X + e.Location.X - prevMousePos.X,
                                                Translation.Y + e.Location.Y - prevMousePos.Y);
                }
                else
                {
                    SetImageMouseMovePos(e.Location);

                    if (HasImage && ImageMouseMove != null)
                    {
                        // With manual zoom on, moves with a button held are withheld, such as a
                        // right-button drag or a left drag without a pan running.
                        if (!manualZoomEnabled || e.Button == MouseButtons.None)
                        {
                            ImageMouseMove(this, MouseArgsToImage(e));
                        }
                    }
                }

                // Updated in both branches so the next pan step is measured from this position.
                prevMousePos = e.Location;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Shift or Control with a right click, or manual zoom off, falls through to the base
            // handler; when the menu is shown, base.OnMouseClick is not called.
            if (manualZoomEnabled &&
                e.Button == MouseButtons.Right && Enabled && HasImage &&
                (ModifierKeys & (Keys.Shift | Keys.Control)) == 0)
            {
                ShowContextMenu(e.Location);
            }
            else
            {
                base.OnMouseClick(e);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (manualZoomEnabled && HasImage)
            {
                // Only the sign of Delta is used, so a multi-notch delta such as 240 still passes
                // 1 to ChangeZoom, anchored at the cursor.
                ChangeZoom((e.Delta > 0) ? 1 : -1, e.Location);
                SetImageMouseMovePos(e.Location);
                // Marks the wheel input as consumed when the event args allow it.
                if (e is System.Windows.Forms.HandledMouseEventArgs handled)
                    handled.Handled = true;
            }

            base.OnMouseWheel(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (manualZoomEnabled && e.Button == MouseButtons.Left && HasImage)
            {
                // The same step size as ZoomIn and ZoomOut: 4 without Control, -4 with Control
                // held.
                int deltaZoomFactor = ((Control.ModifierKeys & Keys.Control) == 0) ? 4 : -4;
                ChangeZoom(deltaZoomFactor, e.Location);
                SetImageMouseMovePos(e.Location);
            }
            else if (!manualZoomEnabled && HasImage && ImageMouseDoubleClick != null)
            {
                ImageMouseEventArgs ie = MouseArgsToImage(e);
                // The bounds test runs on float coordinates, so X = -0.5 is rejected but X =
                // ImageWidth - 0.1 passes.
                if (ie.X >= 0 && ie.Y >= 0 && ie.X < ImageWidth && ie.Y < ImageHeight)
                {
                    ImageMouseDoubleClick(this, ie);
                }
            }
            base.OnMouseDoubleClick(e);
        }

        private void ContextMenu_ZoomIn(System.Object sender, System.EventArgs e)
        {
            // The flags are checked again because they can change while the menu is open.
            if (manualZoomEnabled && HasImage)
                ZoomIn();
        }

        private void ContextMenu_ZoomOut(System.Object sender, System.EventArgs e)
        {
            if (manualZoomEnabled && HasImage)
                ZoomOut();
        }

        private void ContextMenu_ZoomToOriginalSize(System.Object sender, System.EventArgs e)
        {
            // Unlike the other menu actions, this one does not require an image.
            if (manualZoomEnabled)
                SizeMode = VideoBoxBase.ZoomingVideoBoxMode.OriginalSize;
        }

        private void ContextMenu_ZoomToFit(System.Object sender, System.EventArgs e)
        {
            if (manualZoomEnabled && HasImage)
                SizeMode = VideoBoxBase.ZoomingVideoBoxMode.FitToWindow;
        }

        protected override void OnImageSizeChanged()
        {
            base.OnImageSizeChanged();
            // Removing the image ends any pan after the base class has handled the size change.
            if (!HasImage)
                moving = false;
        }

        #region Helpers

        private Point GetClientAreaCenter()
        {
            Rectangle rect = ClientRectangle;
            // Integer midpoint of the client rectangle: for a 640x480 client area starting at
            // (0,0) it is (320,240).
            return new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
        }

        private ImageMouseEventArgs MouseArgsToImage(MouseEventArgs e)
        {
            // All ImageMouse* events go through here, so they carry float image coordinates rather
            // than integer pixels.
            return new ImageMouseEventArgs(PointToImageSpaceF(e.Location), e.Button);
        }

        private void SetImageMouseMovePos(Point location)
        {
            // No hover pixel is tracked without an image, during a pan or outside the client area;
            // each case resets the last pixel to (-1,-1).
            if (!HasImage || moving || !ClientRectangle.Contains(location))
            {
                prevMouseMovePos = new Point(-1, -1);
                return;
            }

            Point imagePos = PointToImageSpace(location);
            if (imagePos.X < 0 || imagePos.Y < 0 || imagePos.X >= ImageWidth || imagePos.Y >= ImageHeight)
            {
                prevMouseMovePos = new Point(-1, -1);
                return;
            }

            // Only a change of pixel sets a new pending value, so a poller sees each pixel once;
            // an unchanged pixel leaves any unread value in place.
            if (prevMouseMovePos != imagePos)
            {
                mouseMovePos = imagePos;
                prevMouseMovePos = imagePos;
            }
        }

        #endregion

        protected virtual void OnImageLeftClicked(Point imagePos)
        {
            // Stores the pixel for the read-once LeftClick property, then raises the obsolete
            // event with integer coordinates, click count 0 and wheel delta 0.
            mouseLeftClickPos = imagePos;
            if (ImageLeftClick != null)
                ImageLeftClick(this, new MouseEventArgs(MouseButtons.Left, 0, imagePos.X, imagePos.Y, 0));
        }

        #region Methods

        public void ZoomIn()
        {
            // ZoomIn and ZoomOut pass a step of 4 or -4, anchored at the centre of the client
            // area.
            ChangeZoom(4, GetClientAreaCenter());
        }

        public void ZoomOut()
        {
            ChangeZoom(-4, GetClientAreaCenter());
        }

        public unsafe void SetImage(AvlNet.Image image)
        {
            // A null image is sent to the base overload as a 0x0, depth 1, UInt8 image with zero
            // pitch and a null pixel pointer.
            if (image == null)
            {
                SetImage(0, 0, 1, VideoBoxBase.ImagePixelType.UInt8, 0, (void*)0);
            }
            else
            {
                SetImage(image.Width, image.Height, image.Depth, image.Type, image.Pitch, image.Data.ToPointer());
            }
        }

        #endregion

        #region Properties

        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output, SortingOrder = -1)]
        [Browsable(false),
        LocalizedDescription("VideoBox.ImageDesc"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VideoBoxImage Image
        {
            get { return this.image; }
        }

        [HMIBrowsable(true)]
        public new VideoBoxBase.VideoBoxDisplayMode DisplayMode
        {
            get { return base.DisplayMode; }
            set { base.DisplayMode = value; }
        }

        #endregion

        #region Mouse Events

        [Browsable(false), HMIPortProperty(HMIPortDirection.Input)]
        [System.Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
        public event MouseEventHandler ImageLeftClick;

        [Category("Mouse"), Browsable(true), HMIBrowsable(true)]
        public event ImageMouseEventHandler ImageMouseDown;

        [Category("Mouse"), Browsable(true), HMIBrowsable(true)]
        public event ImageMouseEventHandler ImageMouseUp;

        [Category("Mouse"), Browsable(true), HMIBrowsable(true)]
        public event ImageMouseEventHandler ImageMouseMove;

        [Category("Mouse"), Browsable(true), HMIBrowsable(true)]
        public event ImageMouseEventHandler ImageMouseClick;

        [Category("Mouse"), Browsable(true), HMIBrowsable(true)]
        public event ImageMouseEventHandler ImageMouseDoubleClick;

        #endregion

        [DefaultValue(false)]
        public new bool TabStop
        {
            get { return base.TabStop; }
            set { base.TabStop = value; }
        }

        [DefaultValue(true), HMIBrowsable(true), Category("Behavior")]
        [HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        [LocalizedDescription("ZoomingVideoBox.ManualZoomEnabledDesc")]
        public bool ManualZoomEnabled
        {
            get { return this.manualZoomEnabled; }
            set { this.manualZoomEnabled = value; }
        }

        [DefaultValue(ZoomingVideoBoxSizeMode.OriginalSize), HMIBrowsable(true), Browsable(true), Category("Behavior")]
        [HMIPortProperty(HMIPortDirection.Input)]
        [LocalizedDescription("ZoomingVideoBox.InitialSizeModeDesc")]
        public ZoomingVideoBoxSizeMode InitialSizeMode
        {
            get { return this.startupMode; }
            set { this.startupMode = value; }
        }

        [Browsable(false),
        LocalizedDescription("ZoomingVideoBox.VisibleBoundsDesc"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Output)]
        public Rectangle VisibleBounds
        {
            get
            {
                // Maps the two client corners into image space separately; the result is not
                // clamped, so it can extend past the image edges.
                Rectangle rect = ClientRectangle;
                Point imageLocation = PointToImageSpace(rect.Location);
                Point imageLocationBottomRight = PointToImageSpace(new Point(rect.Right, rect.Bottom));
                return Rectangle.FromLTRB(imageLocation.X, imageLocation.Y,
                                          imageLocationBottomRight.X, imageLocationBottomRight.Y);
            }
        }

        [Browsable(false),
        LocalizedDescription("ZoomingVideoBox.IsMovingDesc"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [HMIPortProperty(HMIPortDirection.Output)]
        public bool IsMoving
        {
            get { return this.moving; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [LocalizedDescription("ZoomingVideoBox.LeftClickDesc")]
        [HMIPortProperty(HMIPortDirection.Output)]
        public Point? LeftClick
        {
            get
            {
                // Read-once: a second read returns null until OnImageLeftClicked stores another
                // click.
                if (mouseLeftClickPos == null)
                    return null;

                Point? p = mouseLeftClickPos;
                mouseLeftClickPos = null;
                return p;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [LocalizedDescription("ZoomingVideoBox.MouseMoveDesc")]
        [HMIPortProperty(HMIPortDirection.Output)]
        public Point? MouseMove
        {
            get
            {
                // Read-once like LeftClick: each pending hover pixel is returned once and then
                // cleared until SetImageMouseMovePos stores a new one.
                if (mouseMovePos == null)
                    return null;

                Point? p = mouseMovePos;
                mouseMovePos = null;
                return p;
            }
        }
    }
}
