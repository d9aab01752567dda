/*
 * Contract for objects that expose a read-write selected flag.
 */
namespace SolreVia.CustomControls
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
