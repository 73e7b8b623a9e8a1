/*
 * Immutable pairing of a model id string with one processed glove sensor sample, both set in the
 * constructor.
 */
using System.Collections.Concurrent;

namespace CytaZo.Pipeline
{
    public class QueryData
    {
        public string ModelId { get; }
        public GloveSensorDataProcessed Data { get; }

        public QueryData(string modelId, GloveSensorDataProcessed data)
        {
            ModelId = modelId;
            Data = data;
        }
    }
}
