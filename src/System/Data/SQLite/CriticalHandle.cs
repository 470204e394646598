/*
 * Wraps a native handle so that Close, Dispose and the finalizer all reach one release path.
 * Subclasses decide whether the handle is valid and how to free it.
 */
using System;

namespace System.Data.SQLite
{
  abstract class CriticalHandle : IDisposable
  {
    private bool _isClosed;
    protected IntPtr handle;

    protected abstract bool ReleaseHandle();
    public abstract bool IsInvalid { get; }

    protected CriticalHandle(IntPtr invalidHandleValue)
    {
      this.handle = invalidHandleValue;
      this._isClosed = false;
    }

    ~CriticalHandle()
    {
      this.Dispose(false);
    }

    /// <summary>
    /// Setting _isClosed first makes repeat calls return early, so ReleaseHandle runs at most once
    /// and never for an invalid handle.
    /// </summary>
    private void Cleanup()
    {
      if (this.IsClosed)
        return;

      this._isClosed = true;
      if (this.IsInvalid)
        return;

      this.ReleaseHandle();
      GC.SuppressFinalize(this);
    }

    public void Close()
    {
      this.Dispose(true);
    }

    public void Dispose()
    {
      this.Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
      this.Cleanup();
    }

    protected void SetHandle(IntPtr value)
    {
      this.handle = value;
    }

    /// <summary>
    /// Marks the handle closed without releasing it, so later Dispose or Close calls do nothing.
    /// </summary>
    public void SetHandleAsInvalid()
    {
      this._isClosed = true;
      GC.SuppressFinalize(this);
    }

    public bool IsClosed
    {
      get { return this._isClosed; }
    }
  }
}
