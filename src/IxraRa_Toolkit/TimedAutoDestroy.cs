/*
 * Destroys its own GameObject delaySeconds after the timer starts, which happens on each enable
 * when beginOnEnable is set.
 */
using UnityEngine;
using System.Collections;

namespace Core.FX
{
  public class TimedAutoDestroy : MonoBehaviour
  {
    [SerializeField]
    private float delaySeconds;

    [SerializeField]
    private bool beginOnEnable = true;

    public void BeginTimer()
    {
      // Cancels a pending countdown, so calling again restarts the full delay.
      StopAllCoroutines();
      StartCoroutine( AutoDestroy( delaySeconds ) );
    }

    void OnEnable()
    {
      if( beginOnEnable )
      {
        BeginTimer();
      }
    }

    private IEnumerator AutoDestroy( float seconds )
    {
      yield return new WaitForSeconds( seconds );
      Destroy( this.gameObject );
    }
  }
}
