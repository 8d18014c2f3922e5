/*
 * Stand-in for the graph service's client (Optimizely.ContentGraph.Core): sends a GraphQL query
 * and gives back the JSON answer.
 */
namespace Optimizely.ContentGraph.Core
{
    public interface IClient
    {
        string Query(string query, object variables);
    }
}
