// Stands in for the AutoDiff library (automatic differentiation), which MeshView.9.cs
// GlobalFunction uses to get the gradient of its objective. A Term is a node of an expression
// tree built with + - * / and TermBuilder.Power over Variables and constants;
// TermUtils.Differentiate evaluates the tree at a point and returns its gradient by reverse mode.
using System;
using System.Collections.Generic;

namespace AutoDiff
{
    public abstract class Term
    {
        // Value at the point of the last Differentiate call, set on the forward pass and read by
        // the backward pass.
        internal double value;

        /// <summary>
        /// Sets value from the children's values. Variables take theirs from the point.
        /// </summary>
        internal abstract void Forward(Dictionary<Variable, int> index, double[] point);

        /// <summary>
        /// Adds adjoint times the derivative of this node to the gradient entries of the
        /// variables below it. Forward must have run first.
        /// </summary>
        internal abstract void Backward(double adjoint, Dictionary<Variable, int> index, double[] gradient);

        public static implicit operator Term(double value)
        {
            return new Constant(value);
        }

        public static Term operator +(Term left, Term right)
        {
            return new Sum(left, right);
        }

        public static Term operator -(Term left, Term right)
        {
            return new Sum(left, new Product(new Constant(-1), right));
        }

        public static Term operator *(Term left, Term right)
        {
            return new Product(left, right);
        }

        public static Term operator /(Term left, Term right)
        {
            return new Product(left, new Power(right, -1));
        }
    }

    public class Variable : Term
    {
        internal override void Forward(Dictionary<Variable, int> index, double[] point)
        {
            value = point[index[this]];
        }

        internal override void Backward(double adjoint, Dictionary<Variable, int> index, double[] gradient)
        {
            gradient[index[this]] += adjoint;
        }
    }

    class Constant : Term
    {
        public Constant(double value)
        {
            this.value = value;
        }

        internal override void Forward(Dictionary<Variable, int> index, double[] point)
        {
        }

        internal override void Backward(double adjoint, Dictionary<Variable, int> index, double[] gradient)
        {
        }
    }

    class Sum : Term
    {
        Term left, right;

        public Sum(Term left, Term right)
        {
            this.left = left;
            this.right = right;
        }

        internal override void Forward(Dictionary<Variable, int> index, double[] point)
        {
            left.Forward(index, point);
            right.Forward(index, point);
            value = left.value + right.value;
        }

        internal override void Backward(double adjoint, Dictionary<Variable, int> index, double[] gradient)
        {
            left.Backward(adjoint, index, gradient);
            right.Backward(adjoint, index, gradient);
        }
    }

    class Product : Term
    {
        Term left, right;

        public Product(Term left, Term right)
        {
            this.left = left;
            this.right = right;
        }

        internal override void Forward(Dictionary<Variable, int> index, double[] point)
        {
            left.Forward(index, point);
            right.Forward(index, point);
            value = left.value * right.value;
        }

        internal override void Backward(double adjoint, Dictionary<Variable, int> index, double[] gradient)
        {
            left.Backward(adjoint * right.value, index, gradient);
            right.Backward(adjoint * left.value, index, gradient);
        }
    }

    class Power : Term
    {
        Term baseTerm;
        double exponent;

        public Power(Term baseTerm, double exponent)
        {
            this.baseTerm = baseTerm;
            this.exponent = exponent;
        }

        internal override void Forward(Dictionary<Variable, int> index, double[] point)
        {
            baseTerm.Forward(index, point);
            value = Math.Pow(baseTerm.value, exponent);
        }

        internal override void Backward(double adjoint, Dictionary<Variable, int> index, double[] gradient)
        {
            baseTerm.Backward(adjoint * exponent * Math.Pow(baseTerm.value, exponent - 1), index, gradient);
        }
    }

    public static class TermBuilder
    {
        public static Term Power(Term baseTerm, double exponent)
        {
            return new AutoDiff.Power(baseTerm, exponent);
        }
    }

    public static class TermUtils
    {
        /// <summary>
        /// Gradient of term with respect to variables, at the point where variables[i] takes
        /// point[i]. Every variable in the term must be in variables.
        /// </summary>
        public static double[] Differentiate(Term term, Variable[] variables, double[] point)
        {
            Dictionary<Variable, int> index = new Dictionary<Variable, int>();
            for (int i = 0; i < variables.Length; i++)
            {
                index[variables[i]] = i;
            }
            double[] gradient = new double[variables.Length];
            term.Forward(index, point);
            term.Backward(1, index, gradient);
            return gradient;
        }
    }
}
