/*
 * Declares a binding source whose latest value arrives as a Task, alongside the inherited
 * ValueChanged event.
 */
using System.Threading.Tasks;

namespace Dratavo.Bindings
{
    public interface IAsyncBindingSource<T> : IBindingSourceBase<T>
    {
        Task<T> LatestValue { get; }
    }
}
