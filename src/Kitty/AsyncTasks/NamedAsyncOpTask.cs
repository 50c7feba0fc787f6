using System.Collections.Generic;
using Core.Exceptions;
using gs;
using gs.asyncop;

namespace Kitty
{
	namespace AsyncTasks
	{
		/// <summary>
		/// An async op sent to the game server by name (opId) with a request map, through GS.Api.SendAsyncOp.
		/// The answer goes to OnSuccessfulResponse (the response map), which succeeds the task; an error goes to
		/// OnFailedResponse, which fails it. When the server refused the op, its error map is first turned into an
		/// error by MapErrorCode (subclasses map their own codes; the default is an AsyncOpException carrying the
		/// map); errors that never reached the server (offline, timeout, no client) are passed on as they are.
		/// </summary>
		public class NamedAsyncOpTask : AsyncOpTask
		{
			protected readonly string opId;
			protected readonly IDictionary<string, object> requestData;

			public NamedAsyncOpTask(string opId, IDictionary<string, object> requestData = null)
			{
				this.opId = opId;
				this.requestData = requestData;
			}

			public string OpId
			{
				get { return opId; }
			}

			public override void StartTask()
			{
				Client api = GS.Api;
				if (api == null)
				{
					OnFailedResponse(new APIError("Cannot send async op {0}: gs is not started", opId));
					return;
				}
				api.SendAsyncOp(opId, requestData, OnSuccessfulResponse, OnErrorResponse);
			}

			protected virtual void OnSuccessfulResponse(IDictionary<string, object> response)
			{
				Succeed(response);
			}

			protected virtual void OnFailedResponse(APIError error)
			{
				Fail(error);
			}

			/// <summary>The error for the server's error map ({"error": code, "msg": ...}).</summary>
			protected virtual APIError MapErrorCode(object errorData)
			{
				return new AsyncOpException(errorData);
			}

			private void OnErrorResponse(APIError error)
			{
				AsyncOpError serverError = error as AsyncOpError;
				OnFailedResponse(serverError != null ? MapErrorCode(serverError.ErrorData) : error);
			}
		}
	}
}
