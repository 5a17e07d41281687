using System;

namespace CalroVex.CommonComponents.FormHelper
{
    /// <summary>Parts of the status panel to show, read from the StatusWhatToDisplay scalar</summary>
    [Flags]
    public enum StatusControlDisplayItems
    {
        /// <summary>
        /// Values are bit flags that combine, e.g. 9 is Text1 plus FlashText1.
        /// </summary>
        Text1 = 1,
        TimeLeft = 2,
        PointsLeft = 4,
        FlashText1 = 8
    }
}
