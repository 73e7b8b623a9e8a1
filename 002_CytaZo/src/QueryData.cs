/*
 * Pairs processed glove sensor data with a model identifier, both fixed at construction.
 */
namespace CytaZo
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
