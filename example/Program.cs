// The host's part for every control: creates them on one form, hands IServiceConsumer controls its
// program control service, sets their input ports to sample data made here and prints what their
// output ports and events report, one line each.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AvlNet;
using HMI;
using HMI.Controls;
using VideoBoxBase;

namespace Example
{
    /// <summary>
    /// Stands in for the program the controls would drive; GetService hands out this object only
    /// when asked for IProgramControlService and returns null for every other type, so consumers
    /// that look up that service all get this one instance.
    /// </summary>
    internal sealed class ProgramControl : IProgramControlService, IServiceProvider
    {
        public event ProgramStateChangedEventHandler ProgramStateChanged;
        public event ProgramEventHandler ProgramEvent;

        /// <summary>
        /// Writes the state line first, then raises ProgramStateChanged and then ProgramEvent, each
        /// only if someone subscribed; the first and fourth constructor arguments follow executing
        /// and the middle two take its negation.
        /// </summary>
        private void Raise(bool executing)
        {
            Console.WriteLine("Program: " + (executing ? "executing" : "stopped"));
            ProgramStateChanged?.Invoke(this, new ProgramStateChangedEventArgs(executing, !executing, !executing, executing));
            ProgramEvent?.Invoke(this, new ProgramEventArgs(executing ? ProgramEventType.ProgramStart : ProgramEventType.ProgramStop));
        }

        public void StartProgram() { Raise(true); }
        /// <summary>
        /// Iterating prints nothing and raises no events, so only Start and Stop reach subscribers.
        /// </summary>
        public void IterateProgram() { }
        public void StopProgram() { Raise(false); }
        /// <summary>
        /// Matching is on the exact type, so asking for a base or derived interface yields null.
        /// </summary>
        public object GetService(Type serviceType) { return serviceType == typeof(IProgramControlService) ? this : null; }
    }

    internal static class Program
    {
        /// <summary>
        /// A null value prints as the word null; anything else goes through string concatenation,
        /// so its ToString text is shown.
        /// </summary>
        private static void Print(string port, object value) { Console.WriteLine(port + " = " + (value ?? "null")); }

        /// <summary>Prints a control's ports and typed properties as the host reads them: name, in/out, state, AMR type.</summary>
        private static void PrintPorts(Control control)
        {
            // Only public members carrying a port or AMR type attribute are listed; each adds its
            // flags in a fixed order (in, out, state, type), so a visible input that is also a
            // state port reads as "Name (in state)", and a member with no flags gets no
            // parentheses.
            var ports = (from member in control.GetType().GetMembers()
                         let port = member.GetCustomAttribute<HMIPortPropertyAttribute>()
                         let type = member.GetCustomAttribute<AmrTypeAttribute>()?.GetAmrType()
                         where port != null || type != null
                         let parts = new[] {
                             port?.IsInput == true ? (port.IsInputHidden ? "hidden in" : "in") : null,
                             port?.IsOutput == true ? (port.IsOutputHidden ? "hidden out" : "out") : null,
                             member.GetCustomAttribute<HMIStatePortAttribute>() != null ? "state" : null,
                             type?.ToString() }.Where(part => part != null).ToArray()
                         select member.Name + (parts.Length > 0 ? " (" + string.Join(" ", parts) + ")" : "")).ToArray();
            // Controls with no such members print nothing at all.
            if (ports.Length > 0)
                Console.WriteLine(control.GetType().Name + ": " + string.Join(", ", ports));
        }

