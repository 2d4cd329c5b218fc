using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using HMI.Controls;
using Xunit;

namespace HMI.Tests
{
    public class PassFailIndicatorTests
    {
        [Fact]
        public void ShowsPassFailOrNeutral()
        {
            using (var indicator = new PassFailIndicator())
            {
                indicator.Value = true;
                // The fill is sampled at (3,3). A disabled indicator must show the neutral gray
                // even when it holds a value.
                Assert.Equal(Color.LightGreen.ToArgb(), Ui.Draw(indicator).GetPixel(3, 3).ToArgb());
                indicator.Value = false;
                Assert.Equal(Color.Red.ToArgb(), Ui.Draw(indicator).GetPixel(3, 3).ToArgb());
                indicator.Value = null;
                Assert.Equal(Color.LightGray.ToArgb(), Ui.Draw(indicator).GetPixel(3, 3).ToArgb());
                // Value goes back to true before disabling, so the gray that follows can only come
                // from Enabled being false.
                indicator.Value = true;
                indicator.Enabled = false;
                Assert.Equal(Color.LightGray.ToArgb(), Ui.Draw(indicator).GetPixel(3, 3).ToArgb());
            }
        }

        [Fact]
        public void TextAndImageModesDrawTheirContent()
        {
            using (var indicator = new PassFailIndicator { Value = false })
            using (var image = new Bitmap(10, 10))
            {
                // Counts pixels darker than brightness 0.2 and skips the outermost pixel row and
                // column, as a measure of how much text was drawn.
                Func<Bitmap, int> dark = bitmap =>
                {
                    int count = 0;
                    for (int x = 1; x < bitmap.Width - 1; x++)
                        for (int y = 1; y < bitmap.Height - 1; y++)
                            count += bitmap.GetPixel(x, y).GetBrightness() < 0.2 ? 1 : 0;
                    return count;
                };
                int autoSized = dark(Ui.Draw(indicator));
                indicator.AutoTextSize = false;
                // The auto-sized text must cover more dark pixels than the fixed size, and at
                // least one. A comparison keeps the check independent of exact font rendering.
                Assert.True(autoSized > dark(Ui.Draw(indicator)) && autoSized > 0);
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(Color.Blue);
                indicator.FailImage = image;
                indicator.IndicatorMode = PassFailIndicator.Mode.Image;
                // The 10x10 image is solid blue, so (5,5) lies inside it at its drawn size. After
                // Stretch, (150,50), far outside 10x10, must be blue too.
                Assert.Equal(Color.Blue.ToArgb(), Ui.Draw(indicator).GetPixel(5, 5).ToArgb());
                indicator.ImageSizeMode = PassFailIndicator.IndicatorImageSizeMode.Stretch;
                Assert.Equal(Color.Blue.ToArgb(), Ui.Draw(indicator).GetPixel(150, 50).ToArgb());
            }
        }
    }

    public class ActivityIndicatorTests
    {
        private sealed class ProgramControl : IProgramControlService, IServiceProvider
        {
            public event ProgramStateChangedEventHandler ProgramStateChanged;
            public event ProgramEventHandler ProgramEvent { add { } remove { } }
            public void StartProgram() { ProgramStateChanged?.Invoke(this, new ProgramStateChangedEventArgs(true, false, false, true)); }
            public void IterateProgram() { }
            public void StopProgram() { ProgramStateChanged?.Invoke(this, new ProgramStateChangedEventArgs(false, true, true, false)); }
            public object GetService(Type serviceType) { return serviceType == typeof(IProgramControlService) ? this : null; }
        }

        /// <summary>
        /// The order matters. Stopping halts the timer, and a repaint must not restart it. Starting
        /// resumes it, and Active=false overrides it. After Dispose, a later start from the host
        /// must leave the timer off.
        /// </summary>
        [Fact]
        public void AnimationFollowsTheHostsProgramState()
        {
            using (var indicator = new ActivityIndicator { Active = true })
            {
                var host = new ProgramControl();
                ((IServiceConsumer)indicator).SetHMIServiceProvider(host);
                // Reads the private timer by its field name, so renaming that field breaks this
                // test.
                var timer = Ui.Field<System.Windows.Forms.Timer>(indicator, "animationTimer");
                Assert.True(timer.Enabled);
                host.StopProgram();
                Assert.False(timer.Enabled);
                Ui.Draw(indicator).Dispose();
                Assert.False(timer.Enabled);
                host.StartProgram();
                Assert.True(timer.Enabled);
                indicator.Active = false;
                Assert.False(timer.Enabled);
                indicator.Active = true;
                indicator.Dispose();
                Assert.False(timer.Enabled);
                host.StartProgram();
                Assert.False(timer.Enabled);
            }
        }

