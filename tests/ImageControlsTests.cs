/*
 * Exercises the image viewer controls. A shared gradient fills each control's image, input goes
 * through the Ui helpers, and the assertions read back image-space points, zoom, translation,
 * selections and drawn pixels. Every test builds its own control in a using block, so it is
 * disposed at the end. Because the gradient depends only on the column, a pixel check can predict
 * its grey from x alone. With a 200 x 160 control and a 100 x 80 image, the expected points fit an
 * unzoomed image at the origin for VideoBox, and a centred one offset by (50, 40) for
 * ZoomingVideoBox.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AvlNet;
using HMI.Controls;
using VideoBoxBase;
using Xunit;

namespace HMI.Tests
{
    /// <summary>
    /// Shared by the test classes below, so that every control gets the same predictable grey
    /// image.
    /// </summary>
    internal static class Images
    {
        /// <summary>100 x 80 grey image, darker to the left.</summary>
        public static void SetGradient(VideoBoxImage image, int width = 100, int height = 80)
        {
            // Each row repeats one ramp. Because % and * bind left to right before the division,
            // column x gets 55 + x * 200 / width in integer arithmetic. For width 100, column 30
            // gives 55 + 6000 / 100 = 115 and column 99 gives 253, so every value fits a byte. The
            // stride passed equals the width because one pixel is one byte.
            image.SetImage(width, height, 1, ImagePixelType.UInt8, width, Enumerable.Range(0, width * height).Select(i => (byte)(55 + i % width * 200 / width)).ToArray());
        }
    }

    public class VideoBoxTests
    {
        [Fact]
        public void ClickOnTheImageIsReportedInImageCoordinatesOnce()
        {
            using (var box = new VideoBox { Size = new Size(200, 160) })
            {
                Images.SetGradient(box.Image);
                ImageMouseEventArgs clicked = null;
                box.ImageMouseClick += (s, e) => clicked = e;
                Ui.Click(box, 30, 40);
                // LeftClick is read twice: the first read gives the click in image coordinates and
                // the second gives null, so the test expects a read to clear it.
                Assert.Equal(new Point(30, 40), box.LeftClick);
                Assert.Null(box.LeftClick);
                // The event carries the same point as a PointF, (30, 40), matching an image drawn
                // unscaled at the control's origin.
                Assert.Equal(new PointF(30, 40), clicked.Location);
                clicked = null;
                // x = 150 lies past the 100-pixel image width, so neither the property nor the
                // event is expected to report it.
                Ui.Click(box, 150, 40);
                Assert.Null(box.LeftClick);
                Assert.Null(clicked);
            }
        }

        [Fact]
        public void PressReleaseAndMoveAreReported()
        {
            using (var box = new VideoBox { Size = new Size(200, 160) })
            {
                Images.SetGradient(box.Image);
                PointF? moved = null;
                box.ImageMouseMove += (s, e) => moved = e.Location;
                Ui.Mouse(box, "Down", 10, 10);
                Ui.Mouse(box, "Move", 150, 50);
                Ui.Mouse(box, "Up", 150, 50);
                Assert.Equal(new Point(10, 10), box.LeftMouseDown);
                Assert.Equal(new Point(150, 50), box.MouseMove);
                Assert.Equal(new PointF(150, 50), moved);
                Assert.Equal(new Point(150, 50), box.LeftMouseUp);
                // Right-button press and release are not expected to fill RightMouseDown or
                // RightMouseUp here, while MouseMove still follows the pointer to (20, 20).
                Ui.Mouse(box, "Down", 150, 50, MouseButtons.Right);
                Ui.Mouse(box, "Move", 20, 20, MouseButtons.Right);
                Ui.Mouse(box, "Up", 20, 20, MouseButtons.Right);
                Assert.Null(box.RightMouseDown);
                Assert.Null(box.RightMouseUp);
                Assert.Equal(new Point(20, 20), box.MouseMove);
                // With no button held, a move to x = 160, outside the image, is expected to set
                // MouseMove to null rather than keep the last point.
                Ui.Mouse(box, "Move", 160, 20, MouseButtons.None);
                Assert.Null(box.MouseMove);
            }
        }

        [Fact]
        public void ShowsTheImageAndNullClearsIt()
        {
            using (var box = new VideoBox { Size = new Size(200, 160) })
            using (var image = new AvlNet.Image(2, 1, 3, new byte[] { 255, 0, 0, 0, 0, 255 }))
            {
                box.Image.SetImage(image);
                Assert.Equal(2, box.ImageWidth);
                // The image is 2 x 1 with 3 bytes per pixel. Pixel (0, 0) is expected red and (1,
                // 0) blue, so the bytes 255, 0, 0 are taken as the first pixel in red, green, blue
                // order.
                Assert.Equal(Color.Red.ToArgb(), Ui.Draw(box).GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), Ui.Draw(box).GetPixel(1, 0).ToArgb());
                // The cast selects the AvlNet.Image overload for the null argument.
                box.Image.SetImage((AvlNet.Image)null);
                Assert.False(box.HasImage);
                // With no image, the control is expected to show its BackColor, and a click at (0,
                // 0) is no longer reported.
                Assert.Equal(box.BackColor.ToArgb(), Ui.Draw(box).GetPixel(0, 0).ToArgb());
                Ui.Click(box, 0, 0);
                Assert.Null(box.LeftClick);
            }
        }
    }

    public class ZoomingVideoBoxTests
    {
        private static ZoomingVideoBox Create(int imageWidth = 100, int imageHeight = 80)
        {
            var box = new ZoomingVideoBox { Size = new Size(200, 160) };
            // The handle is created before the image is set, unlike in
            // InitialSizeModeAppliesWhenCreated.
            box.CreateControl();
            Images.SetGradient(box.Image, imageWidth, imageHeight);
            return box;
        }

        [Fact]
        public void WheelZoomsAboutTheCursor()
        {
            using (var box = Create())
            {
                // At zoom 1 the 100 x 80 image is centred in the 200 x 160 control. The visible
                // area, in image coordinates, therefore starts at -(200 - 100) / 2 = -50 and -(160
                // - 80) / 2 = -40, and is as large as the control.
                Assert.Equal(new Rectangle(-50, -40, 200, 160), box.VisibleBounds);
                Ui.Wheel(box, 70, 60, 120);
                Assert.True(box.Zoom > 1.1);
                // Before the wheel, control point (70, 60) maps to image (70 - 50, 60 - 40) = (20,
                // 20). After zooming, the same image point is expected under the cursor to two
                // decimal places, while the visible width shrinks.
                PointF under = box.PointToImageSpaceF(new Point(70, 60));
                Assert.Equal(20, under.X, 2);
                Assert.Equal(20, under.Y, 2);
                Assert.True(box.VisibleBounds.Width < 200);
                // The wheel is also expected to update MouseMove with the image point under the
                // cursor.
                Assert.Equal(new Point(20, 20), box.MouseMove);
                // With ManualZoomEnabled false, a second wheel step must leave Zoom unchanged.
                box.ManualZoomEnabled = false;
                double zoom = box.Zoom;
                Ui.Wheel(box, 70, 60, 120);
                Assert.Equal(zoom, box.Zoom);
            }
        }

        [Fact]
        public void DoubleClickAndContextMenuZoom()
        {
            using (var box = Create())
            {
                Ui.Mouse(box, "DoubleClick", 100, 80);
                // A double click at the centre is expected to give zoom 2.
                Assert.Equal(2, box.Zoom, 3);
                Ui.Mouse(box, "Click", 100, 80, MouseButtons.Right);
                // contextMenu is closed right after the right click, before its items are checked
                // and clicked. Original size is expected unchecked after the double-click zoom.
                Ui.Field<ContextMenuStrip>(box, "contextMenu").Close();
                Assert.False(((ToolStripMenuItem)Ui.MenuItem(box, "Original size")).Checked);
                Ui.MenuItem(box, "Zoom out").PerformClick();
                Assert.Equal(1, box.Zoom, 3);
                Ui.MenuItem(box, "Fit to window").PerformClick();
                Assert.Equal(ZoomingVideoBoxMode.FitToWindow, box.SizeMode);
                // Fit to window with a room exactly twice the image size shows the whole image,
                // (0, 0, 100, 80) in image coordinates.
                Assert.Equal(new Rectangle(0, 0, 100, 80), box.VisibleBounds);
                Ui.MenuItem(box, "Original size").PerformClick();
                Assert.Equal(ZoomingVideoBoxMode.OriginalSize, box.SizeMode);
                Ui.MenuItem(box, "Zoom in").PerformClick();
                Assert.Equal(2, box.Zoom, 3);
            }
        }

        [Fact]
        public void DraggingPansALargeImage()
        {
            // A 300 x 200 image is larger than the 200 x 160 control.
            using (var box = Create(300, 200))
            {
                Ui.Mouse(box, "Down", 100, 80);
                Assert.True(box.IsMoving);
                Ui.Mouse(box, "Move", 90, 70);
                // Moving 10 pixels left and up while pressed is expected to switch SizeMode to
                // FixedTranslation and give Translation (-10, -10).
                Assert.Equal(ZoomingVideoBoxMode.FixedTranslation, box.SizeMode);
                Assert.Equal(new Point(-10, -10), box.Translation);
                Ui.Mouse(box, "Up", 90, 70);
                Assert.False(box.IsMoving);
            }
        }

        [Fact]
        public void ClickIsReportedAndWithoutManualZoomTheMouseEventsToo()
        {
            using (var box = Create())
            {
                Ui.Click(box, 70, 60);
                // (70, 60) maps to image (20, 20), as in the wheel test.
                Assert.Equal(new Point(20, 20), box.LeftClick);
                Assert.Null(box.LeftClick);
                box.ManualZoomEnabled = false;
                PointF? down = null, doubleClicked = null;
                box.ImageMouseDown += (s, e) => down = e.Location;
                box.ImageMouseDoubleClick += (s, e) => doubleClicked = e.Location;
                Ui.Mouse(box, "Down", 70, 60);
                Ui.Mouse(box, "Move", 90, 70, MouseButtons.Left);
                // Without manual zoom, a left drag is expected not to pan. IsMoving stays false
                // and Translation keeps the centring offset (50, 40).
                Assert.False(box.IsMoving);
                Assert.Equal(new Point(50, 40), box.Translation);
                Ui.Mouse(box, "DoubleClick", 70, 60);
                Assert.Equal(new PointF(20, 20), down);
                Assert.Equal(new PointF(20, 20), doubleClicked);
                // The double click still raises ImageMouseDoubleClick in image coordinates, but
                // Zoom stays at 1.
                Assert.Equal(1, box.Zoom);
            }
        }

        [Fact]
        public void InitialSizeModeAppliesWhenCreated()
        {
            using (var box = new ZoomingVideoBox { Size = new Size(200, 160), InitialSizeMode = ZoomingVideoBoxSizeMode.FitToWindow })
            {
                Images.SetGradient(box.Image);
                // Here the image is set first, and the FitToWindow initial mode takes effect when
                // the control is created: 200 / 100 = 160 / 80 = 2.
                box.CreateControl();
                Assert.Equal(ZoomingVideoBoxMode.FitToWindow, box.SizeMode);
                Assert.Equal(2, box.Zoom, 3);
            }
        }
    }

    public class SelectingVideoBoxTests
    {
        private static SelectingVideoBox Create()
        {
            var box = new SelectingVideoBox { Size = new Size(200, 160) };
            Images.SetGradient(box.Image);
            return box;
        }

        [Fact]
        public void DrawingABoxSelectsIt()
        {
            using (var box = Create())
            {
                int changes = 0;
                box.SelectionChanged += (s, e) => changes++;
                // Dragging from (10, 10) to (50, 40) gives width 50 - 10 = 40, height 40 - 10 = 30
                // and one SelectionChanged. The text value uses the {x; y; width; height} form,
                // and the boolean value is true while a selection exists.
                Ui.Drag(box, new Point(10, 10), new Point(50, 40));
                Assert.Equal(new Rectangle(10, 10, 40, 30), box.Selection);
                Assert.Equal(1, changes);
                Assert.Equal("{10; 10; 40; 30}", ((IValueSourceControl)box).GetValue());
                Assert.True(((IBooleanSourceControl)box).GetValue());
                Bitmap drawn = Ui.Draw(box);
                // Column 30 of the gradient is 115, so the pixel inside the selection keeps the
                // image grey. (30, 60) is in the same column below the selection, where the image
                // grey is also 115, so any difference there comes from how the area outside the
                // selection is drawn.
                Assert.Equal(Color.FromArgb(115, 115, 115), drawn.GetPixel(30, 30));
                Assert.NotEqual(drawn.GetPixel(30, 30), drawn.GetPixel(30, 60));
            }
        }

        [Fact]
        public void MovingAndResizingByTheHandles()
        {
            using (var box = Create())
            {
                box.Selection = new Rectangle(10, 10, 40, 30);
                // (50, 25) is the middle of the right edge of (10, 10, 40, 30): the right is 10 +
                // 40 = 50 and the vertical centre is 10 + 30 / 2 = 25. Dragging it 20 to the right
                // widens the box to 60.
                Ui.Drag(box, new Point(50, 25), new Point(70, 25));
                Assert.Equal(new Rectangle(10, 10, 60, 30), box.Selection);
                // (10, 40) is the bottom-left corner. Moving it to (0, 50) sets the left to 0 and
                // the bottom to 50, giving width 70 and height 40.
                Ui.Drag(box, new Point(10, 40), new Point(0, 50));
                Assert.Equal(new Rectangle(0, 10, 70, 40), box.Selection);
                // (30, 25) is inside the box, away from its edges, so dragging by (10, 10) moves
                // the box without resizing it.
                Ui.Drag(box, new Point(30, 25), new Point(40, 35));
                Assert.Equal(new Rectangle(10, 20, 70, 40), box.Selection);
            }
        }

        [Fact]
        public void EscapeOrTheRightButtonCancelsADrag()
        {
            using (var box = Create())
            {
                Ui.Mouse(box, "Down", 10, 10);
                Ui.Mouse(box, "Move", 50, 40);
                // Escape during the drag is expected to leave no selection after the release.
                Ui.Send(box, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                Ui.Mouse(box, "Up", 50, 40);
                Assert.Null(box.Selection);
                Ui.Mouse(box, "Down", 10, 10);
                // Pressing the right button while the left drag is under way is expected to cancel
                // it in the same way.
                Ui.Mouse(box, "Down", 50, 40, MouseButtons.Right);
                Ui.Mouse(box, "Up", 50, 40);
                Assert.Null(box.Selection);
            }
        }

        [Fact]
        public void LocksAndSelectionsFromOutsideAreKeptInTheImage()
        {
            using (var box = Create())
            {
                box.Selection = new Rectangle(-5, -5, 20, 20);
                // A selection partly outside the image is clipped: (-5, -5, 20, 20) spans -5..15
                // and becomes (0, 0, 15, 15).
                Assert.Equal(new Rectangle(0, 0, 15, 15), box.Selection);
                box.LockTop = true;
                box.Selection = new Rectangle(10, 10, 40, 30);
                // LockTop pins the top edge to 0 and keeps the requested bottom, 10 + 30 = 40, so
                // the height becomes 40.
                Assert.Equal(new Rectangle(10, 0, 40, 40), box.Selection);
                box.LockRight = true;
                // Setting LockRight alone re-applies the locks to the current selection,
                // stretching it to the image's right edge: 100 - 10 = 90.
                Assert.Equal(new Rectangle(10, 0, 90, 40), box.Selection);
                box.LockTop = box.LockRight = false;
                box.LockLeft = true;
                box.Selection = null;
                Ui.Drag(box, new Point(30, 20), new Point(60, 50));
                // With LockLeft, a box drawn from (30, 20) to (60, 50) is extended to x = 0 and
                // keeps its right edge at 60.
                Assert.Equal(new Rectangle(0, 20, 60, 30), box.Selection);
            }
        }

        [Fact]
        public void ContextMenuClearsOrSelectsAll()
        {
            using (var box = Create())
            {
                // Each call repeats the right click at (30, 30) and closes contextMenu before
                // fetching the item by its text, so Enabled is read for the current selection.
                Func<string, ToolStripItem> menu = text =>
                {
                    Ui.Mouse(box, "Click", 30, 30, MouseButtons.Right);
                    Ui.Field<ContextMenuStrip>(box, "contextMenu").Close();
                    return Ui.MenuItem(box, text);
                };
                Assert.False(menu("Clear").Enabled);
                menu("Select all").PerformClick();
                // Select all covers the whole 100 x 80 image and is then disabled. Clear gives a
                // null selection and an empty text value.
                Assert.Equal(new Rectangle(0, 0, 100, 80), box.Selection);
                Assert.False(menu("Select all").Enabled);
                menu("Clear").PerformClick();
                Assert.Null(box.Selection);
                Assert.Equal("", ((IValueSourceControl)box).GetValue());
            }
        }
    }

    public class View2DBoxTests
    {
        private static View2DBox Create()
        {
            // LineWidth 3 is set before any data. The zeroed 100 x 80 image gives a plain
            // background for the colour checks.
            var box = new View2DBox { Size = new Size(100, 80), LineWidth = 3 };
            box.Image.SetImage(100, 80, 1, ImagePixelType.UInt8, 100, new byte[8000]);
            box.CreateControl();
            return box;
        }

        [Fact]
        public void DataPrimitivesAreDrawnInTheirColours()
        {
            using (var box = Create())
            {
                box.Data1.SetCircle(new Circle2D(new AvlNet.Point2D(50, 40), 20));
                box.Data2.SetSegmentArray(new[] { new Segment2D(new AvlNet.Point2D(5, 5), new AvlNet.Point2D(25, 5)) });
                box.Data16.SetBox(new Box(60, 60, 30, 15));
                box.Data3Color = Color.Magenta;
                box.Data3.SetRectangle(new Rectangle2D(new AvlNet.Point2D(5, 70), 0, 10, 5));
                // The probes sit on the outlines. (70, 40) is the rightmost point of the radius-20
                // circle around (50, 40), and (15, 5) is the middle of the segment. (75, 60) is
                // the middle of the box's top edge spanning x 60..90, and (10, 70) the middle of
                // the rectangle's top edge spanning x 5..15.
                Bitmap drawn = Ui.Draw(box);
                // Data1 and Data2 are checked against fixed default colours and Data16 against
                // Data16Color. Data3Color, set before drawing, gives Data3 magenta.
                Assert.True(Ui.Near(drawn.GetPixel(70, 40), Color.FromArgb(unchecked((int)0xff18a8fe))));
                Assert.True(Ui.Near(drawn.GetPixel(15, 5), Color.FromArgb(unchecked((int)0xffff8b17))));
                Assert.True(Ui.Near(drawn.GetPixel(75, 60), box.Data16Color));
                Assert.True(Ui.Near(drawn.GetPixel(10, 70), Color.Magenta));
                // A null segment array is expected to remove the segment from the next drawing.
                box.Data2.SetSegmentArray(null);
                Assert.False(Ui.Near(Ui.Draw(box).GetPixel(15, 5), Color.FromArgb(unchecked((int)0xffff8b17))));
            }
        }

        [Fact]
        public void NamedPrimitivesAreAddedDrawnAndRemoved()
        {
            using (var box = Create())
            {
                var mark = box.Primitives.Add("mark");
                mark.Color = Color.Yellow;
                mark.SetPoint(new AvlNet.Point2D(50, 40));
                Assert.True(Ui.Near(Ui.Draw(box).GetPixel(50, 40), Color.Yellow));
                // Names must be unique and not blank. Add() without a name is accepted.
                Assert.Throws<ArgumentException>(() => box.Primitives.Add("mark"));
                Assert.Throws<ArgumentException>(() => box.Primitives.Add(" "));
                box.Primitives.Add();
                // The named primitive keeps index 0, and the indexer returns that same object.
                Assert.Equal(0, box.Primitives.IndexOf("mark"));
                Assert.Same(mark, box.Primitives["mark"]);
                // Remove reports success, after which the name is not found and the point is no
                // longer drawn yellow.
                Assert.True(box.Primitives.Remove("mark"));
                Assert.Equal(-1, box.Primitives.IndexOf("mark"));
                Assert.False(Ui.Near(Ui.Draw(box).GetPixel(50, 40), Color.Yellow));
                box.Primitives.Clear();
                Assert.Empty(box.Primitives);
            }
        }

        [Fact]
        public void LineWidthIsKeptInRangeAndScaledWithTheZoom()
        {
            using (var box = Create())
            {
                box.LineWidth = 50;
                // LineWidth is clamped to the range 0.1..30.
                Assert.Equal(30, box.LineWidth);
                box.LineWidth = 0;
                Assert.Equal(0.1f, box.LineWidth);
                box.LineWidth = 2;
                // After ZoomIn, Data1.LineWidth depends on LineWidthScaling: the default leaves it
                // at 2, OnZoomInOut gives 2 / 2 = 1, and OnZoomOut gives 2 again. These values fit
                // a zoom of 2.
                box.ZoomIn();
                Assert.Equal(2, box.Data1.LineWidth);
                box.LineWidthScaling = BaseView2DBox.LineScalingMode.OnZoomInOut;
                Assert.Equal(1, box.Data1.LineWidth, 3);
                box.LineWidthScaling = BaseView2DBox.LineScalingMode.OnZoomOut;
                Assert.Equal(2, box.Data1.LineWidth, 3);
                box.ZoomOut();
                box.ZoomOut();
                // Two ZoomOut calls give values fitting a zoom of 0.5. Under OnZoomOut, a newly
                // added primitive gets 2 / 0.5 = 4, so new primitives take the current scaled
                // width.
                Assert.Equal(4, box.Primitives.Add().LineWidth, 3);
                box.ShowSegmentArrows = true;
                // ShowSegmentArrows is expected to reach both the data slots and the existing
                // primitives.
                Assert.True(box.Data1.SegmentArrows && box.Primitives[0].SegmentArrows);
            }
        }

        [Fact]
        public void DataAlignmentPlacesTheDataInTheImage()
        {
            using (var box = Create())
            {
                box.Data1.SetPoint(new AvlNet.Point2D(0, 0));
                box.DataAlignment = new CoordinateSystem2D(30, 20, 90, 2);
                CoordinateSystem2D back = box.DataAlignment;
                // Translation, angle and scale read back as set.
                Assert.Equal(new PointF(30, 20), box.DataAlignment.Translation);
                Assert.Equal(90, back.Angle);
                Assert.Equal(2, back.Scale);
                // The alignment scale of 2 halves the drawn line width: 3 / 2 = 1.5.
                Assert.Equal(1.5f, box.Data1.LineWidth);
                box.Data2.SetPoint(new AvlNet.Point2D(10, 0));
                Bitmap drawn = Ui.Draw(box);
                Assert.True(Ui.Near(drawn.GetPixel(30, 20), box.Data1Color));
                // The origin lands at the translation (30, 20). Data point (10, 0), scaled by 2,
                // is (20, 0); turned 90 degrees it is (0, 20); moved by (30, 20) it lands at (30,
                // 40).
                Assert.True(Ui.Near(drawn.GetPixel(30, 40), box.Data2Color));
            }
        }
    }
}
