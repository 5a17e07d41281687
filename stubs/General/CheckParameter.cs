// Stand-in for the outside library CalroVex.CommonComponents.General (not available): argument checks.
using System;

namespace CalroVex.CommonComponents.General
{
    public static class CheckParameter
    {
        /// <summary>Throws ArgumentNullException when value is null.</summary>
        public static void ForNull(object value, string name = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name ?? "value");
            }
        }

        /// <summary>Throws InvalidCastException when value is null, the result of an `as` cast that failed.</summary>
        public static void ForAsFailure(object value, string name)
        {
            if (value == null)
            {
                throw new InvalidCastException(string.Format("'{0}' is not of the expected type.", name ?? "value"));
            }
        }
    }
}
