/*
 * Combines several exceptions into one APIError. Its message is the single message when there is
 * one, otherwise a count line followed by every message on its own line.
 */
using gs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Core.Exceptions
{
  public class MultiAPIError : APIError
  {
    public MultiAPIError( ICollection<Exception> errors )
      : base( GetErrorString( errors ) )
    {
    }

    static string GetErrorString( ICollection<Exception> errors )
    {
      if (errors == null)
      {
        return "Unknown Error";
      }
      switch(errors.Count)
      {
      case 1:
        return errors.First().Message;
      }
      return $"({errors.Count}) errors occured:\n{string.Join("\n", errors.Select(e => e.Message).ToArray())}";
    }
  }
}
