namespace Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common
{
    /// <summary>
    /// A request to a desktop service, read with <see cref="BaseRequest{T}.FromJson"/>.
    /// </summary>
    public class BaseServiceRequest<T> : BaseRequest<T>
        where T : class, new()
    {
    }
}
