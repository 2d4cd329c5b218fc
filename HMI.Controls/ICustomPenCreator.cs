/*
 * Declares an internal factory that builds a Pen from a colour and width.
 */
using System.Drawing;

namespace HMI.Controls
{
    internal interface ICustomPenCreator
    {
        Pen CreatePen(Color color, float width);
    }
}
