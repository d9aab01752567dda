/*
 * Contract for items with a fixed ID, a settable parent ID and a group flag.
 */
using System;

namespace SolreVia.CustomControls
{
    public interface IGroupable
    {
        Guid ID { get; }
        Guid ParentID { get; set; }
        bool IsGroup { get; set; }
    }
}
