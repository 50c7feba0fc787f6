namespace gs.asyncop
{
    /// <summary>
    /// Carries async ops to the game server at the descriptor's "http.url" (HttpAsyncOpTransport by default;
    /// the injector's config may map "gs.asyncop.AsyncOpTransport" to another). Send must not block: it answers later,
    /// from any thread, with exactly one of call.Respond, call.RespondError or call.Fail.
    /// </summary>
    public interface AsyncOpTransport
    {
        void Send(AsyncOpCall call);
    }
}
