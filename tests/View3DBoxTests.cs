/*
 * Exercises View3DBox through its data items, events and properties, feeding mouse input through
 * Ui's reflected handlers. View state such as yaw, pitch, centre and distance is read from the
 * box's non-public float fields, so those field names are part of what the tests rely on. The
 * tests cover the coordinate probe, setting and resetting every primitive kind, the rule for array
 * items, mouse navigation and its distance limits, how context-menu tools interact with the
 * projection mode, and auto view with point size clamping.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvlNet;
using HMI.Controls;
using Xunit;
using View3D = AvlNet.View3D;

namespace HMI.Tests
{
    public class View3DBoxTests
    {
        /// <summary>
        /// Throws MissingFieldException if the named field does not exist on the box or its base
        /// types.
        /// </summary>
        private static float View(View3DBox box, string field)
        {
            return Ui.Field<float>(box, field);
        }

        [Fact]
        public void ProbeReportsThePointUnderTheMouse()
        {
            using (var box = new View3DBox())
            {
                int activeChanges = 0;
                View3D.Point3D? clicked = null;
                box.ProbeActiveChanged += (s, e) => activeChanges++;
                box.ProbePointClick += (s, e) => clicked = e.Point;
                box.Data1.SetPointArray(new[] { new AvlNet.Point3D(0, 0, 0), new AvlNet.Point3D(50, 0, 0) });
                box.ProbeActive = true;
                // The assertions expect (121,119) to pick the point at the origin rather than the
                // one at x=50, and (5,5) to hit no point.
                Ui.Mouse(box, "Move", 121, 119, MouseButtons.None);
                Assert.Equal(0f, box.ProbePoint.Value.X);
                Ui.Mouse(box, "Down", 121, 119);
                // Capture is set as in Ui.Click, but no Click event is sent, so ProbePointClick is
                // expected to fire from the mouse up alone.
                box.Capture = true;
                Ui.Mouse(box, "Up", 121, 119);
                Assert.Equal(0f, clicked.Value.X);
                Ui.Mouse(box, "Move", 5, 5, MouseButtons.None);
                Assert.Null(box.ProbePoint);
                // The probe is back over a point before it is switched off, so the null that
                // follows shows that switching off clears it; the two active changes are on and
                // off.
                Ui.Mouse(box, "Move", 120, 120, MouseButtons.None);
                box.ProbeActive = false;
                Assert.Null(box.ProbePoint);
                Assert.Equal(2, activeChanges);
            }
        }

        [Fact]
        public void DataItemsOfEachKindAreSetAndReset()
        {
            using (var box = new View3DBox())
            using (var grid = new Point3DGrid(2, 1, new float[] { 0, 0, 0, 1, 1, 1 }))
            using (var surface = new Surface(2, 2, new float[] { 0, 1, 2, 3 }, 0, 1, 0, 1, 0, 1))
            using (var path = new Path(new[] { new Point2D(0, 0), new Point2D(5, 5), new Point2D(5, 0) }, true))
            using (var region = new AvlNet.Region(10, 10, new short[] { 1, 1, 3 }))
            {
                var plane = new Plane3D(0, 0, 1, -5);
                // One setter per primitive kind, each applied in turn to the same Data8 item.
                Action<View3DBox.DataItem>[] kinds =
                {
                    d => d.SetPoint3DGrid(grid), d => d.SetSurface(surface), d => d.SetPlane(plane),
                    d => d.SetCircle(new Circle3D(plane, new AvlNet.Point3D(0, 0, 5), 3)), d => d.SetSphere(new Sphere3D(new AvlNet.Point3D(1, 2, 3), 4)),
                    d => d.SetPoint(new AvlNet.Point3D(1, 2, 3)), d => d.SetSegment(new Segment3D(new AvlNet.Point3D(), new AvlNet.Point3D(1, 1, 1))),
                    d => d.SetSegment2D(new Segment2D(new Point2D(), new Point2D(1, 1))), d => d.SetBox(new Box3D(0, 0, 0, 1, 2, 3)),
                    d => d.SetLine(new Line3D(0, 0, 0, 1, 0, 0)), d => d.SetPath(path), d => d.SetRegion(region),
                    d => d.SetCircleArray(new[] { new Circle3D(plane, new AvlNet.Point3D(), 1) }), d => d.SetSphereArray(new[] { new Sphere3D(new AvlNet.Point3D(), 1) }),
                    d => d.SetSegmentArray(new[] { new Segment3D() }), d => d.SetSegment2DArray(new[] { new Segment2D(new Point2D(), new Point2D(1, 0)) }),
                    d => d.SetBoxArray(new[] { new Box3D(0, 0, 0, 1, 1, 1) }), d => d.SetLineArray(new[] { new Line3D(0, 0, 0, 0, 1, 0) }),
                    d => d.SetPathArray(new[] { path }), d => d.SetRegionArray(new[] { region }),
                };
                // Each kind replaces the previous one on the same item, so every pass checks that
                // ResetPrimitive empties the item whatever kind was set last.
                foreach (var setKind in kinds)
                {
                    var item = box.Data8;
                    setKind(item);
                    Assert.False(item.IsEmpty);
                    item.ResetPrimitive();
                    Assert.True(item.IsEmpty);
                }
            }
        }

        [Fact]
        public void ArrayItemsNeedTheArrayFirst()
        {
            using (var box = new View3DBox())
            {
                // Setting an element before any array exists throws; after a two-element array,
                // index 1 is writable, and a null array empties the item.
                Assert.Throws<InvalidOperationException>(() => box.Data2.SetPointArrayItem(0, new AvlNet.Point3D()));
                box.Data2.SetPointArray(new AvlNet.Point3D[2]);
                box.Data2.SetPointArrayItem(1, new AvlNet.Point3D(1, 1, 1));
                box.Data2.SetPointArray(null);
                Assert.True(box.Data2.IsEmpty);
            }
        }

        [Fact]
        public void MouseTurnsMovesAndZoomsTheView()
        {
            using (var box = new View3DBox())
            {
                // The handle is created before any input is sent.
                box.CreateControl();
                float yaw = View(box, "viewYaw");
                Ui.Mouse(box, "Down", 100, 100);
                box.Capture = true;
                // A 40-pixel horizontal left drag is expected to turn the yaw without moving the
                // centre.
                Ui.Mouse(box, "Move", 140, 100);
                Ui.Mouse(box, "Up", 140, 100);
                Assert.NotEqual(yaw, View(box, "viewYaw"));
                Assert.Equal(0, View(box, "viewCenterX"));
                // A 40-pixel vertical middle drag moves centre Z, and a middle double-click
                // restores it to 0.
                Ui.Mouse(box, "Down", 100, 100, MouseButtons.Middle);
                box.Capture = true;
                Ui.Mouse(box, "Move", 100, 140, MouseButtons.Middle);
                Ui.Mouse(box, "Up", 100, 140, MouseButtons.Middle);
                Assert.NotEqual(0, View(box, "viewCenterZ"));
                Ui.Mouse(box, "DoubleClick", 100, 140, MouseButtons.Middle);
                Assert.Equal(0, View(box, "viewCenterZ"));
                // Forty notches with negative delta push the distance to its upper limit of 2000,
                // and forty positive ones bring it down to its lower limit of 5, each compared to
                // one decimal place.
                for (int i = 0; i < 40; i++)
                    Ui.Wheel(box, 100, 100, -120);
                Assert.Equal(2000, View(box, "viewDist"), 1);
                for (int i = 0; i < 40; i++)
                    Ui.Wheel(box, 100, 100, 120);
                Assert.Equal(5, View(box, "viewDist"), 1);
                // ResetView restores the default distance of 400 and the starting yaw.
                box.ResetView();
                Assert.Equal(400, View(box, "viewDist"));
                Assert.Equal(yaw, View(box, "viewYaw"));
            }
        }

        [Fact]
        public void ContextMenuToolsAndProjectionChooseWhatDraggingDoes()
        {
            using (var box = new View3DBox())
            {
                box.CreateControl();
                // The menu is reopened with a right click before every lookup, so Checked and
                // Enabled are read after the control has handled that click.
                Func<string, ToolStripItem> menu = text =>
                {
                    Ui.Mouse(box, "Click", 50, 50, MouseButtons.Right);
                    Ui.Field<ContextMenuStrip>(box, "contextMenu").Close();
                    return Ui.MenuItem(box, text);
                };
                Action drag = () =>
                {
                    Ui.Mouse(box, "Down", 100, 100);
                    box.Capture = true;
                    Ui.Mouse(box, "Move", 100, 130);
                    Ui.Mouse(box, "Up", 100, 130);
                };
                // With the Zoom tool chosen, a vertical drag changes the distance instead of
                // turning the view.
                menu("Zoom").PerformClick();
                drag();
                Assert.NotEqual(400, View(box, "viewDist"));
                menu("Reset view").PerformClick();
                Assert.Equal(400, View(box, "viewDist"));
                menu("Probe coordinates").PerformClick();
                Assert.True(box.ProbeActive);
                Assert.True(((ToolStripMenuItem)menu("Probe coordinates")).Checked);
                // Rotate is chosen and then the projection becomes orthographic; the test expects
                // Rotate to be disabled, Pan checked, and a drag to move centre Z while pitch
                // stays the same.
                menu("Rotate").PerformClick();
                box.ProjectionMode = View3D.View3DProjectionMode.View3DProjection_Orthographic;
                Assert.False(menu("Rotate").Enabled);
                Assert.True(((ToolStripMenuItem)menu("Pan")).Checked);
                float pitch = View(box, "viewPitch");
                drag();
                Assert.Equal(pitch, View(box, "viewPitch"));
                Assert.NotEqual(0, View(box, "viewCenterZ"));
                // After switching back to perspective, the same drag is expected to change the
                // pitch again.
                box.ProjectionMode = View3D.View3DProjectionMode.View3DProjection_Perspective;
                drag();
                Assert.NotEqual(pitch, View(box, "viewPitch"));
            }
        }

        [Fact]
        public void AutoViewCentresTheDataAndPointSizeIsKeptInRange()
        {
            using (var box = new View3DBox())
            {
                // The segment's midpoint is (200, 20, 10), and the auto view is expected to centre
                // X and Y on it and choose a distance between 200 and 1000.
                box.Data1.SetSegment(new Segment3D(new AvlNet.Point3D(100, 0, 0), new AvlNet.Point3D(300, 40, 20)));
                box.SetAutoViewState();
                Assert.Equal(200, View(box, "viewCenterX"));
                Assert.Equal(20, View(box, "viewCenterY"));
                Assert.InRange(View(box, "viewDist"), 200, 1000);
                // PointsSize is clamped to the range 0.1 to 30, so 50 becomes 30 and 0 becomes
                // 0.1.
                box.PointsSize = 50;
                Assert.Equal(30, box.PointsSize);
                box.PointsSize = 0;
                Assert.Equal(0.1f, box.PointsSize);
            }
        }
    }
}
