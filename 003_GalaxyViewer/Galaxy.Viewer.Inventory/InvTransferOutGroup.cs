/*
 * Prepares a set of inventory entities, keyed by ID, for an outgoing transfer. Assessment counts
 * items lacking transfer or copy permission and prunes folders with no child in the set. It
 * repeats until a pass removes nothing, because removing a folder can leave its parent empty.
 * RemoveEntity deletes one entry and, for folders, the entries gathered through Manager.Inventory.
 * The dictionary passed to the constructor is the same object modified here, so callers see every
 * removal.
 */
using System;
using System.Collections.Generic;

namespace Galaxy.Viewer.Inventory
{
    internal class InvTransferOutGroup
    {
        internal Dictionary<Guid, IInventoryEntity> InventoryList;
        internal int NoTrans;
        internal int NoCopy;
        internal bool ItemsRemoved;

        internal InvTransferOutGroup(Dictionary<Guid, IInventoryEntity> group)
        {
            InventoryList = group;
        }

        /// <summary>
        /// ItemsRemoved is reset only here, so after assessment it tells whether any pass pruned an
        /// empty folder.
        /// </summary>
        internal void StartAssessment()
        {
            ItemsRemoved = false;
            AssessGroup();
        }

        /// <summary>
        /// Counts are reset on every pass, so the final values reflect the pruned set. An item
        /// lacking both permissions is counted only in NoTrans. Removals are queued and applied
        /// after the loop because changing a Dictionary during foreach throws. Example: folder A
        /// holding only empty folder B; pass one removes B, pass two removes A, pass three removes
        /// nothing and stops.
        /// </summary>
        private void AssessGroup()
        {
            List<Guid> RemoveQueue = new();

            NoTrans = 0;
            NoCopy = 0;
            foreach (IInventoryEntity entity in this.InventoryList.Values)
            {
                if (entity is InventoryItem)
                {
                    if (entity.Perms.EffectiveTrans == false)
                    {
                        NoTrans++;
                    }
                    else if (entity.Perms.EffectiveCopy == false)
                    {
                        NoCopy++;
                    }
                }
                else
                {
                    bool IsEmpty = true;
                    // Each folder scans the whole set for a child, so a pass costs time
                    // proportional to the number of folders times the set size.
                    foreach (IInventoryEntity AssessEntity in InventoryList.Values)
                    {
                        if (AssessEntity.ParentFolderID == entity.InvID)
                        {
                            IsEmpty = false;
                            break;
                        }
                    }
                    if(IsEmpty)
                    {
                        RemoveQueue.Add(entity.InvID);
                    }
                }
            }
            if(RemoveQueue.Count > 0)
            {
                this.ItemsRemoved = true;

                foreach (Guid entityID in RemoveQueue)
                {
                    InventoryList.Remove(entityID);
                }
                AssessGroup();
            }
        }

        /// <summary>
        /// Returns false when the ID is not in the set. For a folder, RemoveList and InventoryList
        /// are passed to RecursiveForwardGrouping, and every key RemoveList holds afterwards is
        /// removed from the set.
        /// </summary>
        internal bool RemoveEntity(Guid entityID)
        {
            if (this.InventoryList.ContainsKey(entityID) == true)
            {
                IInventoryEntity entity = InventoryList[entityID];

                Dictionary<Guid, IInventoryEntity> RemoveList = new();
                RemoveList.Add(entityID, entity);

                if (entity is InventoryFolder)
                {
                    Manager.Inventory.RecursiveForwardGrouping(entityID, ref InventoryList, ref RemoveList);
                }
                if(RemoveList.Count > 0)
                {
                    foreach (Guid keyid in RemoveList.Keys)
                    {
                        InventoryList.Remove(keyid);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
