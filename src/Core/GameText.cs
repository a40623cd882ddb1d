/*
 * Declares the game adapters for localized text looked up by id, and for listing home storages and
 * their held stacks.
 */
using System.Collections.Generic;

namespace InfoPack.Core
{
    public interface IGameText
    {
        string Description(int itemId);
        string ItemName(int itemId);
        string FurnitureName(int furnitureId);
        string PlaceName(int placeId);
        string LocalText(string key);
        bool IsChinese();
    }

    public interface IHomeItems
    {
        IReadOnlyList<long> HomeStorageIds();
        /// <summary>
        /// Writes into the caller's list instead of returning a new one.
        /// </summary>
        void StacksIn(long storageId, List<HeldStack> into);
    }
}
