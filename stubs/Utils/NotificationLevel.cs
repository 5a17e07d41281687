// Stand-in for the outside library CalroVex.PublicInterfaces.Utils.Enums (not available): notification severities.
namespace CalroVex.PublicInterfaces.Utils.Enums
{
    public enum NotificationLevel
    {
        Debug,
        NonFatalError
    }
}
