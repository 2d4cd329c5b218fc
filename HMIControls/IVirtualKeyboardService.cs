using System.Drawing;
using System.Windows.Forms;

namespace HMI
{
    /// <summary>
    /// Service that allows attacing a virtual keyboard to a given control (Show with control) or showing the keyboard at a given position (Show with rectangle).
    /// Control can also be associated with a default keyboard type. Show(type) will simply show the keyboard at the last used position (center of the screen by default).
    /// </summary>
    public interface IVirtualKeyboardService
    {
        bool IsShown { get; }

        void Show(VirtualKeyboardType type);

        /// <summary>
        /// These overloads anchor the keyboard to a control or to a screen rectangle. Show(type)
        /// reuses the last position instead.
        /// </summary>
        void Show(Control control, VirtualKeyboardType type, bool relocate);

        void Show(Rectangle rectangle, VirtualKeyboardType type, bool relocate);

        void Hide();

        void Suspend();

        void Resume();
    }
}
