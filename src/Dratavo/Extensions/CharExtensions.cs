/*
 * Classifies a character as non-Latin when its code exceeds 255.
 */
namespace Dratavo.Extensions
{
    public static class CharExtensions
    {
        private const int kMaxAnsiCode = 255;

        public static bool IsNonLatinChar(this char c)
        {
            return (c > kMaxAnsiCode);
        }
    }
}
