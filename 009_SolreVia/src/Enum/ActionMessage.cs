/*
 * Two messages, one to hide the toolbar and one to show it.
 */
namespace SolreVia.Enum
{
    public enum ActionMessage
    {
        HidenToolbar,
        ShowToolbar
    }
}
