/*
 * Lets a type estimate the height its content would take when laid out in a given width.
 */
namespace Dratavo.Common.Interfaces
{
    public interface IHeightMeasurer
    {
        double GetEstimatedHeight(double availableWidth);
    }
}
