/*
 * Builds expression trees whose nodes all implement IValue. Each node computes Value on every read
 * by asking its children, so a change to a Number or Parameter shows up in every tree that holds
 * it. ToString prints the tree with parentheses around each operation. A difference can be formed
 * as a sum with a negated term, and a quotient as a product with a reciprocal.
 */
namespace ExpressionParse
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Number : IValue
    {
        private double m_Value;
        public Number(double aValue)
        {
            m_Value = aValue;
        }
        public double Value
        {
            get { return m_Value; }
            // The setter lets a Parameter receive its value after the tree is built.
            set { m_Value = value; }
        }
        public override string ToString()
        {
            return "" + m_Value + "";
        }
    }
    public class OperationSum : IValue
    {
        private IValue[] m_Values;
        /// <summary>
        /// Nested sums are flattened: a sum of a and a sum of b and c stores a, b and c at one
        /// level.
        /// </summary>
        public OperationSum(params IValue[] aValues)
        {
            List<IValue> flattened = new List<IValue>(aValues.Length);
            foreach (IValue v in aValues)
            {
                OperationSum sum = v as OperationSum;
                if (sum == null)
                    flattened.Add(v);
                else
                    flattened.AddRange(sum.m_Values);
            }
            m_Values = flattened.ToArray();
        }
        public double Value
        {
            // An empty sum gives 0.
            get { return m_Values.Select(v => v.Value).Sum(); }
        }
        public override string ToString()
        {
            return "( " + string.Join(" + ", m_Values.Select(v => v.ToString()).ToArray()) + " )";
        }
    }
    public class OperationProduct : IValue
    {
        private IValue[] m_Values;
        public OperationProduct(params IValue[] aValues)
        {
            m_Values = aValues;
        }
        public double Value
        {
            // Aggregate has no seed, so a product needs at least one factor; a single factor
            // returns its own value.
            get { return m_Values.Select(v => v.Value).Aggregate((v1, v2) => v1 * v2); }
        }
        public override string ToString()
        {
            return "( " + string.Join(" * ", m_Values.Select(v => v.ToString()).ToArray()) + " )";
        }
    }
    public class OperationPower : IValue
    {
        private IValue m_Value;
        private IValue m_Power;
        public OperationPower(IValue aValue, IValue aPower)
        {
            m_Value = aValue;
            m_Power = aPower;
        }
        public double Value
        {
            // Math.Pow rules apply, so a negative base with a fractional power gives NaN.
            get { return Math.Pow(m_Value.Value, m_Power.Value); }
        }

        public override string ToString()
        {
            return "( " + m_Value + "^" + m_Power + " )";
        }
    }
    public class OperationNegate : IValue
    {
        private IValue m_Value;
        public OperationNegate(IValue aValue)
        {
            m_Value = aValue;
        }
        public double Value
        {
            get { return -m_Value.Value; }
        }
        public override string ToString()
        {
            return "( -" + m_Value + " )";
        }
    }
    public class OperationReciprocal : IValue
    {
        private IValue m_Value;
        public OperationReciprocal(IValue aValue)
        {
            m_Value = aValue;
        }
        public double Value
        {
            // This is double division, so a zero child gives infinity rather than an exception.
            get { return 1 / m_Value.Value; }
        }
        public override string ToString()
        {
            return "( 1/" + m_Value + " )";
        }
    }
    public class MultiParameterList : IValue
    {
        private IValue[] m_Values;
        public MultiParameterList(params IValue[] aValues)
        {
            m_Values = aValues;
        }
        public IValue[] Parameters
        {
            get { return m_Values; }
        }
        public double Value
        {
            // Serves as an argument list; its own Value is the first element's value, or 0 when
            // the list is empty.
            get { return m_Values.Select(v => v.Value).FirstOrDefault(); }
        }
        public override string ToString()
        {
            return string.Join(", ", m_Values.Select(v => v.ToString()).ToArray());
        }
    }
    public class CustomFunction : IValue
    {
        private IValue[] m_Params;
        private Func<double[], double> m_Delegate;
        private string m_Name;
        public CustomFunction(string aName, Func<double[], double> aDelegate, params IValue[] aValues)
        {
            m_Delegate = aDelegate;
            m_Params = aValues;
            m_Name = aName;
        }
        public double Value
        {
            get
            {
                // A null parameter array calls the delegate with null, and ToString then prints
                // just the name.
                if (m_Params == null)
                    return m_Delegate(null);
                return m_Delegate(m_Params.Select(p => p.Value).ToArray());
            }
        }
        public override string ToString()
        {
            if (m_Params == null)
                return m_Name;
            return m_Name + "( " + string.Join(", ", m_Params.Select(v => v.ToString()).ToArray()) + " )";
        }
    }
    /// <summary>
    /// A named Number starting at 0 and printed as name[value], such as x[2].
    /// </summary>
    public class Parameter : Number
    {
        public Parameter(string aName)
            : base(0)
        {
            this.Name = aName;
        }
        public string Name { get; private set; }
        public override string ToString()
        {
            return Name + "[" + base.ToString() + "]";
        }
    }
}