        /// <summary>A 160 x 120 colour gradient.</summary>
        private static void SetGradient(VideoBoxImage image)
        {
            // Three bytes per pixel, rows packed back to back: 160 * 120 * 3 = 57600 bytes, and
            // the last pixel (159, 119) starts at (119 * 160 + 159) * 3 = 57597.
            var pixels = new byte[160 * 120 * 3];
            for (int y = 0; y < 120; y++)
                for (int x = 0; x < 160; x++)
                {
                    int i = (y * 160 + x) * 3;
                    // The divisors are the largest coordinates, so the first channel runs 0 to 255
                    // across and the second 0 to 255 down, while the third stays at 128.
                    pixels[i] = (byte)(x * 255 / 159);
                    pixels[i + 1] = (byte)(y * 255 / 119);
                    pixels[i + 2] = 128;
                }
            // The row stride of 160 * 3 = 480 bytes matches the packed layout built above.
            image.SetImage(160, 120, 3, ImagePixelType.UInt8, 160 * 3, pixels);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            var host = new ProgramControl();
            // Manual start position with Point.Empty puts the form at the screen's top-left
            // corner.
            var form = new Form { Text = "HMI controls", ClientSize = new Size(1010, 690), StartPosition = FormStartPosition.Manual, Location = Point.Empty };

            var videoBox = new VideoBox { Bounds = new Rectangle(5, 5, 240, 180), SizeMode = VideoBoxSizeMode.Fit };
            var zoomingBox = new ZoomingVideoBox { Bounds = new Rectangle(255, 5, 240, 180) };
            var selectingBox = new SelectingVideoBox { Bounds = new Rectangle(505, 5, 240, 180) };
            var view2D = new View2DBox { Bounds = new Rectangle(755, 5, 240, 180), InitialSizeMode = ZoomingVideoBoxSizeMode.FitToWindow };
            var view3D = new View3DBox { Bounds = new Rectangle(5, 195, 240, 240), ProbeActive = true };
            var profileBox = new ProfileBox { Bounds = new Rectangle(255, 195, 300, 240), EnableMouseProbe = true };
            var knob = new Knob { Bounds = new Rectangle(565, 195, 120, 120), ShowNumbers = true };
            var rangeTrackbar = new RangeTrackbar { Location = new Point(695, 195), Width = 300, ThumbColor = Color.DimGray };
            var onOffButton = new OnOffButton { Location = new Point(565, 330) };
            var passFail = new PassFailIndicator { Location = new Point(695, 280) };
            var activity = new ActivityIndicator { Bounds = new Rectangle(895, 280, 60, 60), Active = true };
            var analog = new AnalogIndicator { Bounds = new Rectangle(5, 445, 240, 240), Value = 40 };
            var analogScales = new AnalogIndicatorWithScales { Bounds = new Rectangle(255, 445, 240, 240), Value = 80 };
            var start = new Button { Text = "Start", Location = new Point(695, 360) };
            var stop = new Button { Text = "Stop", Location = new Point(785, 360) };
            // All controls must be on the form before the next loop, which finds service consumers
            // only among form.Controls.
            form.Controls.AddRange(new Control[] { videoBox, zoomingBox, selectingBox, view2D, view3D, profileBox, knob, rangeTrackbar,
                onOffButton, passFail, activity, analog, analogScales, start, stop });
            // Every consumer receives the same host, so a Start click is seen by all of them at
            // once.
            foreach (var consumer in form.Controls.OfType<IServiceConsumer>())
                consumer.SetHMIServiceProvider(host);
            start.Click += (s, e) => host.StartProgram();
            stop.Click += (s, e) => host.StopProgram();

            // Input ports.
            SetGradient(videoBox.Image);
            SetGradient(zoomingBox.Image);
            SetGradient(selectingBox.Image);
            SetGradient(view2D.Image);
            selectingBox.Selection = new Rectangle(40, 30, 60, 40);
            view2D.Data1.SetCircle(new Circle2D(new Point2D(80, 60), 40));
            view2D.Data2.SetSegmentArray(new[] { new Segment2D(new Point2D(10, 10), new Point2D(60, 30)), new Segment2D(new Point2D(10, 110), new Point2D(60, 90)) });
            view2D.Data3.SetPointArray(new[] { new Point2D(120, 20), new Point2D(135, 20), new Point2D(150, 20) });
            view2D.Data4.SetRectangle(new Rectangle2D(new Point2D(100, 70), 20, 40, 25));
            view2D.Data5.SetStringLabel(new StringLabel(new Point2D(5, 60), "View2D"));
            view2D.ShowSegmentArrows = true;
            // 900 grid points, three floats each: column * 4, row * 4 and a sine-cosine height
            // within ±15; for i = 31 (column 1, row 1) that gives 4, 4 and 15 sin(0.2) cos(0.2).
            var grid = Enumerable.Range(0, 30 * 30).SelectMany(i => new[] { i % 30 * 4f, i / 30 * 4f, (float)(15 * Math.Sin(i % 30 / 5.0) * Math.Cos(i / 30 / 5.0)) }).ToArray();
            // The grid is disposed as soon as SetPoint3DGrid returns.
            using (var cloud = new Point3DGrid(30, 30, grid))
                view3D.Data1.SetPoint3DGrid(cloud);
            // The coordinates 0, 0, -15 and 116, 116, 30 line up with the grid, whose x and y
            // reach 29 * 4 = 116 and whose heights stay within ±15.
            view3D.Data2.SetBox(new Box3D(0, 0, -15, 116, 116, 30));
            view3D.Data3.SetSphereArray(new[] { new Sphere3D(new AvlNet.Point3D(58, 58, 30), 10) });
            view3D.SetAutoViewState();
            // 300 samples of 50 + 35 sin(i / 15), so values stay between 15 and 85.
            using (var profile = new Profile(Enumerable.Range(0, 300).Select(i => (float)(50 + 35 * Math.Sin(i / 15.0))).ToArray(), 0, 1))
                profileBox.Data1.SetProfile(profile);
            // The sine peaks where i / 15 is π/2 plus a multiple of 2π, i near 23.6, 117.8 and
            // 212.1, so these points sit on the profile's maxima of 85.
            profileBox.Data2.SetPoint2DArray(new[] { new Point2D(24, 85), new Point2D(118, 85), new Point2D(212, 85) });
            // The limit at 75 lies below those peaks, so the profile crosses it near each maximum.
            var limit = profileBox.Limits.Add();
            limit.Value = 75;
            limit.Color = Color.Red;
            knob.Value = 30;
            rangeTrackbar.T1 = 4;
            rangeTrackbar.T2 = 12;
            // Value 8 lies between T1 = 4 and T2 = 12.
            rangeTrackbar.Value = 8;
            passFail.Value = true;

            // Output ports and events.
            videoBox.MouseClick += (s, e) => Print("VideoBox.LeftClick", videoBox.LeftClick);
            zoomingBox.ImageMouseClick += (s, e) => Print("ZoomingVideoBox.ImageMouseClick", e.Location);
            zoomingBox.MouseWheel += (s, e) => Print("ZoomingVideoBox.VisibleBounds", zoomingBox.VisibleBounds);
            // Selection, knob and switch values are read through IValueSourceControl instead of
            // their own properties.
            selectingBox.SelectionChanged += (s, e) => Print("SelectingVideoBox.Selection", ((IValueSourceControl)selectingBox).GetValue());
            view2D.ImageMouseClick += (s, e) => Print("View2DBox.ImageMouseClick", e.Location);
            view3D.ProbePointClick += (s, e) => Print("View3DBox.ProbePointClick", e.Point);
            knob.ValueChanged += (s, e) => Print("Knob.Value", ((IValueSourceControl)knob).GetValue());
            rangeTrackbar.T1Changed += (s, e) => Print("RangeTrackbar.T1", rangeTrackbar.T1);
            rangeTrackbar.T2Changed += (s, e) => Print("RangeTrackbar.T2", rangeTrackbar.T2);
            onOffButton.ValueChanged += (s, e) => Print("OnOffButton.Value", ((IValueSourceControl)onOffButton).GetValue());

            // Ports are listed once, before the window opens; the handlers above print only after
            // Application.Run starts the message loop.
            foreach (Control control in form.Controls)
                PrintPorts(control);
            // Blocks until the form closes.
            Application.Run(form);
        }
    }
}
