/*
 * Tests ProfileBox, which plots profiles, shapes, points and scalar values held in data slots.
 * Most checks count pixels of a given colour inside the fixed Chart rectangle of a fresh drawing.
 * Such counts assume the chart area lies there for a default-sized control after CreateControl.
 * Other checks read settings back, or watch scroll bars and private fields to detect zoom and
 * layout changes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using HMI.Controls;
using Xunit;

namespace HMI.Tests
{
    public class ProfileBoxTests
    {
        /// <summary>
        /// The area in which pixels are counted, matching where the chart lies for a ProfileBox of
        /// its default size.
        /// </summary>
        private static readonly Rectangle Chart = new Rectangle(60, 10, 200, 130);

        private static float[] Wave()
        {
            // 200 samples of 50 + 40 * sin(i / 10). The values stay within 10..90 and the curve
            // crosses many chart rows, so a plotted wave gives large pixel counts.
            return Enumerable.Range(0, 200).Select(i => (float)(50 + 40 * Math.Sin(i / 10.0))).ToArray();
        }

        private static int Pixels(ProfileBox box, Color color)
        {
            return Ui.Count(Ui.Draw(box), Chart, c => Ui.Near(c, color));
        }

        [Fact]
        public void DataSlotsArePlottedInTheirColours()
        {
            using (var box = new ProfileBox())
            {
                box.CreateControl();
                Assert.Equal(0, Pixels(box, Color.DarkBlue));
                // Data1, Data2 and Data3 are expected in dark blue, dark green and crimson by
                // default.
                box.Data1.SetData(Wave());
                box.Data2.SetCircle2D(new AvlNet.Circle2D(new AvlNet.Point2D(100, 50), 20));
                box.Data3.SetScalarValue(70);
                Assert.True(Pixels(box, Color.DarkBlue) > 100);
                Assert.True(Pixels(box, Color.DarkGreen) > 20);
                Assert.True(Pixels(box, Color.Crimson) > 20);
                // Changing Data1Color is expected to redraw the curve in orange with no dark blue
                // left.
                box.Data1Color = Color.Orange;
                Assert.Equal(0, Pixels(box, Color.DarkBlue));
                Assert.True(Pixels(box, Color.Orange) > 100);
                // Null data empties the slot and removes its curve.
                box.Data1.SetData(null);
                Assert.True(box.Data1.IsEmpty);
                Assert.Equal(0, Pixels(box, Color.Orange));
            }
        }

        [Fact]
        public void ArraysAndProfilesFromTheImageLibrary()
        {
            using (var box = new ProfileBox())
            using (var profile = new AvlNet.Profile(Wave(), 10, 0.5f))
            {
                box.CreateControl();
                box.Data1.SetProfile(profile);
                Assert.Equal(10, box.Data1.DomainStart);
                // A profile with offset 10 and step 0.5 spans 10 to 10 + 199 * 0.5 = 109.5 over
                // its 200 samples.
                Assert.Equal(10 + 199 * 0.5, box.Data1.DomainEnd);
                box.Data2.SetPoint2DArray(new[] { new AvlNet.Point2D(20, 20), new AvlNet.Point2D(80, 60) });
                // A point array spans its smallest to largest x, here 20 to 80.
                Assert.Equal(20, box.Data2.DomainStart);
                Assert.Equal(80, box.Data2.DomainEnd);
                Assert.True(Pixels(box, Color.DarkGreen) > 8);
                // A null segment array throws, while an array of 5001 points leaves the slot
                // empty.
                Assert.Throws<ArgumentNullException>(() => box.Data2.SetSegment2DArray(null));
                box.Data2.SetPoint2DArray(new AvlNet.Point2D[5001]);
                Assert.True(box.Data2.IsEmpty);
            }
        }

        [Fact]
        public void LimitLinesAreDrawnAcrossTheChart()
        {
            using (var box = new ProfileBox())
            {
                box.CreateControl();
                var limit = box.Limits.Add();
                limit.Value = 80;
                limit.Color = Color.Magenta;
                limit.Style = ProfileBox.ProfileBoxLimitStyle.Solid;
                limit.LineWidth = 40;
                // A line width of 40 is clamped to 10. The solid limit at 80 then colours more
                // than 150 chart pixels.
                Assert.Equal(10, limit.LineWidth);
                Assert.True(Pixels(box, Color.Magenta) > 150);
                // Adding the same limit object again throws InvalidOperationException; removing it
                // clears the line.
                Assert.Throws<InvalidOperationException>(() => box.Limits.Add(limit));
                box.Limits.Remove(limit);
                Assert.Equal(0, Pixels(box, Color.Magenta));
            }
        }

        [Fact]
        public void AxisNamesTakeRoomOnlyWhenSet()
        {
            using (var box = new ProfileBox())
            {
                box.CreateControl();
                // chartAreaRect is read before and after naming the axes. Names take room both
                // below and at the side, and empty or whitespace names give the original area
                // back.
                Rectangle chart = Ui.Field<Rectangle>(box, "chartAreaRect");
                box.HorizontalAxisName = "Position";
                box.VerticalAxisName = "Height";
                Rectangle named = Ui.Field<Rectangle>(box, "chartAreaRect");
                Assert.True(named.Height < chart.Height && named.Width < chart.Width);
                box.HorizontalAxisName = "";
                box.VerticalAxisName = " ";
                Assert.Equal(chart, Ui.Field<Rectangle>(box, "chartAreaRect"));
            }
        }

        [Fact]
        public void VerticalAxisKeepsMinimumBelowMaximum()
        {
            using (var box = new ProfileBox())
            {
                int minChanges = 0, maxChanges = 0;
                box.VerticalAxisMinChanged += (s, e) => minChanges++;
                box.VerticalAxisMaxChanged += (s, e) => maxChanges++;
                box.VerticalAxisMin = 200;
                // Setting the minimum to 200 pushes the maximum to 200.01, keeping a 0.01 gap, and
                // raises each change event once.
                Assert.Equal(200.01m, box.VerticalAxisMax);
                Assert.Equal(1, minChanges);
                Assert.Equal(1, maxChanges);
                box.VerticalAxisMax = -1e12m;
                // A maximum of -1e12 is clamped to -500000000 and pulls the minimum to 0.01 below
                // it.
                Assert.Equal(-500000000m, box.VerticalAxisMax);
                Assert.Equal(-500000000.01m, box.VerticalAxisMin);
                Assert.Equal(2, minChanges);
                box.DomainScale = 0.00001m;
                // A domain scale of 0.00001 is expected to read back as 1.
                Assert.Equal(1m, box.DomainScale);
            }
        }

        private static ToolStripItem OpenMenu(ProfileBox box, string item)
        {
            Ui.Mouse(box, "Click", 150, 60, MouseButtons.Right);
            Ui.Field<ContextMenuStrip>(box, "contextMenu").Close();
            return Ui.MenuItem(box, item);
        }

        [Fact]
        public void ZoomFromTheContextMenuAndTheMouse()
        {
            var box = new ProfileBox();
            using (Ui.Show(box))
            {
                // A visible horizontal scroll bar is taken as the sign that the plot is zoomed
                // beyond fitting the window.
                Func<bool> scrolling = () => box.Controls.OfType<HScrollBar>().Any(bar => bar.Visible);
                box.Data1.SetData(Wave());
                // DoEvents lets the shown control handle pending messages before the menu is
                // checked. Fit to window is disabled while the data already fits.
                Application.DoEvents();
                Assert.False(OpenMenu(box, "Fit to window").Enabled);
                OpenMenu(box, "Zoom in").PerformClick();
                Assert.True(scrolling());
                OpenMenu(box, "Fit to window").PerformClick();
                Assert.False(scrolling());
                Ui.Mouse(box, "DoubleClick", 150, 60);
                Assert.True(scrolling());
                // A negative wheel delta is expected to zoom back out and hide the scroll bar
                // again.
                Ui.Wheel(box, 150, 60, -120);
                Assert.False(scrolling());
            }
        }

        [Fact]
        public void OverflowIsReportedInsteadOfTheData()
        {
            using (var box = new ProfileBox())
            {
                box.CreateControl();
                // Counts dark pixels in the chart; text drawn there raises the count.
                Func<int> text = () => Ui.Count(Ui.Draw(box), Chart, c => c.GetBrightness() < 0.2f);
                int empty = text();
                // A length of MaxProfileLength + 1 is refused. The slot stays empty and more than
                // 20 extra dark pixels appear, taken as a message in place of the plot. Valid data
                // brings the count back.
                box.Data1.SetData(new IntPtr(1), ProfileBox.MaxProfileLength + 1);
                Assert.True(box.Data1.IsEmpty);
                Assert.True(text() > empty + 20);
                box.Data1.SetData(Wave());
                Assert.False(box.Data1.IsEmpty);
                Assert.Equal(empty, text());
            }
        }

        [Fact]
        public void MouseProbeShowsTheValueUnderTheMouse()
        {
            using (var box = new ProfileBox { EnableMouseProbe = true })
            {
                box.CreateControl();
                box.Data1.SetData(Wave());
                Func<int> black = () => Ui.Count(Ui.Draw(box), Chart, c => c.R + c.G + c.B < 60);
                int plotted = black();
                Ui.Mouse(box, "Move", 150, 60, MouseButtons.None);
                // With EnableMouseProbe, a move over the chart with no button held is expected to
                // add more than 100 near-black pixels.
                Assert.True(black() > plotted + 100);
            }
        }
    }
}
