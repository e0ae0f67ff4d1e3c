/*
 * Builds an inhibit tree in which each node is an alarm entry for one channel, with its children
 * in ascending channel order. A node flagged as inhibitor holds the channels it inhibits, and
 * these may be inhibitors in turn; AlarmServer owns a root node with channel 0 whose children are
 * the top-level entries. Inserts, removals and searches recurse through the tree, while flattening
 * into ALARMDATARECORD arrays uses a write index and a depth counter that are static and shared by
 * all instances. ResetGlobalIndex must therefore come before each flattening walk, and only one
 * walk can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalleLor.Global;

using ZalleLor.DotNet.IOServer.Channels;

namespace ZalleLor.DotNet.IOServer.Alarms
{
    public class InhibitList : AlarmEntry
    {
        /// <summary>
        /// A new node starts as a non-inhibitor with time stamp 1 and no children.
        /// </summary>
        public InhibitList(uint i_uiChannelNr)
        {
            this.m_tpaInhibit = new List<InhibitList>();
            this.m_tpaInhibit.Clear();
            this.m_bInhibitor = false;
            this.m_uiChannel = i_uiChannelNr;
            this.m_ullTimeStamp = 1;
        }

        ~InhibitList()
        {
            IOServerApp mssApp = IOServerApp.Instance;
        }

        /// <summary>
        /// Searches the tree depth first for the node of i_uiInhibitor, adds a leaf for
        /// i_uiChannelNr under it in channel order and flags that node as inhibitor. Returns false
        /// when no node for the inhibitor exists, leaving the caller to create one. A channel
        /// already under that inhibitor is not added again.
        /// </summary>
        public bool AddInhibitorSetup(uint i_uiChannelNr, uint i_uiInhibitor)
        {
			for (int i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                InhibitList pEntry = this.m_tpaInhibit[i];

                if (pEntry.m_uiChannel == i_uiInhibitor)
                {
                    pEntry.AddOrderly(i_uiChannelNr);
                    pEntry.m_bInhibitor = true;
                    return true;
                }
                else
                {
                    if (pEntry.AddInhibitorSetup(i_uiChannelNr, i_uiInhibitor))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same walk, but hangs an existing node with its subtree under the found inhibitor instead
        /// of a new leaf; there is no check for a child already holding that channel.
        /// </summary>
        public bool AddInhibitorSetup(uint i_uiChannelNr, uint i_uiInhibitor, InhibitList i_pInhList)
        {
			for (int i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                InhibitList pEntry = this.m_tpaInhibit[i];

                if (pEntry.m_uiChannel == i_uiInhibitor)
                {
                    pEntry.AddOrderly(i_pInhList);
                    pEntry.m_bInhibitor = true;
                    return true;
                }
                else
                {
                    if (pEntry.AddInhibitorSetup(i_uiChannelNr, i_uiInhibitor, i_pInhList))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts a new leaf before the first child with a higher channel number, or appends it; a
        /// child with the same number ends the call with no change. Example: children 3, 7 and 9
        /// with channel 8 give 3, 7, 8 and 9.
        /// </summary>
        public void AddOrderly(uint i_uiChannelNr)
        {
            int i;
            int iPosInsert = -1;

            for (i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                InhibitList pEntry = this.m_tpaInhibit[i];

                if (pEntry.m_uiChannel == i_uiChannelNr)
                {
                    return;
                }
                else
                {
                    if (pEntry.m_uiChannel > i_uiChannelNr)
                    {
                        iPosInsert = i;
                        break;
                    }
                }
            }

            if (iPosInsert < 0)
            {
                this.m_tpaInhibit.Add(new InhibitList(i_uiChannelNr));
            }
            else
            {
                this.m_tpaInhibit.Insert(iPosInsert, new InhibitList(i_uiChannelNr));
            }
        }

        /// <summary>
        /// Places the given node by its channel number in the same way, without looking for a child
        /// that already has that number.
        /// </summary>
        public void AddOrderly(InhibitList i_pInhList)
        {
			int i;
            int iPosInsert = -1;

            for (i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                if ((this.m_tpaInhibit[i].m_uiChannel > i_pInhList.m_uiChannel))
                {
                    iPosInsert = i;
                    break;
                }
            }

			if (iPosInsert < 0)
            {
                this.m_tpaInhibit.Add(i_pInhList);
            }
            else
            {
                this.m_tpaInhibit.Insert(iPosInsert, i_pInhList);
            }
        }

        /// <summary>
        /// Creates a new inhibitor node for i_uiInhibitor at its sorted place without looking for
        /// an existing one, and puts i_uiChannelNr under it; AlarmServer calls it only after the
        /// tree walk found no node for the inhibitor.
        /// </summary>
        public void AddOrderly(uint i_uiChannelNr, uint i_uiInhibitor)
        {
			int i;
			int iPosInsert = -1;

			for (i = 0; i < this.m_tpaInhibit.Count; i++)
			{
				if ((this.m_tpaInhibit[i].m_uiChannel > i_uiInhibitor))
				{
					iPosInsert = i;
					break;
				}
			}

			if (iPosInsert < 0)
			{
				this.m_tpaInhibit.Add(new InhibitList(i_uiInhibitor));
				// An append leaves iPosInsert at -1, so it is pointed at the new last slot before
				// the node is read back.
				iPosInsert = this.m_tpaInhibit.Count - 1;
			}
			else
			{
				this.m_tpaInhibit.Insert(iPosInsert, new InhibitList(i_uiInhibitor));
			}
			InhibitList pInhList = this.m_tpaInhibit[iPosInsert];
			pInhList.m_bInhibitor = true;
			pInhList.AddOrderly(i_uiChannelNr);
		}

        /// <summary>
        /// Like the overload above, but puts a detached node with its subtree under the new
        /// inhibitor instead of a single leaf.
        /// </summary>
        public void AddOrderly(uint i_uiInhibitor, InhibitList i_pInhList)
        {
            int i;
            int iPosInsert = -1;

            for (i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                if ((this.m_tpaInhibit[i].m_uiChannel > i_uiInhibitor))
                {
                    iPosInsert = i;
                    break;
                }
            }

            if (iPosInsert < 0)
            {
                this.m_tpaInhibit.Add(new InhibitList(i_uiInhibitor));
                iPosInsert = this.m_tpaInhibit.Count - 1;
            }
            else
            {
                this.m_tpaInhibit.Insert(iPosInsert, new InhibitList(i_uiInhibitor));
            }

            InhibitList pInhList = this.m_tpaInhibit[iPosInsert];

			pInhList.m_bInhibitor = true;
			pInhList.AddOrderly(i_pInhList);
        }

        /// <summary>
        /// The whole tree is walked: leaf channels are checked against the data server, and a
        /// channel that is missing or not active is removed; inhibitor nodes are kept.
        /// </summary>
        public void CheckForDeletedChannelsInList()
        {
			DataServer pDataServer = IOServerApp.Instance.m_pDataServer;

            for (int i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                InhibitList pilList = this.m_tpaInhibit[i];

                if (pilList == null)
                {
                    continue;
                }

                if (pilList.m_bInhibitor == false)
                {
                    Channel rChannel = pDataServer.GetLocationChannel(pilList.m_uiChannel);

                    if ((rChannel == null) ||
                        (rChannel.IsChannelActiveSetupped() == false))
                    {
                        InhibitList newInhit = null;

                        this.RemoveInhibitorSetup(pilList.m_uiChannel, ref newInhit);

                        if (newInhit != null)
                        {
                            this.AddOrderly(newInhit);
                        }

                        // RemoveInhibitorSetup took the entry out of this list, so i steps back to
                        // recheck the slot the next entry moved into.
                        i--;
                    }
                }
                else
                {
                    pilList.CheckForDeletedChannelsInList();
                }
            }
        }

        /// <summary>
        /// Compacts the first i_uiSize flattened records in place and returns how many are kept. A
        /// record is kept when the data server knows its channel and either its usAlarmType is 0
        /// with the channel's limit status active, or the channel's inhibit status is active.
        /// Example: of 5 records where the 2nd and 4th pass, they move to slots 0 and 1 and 2 is
        /// returned; slots from 2 on keep their old contents.
        /// </summary>
        public int GetActiveInhibitList(ALARMDATARECORD[] io_aradrInhibit, uint i_uiSize)
        {
            uint uiSize = 0;

            DataServer pDataServer = IOServerApp.Instance.m_pDataServer;
            uint uiTemp;
            ALARMDATARECORD[] aradrInhibitTemp = new ALARMDATARECORD[i_uiSize];

            if (aradrInhibitTemp != null)
            {
                /* Remove Deleted Channels */
                for (uiTemp = 0; uiTemp < i_uiSize; uiTemp++)
                {
                    Channel pChan = pDataServer.GetLocationChannel(io_aradrInhibit[uiTemp].uiChannel);
                    if (pChan != null)
                    {
                        if (io_aradrInhibit[uiTemp].usAlarmType == 0 &&
                            pChan.IsChannelStatusLimitActive() == true)
                        {
                            aradrInhibitTemp[uiSize++] = io_aradrInhibit[uiTemp];
                        }
                        else
                        {
                            if (pChan.IsChannelStatusInhibitActive())
                            {
                                aradrInhibitTemp[uiSize++] = io_aradrInhibit[uiTemp];
                            }
                        }
                    }
                }

                for (uiTemp = 0; uiTemp < uiSize; uiTemp++)
                {
                    io_aradrInhibit[uiTemp] = aradrInhibitTemp[uiTemp];
                }
            }

            return (int)uiSize;
        }


        /// <summary>
        /// Fills channel and time stamp; only a leaf gets usAlarmType, set to the current static
        /// depth, so an inhibitor record keeps whatever type its slot held. Example: a leaf under
        /// two nested inhibitors gets type 2.
        /// </summary>
        private void GetInhibitDetails(ref ALARMDATARECORD o_padrAlarms)
        {
			o_padrAlarms.uiChannel = this.m_uiChannel;
            o_padrAlarms.ullTimeStamp = this.m_ullTimeStamp;

            if (this.m_bInhibitor == false)
            {
                o_padrAlarms.usAlarmType = s_usDepthLevel_InhibitList;
            }
        }

        /// <summary>
        /// Writes this node's children in pre-order at the static index, descending into each
        /// inhibitor right after writing it with the depth raised by one, and stops once i_uiSize
        /// records are written. Returns the static index, which after ResetGlobalIndex and a walk
        /// from the root is the total written. Example: children 5, inhibitor over 12 and 14, and
        /// 20 give records 5, 12, 14 and 20, with leaf types 1, 1 and 0.
        /// </summary>
        public uint GetInhibitList(ALARMDATARECORD[] o_aradrInhibit, uint i_uiSize)
        {
			for (uint i = 0; (i < this.m_tpaInhibit.Count) && (s_uiGlobalIndex_InhibitList < i_uiSize); i++)
            {
                ALARMDATARECORD aradrAlarms = o_aradrInhibit[s_uiGlobalIndex_InhibitList];
                InhibitList pilList = this.m_tpaInhibit[(int)i];

                pilList.GetInhibitDetails(ref aradrAlarms);
                o_aradrInhibit[s_uiGlobalIndex_InhibitList] = aradrAlarms;
                s_uiGlobalIndex_InhibitList++;
                if (pilList.m_bInhibitor == true)
                {
                    s_usDepthLevel_InhibitList++;
                    pilList.GetInhibitList(o_aradrInhibit, i_uiSize);
                    s_usDepthLevel_InhibitList--;
                }
            }

            return s_uiGlobalIndex_InhibitList;
        }

        /// <summary>
        /// Counts every non-null node below this one, inhibitors and leaves alike, descending into
        /// inhibitors only; this is the array size a full GetInhibitList walk needs. Example: 5
        /// over 12 and 14, plus 20, counts 4.
        /// </summary>
        public uint GetNrOfInhitorsInList()
        {
			uint uiItemsInList = 0;

            for (uint i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                InhibitList pilCurrItem = this.m_tpaInhibit[(int)i];

                if (pilCurrItem != null)
                {
                    uiItemsInList++;
                    if (pilCurrItem.m_bInhibitor)
                    {
                        uiItemsInList += pilCurrItem.GetNrOfInhitorsInList();
                    }
                }
            }
			return uiItemsInList;            
        }

        /// <summary>
        /// Removes each child numbered i_uiChannelNr at this level and recurses into the other
        /// children, raising the static depth around each call. A removed inhibitor is handed back
        /// through o_pInhList with its subtree for the caller to reinsert; a removed leaf is
        /// dropped. Returns the remaining child count when a child here matched, clearing the
        /// inhibitor flag if none remain, or 1 when none did. When the depth is 0 after a recursive
        /// call, a child that returned 0 is removed too. Example: root child 5 holding only 12;
        /// removing 12 makes node 5 return 0, so 5 leaves the root.
        /// </summary>
        public uint RemoveInhibitorSetup(uint i_uiChannelNr, ref InhibitList o_pInhList)
        {
            bool bFound = false;

            for (int i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                InhibitList pilList = this.m_tpaInhibit[i];

                if (pilList.m_uiChannel == i_uiChannelNr)
                {
                    if (pilList.m_bInhibitor == true)
                    {
                        /* Get the pointer so that it will not be dereferenced and returned */
                        o_pInhList = pilList;
                        /* Remove the entry, so that it will not be deleted */
                        this.m_tpaInhibit[i] = null;
                        this.m_tpaInhibit.RemoveAt(i);
                        // Steps back so the entry that moved into slot i is checked as well.
                        i--;
                    }
                    else
                    {
                        /* Not an inhibitor, just let it delete itself 	*/
                        this.m_tpaInhibit[i] = null;
                        /* Remove the element from the list 				*/
                        this.m_tpaInhibit[i] = null;
                        this.m_tpaInhibit.RemoveAt(i);
                        i--;
                    }
                    bFound = true;
                }
                else
                {
                    s_usDepthLevel_InhibitList++;
                    uint uiInhibitorRes = pilList.RemoveInhibitorSetup(i_uiChannelNr, ref o_pInhList);
                    s_usDepthLevel_InhibitList--;

                    if ((uiInhibitorRes == 0) && (s_usDepthLevel_InhibitList == 0))
                    {
                        this.m_tpaInhibit[i] = null;
                        this.m_tpaInhibit[i] = null;
                        this.m_tpaInhibit.RemoveAt(i);
                        i--;
                    }
                }
            }

            if (bFound == true)
            {
                if (this.m_tpaInhibit.Count == 0)
                {
                    this.m_bInhibitor = false;
                }

                return ((uint)this.m_tpaInhibit.Count);
            }

            return 1;
        }

        /// <summary>
        /// The index is static, shared by every node, so it must be reset before each flattening
        /// walk from the root.
        /// </summary>
        public void ResetGlobalIndex()
        {
            InhibitList.s_uiGlobalIndex_InhibitList = 0;
        }

        /// <summary>
        /// Depth-first search for an inhibitor node with the channel number; leaves with that
        /// number are passed over. A match is detached from its parent list and returned with its
        /// subtree, so the caller must insert it again; null means no match.
        /// </summary>
        public InhibitList Search(uint i_uiChannelNr)
        {
            for (int i = 0; i < this.m_tpaInhibit.Count; i++)
            {
                InhibitList pilCurr = null;

                pilCurr = this.m_tpaInhibit[i];
                if ((pilCurr.m_uiChannel == i_uiChannelNr) && (pilCurr.m_bInhibitor == true))
                {
                    this.m_tpaInhibit.RemoveAt(i);
                    return pilCurr;
                }
                else
                {
                    pilCurr = pilCurr.Search(i_uiChannelNr);
                    if (pilCurr != null)
                    {
                        return pilCurr;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Child nodes, kept in ascending channel order by the AddOrderly overloads.
        /// </summary>
        private List<InhibitList> m_tpaInhibit;

        /// <summary>
        /// True when the node inhibits the channels below it; counting, flattening and the
        /// deleted-channel check descend only into nodes with this flag.
        /// </summary>
        private bool m_bInhibitor;
        /// <summary>
        /// Current nesting depth during a walk, raised and lowered around each recursion;
        /// GetInhibitDetails writes it into each leaf's alarm type.
        /// </summary>
        private static ushort s_usDepthLevel_InhibitList;
        /// <summary>
        /// Next write slot in the output array for GetInhibitList, shared by all nodes.
        /// </summary>
        private static uint s_uiGlobalIndex_InhibitList;
    }
}
