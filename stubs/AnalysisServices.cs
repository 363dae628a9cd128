// Stand-in for Analysis Management Objects (namespace Microsoft.AnalysisServices), which the package
// registry here does not serve: only what Module uses. No Analysis Services server is reached.
namespace Microsoft.AnalysisServices
{
    public class Server
    {
    }

    public enum AggregationFunction
    {
        Sum,
        AverageOfChildren,
        Count,
        Min,
        Max,
        None
    }
}
