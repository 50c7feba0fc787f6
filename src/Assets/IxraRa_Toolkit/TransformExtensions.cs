using UnityEngine;
using System.Linq;

namespace Core
{
  public static class TransformExtensions
  {
    /// <summary>
    /// Overlays the given world position from the world camera onto the trans's parent using the given
    /// myCam parameter.
    /// 
    /// If preserveZ is true, then trans won't be moved in the Z axis when overlaid.
    /// </summary>
    public static void OverlayPosition( this Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam, bool preserveZ=true )
    {
      float z = trans.position.z;
      // Going through viewport space maps the point between the two cameras whatever their
      // projections. The viewport z, the distance from worldCam, becomes the distance from myCam.
      worldPos = worldCam.WorldToViewportPoint( worldPos );
      worldPos = myCam.ViewportToWorldPoint( worldPos );

      Transform parent = trans.parent;
      trans.localPosition = parent == null ? worldPos : parent.InverseTransformPoint( worldPos );

      // The world z saved before the move is restored after placement.
      if( preserveZ )
      {
        Vector3 pos = trans.position;
        pos.z = z;
        trans.position = pos;
      }
    }
  }
}
