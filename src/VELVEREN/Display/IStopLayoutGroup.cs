/*
 * Exposes one call that runs a layout on demand.
 */
using UnityEngine;

namespace VELVEREN.Display
{
    public interface IStopLayoutGroup
    {
        void Layout();
    }
}
