/*
 * Reads an expression text into a tree of the Number.cs nodes. It knows numbers (invariant
 * culture decimals), + - * / ^, parentheses and unary minus. Power binds tightest and groups
 * right to left, then unary minus, then * and /, then + and -. A difference is built as a sum
 * with a negated term and a quotient as a product with a reciprocal. A text it cannot read
 * throws a FormatException.
 */
namespace ExpressionParse
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class ExpressionParser
    {
        private string m_Text;
        private int m_Pos;

        public IValue EvaluateExpression(string aText)
        {
            if (aText == null)
                throw new ArgumentNullException("aText");
            m_Text = aText;
            m_Pos = 0;
            IValue result = ParseSum();
            if (Peek() != '\0')
                throw Error("unexpected '" + Peek() + "'");
            return result;
        }

        private IValue ParseSum()
        {
            List<IValue> terms = new List<IValue>();
            terms.Add(ParseProduct());
            while (Peek() == '+' || Peek() == '-')
            {
                bool negate = m_Text[m_Pos++] == '-';
                IValue term = ParseProduct();
                terms.Add(negate ? new OperationNegate(term) : term);
            }
            return terms.Count == 1 ? terms[0] : new OperationSum(terms.ToArray());
        }

        private IValue ParseProduct()
        {
            List<IValue> factors = new List<IValue>();
            factors.Add(ParseUnary());
            while (Peek() == '*' || Peek() == '/')
            {
                bool reciprocal = m_Text[m_Pos++] == '/';
                IValue factor = ParseUnary();
                factors.Add(reciprocal ? new OperationReciprocal(factor) : factor);
            }
            return factors.Count == 1 ? factors[0] : new OperationProduct(factors.ToArray());
        }

        private IValue ParseUnary()
        {
            if (Peek() == '-')
            {
                m_Pos++;
                return new OperationNegate(ParseUnary());
            }
            return ParsePower();
        }

        private IValue ParsePower()
        {
            IValue value = ParsePrimary();
            if (Peek() != '^')
                return value;
            m_Pos++;
            // The exponent may itself be negated or be another power: 2^3^2 is 2^(3^2).
            return new OperationPower(value, ParseUnary());
        }

        private IValue ParsePrimary()
        {
            char c = Peek();
            if (c == '(')
            {
                m_Pos++;
                IValue inner = ParseSum();
                if (Peek() != ')')
                    throw Error("missing ')'");
                m_Pos++;
                return inner;
            }
            if (char.IsDigit(c) || c == '.')
            {
                int start = m_Pos;
                while (m_Pos < m_Text.Length && (char.IsDigit(m_Text[m_Pos]) || m_Text[m_Pos] == '.'))
                    m_Pos++;
                double number;
                string digits = m_Text.Substring(start, m_Pos - start);
                if (!double.TryParse(digits, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                    throw Error("bad number '" + digits + "'");
                return new Number(number);
            }
            throw Error(c == '\0' ? "unexpected end" : "unexpected '" + c + "'");
        }

        // The next character after blanks, or '\0' at the end of the text.
        private char Peek()
        {
            while (m_Pos < m_Text.Length && char.IsWhiteSpace(m_Text[m_Pos]))
                m_Pos++;
            return m_Pos < m_Text.Length ? m_Text[m_Pos] : '\0';
        }

        private FormatException Error(string aReason)
        {
            return new FormatException("Cannot read expression \"" + m_Text + "\" at " + m_Pos + ": " + aReason);
        }
    }
}
