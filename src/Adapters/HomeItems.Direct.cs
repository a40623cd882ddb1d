/*
 * The direct half of HomeItems: learns once where the item cache, its per-owner dictionaries, the
 * furniture list, Data_Item and Furniture keep their fields, then reads those fields straight from
 * native memory instead of through a proxy object per entry. Each method gives what the proxy walk
 * beside it gives; any surprise in the memory calls GiveUp, which switches to the proxy walk for
 * good.
 */
using Il2CppInterop.Runtime;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using InfoPack.Core;

namespace InfoPack.Adapters
{
    internal sealed partial class HomeItems
    {
        // Scratch entry lists for the outer (owner) and the inner (instance) dictionaries.
        private readonly List<KeyValuePair<long, IntPtr>> _ownerEntries = new List<KeyValuePair<long, IntPtr>>();
        private readonly List<KeyValuePair<long, IntPtr>> _itemEntries = new List<KeyValuePair<long, IntPtr>>();

        /// <summary>
        /// Runs once. Direct reads are switched on only when every class and field was found.
        /// </summary>
        private void Learn(Il2CppSystem.Collections.Generic.Dictionary<long, Il2CppSystem.Collections.Generic.Dictionary<long, Data_Item>> cache)
        {
            if (_hasLearned)
                return;
            _hasLearned = true;

            _owners = RawDictionary.Learn(IL2CPP.il2cpp_object_get_class(cache.Pointer));
            _held = RawDictionary.Learn(Il2CppClassPointerStore<Il2CppSystem.Collections.Generic.Dictionary<long, Data_Item>>.NativeClassPtr);
            _furniture = RawList.Learn(Il2CppClassPointerStore<Il2CppSystem.Collections.Generic.List<Furniture>>.NativeClassPtr);
            _itemClass = Il2CppClassPointerStore<Data_Item>.NativeClassPtr;
            IntPtr furnitureClass = Il2CppClassPointerStore<Furniture>.NativeClassPtr;
            _ownerIdAt = RawDictionary.FieldOffset(_itemClass, "OwnerId");
            _itemCountAt = RawDictionary.FieldOffset(_itemClass, "ItemCount");
            _itemConfigIdAt = RawDictionary.FieldOffset(_itemClass, "ItemConfigId");
            _instanceIdAt = RawDictionary.FieldOffset(furnitureClass, "InstanceId");
            _agentConfigIdAt = RawDictionary.FieldOffset(furnitureClass, "AgentConfigId");

            _isDirect = _owners != null && _held != null && _furniture != null && _itemClass != IntPtr.Zero
                && _ownerIdAt > 0 && _itemCountAt > 0 && _itemConfigIdAt > 0 && _instanceIdAt > 0 && _agentConfigIdAt > 0;
        }

        /// <summary>The same storages as AddFurniture: each piece but the basket, with its catalogue id.</summary>
        private unsafe bool TryAddFurnitureDirect(IntPtr list, int basketId)
        {
            if (!_furniture.TryItems(list, out IntPtr items, out int size))
                return GiveUp("the furniture list");
            for (int i = 0; i < size; i++)
            {
                IntPtr piece = RawList.ItemAt(items, i);
                if (piece == IntPtr.Zero)
                    continue;
                int configId = *(int*)(piece + _agentConfigIdAt);
                if (basketId > 0 && configId == basketId)
                    continue;
                long instanceId = *(long*)(piece + _instanceIdAt);
                AddStorage(instanceId);
                _furnitureConfigIds[instanceId] = configId;
            }
            return true;
        }

        /// <summary>Records the held dictionary of each storage at home, for StacksIn.</summary>
        private bool TryFindHeldDirect()
        {
            if (!_owners.TryEntries(_cache!.Pointer, _ownerEntries))
                return GiveUp("the item cache");
            foreach ((long owner, IntPtr held) in _ownerEntries)
            {
                if (held != IntPtr.Zero && _homeIds.Contains(owner))
                    _heldByOwner[owner] = held;
            }
            return true;
        }

        /// <summary>The stacks of one held dictionary, as the proxy walk reads them.</summary>
        private unsafe bool TryAddStacksDirect(IntPtr held, List<HeldStack> into)
        {
            if (!_held.TryEntries(held, _itemEntries))
                return GiveUp("the items of a storage");
            foreach ((long _, IntPtr item) in _itemEntries)
            {
                if (item == IntPtr.Zero)
                    continue;
                if (IL2CPP.il2cpp_object_get_class(item) != _itemClass)
                    return GiveUp("the items of a storage");
                into.Add(new HeldStack(*(long*)(item + _ownerIdAt), *(int*)(item + _itemConfigIdAt), *(int*)(item + _itemCountAt)));
            }
            return true;
        }

        /// <summary>
        /// The catalogue id of an instance, searching every owner in turn; an instance held nowhere
        /// gives 0, as the proxy walk does.
        /// </summary>
        private unsafe bool TryConfigOfInstanceDirect(IntPtr cache, long itemId, out int id)
        {
            id = 0;
            if (!_owners.TryEntries(cache, _ownerEntries))
                return GiveUp("the item cache");
            foreach ((long _, IntPtr held) in _ownerEntries)
            {
                if (held == IntPtr.Zero)
                    continue;
                if (!_held.TryEntries(held, _itemEntries))
                    return GiveUp("the items of a storage");
                foreach ((long instance, IntPtr item) in _itemEntries)
                {
                    if (instance != itemId || item == IntPtr.Zero)
                        continue;
                    if (IL2CPP.il2cpp_object_get_class(item) != _itemClass)
                        return GiveUp("the items of a storage");
                    id = *(int*)(item + _itemConfigIdAt);
                    return true;
                }
            }
            return true;
        }
    }
}
