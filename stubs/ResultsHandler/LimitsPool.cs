// Stand-in for the outside library CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral (not available):
// ranges of scalar values by range id, and the checks made against them.
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral
{
    public enum LimitBasedArgTypes
    {
        LimitChanged,
    }

    /// <summary>Ways to narrow a range: to its non-negative or non-positive part.</summary>
    [Flags]
    public enum RangeOverride
    {
        ForceToNonNegative = 1,
        ForceToNonPositive = 2,
    }

    /// <summary>The range with id LimitId changed.</summary>
    public class LimitChangedEventArgs : SingleEventArgs
    {
        public LimitChangedEventArgs(Guid limitId) : base(LimitBasedArgTypes.LimitChanged)
        {
            LimitId = limitId;
        }

        public Guid LimitId { get; }
    }

    public interface ILimitsPool
    {
        MultipleEventsSource Events { get; }

        /// <summary>The range with this id (in stored units), or null.</summary>
        DoubleRange FindRange(Guid rangeId);
    }

    /// <summary>
    /// Ranges by range id, in the stored units of the scalars that use them. Setting or removing one raises
    /// LimitChangedEventArgs on Events.
    /// </summary>
    public class LimitsPool : ILimitsPool
    {
        private readonly Dictionary<Guid, DoubleRange> _ranges = new Dictionary<Guid, DoubleRange>();

        public LimitsPool()
        {
            Events = new MultipleEventsSource(this);
        }

        public MultipleEventsSource Events { get; }

        public DoubleRange FindRange(Guid rangeId)
        {
            lock (_ranges)
            {
                DoubleRange range;
                return _ranges.TryGetValue(rangeId, out range) ? range : null;
            }
        }

        public void SetRange(Guid rangeId, double min, double max)
        {
            DoubleRange range = new DoubleRange(min, max);
            lock (_ranges)
            {
                DoubleRange old;
                if (_ranges.TryGetValue(rangeId, out old) && old.Min == range.Min && old.Max == range.Max)
                {
                    return;
                }
                _ranges[rangeId] = range;
            }
            Events.Raise(new LimitChangedEventArgs(rangeId));
        }

        public bool RemoveRange(Guid rangeId)
        {
            lock (_ranges)
            {
                if (!_ranges.Remove(rangeId))
                {
                    return false;
                }
            }
            Events.Raise(new LimitChangedEventArgs(rangeId));
            return true;
        }

        /// <summary>
        /// The scalar's range from the first pool that has it; when none has, the variable's own range, 0 to its MaxRange.
        /// </summary>
        public static DoubleRange GetRange(Scalar scalar, IVariableDisplay variable, IVariablePreferences preferences, List<ILimitsPool> limits)
        {
            return ResolveRange(scalar, limits, 0, Guid.Empty) ?? (variable != null ? new DoubleRange(0, variable.MaxRange) : null);
        }

        /// <summary>
        /// The range as shown to the user, e.g. "0 to 100 mm" (current units of the variable); empty when there is
        /// no range. With useOverride the overriddenFlags narrow it; overriddenRangeId picks another range.
        /// </summary>
        public static string MakeRangeString(Scalar scalar, IVariableDisplay variable, IVariablePreferences preferences,
                                             List<ILimitsPool> limits, bool useOverride = false, int overriddenFlags = 0,
                                             Guid overriddenRangeId = default(Guid))
        {
            DoubleRange range = ResolveRange(scalar, limits, useOverride ? overriddenFlags : 0, overriddenRangeId);
            return range != null ? RangeText(range, variable, preferences) : string.Empty;
        }

        /// <summary>
        /// Null when the (stored) value is in the scalar's range or it has none, limitedValue then NaN; otherwise
        /// string.Format(messageFormat, range text) with limitedValue the value clipped to the range.
        /// </summary>
        public static string CheckValueInRange(double value, Scalar scalar, IVariableDisplay variable, IVariablePreferences preferences,
                                               List<ILimitsPool> limits, string messageFormat, out double limitedValue)
        {
            return Check(value, scalar, variable, preferences, limits, messageFormat, 0, Guid.Empty, out limitedValue);
        }

        public static string CheckValueInRange(double value, Scalar scalar, IVariableDisplay variable, IVariablePreferences preferences,
                                               List<ILimitsPool> limits, string messageFormat, int overriddenFlags,
                                               Guid overriddenRangeId, out double limitedValue)
        {
            return Check(value, scalar, variable, preferences, limits, messageFormat, overriddenFlags, overriddenRangeId, out limitedValue);
        }

        public static string CheckValueInRange(double value, Scalar scalar, IVariableDisplay variable, IVariablePreferences preferences,
                                               List<ILimitsPool> limits, string messageFormat, Guid overriddenRangeId,
                                               out double limitedValue)
        {
            return Check(value, scalar, variable, preferences, limits, messageFormat, 0, overriddenRangeId, out limitedValue);
        }

        private static string Check(double value, Scalar scalar, IVariableDisplay variable, IVariablePreferences preferences,
                                    List<ILimitsPool> limits, string messageFormat, int flags, Guid overriddenRangeId,
                                    out double limitedValue)
        {
            limitedValue = double.NaN;
            DoubleRange range = ResolveRange(scalar, limits, flags, overriddenRangeId);
            if (range == null || range.InRange(value))
            {
                return null;
            }
            limitedValue = range.LimitValue(value);
            return string.Format(messageFormat ?? "{0}", RangeText(range, variable, preferences));
        }

        private static DoubleRange ResolveRange(Scalar scalar, List<ILimitsPool> limits, int flags, Guid overriddenRangeId)
        {
            CheckParameter.ForNull(scalar, "scalar");
            Guid rangeId = overriddenRangeId != Guid.Empty ? overriddenRangeId : scalar.RangeId;
            DoubleRange range = null;
            if (rangeId != Guid.Empty && limits != null)
            {
                foreach (ILimitsPool pool in limits)
                {
                    range = pool != null ? pool.FindRange(rangeId) : null;
                    if (range != null)
                    {
                        break;
                    }
                }
            }
            if (range == null)
            {
                return null;
            }
            double min = range.Min;
            double max = range.Max;
            if ((flags & (int)RangeOverride.ForceToNonNegative) != 0)
            {
                min = Math.Max(min, 0);
                max = Math.Max(max, min);
            }
            if ((flags & (int)RangeOverride.ForceToNonPositive) != 0)
            {
                max = Math.Min(max, 0);
                min = Math.Min(min, max);
            }
            return min == range.Min && max == range.Max ? range : new DoubleRange(min, max);
        }

        private static string RangeText(DoubleRange range, IVariableDisplay variable, IVariablePreferences preferences)
        {
            if (variable == null)
            {
                return DoubleFormatter.Format(range.Min, DoubleFormatter.DoubleFormat.R) + " to "
                     + DoubleFormatter.Format(range.Max, DoubleFormatter.DoubleFormat.R);
            }
            string text = variable.Format(range.Min, preferences, null, true) + " to " + variable.Format(range.Max, preferences, null, true);
            string units = variable.GetCurrentUnits(preferences, null);
            return string.IsNullOrEmpty(units) ? text : text + " " + units;
        }
    }
}
