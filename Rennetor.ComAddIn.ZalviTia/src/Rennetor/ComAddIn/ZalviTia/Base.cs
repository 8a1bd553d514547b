using System;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// Base of the add-in's handlers: the dispose pattern, with the clean-up in Dispose(bool).
    /// </summary>
    public abstract class Base : IDisposable
    {
        protected bool Disposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }
    }
}
