/*
 * Gives a list view the height of each item by index.
 */
namespace VELVEREN.Controller
{
    public interface ListViewControllerDelegate
    {
        float ListItemHeightAt(int index);
    }
}
