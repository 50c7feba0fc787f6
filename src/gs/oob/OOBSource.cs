namespace gs.oob
{
    /// <summary>A component that sends and receives out-of-band data with the server's requests and responses.</summary>
    public interface OOBSource
    {
        /// <summary>The data to send under the source's key with the next request, or null for none.</summary>
        object oobBuildRequest();

        /// <summary>Called with a response's out-of-band map when it holds the source's key.</summary>
        void oobProcessResponse(object response);
    }
}
