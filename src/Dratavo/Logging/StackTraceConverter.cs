/*
 * Turns a StackTrace into an array of readable frame strings for JSON logs. It can optionally
 * append the current call stack while dropping the frames that belong to the logging code itself.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;

namespace Dratavo.Logging
{
    internal class StackTraceConverter : LoggingConverter<StackTrace>
    {
        /// <summary>
        /// Frames whose declaring type is in this namespace count as logging internals and are
        /// trimmed from the captured call stack.
        /// </summary>
        static readonly string LoggingNamespace = typeof(Logger).Namespace;

        protected override void Write(JsonWriter writer, StackTrace st, JsonSerializer serializer)
        {
            serializer.Serialize(writer, GetFrames(st));
        }

        /// <summary>
        /// Without appendCallStack only st's frames are formatted. With it, the current stack is
        /// captured and its leading logging-namespace frames are counted. One more frame is skipped
        /// when st is given. Example: a stack of GetFrames, Logger.Error, App.Handle, App.Main
        /// gives toSkip 2, then 3 with st, leaving st's frames followed by App.Main.
        /// </summary>
        public static string[] GetFrames(StackTrace st, bool appendCallStack = false)
        {
            if (!appendCallStack)
            {
                return GetFrames(st, null, 0);
            }

            var callStack = new StackTrace(true);

            int toSkip = 0;
            for (var i = 0; i < callStack.FrameCount; ++i)
            {
                StackFrame frame = callStack.GetFrame(i);
                if (frame == null)
                {
                    break;
                }

                MethodBase method = frame.GetMethod();
                if (method == null)
                {
                    break;
                }

                Type type = method.DeclaringType;
                // Stops at the first frame outside the logging namespace, or at the first frame
                // whose frame, method or type is missing.
                if (type == null || type.Namespace != LoggingNamespace)
                {
                    break;
                }
                ++toSkip;
            }
            if (st != null)
            {
                ++toSkip;
            }

            return GetFrames(st, callStack, toSkip);
        }

        /// <summary>
        /// Lazily yields all of st's frames first, then callStack's frames from index toSkip
        /// onward. Either stack may be null.
        /// </summary>
        static IEnumerable<StackFrame> GetFrameIterator(StackTrace st, StackTrace callStack, int toSkip)
        {
            if (st != null)
            {
                int count = st.FrameCount;
                for (var i = 0; i < count; ++i)
                {
                    yield return st.GetFrame(i);
                }
            }

            if (callStack != null)
            {
                int count = callStack.FrameCount;
                for (var i = toSkip; i < count; ++i)
                {
                    yield return callStack.GetFrame(i);
                }
            }
        }

        static string[] GetFrames(StackTrace st, StackTrace callStack, int toSkip)
        {
            int count = st != null ? st.FrameCount : 0;
            int callCount = callStack != null ? callStack.FrameCount : 0;
            // The array is sized to match exactly what the iterator yields: st's frames plus the
            // call-stack frames after the skipped ones.
            int total = count + callCount - toSkip;

            // Once reading a file name throws, file lookup is turned off for the remaining frames
            // rather than retried.
            bool fileInfoAvailable = true;

            var stringBuilder = new StringBuilder();

            var frames = new string[total];
            int frameIndex = -1;
            foreach (StackFrame frame in GetFrameIterator(st, callStack, toSkip))
            {
                ++frameIndex;
                MethodBase method = frame != null ? frame.GetMethod() : null;
                // A null frame or an unresolvable method still takes a slot, as "???", so indices
                // stay aligned with the array.
                if (method == null)
                {
                    frames[frameIndex] = "???";
                    continue;
                }

                stringBuilder.Clear();

                Type type = method.DeclaringType;
                if (type != null)
                {
                    stringBuilder.Append(type.FullName);
                    stringBuilder.Append(".");
                }
                // Builds strings like "Ns.Type.Method[T](Int32,String)". Generic arguments and
                // parameter types use short names, and the type prefix is omitted when there is no
                // declaring type.
                stringBuilder.Append(method.Name);

                if (method is MethodInfo && ((MethodInfo)method).IsGenericMethod)
                {
                    Type[] genericArgs = ((MethodInfo)method).GetGenericArguments();
                    stringBuilder.Append("[");
                    stringBuilder.Append(string.Join(",", genericArgs.Select(a => a.Name)));
                    stringBuilder.Append("]");
                }

                stringBuilder.Append("(");
                ParameterInfo[] parameters = method.GetParameters();
                stringBuilder.Append(string.Join(",", parameters.Select(p => p.ParameterType != null ? p.ParameterType.Name : "<UnknownType>")));
                stringBuilder.Append(")");

                // File and line are appended only when the IL offset is known and a file name is
                // returned, for example " in Foo.cs:42".
                if (fileInfoAvailable && frame.GetILOffset() != StackFrame.OFFSET_UNKNOWN)
                {
                    string fileName = null;
                    try
                    {
                        fileName = frame.GetFileName();
                    }
                    catch (NotSupportedException)
                    {
                        fileInfoAvailable = false;
                    }
                    catch (SecurityException)
                    {
                        fileInfoAvailable = false;
                    }

                    if (fileName != null)
                    {
                        stringBuilder.AppendFormat(" in {0}:{1}", fileName, frame.GetFileLineNumber());
                    }
                }
                frames[frameIndex] = stringBuilder.ToString();
            }

            return frames;
        }
    }
}
