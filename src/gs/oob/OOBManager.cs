using System.Collections.Generic;
using gs.data;

namespace gs.oob
{
    /// <summary>
    /// Out-of-band data: small maps that ride along with every server request and response, one key per source
    /// (e.g. "ts", the server's clock). The server link (ServerLink) calls BuildRequest and ProcessResponse.
    /// </summary>
    public class OOBManager
    {
        private readonly Dictionary<string, OOBSource> sources = new Dictionary<string, OOBSource>();

        public void register(string key, OOBSource source)
        {
            // A key already in use gets the new source, which replaces the old one.
            sources[key] = source;
        }

        public void unregister(string key)
        {
            sources.Remove(key);
        }

        /// <summary>The out-of-band map for a request: each source's data under its key (sources with none are left out).</summary>
        public IDictionary<string, object> BuildRequest()
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            // The loop runs over a copy, so a source may register or unregister during its
            // callback without breaking it.
            foreach (KeyValuePair<string, OOBSource> kvp in new List<KeyValuePair<string, OOBSource>>(sources))
            {
                object data = kvp.Value.oobBuildRequest();
                if (data != null)
                {
                    request[kvp.Key] = data;
                }
            }
            return request;
        }

        /// <summary>Gives a response's out-of-band map to every source whose key it holds.</summary>
        public void ProcessResponse(IDictionary<string, object> response)
        {
            if (response == null)
            {
                // A response with no out-of-band map reaches no source.
                return;
            }
            foreach (KeyValuePair<string, OOBSource> kvp in new List<KeyValuePair<string, OOBSource>>(sources))
            {
                if (Data.Has(response, kvp.Key))
                {
                    // The source gets the whole out-of-band map, not only its own entry, and reads
                    // its key from it.
                    kvp.Value.oobProcessResponse(response);
                }
            }
        }
    }
}
