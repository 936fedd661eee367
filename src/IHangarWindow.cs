/*
 * Hangar window contract: an index, a flag for whether it needs showing, check and open calls, and
 * a closed event.
 */
namespace DalriVex.FlatArmy
{
    #region using

    using System;

    #endregion

    public interface IHangarWindow
    {
        int Index { get; }

        bool IsNeedShow { get; }

        event Action<IHangarWindow> OnWindowClosed;

        void Check();
        void Open();
    }
}
