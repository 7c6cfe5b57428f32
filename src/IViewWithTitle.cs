/*
 * Contract for a view that exposes a read-only title string.
 */
namespace SIDIIN
{
    public interface IViewWithTitle
    {
        string Title { get; }
    }
}
