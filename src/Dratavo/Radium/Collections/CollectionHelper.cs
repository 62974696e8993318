/*
 * Helpers for collection change notifications: cached event args for Count, indexer and reset
 * changes, a filter that reports only count-changing events, a signed item-count delta, and index
 * shifting of change args. Offset copies an args object through a delegate that GenerateIL builds
 * once when the class is initialized. That delegate emits IL which memberwise-clones the args and
 * overwrites its two private starting-index fields. If building it throws, CloneAndOffsetFallback
 * is used instead, which rebuilds the args through public constructors.
 */
using Dratavo.Logging;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Reflection.Emit;

namespace Dratavo.Radium.Collections
{
    public static class CollectionHelper
    {
        /// <summary>
        /// <see cref="PropertyChangedEventArgs" /> for the Count property of <see cref="System.Collections.Specialized.INotifyCollectionChanged"/>-related classes.
        /// </summary>
        internal static readonly PropertyChangedEventArgs CountChangedArgs = new PropertyChangedEventArgs("Count");

        /// <summary>
        /// <see cref="PropertyChangedEventArgs" /> for a change of the indexer.
        /// </summary>
        internal static readonly PropertyChangedEventArgs ItemsChangedArgs = new PropertyChangedEventArgs("Item[]");

        /// <summary>
        /// <see cref="NotifyCollectionChangedEventArgs" /> for a collection reset.
        /// </summary>
        internal static readonly NotifyCollectionChangedEventArgs CollectionResetArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

        /// <summary>
        /// Shared by every Offset call; it holds either the emitted clone method or
        /// CloneAndOffsetFallback.
        /// </summary>
        private static readonly CloneAndOffset CloneAndOffsetImpl = GenerateIL();

        public static void CountChanged(this INotifyCollectionChanged collection, EventHandler handler)
        {
            collection.CollectionChanged += (s, e) =>
            {
                // Only Add, Remove and Reset can change the item count, so Replace and Move never
                // reach the handler.
                if (e.Action == NotifyCollectionChangedAction.Add ||
                    e.Action == NotifyCollectionChangedAction.Remove ||
                    e.Action == NotifyCollectionChangedAction.Reset)
                {
                    handler(s, EventArgs.Empty);
                }
            };
        }

        public static int CountDelta(this NotifyCollectionChangedEventArgs e)
        {
            // Example: a Replace of one item has one old and one new item, giving 0, and an Add of
            // three gives 3. Reset carries neither list, so it gives 0 even if the count changed.
            int before = e.OldItems != null ? e.OldItems.Count : 0;
            return (e.NewItems != null ? e.NewItems.Count : 0) - before;
        }

        public static T Offset<T>(this T args, int offset)
             where T : NotifyCollectionChangedEventArgs
        {
            int oldIndex = args.OldStartingIndex;
            // A negative starting index means no position is given, so it is left alone. With
            // offset 5, an Add at NewStartingIndex 2 becomes 7 while its OldStartingIndex of -1
            // stays -1.
            if (oldIndex >= 0)
                oldIndex += offset;

            int newIndex = args.NewStartingIndex;
            if (newIndex >= 0)
                newIndex += offset;

            return (T)CloneAndOffsetImpl(args, oldIndex, newIndex);
        }

        private static CloneAndOffset GenerateIL()
        {
            try
            {
                MethodInfo cloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo oldIndexField = typeof(NotifyCollectionChangedEventArgs).GetField("_oldStartingIndex", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo newIndexField = typeof(NotifyCollectionChangedEventArgs).GetField("_newStartingIndex", BindingFlags.Instance | BindingFlags.NonPublic);
                // The method is owned by NotifyCollectionChangedEventArgs and skips visibility
                // checks, so the emitted code may call the protected MemberwiseClone and write the
                // private fields.
                var method = new DynamicMethod("_OffsetIL", typeof(NotifyCollectionChangedEventArgs),
                    new Type[] { typeof(NotifyCollectionChangedEventArgs), typeof(int), typeof(int) }, typeof(NotifyCollectionChangedEventArgs), true);
                ILGenerator gen = method.GetILGenerator();
                gen.Emit(OpCodes.Ldarg_0);
                gen.Emit(OpCodes.Callvirt, cloneMethod);
                // The two Dup instructions leave three references to the clone. The first two are
                // used by the Stfld instructions for the old and new index, and the third is
                // returned.
                gen.Emit(OpCodes.Dup);
                gen.Emit(OpCodes.Dup);
                gen.Emit(OpCodes.Ldarg_1);
                gen.Emit(OpCodes.Stfld, oldIndexField);
                gen.Emit(OpCodes.Ldarg_2);
                gen.Emit(OpCodes.Stfld, newIndexField);
                gen.Emit(OpCodes.Ret);
                return (CloneAndOffset)method.CreateDelegate(typeof(CloneAndOffset));
            }
            catch (Exception ex)
            {
                // Any exception while looking up the members or emitting the IL ends here and is
                // logged, and the fallback is returned.
                Logger.Error(ex, "Failed to generate IL for CloneAndOffset", null);
            }

            return CloneAndOffsetFallback;
        }
        private delegate NotifyCollectionChangedEventArgs CloneAndOffset(NotifyCollectionChangedEventArgs args, int oldIndex, int newIndex);

        private static NotifyCollectionChangedEventArgs CloneAndOffsetFallback(NotifyCollectionChangedEventArgs args, int oldIndex, int newIndex)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, args.NewItems, newIndex);
                case NotifyCollectionChangedAction.Remove:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, args.OldItems, oldIndex);
                case NotifyCollectionChangedAction.Replace:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, args.NewItems, args.OldItems, newIndex);
                case NotifyCollectionChangedAction.Move:
                    // The Move constructor takes the new index before the old one; any action not
                    // listed, including Reset, yields a fresh Reset args.
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, args.NewItems, newIndex, oldIndex);
                default:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            }
        }
    }
}
