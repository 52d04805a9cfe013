/*
 * Names the two logical operators, And and Or.
 */
namespace garderen
{
    public enum LogicalOperators
    {
        And,
        Or
    }
}
