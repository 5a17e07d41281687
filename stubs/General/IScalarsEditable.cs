// Stand-in for the outside library CalroVex.CommonComponents.General (not available): decides which scalars may be edited.
using System;

namespace CalroVex.CommonComponents.General
{
    public interface IScalarsEditable
    {
        bool IsScalarEditable(Guid scalarId, int viewType);
        bool IsValueInRange(Guid scalarId, double value, out string errorMessage);
    }
}
