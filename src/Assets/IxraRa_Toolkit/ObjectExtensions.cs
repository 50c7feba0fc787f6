using UnityEngine;

namespace Core
{
  public static class ObjectExtensions
  {
    /// <summary>
    /// If the src object is IDisposable, it will be disposed.<br />
    /// Returns whether the object was IDisposable.
    /// </summary>
    public static bool SafeDispose( this object obj )
    {
      // A null obj is not IDisposable, so this returns false without throwing.
      var dis = obj as System.IDisposable;
      if( dis != null )
      {
        dis.Dispose();
        return true;
      }
      return false;
    }
  }
}
