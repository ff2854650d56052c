/*
 * Searches the portal graph for a route between two portals, expanding portals in order of
 * accumulated distance. The open list is kept sorted ascending by distance through binary
 * insertion and its head is taken each step; the isInOpenList and isInCloseList flags on Portal
 * form the shared state, and Clear resets them on every portal touched before Calculate returns so
 * the next search starts clean. Distances grow from whatever fromPortal.distance holds, which this
 * class does not set.
 */
using System; 
using System.Collections.Generic;
using UnityEngine;
namespace Horizon.PathFinding
{
    public class PStar
    {
        public PStar()
        {
        }

        private List<Portal> _openList = new List<Portal>();
        private List<Portal> _closeList = new List<Portal>();

        /// <summary>
        /// Returns true when the search reached toPortal, false when no chain of free portals leads
        /// to it.
        /// </summary>
        public bool Calculate(Portal fromPortal, Portal toPortal)
        {
            _openList.Add(fromPortal);
            fromPortal.isInOpenList = true;
            
            Portal currentPortal = null;
            // The loop does not stop on reaching toPortal; it runs until the open list is empty.
            while (_openList.Count != 0)
            {
                currentPortal = _openList[0];
                // A type 1 or free head is expanded; an occupied real head is closed unexpanded.
                if ((currentPortal.type == 1 || !currentPortal.isIn))
                {
                    _openList.RemoveAt(0);

                    _closeList.Add(currentPortal);
                    currentPortal.isInCloseList = true;

                    // Ordinary neighbours are followed only when unoccupied; temporary neighbours
                    // are followed only when they are the start or the goal.
                    int count = currentPortal.neighbors.Count;
                    for (int i = 0; i < count; i++)
                    {
                        Portal neighbor = currentPortal.neighbors[i];
                        if (!neighbor.isIn)
                        {
                            DealWithNeighbor(currentPortal, neighbor);
                        }
                    }

                    int tempCount = currentPortal.tempNeighbors.Count;
                    for (int i = 0; i < tempCount; i++)
                    {
                        Portal neighbor = currentPortal.tempNeighbors[i];
                        if (neighbor == toPortal || neighbor == fromPortal)
                        {
                            DealWithNeighbor(currentPortal, neighbor);
                        }

                    }
                }
                else
                {
                    _openList.RemoveAt(0);
                    _closeList.Add(currentPortal);
                }
            }

            // isInOpenList stays true after a portal moves to the close list, so this flag records
            // whether toPortal was ever reached; it must be read before Clear resets it.
            bool isReached = toPortal.isInOpenList;
            Clear();
            if (!isReached)
            {
                return false;
            }
            return true;
        }

        private void DealWithNeighbor(Portal currentPortal, Portal neighbor)
        {
            // A line registered with World is preferred, otherwise the current portal supplies
            // one; its distance is read before line.Clear is called.
            PortalLine line = World.GetInstance().GetPortalLine(currentPortal, neighbor);
            if (line == null)
            {
                line = currentPortal.GetPortalLine(neighbor);
            }
            float value = currentPortal.distance + line.distance;

            line.Clear();
            // Relaxation: a seen neighbour is updated only on a strictly shorter distance, and one
            // still in the open list moves to its new slot.
            if (neighbor.isInOpenList)
            {
                if (neighbor.distance > value)
                {
                    neighbor.distance = value;
                    neighbor.parent = currentPortal;
                    // Remove fails for a portal already closed, so a closed portal gets its
                    // distance and parent updated but is not expanded again.
                    if (_openList.Remove(neighbor))
                    {
                        AddPortalIntoOpenList(neighbor);
                    }
                }
            }
            else
            {
                neighbor.distance = value;
                neighbor.parent = currentPortal;

                AddPortalIntoOpenList(neighbor);
                neighbor.isInOpenList = true;
            }
        }

        /// <summary>
        /// Binary insertion keeping ascending distance: for distances [1, 3, 5] and a new 4, middle
        /// 1 gives left 2, middle 2 gives right 1, and the portal goes in at index 2. An equal
        /// distance inserts at the matching slot, and an empty list leaves left at 0 and appends.
        /// </summary>
        private void AddPortalIntoOpenList(Portal portal)
        {
            portal.isInOpenList = true;
            int right = _openList.Count - 1;
            int left = 0;
            int middle = 0;
            // A one-element list is handled directly: the new portal goes after it unless its
            // distance is smaller.
            if (right == 0)
            {
                if (_openList[0].distance <= portal.distance)
                {
                    _openList.Add(portal);
                }
                else
                {
                    _openList.Insert(0, portal);
                }
                return;
            }

            while (left <= right)
            {
                middle = (left + right) / 2;
                if (_openList[middle].distance > portal.distance)
                {
                    right = middle - 1;
                }
                else if (_openList[middle].distance < portal.distance)
                {
                    left = middle + 1;
                }
                else
                {
                    left = right = middle;
                    break;
                }
            }

            if (_openList.Count <= left)
            {
                _openList.Add(portal);
            }
            else
            {
                _openList.Insert(left, portal);
            }
        }

        private void Clear()
        {
            for (int i = 0; i < _closeList.Count; i++)
            {
                _closeList[i].isInCloseList = false;
                _closeList[i].isInOpenList = false;
            }

            for (int i = 0; i < _openList.Count; i++)
            {
                _openList[i].isInCloseList = false;
                _openList[i].isInOpenList = false;
            }

            _openList.Clear();
            _closeList.Clear();
        }
    }

}
