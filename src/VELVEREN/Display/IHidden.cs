/*
 * Read and write flag for whether an object is hidden.
 */
namespace VELVEREN.Display
{
    public interface IHidden
    {
        bool isHidden { get; set; }
    }
}
