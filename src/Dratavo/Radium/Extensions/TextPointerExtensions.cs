/*
 * Converts between WPF text positions and content offsets, where each text character and each
 * embedded element counts as one unit and element start and end tags count as nothing. These
 * offsets are what SavedTextPointer stores and later turns back into a position within a range, so
 * GetContentOffsetToPosition and the three-argument GetPositionAtContentOffset must keep this
 * counting rule the same. GetNextWordBoundary uses the same offsets to move inside a text run.
 */
namespace Dratavo.Radium.Extensions
{
    using System.Windows;
    using System.Windows.Documents;

    /// <summary>
    /// Provides functionality around text pointers.
    /// </summary>
    public static class TextPointerExtensions
    {
        /// <summary>
        /// Returns a saved text pointer.
        /// </summary>
        /// <param name="p">The pointer.</param>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        public static SavedTextPointer Save(this TextPointer p, TextRange range)
        {
            // Positions equal to the range's start or end become shared markers, so they come back
            // as the range's start or end even after its content changes.
            return SavedTextPointer.Get(p, range);
        }

        /// <summary>
        /// Returns the object's document.
        /// </summary>
        /// <param name="p">The pointer.</param>
        /// <returns></returns>
        public static DependencyObject Document(this TextPointer p)
        {
            var result = p.Parent;
            // Climbs past every TextElement and returns the first ancestor that is not one, or
            // p.Parent directly if it is not one.
            while (result is TextElement)
            {
                result = ((TextElement)result).Parent;
            }

            return result;
        }

        /// <summary>
        /// Returns a content offset to a given position.
        /// </summary>
        /// <param name="p">The pointer.</param>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        public static int GetContentOffsetToPosition(this TextPointer p, TextPointer position)
        {
            // Swaps the pointers so the walk always goes forward, and the sign puts the direction
            // back into the result.
            var sign = 1;
            if (p.CompareTo(position) > 0)
            {
                var temp = p;
                p = position;
                position = temp;
                sign = -1;
            }

            var offset = 0;
            while (p != null && p.CompareTo(position) < 0)
            {
                // Adds whole text runs and one unit per embedded element; element tags add
                // nothing.
                switch (p.GetPointerContext(LogicalDirection.Forward))
                {
                    case TextPointerContext.Text:
                        offset += p.GetTextRunLength(LogicalDirection.Forward);
                        break;

                    case TextPointerContext.EmbeddedElement:
                        offset++;
                        break;
                }

                p = p.GetNextContextPosition(LogicalDirection.Forward);
            }

            // Stepping past position means position lay inside the last text run counted, so the
            // part of that run after position is taken off. For example, with position after "he"
            // in "hello", 5 is added, then 3 is taken off, giving 2.
            if (p != null && p.CompareTo(position) != 0) 
            {
                offset -= position.GetTextRunLength(LogicalDirection.Forward);
            }

            return sign * offset;
        }

        /// <summary>
        /// Gets the position at content offset.
        /// </summary>
        /// <param name="p">The pointer.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        public static TextPointer GetPositionAtContentOffset(this TextPointer p, int offset)
        {
            // Reads the offset along p's own logical direction, so for a backward pointer it is
            // negated.
            return GetPositionAtContentOffset(p, p.LogicalDirection == LogicalDirection.Forward ? offset : -offset, p.LogicalDirection);
        }

        /// <summary>
        /// Gets the position at content offset.
        /// </summary>
        /// <param name="p">The pointer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="direction">The direction.</param>
        /// <returns></returns>
        public static TextPointer GetPositionAtContentOffset(this TextPointer p, int offset, LogicalDirection direction)
        {
            var sign = LogicalDirection.Forward;
            if (offset < 0)
            {
                sign = LogicalDirection.Backward;
                offset = -offset;
            }

            // Steps by whole runs, so offset can end up negative when the target lies inside the
            // last run crossed.
            while (p != null && offset > 0)
            {
                switch (p.GetPointerContext(sign))
                {
                    case TextPointerContext.Text:
                        offset -= p.GetTextRunLength(sign);
                        break;

                    case TextPointerContext.EmbeddedElement:
                        offset--;
                        break;
                }

                p = p.GetNextContextPosition(sign);
            }

            if (p != null)
            {
                // Steps back by the overshoot inside that run. For example, with offset 2 and run
                // "hello", offset becomes -3 and the pointer moves back 3 characters to after
                // "he". The result is null if the walk ran off the content.
                p = p.GetPositionAtOffset(sign == LogicalDirection.Forward ? offset : -offset, direction);
            }

            return p;
        }

        /// <summary>
        /// Gets the next word boundary.
        /// </summary>
        /// <param name="p">The pointer.</param>
        /// <param name="direction">The direction.</param>
        /// <returns></returns>
        public static TextPointer GetNextWordBoundary(this TextPointer p, LogicalDirection direction)
        {
            if (p.LogicalDirection != direction)
            {
                // Moves one unit along p's own direction, and keeps p if that runs off the
                // content.
                p = GetPositionAtContentOffset(p, 1) ?? p;
            }

            var sign = direction == LogicalDirection.Forward ? 1 : -1;
            var firstPass = true;
            bool wasWhiteSpace = false;
            var result = p;
            while (p != null)
            {
                switch (p.GetPointerContext(direction))
                {
                    case TextPointerContext.Text:
                        var text = p.GetTextInRun(direction);
                        var index = direction == LogicalDirection.Forward ? 0 : text.Length - 1;
                        for (var i = 0; i < text.Length; i++)
                        {
                            var c = text[index + sign * i];
                            var isWhiteSpace = char.IsWhiteSpace(c);
                            // The first character sets the class to leave. The first character
                            // whose whitespace class differs from it ends the scan. For "ab cd"
                            // going forward, the boundary comes before the space, at i = 2.
                            if (firstPass)
                            {
                                wasWhiteSpace = !isWhiteSpace;
                                firstPass = false;
                            }
                            else if (wasWhiteSpace == isWhiteSpace)
                            {
                                // i counts from p's side of the current run, so sign * i gives the
                                // boundary position.
                                return GetPositionAtContentOffset(p, sign * i, direction);
                            }
                        }
                        break;

                    case TextPointerContext.EmbeddedElement:
                        // An embedded element at the start is stepped over. One found later marks
                        // the boundary just before it.
                        if (firstPass)
                        {
                            p = GetPositionAtContentOffset(p, sign, direction) ?? p;
                        }
                        return p;

                    default:
                        break;
                }

                // Keeps the last position reached, which is returned when the content ends without
                // a boundary.
                result = p;
                p = p.GetNextContextPosition(direction);
            }

            return result;
        }
    }
}
