// Stand-in for the outside library CalroVex.LightlistView (not available): who may edit a row and the
// child rows that follow it.
namespace CalroVex.LightlistView
{
    public enum RowEditPermissions
    {
        /// <summary>Neither the row nor its children can be edited.</summary>
        Locked,
        /// <summary>The row can be edited, its children cannot.</summary>
        ChildrenLocked,
        /// <summary>The row and its children can be edited.</summary>
        AllUnlocked
    }
}
