/*
 * Contract for converting any object into a requested destination model type.
 */
namespace Dratavo.Model.Mapping
{
    public interface IModelMapper
    {
        TDestinationModel Map<TDestinationModel>(object source);
    }
}
