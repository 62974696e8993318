/*
 * Tags content as image, video, link or file, from 1, so zero matches none.
 */
namespace Dratavo.Friends.Enums
{
    public enum ContentTag
    {
        Image = 1,
        Video,
        Hyperlink,
        File
    }
}