        [Fact]
        public void DrawsOnlyWhileActive()
        {
            using (var indicator = new ActivityIndicator { IndicatorMode = ActivityIndicator.Mode.Recording, Size = new Size(40, 40) })
            {
                Assert.NotEqual(Color.FromArgb(0xd0, 0x20, 0x20).ToArgb(), Ui.Draw(indicator).GetPixel(20, 20).ToArgb());
                indicator.Active = true;
                Assert.Equal(Color.FromArgb(0xd0, 0x20, 0x20).ToArgb(), Ui.Draw(indicator).GetPixel(20, 20).ToArgb());
                indicator.IndicatorMode = ActivityIndicator.Mode.Busy;
                indicator.ForeColor = Color.Black;
                // In Busy mode with a black ForeColor the centre pixel stays bright.
                Assert.True(Ui.Draw(indicator).GetPixel(20, 20).GetBrightness() > 0.5f);
            }
        }
    }

    public class AnalogIndicatorTests
    {
        [Fact]
        public void NeedlePointsAtTheValue()
        {
            using (var indicator = new AnalogIndicator())
            {
                indicator.Value = 50;
                // With the default range, value 50 puts the needle over (100,30). At 100 that
                // pixel is bright again and (135,135) is dark.
                Assert.True(Ui.Draw(indicator).GetPixel(100, 30).GetBrightness() < 0.2f);
                indicator.Value = 100;
                Bitmap drawn = Ui.Draw(indicator);
                Assert.True(drawn.GetPixel(100, 30).GetBrightness() > 0.5f);
                Assert.True(drawn.GetPixel(135, 135).GetBrightness() < 0.2f);
            }
        }

        [Fact]
        public void ScaleEndsAtMaximumWhenItsStepsAreThinnedOut()
        {
            // The dark pixels in the 6x6 box at (157,157) come from the scale end at Maximum,
            // which must still be drawn when steps are thinned.
            using (var indicator = new AnalogIndicator { LargeScale = 2.5m })
                Assert.True(Ui.Count(Ui.Draw(indicator), new Rectangle(157, 157, 6, 6), c => c.GetBrightness() < 0.2f) > 3);
        }

        [Fact]
        public void BadSettingsAreRefusedWithTheirMessages()
        {
            using (var indicator = new AnalogIndicator())
            {
                // Each setter is checked at once against the other current bound. The messages are
                // compared word for word.
                Assert.Equal("Minimum must be smaller than Maximum.", Assert.Throws<ArgumentException>(() => indicator.Minimum = 100).Message);
                Assert.Equal("Maximum must be larger than Minimum.", Assert.Throws<ArgumentException>(() => indicator.Maximum = -1).Message);
                Assert.Equal("The large scale step must be larger than zero.", Assert.Throws<ArgumentException>(() => indicator.LargeScale = 0).Message);
                Assert.Equal("The small scale step must be larger than zero.", Assert.Throws<ArgumentException>(() => indicator.SmallScale = -1).Message);
                // Between BeginInit and EndInit the checks wait, so Minimum can pass the old
                // Maximum. EndInit then checks the pair and throws when Maximum 200 is below
                // Minimum 300.
                indicator.BeginInit();
                indicator.Minimum = 300;
                indicator.Maximum = 400;
                indicator.EndInit();
                indicator.BeginInit();
                indicator.Maximum = 200;
                Assert.Throws<InvalidOperationException>(() => indicator.EndInit());
            }
        }

        [Fact]
        public void ScalesShowTheirColouredZones()
        {
            using (var indicator = new AnalogIndicatorWithScales())
            {
                Bitmap drawn = Ui.Draw(indicator);
                Assert.Equal(Color.Green.ToArgb(), drawn.GetPixel(12, 132).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(194, 100).ToArgb());
                // Starting red at 90 and ending yellow at 90 turns the pixel at (194,100) from red
                // to the yellow tone.
                indicator.RedColorMinimum = 90;
                indicator.YellowColorMaximum = 90;
                Assert.Equal(Color.FromArgb(235, 225, 0).ToArgb(), Ui.Draw(indicator).GetPixel(194, 100).ToArgb());
                indicator.RedColorMinimum = 0;
                indicator.GreenColorMinimum = 40;
                indicator.YellowColorMinimum = 45;
                indicator.YellowColorMaximum = 120;
                Assert.Equal(Color.Green.ToArgb(), Ui.Draw(indicator).GetPixel(87, 8).ToArgb());
            }
        }
    }

    public class LocalizationTests
    {
        [Fact]
        public void TextsComeFromTheInvariantResourceWhateverTheCulture()
        {
            // The UI culture is thread-wide, so it is restored even when an assertion fails.
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Under de-DE the texts and the exception message must still be the English
                // invariant ones.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("The value the knob is set to.", TypeDescriptor.GetProperties(typeof(Knob))["Value"].Description);
                Assert.Equal("Shows a pass, fail or unknown state.", ((DescriptionAttribute)TypeDescriptor.GetAttributes(typeof(PassFailIndicator))[typeof(DescriptionAttribute)]).Description);
                using (var indicator = new AnalogIndicator())
                    Assert.Equal("The small scale step must be larger than zero.", Assert.Throws<ArgumentException>(() => indicator.SmallScale = 0).Message);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }
    }
}
