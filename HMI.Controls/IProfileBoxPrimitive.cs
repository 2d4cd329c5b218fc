/*
 * Declares an internal drawable that reports emptiness and its domain bounds, and draws itself
 * from domain start/scale and vertical offset/scale.
 */
using System;
using System.Drawing;

namespace HMI.Controls
{
    internal interface IProfileBoxPrimitive
    {
        Boolean IsEmpty
        { get; }
        Double DomainBegin
        { get; }
        Double DomainEnd
        { get; }
        void Draw(Graphics g, Pen pen, Rectangle chartRect, Double domainStart, Double domainScale, Double vOffset, Double vScale);
    }  
}
