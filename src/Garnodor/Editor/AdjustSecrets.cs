/*
 * Serializable Adjust setup: app token and an optional custom endpoint URL.
 */
using System;

namespace Garnodor.Editor
{
    [Serializable]
    public class AdjustSecrets
    {
        public string appToken;
        public bool useCustomEndpoint;
        public string endpointUrl;
    }
}
