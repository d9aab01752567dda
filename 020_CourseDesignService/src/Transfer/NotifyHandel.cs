/*
 * Signature of handlers that receive a transfer notification from a TransferFactory.
 */
using CourseDesign.Model.Transfer;

namespace CourseDesign.Service.Transfer
{
    public delegate void NotifyHandel(TransferFactory transferFactory, NotifyArgs args);
}
