/*
 * Event data holding one read-only 3D point passed to handlers.
 */
namespace HMI.Controls
{
	using System;
	using View3D = AvlNet.View3D;

	public class Probe3DEventArgs : EventArgs
	{
		public View3D.Point3D Point { get; }
		
		public Probe3DEventArgs(View3D.Point3D point)
		{
			Point = point;
		}
	}
}
