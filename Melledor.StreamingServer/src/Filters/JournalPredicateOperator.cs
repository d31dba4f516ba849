/*
 * Filter fields and logical operators, where NONE is 0 and the operator default.
 */
namespace Melledor.StreamingServer.Filters
{
    public enum enFilterField
    {
        Source,
        Info,
        Data
    }


    public enum enFilterOperator
    {
        NONE,
        AND,
        OR
    }
}
