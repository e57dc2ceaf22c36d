/*
 * Checks that ExpressionParser evaluates arithmetic with precedence and right-associative powers.
 * It also checks that the result's ToString shows the built tree, where subtraction becomes adding
 * a negative and division becomes multiplying by a reciprocal. Unreadable text must throw
 * FormatException.
 */
using System;
using ExpressionParse;
using Xunit;

namespace Tests
{
    public class ExpressionParserTests
    {
        /// <summary>
        /// 2^3^2 groups as 2^(3^2) = 512, not 64. In -(4-6)^2 the power applies before the unary
        /// minus, giving -((-2)^2) = -4.
        /// </summary>
        [Theory]
        [InlineData("2+3*4", 14, "( 2 + ( 3 * 4 ) )")]
        [InlineData("(300*20/100)", 60, "( 300 * 20 * ( 1/100 ) )")]
        [InlineData("-(4-6)^2", -4, "( -( ( 4 + ( -6 ) )^2 ) )")]
        [InlineData("2^3^2", 512, "( 2^( 3^2 ) )")]
        public void EvaluatesWithPrecedence(string text, double value, string tree)
        {
            IValue result = new ExpressionParser().EvaluateExpression(text);
            // The comparison uses 9 decimal places because division is evaluated as multiplication
            // by a reciprocal such as 1/100, which need not be exact in floating point.
            Assert.Equal(value, result.Value, 9);
            if (tree != null)
                Assert.Equal(tree, result.ToString());
        }

        [Theory]
        [InlineData("2+")]
        [InlineData("(1+2")]
        [InlineData("3 x 4")]
        [InlineData("1.2.3")]
        public void UnreadableTextThrows(string text)
        {
            Assert.Throws<FormatException>(() => new ExpressionParser().EvaluateExpression(text));
        }
    }
}
