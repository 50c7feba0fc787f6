using UnityEngine;

namespace Core
{
  public static class GameObjectExtensions
  {
    /// <summary>
    /// Gets a string representing the full GameObject heirarchy path.
    /// </summary>
    public static string Path( this GameObject src )
    {
      string path = string.Empty;
      Transform cur = src.transform;
      while( cur != null )
      {
        // Names are joined root-first with underscores and then upper-cased, so Root/Panel/Button
        // gives "ROOT_PANEL_BUTTON".
        path = string.IsNullOrEmpty( path ) ? cur.name : cur.name + "_" + path;
        cur = cur.parent;
      }
      return path.ToUpper();
    }

    /// <summary>
    /// Determine whether this GameObject has been destroyed.
    /// </summary>
    public static bool IsDestroyed( this GameObject src )
    {
      // Unity's == reports a destroyed object as null while the managed reference is still
      // non-null. That combination is what marks it destroyed.
      return src == null && !ReferenceEquals( src, null );
    }
  }
}
