/*
 * The node of an expression tree: every class in Number.cs implements it.
 */
namespace ExpressionParse
{
    public interface IValue
    {
        double Value { get; }
    }
}
