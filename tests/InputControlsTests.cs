/*
 * Checks the Knob, RangeTrackbar and OnOffButton input controls. The tests confirm that mouse
 * input sets their values, that values are clamped to their ranges, and that bad settings raise
 * ArgumentException with fixed messages. Knob range checks can be put off between BeginInit and
 * EndInit, which is how a reversed range is built here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HMI.Controls;
using Xunit;

namespace HMI.Tests
{
    public class KnobTests
    {
        [Fact]
        public void TurningTheKnobWithTheMouseSetsTheValue()
        {
            using (var knob = new Knob())
            {
                int changes = 0;
                knob.ValueChanged += (s, e) => changes++;
                // Pressing at (50, 15) and moving to (85, 50) is expected to give 30, with
                // ValueChanged raised once for the whole turn.
                Ui.Mouse(knob, "Down", 50, 15);
                Ui.Mouse(knob, "Move", 85, 50);
                Ui.Mouse(knob, "Up", 85, 50);
                Assert.Equal(30m, Math.Round(knob.Value, 3));
                Assert.Equal(1, changes);
            }
        }

        [Fact]
        public void ValueIsKeptInRange()
        {
            using (var knob = new Knob())
            {
                // The default range is 0..100. 150 and -5 are clamped to its ends, and raising
                // Minimum to 50 pulls the value up with it.
                knob.Value = 150;
                Assert.Equal(100, knob.Value);
                knob.Value = -5;
                Assert.Equal(0, knob.Value);
                knob.Minimum = 50;
                Assert.Equal(50, knob.Value);
            }
        }

        [Fact]
        public void ReversedRangeIsFormattedAndLabelledAsTheForwardOne()
        {
            using (var forward = new Knob { ShowNumbers = true, Maximum = 10000, NumberChange = 2000, Value = 50 })
            using (var reversed = new Knob { ShowNumbers = true, NumberChange = 2000 })
            {
                // Inside BeginInit/EndInit the bounds are swapped without the intermediate state
                // being checked.
                reversed.BeginInit();
                reversed.Minimum = 10000;
                reversed.Maximum = 0;
                reversed.EndInit();
                reversed.Value = 50;
                // The reversed knob is expected to give the same text value as the forward
                // 0..10000 knob and, once drawn, the same scaleFont size.
                Assert.Equal(((IValueSourceControl)forward).GetValue(), ((IValueSourceControl)reversed).GetValue());
                Ui.Draw(forward).Dispose();
                Ui.Draw(reversed).Dispose();
                Assert.Equal(Ui.Field<Font>(forward, "scaleFont").Size, Ui.Field<Font>(reversed, "scaleFont").Size);
            }
        }

        [Fact]
        public void SnapToScaleRoundsDownToTheScaleAndWhileTurning()
        {
            using (var knob = new Knob { ScaleChange = 25 })
            {
                knob.Value = 37;
                knob.SnapToScale = true;
                // With ScaleChange 25, turning on SnapToScale rounds 37 down to 25. The same turn
                // as in the first test then gives 50.
                Assert.Equal(25, knob.Value);
                Ui.Mouse(knob, "Down", 50, 15);
                Ui.Mouse(knob, "Move", 85, 50);
                Assert.Equal(50, knob.Value);
            }
        }

        [Fact]
        public void BadSettingsAreRefusedWithTheirMessages()
        {
            using (var knob = new Knob())
            {
                // Minimum 100 equals the default Maximum and Maximum 0 the default Minimum, so
                // both are refused, as are steps below 0.001.
                Assert.Equal("Minimum must differ from Maximum.", Assert.Throws<ArgumentException>(() => knob.Minimum = 100).Message);
                Assert.Equal("Maximum must differ from Minimum.", Assert.Throws<ArgumentException>(() => knob.Maximum = 0).Message);
                Assert.Equal("The scale step must be at least 0.001.", Assert.Throws<ArgumentException>(() => knob.ScaleChange = 0).Message);
                Assert.Equal("The number step must be at least 0.001.", Assert.Throws<ArgumentException>(() => knob.NumberChange = 0).Message);
                // After BeginInit, equal bounds are accepted and EndInit throws instead.
                knob.BeginInit();
                knob.Maximum = 0;
                Assert.Throws<ArgumentException>(() => knob.EndInit());
            }
        }
    }

    public class RangeTrackbarTests
    {
        [Fact]
        public void DraggingTheThumbsSetsT1AndT2()
        {
            using (var bar = new RangeTrackbar())
            {
                // Controls[2] is used as the upper thumb's track and Controls[0] as the lower
                // one's.
                Control upper = bar.Controls[2], lower = bar.Controls[0];
                int t1Changes = 0;
                bar.T1Changed += (s, e) => t1Changes++;
                // Dragging to the middle of the track gives T1 10, half of a 0..20 range, with one
                // T1Changed. Dragging the lower thumb far left is expected to stop T2 at T1.
                Ui.Drag(upper, new Point(20, 5), new Point(upper.Width / 2, 5));
                Assert.Equal(10f, bar.T1, 1);
                Assert.Equal(1, t1Changes);
                Ui.Drag(lower, new Point(150, 5), new Point(0, 5));
                Assert.Equal(bar.T1, bar.T2);
            }
        }

        [Fact]
        public void TickStyleRepaintsTheTracks()
        {
            var bar = new RangeTrackbar();
            // The bar has no using block of its own; the object returned by Ui.Show is disposed
            // instead.
            using (Ui.Show(bar))
            {
                int repaints = 0;
                bar.Controls[2].Invalidated += (s, e) => repaints++;
                // Changing TickStyle is expected to invalidate the track at Controls[2].
                bar.TickStyle = TickStyle.None;
                Assert.True(repaints > 0);
            }
        }

        [Fact]
        public void ThumbsStayOrderedWithinTheRange()
        {
            using (var bar = new RangeTrackbar())
            {
                // T1 18 is expected back as 15. T2 is held in 0..20, and so is Value.
                bar.T1 = 18;
                Assert.Equal(15, bar.T1);
                bar.T1 = -3;
                Assert.Equal(0, bar.T1);
                bar.T2 = -1;
                Assert.Equal(0, bar.T2);
                bar.T2 = 30;
                Assert.Equal(20, bar.T2);
                bar.Value = 25;
                Assert.Equal(20, bar.Value);
                // Lowering Maximum to 8 pulls T2 and Value down to it. Raising Minimum to 12
                // pushes Maximum and T1 up to 12.
                bar.Maximum = 8;
                Assert.Equal(8, bar.T2);
                Assert.Equal(8, bar.Value);
                bar.Minimum = 12;
                Assert.Equal(12, bar.Maximum);
                Assert.Equal(12, bar.T1);
            }
        }
    }

    public class OnOffButtonTests
    {
        [Fact]
        public void ClicksOnTheLowerHalfTurnItOnAndOnTheUpperHalfOff()
        {
            using (var button = new OnOffButton())
            {
                int changes = 0;
                button.ValueChanged += (s, e) => changes++;
                // A click 5 pixels above the bottom falls in the lower half and turns the button
                // on. One 5 pixels below the top turns it off. Each change raises ValueChanged,
                // and the text value follows as On or Off.
                Ui.Mouse(button, "Click", 5, button.Height - 5);
                Assert.True(button.Value);
                Assert.Equal("On", ((IValueSourceControl)button).GetValue());
                Assert.True(((IBooleanSourceControl)button).GetValue());
                Ui.Mouse(button, "Click", 5, 5);
                Assert.False(button.Value);
                Assert.Equal("Off", ((IValueSourceControl)button).GetValue());
                Assert.Equal(2, changes);
            }
        }

        [Fact]
        public void DisabledButtonIgnoresClicksAndLooksDisabled()
        {
            using (var button = new OnOffButton())
            {
                // Pixel (5, 5) is sampled before disabling. The disabled button is expected to
                // ignore a lower-half click and draw that pixel differently.
                Color on = Ui.Draw(button).GetPixel(5, 5);
                button.Enabled = false;
                Ui.Mouse(button, "Click", 5, button.Height - 5);
                Assert.False(button.Value);
                Assert.NotEqual(on, Ui.Draw(button).GetPixel(5, 5));
            }
        }
    }
}
