/*
 * Subclass of ResultsScalarListView that adds no behavior; its constructor only calls the base.
 */
namespace CalroVex.CommonComponents.FormHelper.ScalarView
{
    public class SampleUserScalarListView : ResultsScalarListView
    {
        #region Constructor

        public SampleUserScalarListView() : base()
        {
        }

        #endregion
    }
}
