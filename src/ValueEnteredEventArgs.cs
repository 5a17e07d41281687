/*
 * Event data holding one scalar Guid, set in the constructor and read-only afterwards.
 */
using System;

namespace CalroVex.CommonComponents.FormHelper
{
    public class ValueEnteredEventArgs : EventArgs
    {
        public ValueEnteredEventArgs(Guid scalarId)
        {
            ScalarId = scalarId;
        }

        public Guid ScalarId { get; private set; }
    }
}
