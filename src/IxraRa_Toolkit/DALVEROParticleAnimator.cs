/*
 * Plays or stops one of the assigned particle systems, chosen by its GameObject name.
 */
using UnityEngine;

namespace Core
{
  public class DALVEROParticleAnimator : MonoBehaviour
  {
    public ParticleSystem[] particleSystems;

    public void PlayParticeSystem( string name )
    {
      ParticleSystem part = GetParticleSystem( name );
      if( part != null )
      {
        part.Play();
      }
    }

    public void StopParticeSystem( string name )
    {
      ParticleSystem part = GetParticleSystem( name );
      if( part != null )
      {
        part.Stop();
      }
    }

    /// <summary>
    /// Returns the first non-null entry whose name matches exactly; an unknown name or an empty
    /// array gives null, and the callers then do nothing.
    /// </summary>
    ParticleSystem GetParticleSystem( string name )
    {
      if( particleSystems == null || particleSystems.Length == 0 )
      {
        return null;
      }

      for( int i = 0; i < particleSystems.Length; ++i )
      {
        if( particleSystems[i] != null && particleSystems[i].name == name )
        {
          return particleSystems[i];
        }
      }

      return null;
    }
  }
}
