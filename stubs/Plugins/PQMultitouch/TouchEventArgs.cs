// Stand-in for the PQ touch-frame client (PQ.Multitouch): the event data of one touch point.
using System;

namespace PQ.Multitouch
{
    public class TouchEventArgs : EventArgs
    {
        public int TouchID;
        public double X;
        public double Y;
    }
}
