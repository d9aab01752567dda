/*
 * Contract for showing and hiding a download loading indicator.
 */
namespace SolreVia.Common.MobileFileUpload
{
    public interface IShowDownloadLoading
    {
        void ShowDownloadLoading();
        void HideDownloadLoading();
    }
}
