// Stand-in for the outside library CalroVex.CommonComponents.General (not available): a closed range of doubles.
using System;

namespace CalroVex.CommonComponents.General
{
    public class DoubleRange
    {
        public DoubleRange(double min, double max)
        {
            Min = Math.Min(min, max);
            Max = Math.Max(min, max);
        }

        public double Min { get; }
        public double Max { get; }

        public bool InRange(double value)
        {
            return value >= Min && value <= Max;
        }

        /// <summary>Returns the value clipped to the range (NaN stays NaN).</summary>
        public double LimitValue(double value)
        {
            if (value < Min)
            {
                return Min;
            }
            return value > Max ? Max : value;
        }

        public override string ToString()
        {
            return Min + " to " + Max;
        }
    }
}
