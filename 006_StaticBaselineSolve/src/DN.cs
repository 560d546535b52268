using System;

namespace StaticBaselineSolve
{
    /// <summary>An integer ambiguity candidate and its mean squared misfit, ordered by misfit.</summary>
    public class DN : IComparable<DN>
    {
        public double N;
        public double sNN;

        public int CompareTo(DN other)
        {
            return sNN.CompareTo(other.sNN);
        }
    }
}
