/*
 * Keys for sorting a file list: name, size or update time.
 */
namespace SolreVia.Enum
{
    public enum FileSortType
    {
        FileName,
        FileSize,
        UpdateTime
    }
}
