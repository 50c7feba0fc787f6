/*
 * An APIError whose details come from a server payload given at construction: Message reads the
 * class, error code, message and stack trace from that payload by key and joins them into one
 * text.
 */
using System;
using System.Linq;
using gs;
using gs.data;

namespace Core.Exceptions
{

  /// <summary>
  /// Exceptions that occur during asynchronous operations
  /// downloads/uploads/IO/async completes/etc. Typically
  /// Has a nested payload to display information from
  /// parsed errors.
  /// </summary>
  public class AsyncOpException : APIError
  {

    #region API

    public AsyncOpException(object data)
    {
      this.ServerData = data;
    }

    public override String Message
    {
      get
      {
        // With cls "Foo", error "42" and msg "bad" this gives "Foo (code 42): bad"; missing keys
        // read as null and print as empty.
        string asString = string.Format("{0} (code {1}): {2}", this.ServerClass, this.ServerError, this.ServerMessage);
        string[] stack_trace = this.ServerStackTrace;
        // The stack trace defaults to an empty array, so the block is added only when the payload
        // has entries.
        if (stack_trace.Length > 0)
        {
          asString += "\n--- BEGIN SERVER STACK TRACE ---\n" + string.Join("\n", stack_trace) + "\n--- END SERVER STACK TRACE ---";
        }
        return asString;
      }
    }

    public object ServerData { get; private set; }

    public virtual string ServerMessage { get { return this.ServerData.Opt<string>("msg", (string)null); } }

    public virtual string ServerError { get { return this.ServerData.Opt<string>("error", (string)null); } }

    public virtual string ServerClass { get { return this.ServerData.Opt<string>("cls", (string)null); } }

    public virtual string[] ServerStackTrace { get { return this.ServerData.OptArray<string>("st", x => x.ToString(), new string[0]); } }

    #endregion

  }
}
