// Stand-in for the outside library CalroVex.CommonComponents.General (not available): how a scalar stores its values.
namespace CalroVex.CommonComponents.General
{
    public enum ValueStorageType
    {
        Bool,
        Byte,
        Short,
        UShort,
        Int,
        UInt,
        Long,
        ULong,
        Float,
        Double,
        String,
        DateTime,
        Guid,
        Enumeration,
        HiResSerialNumber,
        ValueList_of_Bool,

        // Other names the callers use for the same types.
        Int32 = Int,
        stInt = Int,
        stDateTime = DateTime,
    }
}
