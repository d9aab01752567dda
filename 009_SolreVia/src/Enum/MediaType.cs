/*
 * Media kinds a value can be: picture, video or text.
 */
namespace SolreVia.Enum
{
    public enum MediaType
    {
        picture,
        video,
        text
    }
}
