using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dratavo.Radium.Html.Mirror
{
    /// <summary>
    /// A method marked [MirroredMethod], found by MirroredMethodCache.
    /// </summary>
    public class MirroredMethodInfo
    {
        public MirroredMethodInfo(MethodInfo method)
        {
            Method = method;
        }

        public MethodInfo Method { get; private set; }

        public string Name { get { return Method.Name; } }
    }

    /// <summary>
    /// The mirrored methods of one type, looked up by name (overloads share a name).
    /// </summary>
    public class CachedMethodInfos : IEnumerable<MirroredMethodInfo>
    {
        private readonly MirroredMethodInfo[] _methods;

        public CachedMethodInfos(IEnumerable<MirroredMethodInfo> methods)
        {
            _methods = methods.ToArray();
        }

        public IEnumerable<MirroredMethodInfo> this[string name]
        {
            get { return _methods.Where(m => m.Name == name); }
        }

        public IEnumerator<MirroredMethodInfo> GetEnumerator()
        {
            return ((IEnumerable<MirroredMethodInfo>)_methods).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
