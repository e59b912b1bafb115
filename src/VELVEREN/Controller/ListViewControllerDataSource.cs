/*
 * Gives a list view its item count and prepares or releases item objects by index.
 */
using UnityEngine;

namespace VELVEREN.Controller
{
    public interface ListViewControllerDataSource
    {
        int listItemCount { get; }
        GameObject PrepareListItemAt(int index);
        void ReleaseListItemAt(int index, GameObject cell);
    }
}
