/*
 * Immutable event data with the x and y of a left click, set in the constructor and read through X
 * and Y.
 */
using System;

namespace Rennetor.ComAddIn.ZalviTia
{
    public class MouseLBClickEventArgs : EventArgs
    {
        private readonly int x;
        private readonly int y;

        public MouseLBClickEventArgs(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }
    }
}
