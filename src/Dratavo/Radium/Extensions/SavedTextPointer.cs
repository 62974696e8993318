namespace Dratavo.Radium.Extensions
{
    using System.Windows.Documents;

    /// <summary>
    /// Saves a given position. Preserves its content offset from the beginning of the content.
    /// </summary>
    public class SavedTextPointer
    {
        /// <summary>
        /// Defines a <see cref="SavedTextPointer"/> statically.
        /// </summary>
        public static readonly SavedTextPointer Start;

        /// <summary>
        /// Defines a <see cref="SavedTextPointer"/> statically.
        /// </summary>
        public static readonly SavedTextPointer End;

        /// <summary>
        /// Defines the <see cref="Offset"/>.
        /// </summary>
        private readonly int offset;

        /// <summary>
        /// Defines the <see cref="LogicalDirection"/>.
        /// </summary>
        private readonly LogicalDirection direction;

        /// <summary>
        /// Initializes static members of the <see cref="SavedTextPointer"/> class.
        /// </summary>
        static SavedTextPointer()
        {
            // Start and End are sentinels compared by reference in Restore. They map to the range
            // edges however the content changes.
            Start = new SavedTextPointer(0, LogicalDirection.Forward);
            // The offset int.MaxValue is never used to walk content, because Restore returns
            // range.End for this instance.
            End = new SavedTextPointer(int.MaxValue, LogicalDirection.Backward);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SavedTextPointer"/> class.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="direction">The direction.</param>
        private SavedTextPointer(int offset, LogicalDirection direction)
        {
            this.offset = offset;
            this.direction = direction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SavedTextPointer"/> class.
        /// </summary>
        /// <param name="contentStart">The content start.</param>
        /// <param name="toSave">To save.</param>
        private SavedTextPointer(TextPointer contentStart, TextPointer toSave)
        {
            // The offset counts text characters plus one per embedded element from the range
            // start. Structural element boundaries are not counted.
            this.offset = TextPointerExtensions.GetContentOffsetToPosition(contentStart, toSave);
            this.direction = toSave.LogicalDirection;
        }

        /// <summary>
        /// Gets the <see cref="SavedTextPointer"/> by text pointer and text range.
        /// </summary>
        /// <param name="p">The pointer.</param>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        public static SavedTextPointer Get(TextPointer p, TextRange range)
        {
            // A pointer at either range edge is saved as a sentinel, so it restores to the edge
            // even after text is inserted there.
            if (p.CompareTo(range.Start) == 0)
            {
                return Start;
            }

            if (p.CompareTo(range.End) == 0)
            {
                return End;
            }

            return new SavedTextPointer(range.Start, p);
        }

        /// <summary>
        /// Gets the content offset from the beginning of content.
        /// </summary>
        public int Offset
        {
            get
            {
                return this.offset;
            }
        }

        /// <summary>
        /// Gets the logical direction when created by calling save.
        /// </summary>
        public LogicalDirection Direction
        {
            get
            {
                return this.direction;
            }
        }

        /// <summary>
        /// Returns pointer restored by the specified range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        public TextPointer Restore(TextRange range)
        {
            // This is a reference comparison against the shared sentinels. A separately built
            // pointer with offset 0 does not count.
            if (this == Start)
            {
                return range.Start;
            }
            if (this == End)
            {
                return range.End;
            }

            // The offset is walked forward from the current range start and keeps the saved
            // direction.
            return TextPointerExtensions.GetPositionAtContentOffset(range.Start, this.offset, this.direction);
        }
    }
}
