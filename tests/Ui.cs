/*
 * Drives WinForms controls in tests without real window messages: Send finds a protected OnX
 * handler on Control by reflection and invokes it with built event arguments, and Mouse, Wheel,
 * Click and Drag chain such calls into gestures. Other helpers render a control to a bitmap and
 * count its pixels, read non-public fields anywhere up the type hierarchy, and find context menu
 * items by text. The assembly attribute makes xUnit run these tests one at a time.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HMI.Tests
{
    /// <summary>Hands a control the window events the host's window system would.</summary>
    internal static class Ui
    {
        public static void Send(Control control, string handler, EventArgs e)
        {
            // GetMethod matches the exact runtime type of e, so a handler is found only when e is
            // the type its parameter declares; with no match GetMethod returns null and Invoke
            // throws NullReferenceException.
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }

        public static void Mouse(Control control, string what, int x, int y, MouseButtons button = MouseButtons.Left, int clicks = 1)
        {
            // what completes the handler name, e.g. "Down" gives OnMouseDown; the wheel delta is
            // always 0 here.
            Send(control, "OnMouse" + what, new MouseEventArgs(button, clicks, x, y, 0));
        }

        /// <summary>A wheel turn, with the plain event arguments Mono's window system sends.</summary>
        public static void Wheel(Control control, int x, int y, int delta)
        {
            Send(control, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, x, y, delta));
        }

        /// <summary>Down, up and click at one point, the mouse captured in between as Windows does.</summary>
        public static void Click(Control control, int x, int y, MouseButtons button = MouseButtons.Left)
        {
            Mouse(control, "Down", x, y, button);
            // Capture is held only between down and up, so a handler reading Capture on mouse up
            // sees it set.
            control.Capture = true;
            Mouse(control, "Up", x, y, button);
            control.Capture = false;
            // Click goes last, after capture is released.
            Mouse(control, "Click", x, y, button);
        }

        public static void Drag(Control control, Point from, Point to, MouseButtons button = MouseButtons.Left)
        {
            Mouse(control, "Down", from.X, from.Y, button);
            // One move straight to the end point, with no capture set, so the handler sees a
            // single jump and no steps in between.
            Mouse(control, "Move", to.X, to.Y, button);
            Mouse(control, "Up", to.X, to.Y, button);
        }

        /// <summary>Puts the control on a shown form, as the host's window shows it.</summary>
        public static Form Show(Control control)
        {
            // The client area equals the control's size, so the control fills the form; the caller
            // owns the returned form and disposes it.
            var form = new Form { ClientSize = control.Size, StartPosition = FormStartPosition.Manual };
            form.Controls.Add(control);
            form.Show();
            // Pending messages are handled here, so the form has processed being shown before it
            // is returned.
            Application.DoEvents();
            return form;
        }

        public static int Count(Bitmap bitmap, Rectangle area, Func<Color, bool> match)
        {
            int count = 0;
            // Right and Bottom are exclusive, an empty area gives 0, and an area outside the
            // bitmap makes GetPixel throw.
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    count += match(bitmap.GetPixel(x, y)) ? 1 : 0;
            return count;
        }

        public static Bitmap Draw(Control control)
        {
            // The caller owns the bitmap; a control of zero width or height makes the constructor
            // throw.
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        public static T Field<T>(object owner, string name)
        {
            // GetField with NonPublic does not return private fields declared on base classes, so
            // each base type is searched, the most derived match winning.
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(name);
        }

        public static ToolStripItem MenuItem(object owner, string text)
        {
            // Reads the control's private contextMenu field and returns the first item whose Text
            // matches exactly.
            foreach (ToolStripItem item in Field<ContextMenuStrip>(owner, "contextMenu").Items)
                if (item.Text == text)
                    return item;
            throw new ArgumentException(text);
        }

        public static bool Near(Color actual, Color expected)
        {
            // Alpha is ignored; (100,100,100) against (110,110,109) sums to 29 and counts as near,
            // while (110,110,110) sums to 30 and does not.
            return Math.Abs(actual.R - expected.R) + Math.Abs(actual.G - expected.G) + Math.Abs(actual.B - expected.B) < 30;
        }
    }
}
