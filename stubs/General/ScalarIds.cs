// Stand-in for the outside library CalroVex.CommonComponents.General (not available): ids of well-known scalars.
using System;

namespace CalroVex.CommonComponents.General
{
    public static class ScalarIds
    {
        public static readonly Guid SamplePath = new Guid("5a1c0001-7e3b-4c1a-9d2e-000000000001");
        public static readonly Guid SamplePathClear = new Guid("5a1c0001-7e3b-4c1a-9d2e-000000000002");
        public static readonly Guid SampleTemplate = new Guid("5a1c0001-7e3b-4c1a-9d2e-000000000003");
        public static readonly Guid PathLookupButton = new Guid("5a1c0001-7e3b-4c1a-9d2e-000000000004");
        public static readonly Guid TextFileLoadButton = new Guid("5a1c0001-7e3b-4c1a-9d2e-000000000005");
        public static readonly Guid ScalarsPlaceholder = new Guid("5a1c0001-7e3b-4c1a-9d2e-000000000006");
        public static readonly Guid StatusWhatToDisplay = new Guid("5a1c0001-7e3b-4c1a-9d2e-000000000007");
    }
}
