/*
 * Lets the user draw, move and resize one selection rectangle over the image shown by the VideoBox
 * base, and publishes it in image pixel coordinates. A mouse press picks a drag state from where
 * it lands and stores a reference point. Mouse moves then preview the resulting rectangle as
 * adorners, and the release commits it through SetNewRect, which raises SelectionChanged. Two
 * rectangles are kept: baseRect holds the requested selection and effectiveRect holds it after
 * ConstrainRect applies the edge locks, so toggling a lock or resizing the image re-derives
 * effectiveRect from baseRect. Right clicks, Escape and a context menu cancel a drag, clear the
 * selection or select the whole image.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace HMI.Controls
{
    [LocalizedDescription("SelectingVideoBox.Desc"), ToolboxBitmap(typeof(SelectingVideoBox), "VideoBox.png"), DefaultProperty("Selection"), DefaultEvent("SelectionChanged")]
    public class SelectingVideoBox : VideoBox, IBooleanSourceControl, IValueSourceControl
    {
        /// <summary>
        /// Drag mode chosen at mouse down and kept until mouse up or a cancel; None means no drag
        /// is in progress. The eight edge and corner values name which sides of the rectangle
        /// follow the mouse.
        /// </summary>
        private enum SelectionState
        {
            None,
            Draw,
            Move,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft,
            Left,
            TopLeft
        }

        /// <summary>
        /// Bit set of the rectangle edges the user may move. A cleared bit means that edge is
        /// locked, so each Lock property is true when its bit is absent; All has every edge
        /// movable.
        /// </summary>
        private enum MarkerParts
        {
            None,
            Left = 1,
            Right,
            Top = 4,
            Bottom = 8,
            All = 0xF
        }

        /// <summary>
        /// Width in control pixels of the grab band at each edge. GetNewStateInPoint uses it inward
        /// from the edge, and adds the line width to it outward.
        /// </summary>
        private const int selectionBorderMargin = 6;
        /// <summary>
        /// ARGB defaults for the two marker colors, shared by the constructor, the Reset methods
        /// and the ShouldSerialize checks so that only changed colors are stored.
        /// </summary>
        private const int defaultLineColor = -16777216;
        private const int defaultShaderColor = -1597454112;
        private const int defaultLineWidth = 2;
        private bool selectorVisible;
        /// <summary>
        /// Selection as requested, in image pixels, before the locks are applied. Only committed
        /// changes (SetNewRect with temporary false) and the Selection setter write it.
        /// </summary>
        private Rectangle baseRect;
        /// <summary>
        /// Selection after ConstrainRect, in image pixels. This is what is drawn and reported by
        /// the value interfaces, and it decides whether SelectionChanged fires; Empty means no
        /// selection.
        /// </summary>
        private Rectangle effectiveRect;
        private Color markerLineColor;
        private Color markerShaderColor;
        private int markerLineWidth;
        private MarkerParts markerParts;
        /// <summary>
        /// For Draw this is the fixed anchor corner in control coordinates. For every other drag
        /// state it is the offset from the grabbed edge or corner to the mouse, so the edge follows
        /// the mouse without jumping.
        /// </summary>
        private Point refPoint;
        private SelectionState state;
        /// <summary>
        /// Set when a right press cancels a drag, so that the right click which follows does not
        /// open the context menu.
        /// </summary>
        private bool supressMouseRightClick;
        /// <summary>
        /// Created on the first right click that opens it, and disposed in Dispose.
        /// </summary>
        private ContextMenuStrip contextMenu;
        private ToolStripItem clearMenuItem;
        private ToolStripItem selectMenuItem;

        [Browsable(true), DefaultValue(true), Category("Behavior"), LocalizedDescription("SelectingVideoBox.SelectorVisibleDesc"), HMIBrowsable(true), HMIPortProperty(HMIPortDirection.Input)]
        public bool SelectorVisible
        {
            get
            {
                return selectorVisible;
            }
            // UpdateCursorState runs first, so hiding the selector outside design mode ends a
            // running drag before the adorners are rebuilt or cleared.
            set
            {
                if (value == selectorVisible)
                {
                    return;
                }
                selectorVisible = value;
                UpdateCursorState();
                UpdateMarkerRect();
                Invalidate();
            }
        }

        [DefaultValue(defaultLineWidth), Category("Appearance"), Browsable(true), LocalizedDescription("SelectingVideoBox.MarkerLineWidthDesc"), HMIBrowsable(true), AmrType("Integer", Min = 1.0, Max = 30.0)]
        public int MarkerLineWidth
        {
            get
            {
                return markerLineWidth;
            }
            // Values are clamped to 1..30, matching the AmrType range, before the equality check.
            // Setting 0 when the width is already 1 therefore does nothing.
            set
            {
                if (value < 1)
                {
                    value = 1;
                }
                else if (value > 30)
                {
                    value = 30;
                }

                if (value == markerLineWidth)
                {
                    return;
                }

                markerLineWidth = value;
                UpdateMarkerRect();
                Invalidate();
            }
        }

        [Browsable(true), Category("Appearance"), LocalizedDescription("SelectingVideoBox.MarkerLineColorDesc"), HMIBrowsable(true)]
        public Color MarkerLineColor
        {
            get
            {
                return markerLineColor;
            }
            set
            {
                if (value == markerLineColor)
                {
                    return;
                }
                markerLineColor = value;
                UpdateMarkerRect();
                Invalidate();
            }
        }

        /// <summary>
        /// Compares ARGB values rather than Color equality, so a named color with the default's
        /// ARGB value is not serialized.
        /// </summary>
        private bool ShouldSerializeMarkerLineColor()
        {
            return markerLineColor.ToArgb() != defaultLineColor;
        }

        private void ResetMarkerLineColor()
        {
            MarkerLineColor = Color.FromArgb(defaultLineColor);
        }

        [Browsable(true), Category("Appearance"), LocalizedDescription("SelectingVideoBox.MarkerShaderColorDesc"), HMIBrowsable(true)]
        public Color MarkerShaderColor
        {
            get
            {
                return markerShaderColor;
            }
            set
            {
                if (value == markerShaderColor)
                {
                    return;
                }
                markerShaderColor = value;
                UpdateMarkerRect();
                Invalidate();
            }
        }

        private bool ShouldSerializeMarkerShaderColor()
        {
            return markerShaderColor.ToArgb() != defaultShaderColor;
        }

        private void ResetMarkerShaderColor()
        {
            MarkerShaderColor = Color.FromArgb(defaultShaderColor);
        }

        /// <summary>
        /// Re-declared only to attach the HMI port attributes; reads and writes go straight to the
        /// base property, so OnEnabledChanged still runs.
        /// </summary>
        [Browsable(true), HMIBrowsable(true), HMIPortProperty(HMIPortDirection.Input | HMIPortDirection.Output)]
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }

        [Browsable(true), DefaultValue(typeof(bool), "false"), Category("Behavior"), LocalizedDescription("SelectingVideoBox.LockTopDesc"), HMIBrowsable(true)]
        public bool LockTop
        {
            get
            {
                return (markerParts & MarkerParts.Top) == MarkerParts.None;
            }
            // Locking clears the Top bit and reapplies the locks to baseRect, which snaps the
            // selection's top to image row 0. Unlocking restores the requested top from baseRect.
            set
            {
                if (value == LockTop)
                {
                    return;
                }
                markerParts = (value ? (markerParts & ~MarkerParts.Top) : (markerParts | MarkerParts.Top));
                UpdateMarkerLockState();
            }
        }

        [Browsable(true), DefaultValue(typeof(bool), "false"), Category("Behavior"), LocalizedDescription("SelectingVideoBox.LockBottomDesc"), HMIBrowsable(true)]
        public bool LockBottom
        {
            get
            {
                return (markerParts & MarkerParts.Bottom) == MarkerParts.None;
            }
            // Locking stretches the selection's bottom to the image height; unlocking restores the
            // bottom held in baseRect.
            set
            {
                if (value == LockBottom)
                {
                    return;
                }
                markerParts = (value ? (markerParts & ~MarkerParts.Bottom) : (markerParts | MarkerParts.Bottom));
                UpdateMarkerLockState();
            }
        }

        [Browsable(true), DefaultValue(typeof(bool), "false"), Category("Behavior"), LocalizedDescription("SelectingVideoBox.LockLeftDesc"), HMIBrowsable(true)]
        public bool LockLeft
        {
            get
            {
                return (markerParts & MarkerParts.Left) == MarkerParts.None;
            }
            // Locking moves the selection's left edge to image column 0; unlocking restores the
            // left edge held in baseRect.
            set
            {
                if (value == LockLeft)
                {
                    return;
                }
                markerParts = (value ? (markerParts & ~MarkerParts.Left) : (markerParts | MarkerParts.Left));
                UpdateMarkerLockState();
            }
        }

        [Browsable(true), DefaultValue(typeof(bool), "false"), Category("Behavior"), LocalizedDescription("SelectingVideoBox.LockRightDesc"), HMIBrowsable(true)]
        public bool LockRight
        {
            get
            {
                return (markerParts & MarkerParts.Right) == MarkerParts.None;
            }
            // Locking stretches the selection's right edge to the image width; unlocking restores
            // the right edge held in baseRect.
            set
            {
                if (value == LockRight)
                {
                    return;
                }
                markerParts = (value ? (markerParts & ~MarkerParts.Right) : (markerParts | MarkerParts.Right));
                UpdateMarkerLockState();
            }
        }

        [Category("Property Changed"), Browsable(true), HMIBrowsable(true)]
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Starts with the selector visible, no selection, no locks and the default marker style.
        /// Selectable lets a click give the control focus, so it receives the Escape and Ctrl keys.
        /// </summary>
        public SelectingVideoBox()
        {
            selectorVisible = true;
            baseRect = Rectangle.Empty;
            effectiveRect = Rectangle.Empty;
            markerLineColor = Color.FromArgb(defaultLineColor);
            markerShaderColor = Color.FromArgb(defaultShaderColor);
            markerLineWidth = defaultLineWidth;
            markerParts = MarkerParts.All;
            refPoint = Point.Empty;
            state = SelectionState.None;
            SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>
        /// The context menu is created lazily by this control and owned by it, so it is disposed
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && contextMenu != null)
            {
                contextMenu.Dispose();
                contextMenu = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnGraphicSystemInitialized()
        {
            base.OnGraphicSystemInitialized();
            // Rebuilds the marker adorners once the base has finished its graphics setup.
            UpdateMarkerRect();
        }

        /// <summary>
        /// Maps the two corners separately instead of the size, so any scale or offset in the
        /// base's mapping applies to the whole rectangle. For example, if one control pixel maps to
        /// two image pixels, a 100-pixel-wide control rectangle becomes 200 pixels wide.
        /// </summary>
        private Rectangle RectToImageSpace(Rectangle rect)
        {
            Point topLeft = base.PointToImageSpace(rect.Location);
            Point bottomRight = base.PointToImageSpace(new Point(rect.Right, rect.Bottom));
            return Rectangle.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }

        private Rectangle RectToControlSpace(Rectangle rect)
        {
            Point topLeft = base.PointToControlSpace(rect.Location);
            Point bottomRight = base.PointToControlSpace(new Point(rect.Right, rect.Bottom));
            return Rectangle.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }

        /// <summary>
        /// Draws one grab handle as five adorners: a white square and four border strips in the
        /// line color. The center is pushed outward by offset along dx and dy. With line width 2:
        /// halfSize 3, offset 2, border 1, giving a 6 by 6 white square framed by 1-pixel strips, 2
        /// pixels out from the point.
        /// </summary>
        private void RenderMarkerSquare(int x, int y, int dx, int dy)
        {
            int halfSize = markerLineWidth + 1;
            int offset = (markerLineWidth * 2 + 2) / 3;
            int border = (markerLineWidth + 2) / 3;
            x += dx * offset;
            y += dy * offset;
            base.AddAdornerRectangle(x - halfSize, y - halfSize, halfSize * 2, halfSize * 2, Color.White);
            base.AddAdornerRectangle(x - halfSize, y - halfSize - border, halfSize * 2, border, markerLineColor);
            base.AddAdornerRectangle(x - halfSize, y + halfSize, halfSize * 2, border, markerLineColor);
            base.AddAdornerRectangle(x - halfSize - border, y - halfSize, border, halfSize * 2, markerLineColor);
            base.AddAdornerRectangle(x + halfSize, y - halfSize, border, halfSize * 2, markerLineColor);
        }

        /// <summary>
        /// Rebuilds all adorners from scratch for a rectangle in control coordinates, layered as
        /// shade, border lines, then handles. Nothing is drawn when the client area is under 2
        /// pixels or the rectangle has no area.
        /// </summary>
        private void RenderMarkerRect(Rectangle rect)
        {
            base.ClearAdorners();
            int clientWidth = base.ClientSize.Width;
            int clientHeight = base.ClientSize.Height;
            if (clientWidth < 2 || clientHeight < 2)
            {
                return;
            }
            int left = rect.Left;
            int top = rect.Top;
            int right = rect.Right;
            int bottom = rect.Bottom;
            if (right <= left || bottom <= top)
            {
                return;
            }
            // The shade covers everything outside the rectangle in four bands. Top and bottom span
            // the full width, while left and right span only between top and bottom, so no area is
            // shaded twice. A fully transparent shade color skips all four.
            if (markerShaderColor.A != 0)
            {
                if (top > 0)
                {
                    base.AddAdornerRectangle(0, 0, clientWidth, top, markerShaderColor);
                }
                if (bottom < clientHeight)
                {
                    base.AddAdornerRectangle(0, bottom, clientWidth, clientHeight - bottom, markerShaderColor);
                }
                if (left > 0)
                {
                    base.AddAdornerRectangle(0, top, left, bottom - top, markerShaderColor);
                }
                if (right < clientWidth)
                {
                    base.AddAdornerRectangle(right, top, clientWidth - right, bottom - top, markerShaderColor);
                }
            }
            // Lines sit just outside the rectangle, so selected pixels stay uncovered. The top and
            // bottom lines are lengthened by lineWidth at each end to fill the corners. An edge at
            // or beyond the client border gets no line.
            int lineWidth = markerLineWidth;
            if (top > 0)
            {
                base.AddAdornerRectangle(left - lineWidth, top - lineWidth, right - left + lineWidth * 2, lineWidth, markerLineColor);
            }
            if (bottom < clientHeight)
            {
                base.AddAdornerRectangle(left - lineWidth, bottom, right - left + lineWidth * 2, lineWidth, markerLineColor);
            }
            if (left > 0)
            {
                base.AddAdornerRectangle(left - lineWidth, top, lineWidth, bottom - top, markerLineColor);
            }
            if (right < clientWidth)
            {
                base.AddAdornerRectangle(right, top, lineWidth, bottom - top, markerLineColor);
            }
            // A corner handle appears only where both adjacent edges are movable, the same
            // condition under which GetNewStateInPoint offers that corner drag.
            MarkerParts cornerParts = MarkerParts.Left | MarkerParts.Top;
            if ((this.markerParts & cornerParts) == cornerParts)
            {
                RenderMarkerSquare(left, top, -1, -1);
            }
            cornerParts = (MarkerParts.Right | MarkerParts.Top);
            if ((this.markerParts & cornerParts) == cornerParts)
            {
                RenderMarkerSquare(right, top, 1, -1);
            }
            cornerParts = (MarkerParts.Left | MarkerParts.Bottom);
            if ((this.markerParts & cornerParts) == cornerParts)
            {
                RenderMarkerSquare(left, bottom, -1, 1);
            }
            cornerParts = (MarkerParts.Right | MarkerParts.Bottom);
            if ((this.markerParts & cornerParts) == cornerParts)
            {
                RenderMarkerSquare(right, bottom, 1, 1);
            }
            // Midpoint handles need the side to be more than eight line widths long. With line
            // width 2 the side must be at least 24 pixels, since 24 / 8 = 3 > 2.
            if ((right - left) / 8 > lineWidth)
            {
                if ((this.markerParts & MarkerParts.Top) != 0)
                {
                    RenderMarkerSquare((left + right) / 2, top, 0, -1);
                }
                if ((this.markerParts & MarkerParts.Bottom) != 0)
                {
                    RenderMarkerSquare((left + right) / 2, bottom, 0, 1);
                }
            }
            if ((bottom - top) / 8 > lineWidth)
            {
                if ((this.markerParts & MarkerParts.Left) != 0)
                {
                    RenderMarkerSquare(left, (top + bottom) / 2, -1, 0);
                }
                if ((this.markerParts & MarkerParts.Right) != 0)
                {
                    RenderMarkerSquare(right, (top + bottom) / 2, 1, 0);
                }
            }
        }

        /// <summary>
        /// In design mode this draws a preview rectangle over the middle three fifths of the client
        /// area, with locked edges at the client border. At run time it draws the committed
        /// effectiveRect mapped to control space. Nothing is drawn when the selector is hidden,
        /// there is no selection or there is no image.
        /// </summary>
        private void UpdateMarkerRect()
        {
            if (base.DesignMode)
            {
                if (!selectorVisible)
                {
                    base.ClearAdorners();
                    return;
                }
                // Example: a 200 by 100 client area with all edges movable gives a preview from
                // (40, 20) to (160, 80).
                int x = ((markerParts & MarkerParts.Left) != 0) ? (base.ClientRectangle.Width / 5 + base.ClientRectangle.Left) : base.ClientRectangle.Left;
                int y = ((markerParts & MarkerParts.Top) != 0) ? (base.ClientRectangle.Height / 5 + base.ClientRectangle.Top) : base.ClientRectangle.Top;
                int right = ((markerParts & MarkerParts.Right) != 0) ? (base.ClientRectangle.Width * 4 / 5 + base.ClientRectangle.Left) : base.ClientRectangle.Right;
                int bottom = ((markerParts & MarkerParts.Bottom) != 0) ? (base.ClientRectangle.Height * 4 / 5 + base.ClientRectangle.Top) : base.ClientRectangle.Bottom;
                Rectangle rect = Rectangle.FromLTRB(x, y, right, bottom);
                RenderMarkerRect(rect);
            }
            else if (!selectorVisible || effectiveRect.IsEmpty || !base.HasImage)
            {
                base.ClearAdorners();
            }
            else
            {
                Rectangle rect = RectToControlSpace(effectiveRect);
                RenderMarkerRect(rect);
            }
        }

        /// <summary>
        /// Applies the locks to a rectangle in image pixels. Locked left and top go to 0, locked
        /// right and bottom go to the image width and height, and a negative left or top is clamped
        /// to 0; Empty is returned when no area remains. Example: with only Top locked, (10, 20,
        /// 50, 40) becomes left 10, top 0, right 60, bottom 60.
        /// </summary>
        private Rectangle ConstrainRect(Rectangle rect)
        {
            // With no locks, a rectangle already at a non-negative position with positive size is
            // returned unchanged. In both paths, right and bottom are changed only by locks.
            if (markerParts == MarkerParts.All && rect.X >= 0 && rect.Y >= 0 && rect.Width > 0 && rect.Height > 0)
            {
                return rect;
            }
            // A rectangle with neither width nor height counts as no selection. One with only a
            // single zero side continues, because a lock may stretch that side to the image
            // border.
            if (rect.Width <= 0 && rect.Height <= 0)
            {
                return Rectangle.Empty;
            }
            int left = rect.Left;
            int top = rect.Top;
            int right = rect.Right;
            int bottom = rect.Bottom;
            if (left < 0)
            {
                left = 0;
            }
            if (top < 0)
            {
                top = 0;
            }
            if ((markerParts & MarkerParts.Top) == 0)
            {
                top = 0;
            }
            if ((markerParts & MarkerParts.Left) == 0)
            {
                left = 0;
            }
            if ((markerParts & MarkerParts.Right) == 0)
            {
                right = base.ImageWidth;
            }
            if ((markerParts & MarkerParts.Bottom) == 0)
            {
                bottom = base.ImageHeight;
            }
            if (right <= left || bottom <= top)
            {
                return Rectangle.Empty;
            }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Classifies a control-space point for a press. The result is None without an image or
        /// when every edge is locked, and Draw when there is no selection or the point is outside
        /// the grab zone. A point in an unlocked edge's band gives that edge or corner; inside
        /// gives Move, or Draw while Ctrl is held so a new rectangle can start over the old one.
        /// </summary>
        private SelectionState GetNewStateInPoint(Point p)
        {
            if (markerParts == MarkerParts.None || !base.HasImage)
            {
                return SelectionState.None;
            }
            if (effectiveRect.IsEmpty)
            {
                return SelectionState.Draw;
            }
            Rectangle innerRect = RectToControlSpace(effectiveRect);
            Rectangle outerRect = innerRect;
            // The grab zone reaches the margin plus the line width outside the rectangle (8 pixels
            // at the default width 2), covering the lines and handles drawn there.
            outerRect.Inflate(selectionBorderMargin + markerLineWidth, selectionBorderMargin + markerLineWidth);
            if (!outerRect.Contains(p))
            {
                return SelectionState.Draw;
            }
            // After deflating, each band reaches 6 pixels inside its edge. Within a side the
            // corners are tested first, and a locked side falls through to the next test, so with
            // LockLeft a press on the left band yields Top, Bottom, Move or Draw.
            innerRect.Inflate(-selectionBorderMargin, -selectionBorderMargin);

            if (p.X < innerRect.Left && !LockLeft)
            {
                if (p.Y < innerRect.Top && !LockTop)
                {
                    return SelectionState.TopLeft;
                }
                if (p.Y >= innerRect.Bottom && !LockBottom)
                {
                    return SelectionState.BottomLeft;
                }
                return SelectionState.Left;
            }
            if (p.X >= innerRect.Right && !LockRight)
            {
                if (p.Y < innerRect.Top && !LockTop)
                {
                    return SelectionState.TopRight;
                }
                if (p.Y >= innerRect.Bottom && !LockBottom)
                {
                    return SelectionState.BottomRight;
                }
                return SelectionState.Right;
            }
            if (p.Y < innerRect.Top && !LockTop)
            {
                return SelectionState.Top;
            }
            if (p.Y >= innerRect.Bottom && !LockBottom)
            {
                return SelectionState.Bottom;
            }
            if ((Control.ModifierKeys & Keys.Control) == Keys.None)
            {
                return SelectionState.Move;
            }
            return SelectionState.Draw;
        }

        /// <summary>
        /// Each drag state gets the resize cursor of its direction; None and any other value show
        /// the arrow.
        /// </summary>
        private Cursor GetStateCursor(SelectionState state)
        {
            switch (state)
            {
                default:
                    return Cursors.Arrow;
                case SelectionState.Draw:
                    return Cursors.Cross;
                case SelectionState.Move:
                    return Cursors.SizeAll;
                case SelectionState.Left:
                case SelectionState.Right:
                    return Cursors.SizeWE;
                case SelectionState.Top:
                case SelectionState.Bottom:
                    return Cursors.SizeNS;
                case SelectionState.TopLeft:
                case SelectionState.BottomRight:
                    return Cursors.SizeNWSE;
                case SelectionState.TopRight:
                case SelectionState.BottomLeft:
                    return Cursors.SizeNESW;
            }
        }

        /// <summary>
        /// Computes the rectangle that a drag would give at control point p, returned in image
        /// pixels after ConstrainRect. Draw spans from the anchor to p. The other states put the
        /// grabbed edges at p minus refPoint and keep the opposite edges of the committed
        /// rectangle.
        /// </summary>
        private Rectangle GetNewRectangleFromPoint(Point p)
        {
            Rectangle currentRect = RectToControlSpace(effectiveRect);
            Rectangle newRect = currentRect;
            switch (state)
            {
                default:
                    return newRect;
                case SelectionState.Draw:
                    newRect = new Rectangle(Math.Min(refPoint.X, p.X), Math.Min(refPoint.Y, p.Y), Math.Abs(refPoint.X - p.X), Math.Abs(refPoint.Y - p.Y));
                    break;
                case SelectionState.Move:
                    newRect.X = p.X - refPoint.X;
                    newRect.Y = p.Y - refPoint.Y;
                    break;
                case SelectionState.Top:
                    newRect.Y = p.Y - refPoint.Y;
                    newRect.Height = currentRect.Bottom - newRect.Y;
                    break;
                // Example: committed X 100 and Width 50, pressed at x 152, gives refPoint.X 2. At
                // x 172 the right edge is at 170, so Width becomes 70.
                case SelectionState.Right:
                    newRect.Width = p.X - refPoint.X - currentRect.X;
                    break;
                case SelectionState.Left:
                    newRect.X = p.X - refPoint.X;
                    newRect.Width = currentRect.Right - newRect.X;
                    break;
                case SelectionState.Bottom:
                    newRect.Height = p.Y - refPoint.Y - currentRect.Y;
                    break;
                case SelectionState.TopLeft:
                    newRect.Y = p.Y - refPoint.Y;
                    newRect.X = p.X - refPoint.X;
                    newRect.Height = currentRect.Bottom - newRect.Y;
                    newRect.Width = currentRect.Right - newRect.X;
                    break;
                case SelectionState.TopRight:
                    newRect.Y = p.Y - refPoint.Y;
                    newRect.Width = p.X - refPoint.X - currentRect.X;
                    newRect.Height = currentRect.Bottom - newRect.Y;
                    break;
                case SelectionState.BottomLeft:
                    newRect.Height = p.Y - refPoint.Y - currentRect.Y;
                    newRect.X = p.X - refPoint.X;
                    newRect.Width = currentRect.Right - newRect.X;
                    break;
                case SelectionState.BottomRight:
                    newRect.Height = p.Y - refPoint.Y - currentRect.Y;
                    newRect.Width = p.X - refPoint.X - currentRect.X;
                    break;
            }
            // A zero side means no selection. A negative side comes from dragging an edge past the
            // opposite one and is flipped, so the rectangle mirrors; for example, X 100 with Width
            // -30 becomes X 70 with Width 30.
            if (newRect.Width == 0 || newRect.Height == 0)
            {
                return Rectangle.Empty;
            }
            if (newRect.Width < 0)
            {
                newRect.X += newRect.Width;
                newRect.Width = -newRect.Width;
            }
            if (newRect.Height < 0)
            {
                newRect.Y += newRect.Height;
                newRect.Height = -newRect.Height;
            }
            return ConstrainRect(RectToImageSpace(newRect));
        }

        /// <summary>
        /// Commits rect as effectiveRect, redraws and raises SelectionChanged only when it differs
        /// from the current one, and returns whether it did. With temporary true, baseRect is left
        /// as it was; lock changes, image resizes and the Selection setter rely on this to reapply
        /// the constraints without losing the requested selection.
        /// </summary>
        private bool SetNewRect(Rectangle rect, bool temporary)
        {
            if (!temporary)
            {
                baseRect = rect;
            }
            if (rect == effectiveRect)
            {
                return false;
            }
            effectiveRect = rect;
            UpdateMarkerRect();
            OnSelectionChanged();
            return true;
        }

        /// <summary>
        /// Three modes. When inactive, any drag is reset, the arrow is shown and only then does
        /// base.OnMouseMove run. When idle, only the hover cursor changes, and only while no button
        /// is down. During a drag a preview is drawn while effectiveRect stays unchanged until
        /// mouse up.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!base.HasImage || !selectorVisible || !Enabled)
            {
                state = SelectionState.None;
                if (base.Cursor != Cursors.Arrow)
                {
                    base.Cursor = Cursors.Arrow;
                }
                base.OnMouseMove(e);
            }
            else if (state == SelectionState.None)
            {
                Cursor stateCursor = Cursors.Arrow;
                if (e.Button == MouseButtons.None)
                {
                    stateCursor = GetStateCursor(GetNewStateInPoint(e.Location));
                }
                else
                {
                    stateCursor = Cursors.Arrow;
                }
                if (base.Cursor != stateCursor)
                {
                    base.Cursor = stateCursor;
                }
            }
            else
            {
                RenderMarkerRect(RectToControlSpace(GetNewRectangleFromPoint(e.Location)));
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Focus is taken first so that Escape and Ctrl reach the key handlers during a drag.
            if (Enabled)
            {
                Focus();
            }
            if (!base.HasImage || !selectorVisible || !Enabled)
            {
                base.OnMouseDown(e);
                return;
            }
            // A left press records the state and refPoint that GetNewRectangleFromPoint uses. A
            // right press during a drag cancels it and redraws the committed marker.
            if (e.Button == MouseButtons.Left)
            {
                Point location = e.Location;
                Rectangle rect = RectToControlSpace(effectiveRect);
                state = GetNewStateInPoint(location);
                switch (state)
                {
                    case SelectionState.Draw:
                        refPoint = location;
                        // On a locked axis the anchor moves to the client border, so the drawn
                        // rectangle reaches that side before ConstrainRect snaps it to the image
                        // edge. When both opposite sides are locked, the top or left border is
                        // used.
                        if (LockTop)
                        {
                            refPoint.Y = base.ClientRectangle.Top;
                        }
                        else if (LockBottom)
                        {
                            refPoint.Y = base.ClientRectangle.Bottom;
                        }
                        if (LockLeft)
                        {
                            refPoint.X = base.ClientRectangle.Left;
                        }
                        else if (LockRight)
                        {
                            refPoint.X = base.ClientRectangle.Right;
                        }
                        break;
                    case SelectionState.Move:
                    // For these states refPoint is the press point minus the rectangle's top-left
                    // corner, so the new left and top become p minus refPoint.
                    case SelectionState.Top:
                    case SelectionState.Left:
                    case SelectionState.TopLeft:
                        refPoint = new Point(location.X - rect.X, location.Y - rect.Y);
                        break;
                    case SelectionState.Right:
                    // Offsets are taken from the corner whose edges the state moves: bottom-right
                    // here, top-right and bottom-left for the two mixed corners below.
                    case SelectionState.BottomRight:
                    case SelectionState.Bottom:
                        refPoint = new Point(location.X - rect.Right, location.Y - rect.Bottom);
                        break;
                    case SelectionState.TopRight:
                        refPoint = new Point(location.X - rect.Right, location.Y - rect.Top);
                        break;
                    case SelectionState.BottomLeft:
                        refPoint = new Point(location.X - rect.Left, location.Y - rect.Bottom);
                        break;
                    default:
                        state = SelectionState.None;
                        break;
                }
                base.Cursor = GetStateCursor(state);
            }
            else if (e.Button == MouseButtons.Right && state != SelectionState.None)
            {
                state = SelectionState.None;
                UpdateMarkerRect();
                // Makes OnMouseClick swallow the right click that belongs to this cancelling
                // press.
                supressMouseRightClick = true;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!base.HasImage || !selectorVisible || !Enabled)
            {
                state = SelectionState.None;
                if (base.Cursor != Cursors.Arrow)
                {
                    base.Cursor = Cursors.Arrow;
                }
                base.OnMouseUp(e);
                return;
            }
            // A left release commits the dragged rectangle as both baseRect and effectiveRect; a
            // release without a drag in progress changes nothing.
            if (e.Button == MouseButtons.Left)
            {
                if (state != SelectionState.None)
                {
                    SetNewRect(GetNewRectangleFromPoint(e.Location), false);
                    state = SelectionState.None;
                    Invalidate();
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                supressMouseRightClick = false;
            }
        }

        /// <summary>
        /// Refreshes the cursor when something other than mouse movement changes what a press would
        /// do, such as Ctrl switching Move to Draw, visibility or the enabled state. It reads the
        /// mouse position itself and does nothing while a button is pressed or a drag runs.
        /// </summary>
        private void UpdateCursorState()
        {
            if (base.DesignMode)
            {
                return;
            }
            if (!base.HasImage || !selectorVisible || !Enabled)
            {
                state = SelectionState.None;
                if (Cursor != Cursors.Arrow)
                {
                    Cursor = Cursors.Arrow;
                }
            }
            else if (state == SelectionState.None && Control.MouseButtons == MouseButtons.None)
            {
                Point p = PointToClient(Control.MousePosition);
                if (base.ClientRectangle.Contains(p))
                {
                    Cursor stateCursor = GetStateCursor(GetNewStateInPoint(p));
                    if (base.Cursor != stateCursor)
                    {
                        base.Cursor = stateCursor;
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies the locks to baseRect without overwriting it. UpdateMarkerRect runs here again
        /// because SetNewRect redraws only when the effective rectangle changes, while a lock
        /// change always alters which handles are drawn.
        /// </summary>
        private void UpdateMarkerLockState()
        {
            SetNewRect(ConstrainRect(baseRect), true);
            UpdateMarkerRect();
            Invalidate();
        }

        /// <summary>
        /// The marker is always redrawn because the image size can change the mapping to control
        /// space. With any lock set, the locked edges must follow the new image width or height, so
        /// the rectangle is reconstrained first, and the extra redraw is skipped when SetNewRect
        /// already did it.
        /// </summary>
        protected override void OnImageSizeChanged()
        {
            base.OnImageSizeChanged();
            if (markerParts == MarkerParts.All)
            {
                UpdateMarkerRect();
            }
            else if (!SetNewRect(ConstrainRect(baseRect), true))
            {
                UpdateMarkerRect();
            }
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            // Control-space marker positions depend on the client size, so the adorners are
            // rebuilt.
            UpdateMarkerRect();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Escape cancels a running drag and redraws the committed rectangle. Pressing Ctrl
            // refreshes the cursor, because holding Ctrl turns Move into Draw.
            if (Enabled)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    if (state != SelectionState.None)
                    {
                        state = SelectionState.None;
                        UpdateMarkerRect();
                        Invalidate();
                    }
                }
                else if (e.KeyCode == Keys.ControlKey)
                {
                    UpdateCursorState();
                }
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Releasing Ctrl refreshes the cursor even when the control is disabled, since
            // UpdateCursorState handles that case itself.
            if (e.KeyCode == Keys.ControlKey)
            {
                UpdateCursorState();
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            UpdateCursorState();
        }

        /// <summary>
        /// Ctrl+Shift without Alt passes a right click to the base instead of opening the menu. A
        /// right click right after a cancelled drag is swallowed and clears the flag; otherwise the
        /// menu opens when no drag runs. While the selector is active, no other click reaches the
        /// base.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (!selectorVisible || !base.HasImage || !Enabled)
            {
                base.OnMouseClick(e);
                return;
            }
            if (e.Button == MouseButtons.Right)
            {
                const Keys modifiersKeysMask = Keys.Shift | Keys.Control | Keys.Alt;
                if ((Control.ModifierKeys & modifiersKeysMask) == (Keys.Control | Keys.Shift))
                {
                    base.OnMouseClick(e);
                }
                else if (!supressMouseRightClick)
                {
                    if (state == SelectionState.None)
                    {
                        // The menu is built on first use; its two items call ClearSelection and
                        // SelectWholeImage.
                        if (contextMenu == null)
                        {
                            contextMenu = new ContextMenuStrip();
                            clearMenuItem = contextMenu.Items.Add(LocalizationManager.GetString("SelectingVideoBox.Clear"), null, ClearSelection);
                            selectMenuItem = contextMenu.Items.Add(LocalizationManager.GetString("SelectingVideoBox.SelectAll"), null, SelectWholeImage);
                        }
                        // Clear is enabled only when a selection exists, and Select All only when
                        // the selection is not already the full image.
                        clearMenuItem.Enabled = !effectiveRect.IsEmpty;
                        selectMenuItem.Enabled = (effectiveRect != new Rectangle(0, 0, base.ImageWidth, base.ImageHeight));
                        contextMenu.Show(this, e.Location);
                    }
                }
                else
                {
                    supressMouseRightClick = false;
                }
            }
        }

        /// <summary>
        /// The cleared selection is committed to baseRect too, so a later lock change cannot bring
        /// the old rectangle back.
        /// </summary>
        private void ClearSelection(object sender, EventArgs e)
        {
            if (selectorVisible)
            {
                SetNewRect(Rectangle.Empty, false);
                Invalidate();
            }
        }

        /// <summary>
        /// The full image becomes both the base and the effective selection; without an image the
        /// call does nothing.
        /// </summary>
        private void SelectWholeImage(object sender, EventArgs e)
        {
            if (base.HasImage && selectorVisible)
            {
                var newRect = new Rectangle(0, 0, base.ImageWidth, base.ImageHeight);
                SetNewRect(newRect, false);
                Invalidate();
            }
        }

        /// <summary>
        /// The getter returns baseRect in design mode and effectiveRect at run time, or null when
        /// that rectangle is Empty. The setter stores the value as baseRect, clamped in design mode
        /// to a non-negative position and a size of at least 1. It then applies the locks, and
        /// SelectionChanged fires only if the effective rectangle changes.
        /// </summary>
        [DefaultValue(null), Browsable(true), HMIBrowsable(true), HMIPortProperty(HMIPortDirection.Output), HMIStatePort, Category("Data"), Description("Box selected in the control in pixel coordinates of currently displayed image.")]
        public Rectangle? Selection
        {
            get
            {
                if (base.DesignMode)
                {
                    if (baseRect != Rectangle.Empty)
                    {
                        return baseRect;
                    }
                    return null;
                }
                if (effectiveRect != Rectangle.Empty)
                {
                    return effectiveRect;
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    baseRect = value.Value;
                    if (base.DesignMode)
                    {
                        if (baseRect.X < 0)
                        {
                            baseRect.X = 0;
                        }
                        if (baseRect.Y < 0)
                        {
                            baseRect.Y = 0;
                        }
                        if (baseRect.Width < 1)
                        {
                            baseRect.Width = 1;
                        }
                        if (baseRect.Height < 1)
                        {
                            baseRect.Height = 1;
                        }
                    }
                }
                else
                {
                    baseRect = Rectangle.Empty;
                }
                SetNewRect(ConstrainRect(baseRect), true);
                Invalidate();
            }
        }

        /// <summary>
        /// Raised from SetNewRect. Both interface ValueChanged events forward their handlers to
        /// SelectionChanged, so subscribers to any of the three receive the same notifications.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True exactly when a non-empty effective selection exists.
        /// </summary>
        bool IBooleanSourceControl.GetValue()
        {
            return effectiveRect != Rectangle.Empty;
        }

        /// <summary>
        /// Formats the selection in image pixels as X, Y, Width and Height inside literal braces
        /// (the doubled braces escape them), for example "{10; 20; 30; 40}"; it returns an empty
        /// string without a selection.
        /// </summary>
        string IValueSourceControl.GetValue()
        {
            if (effectiveRect == Rectangle.Empty)
            {
                return string.Empty;
            }
            return string.Format("{{{0}; {1}; {2}; {3}}}", effectiveRect.X, effectiveRect.Y, effectiveRect.Width, effectiveRect.Height);
        }

        event EventHandler IBooleanSourceControl.ValueChanged
        {
            add
            {
                SelectionChanged += value;
            }
            remove
            {
                SelectionChanged -= value;
            }
        }

        event EventHandler IValueSourceControl.ValueChanged
        {
            add
            {
                SelectionChanged += value;
            }
            remove
            {
                SelectionChanged -= value;
            }
        }

        /// <summary>
        /// This and the four mouse properties after it are re-declared only to mark the inherited
        /// values as hidden HMI output ports and to hide them from the designer; each value comes
        /// straight from the base.
        /// </summary>
        [HMIPortProperty(HMIPortDirection.HiddenOutput), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new Point? LeftMouseDown
        {
            get
            {
                return base.LeftMouseDown;
            }
        }

        [HMIPortProperty(HMIPortDirection.HiddenOutput), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new Point? RightMouseDown
        {
            get
            {
                return base.RightMouseDown;
            }
        }

        [HMIPortProperty(HMIPortDirection.HiddenOutput), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new Point? LeftMouseUp
        {
            get
            {
                return base.LeftMouseUp;
            }
        }

        [HMIPortProperty(HMIPortDirection.HiddenOutput), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new Point? RightMouseUp
        {
            get
            {
                return base.RightMouseUp;
            }
        }

        [HMIPortProperty(HMIPortDirection.HiddenOutput), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new Point? MouseMove
        {
            get
            {
                return base.MouseMove;
            }
        }
    }
}
