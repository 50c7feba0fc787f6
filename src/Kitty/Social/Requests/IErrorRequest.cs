using Core.AsyncTasks;
using gs;

namespace Kitty.Social.Requests
{
    /// <summary>A request (an async task) that says why it failed: ErrorResult is set when TaskError is raised.</summary>
    public interface IErrorRequest : IAsyncTask
    {
        APIError ErrorResult { get; }
    }
}
