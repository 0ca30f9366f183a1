/*
 * Packs a list of PIDs into DPID slots so that each slot stays within a 7-byte limit, then numbers
 * the filled slots as DPIDs. Create stores the list and the limit and runs CreateDPIDMatrix. That
 * method fills a 16-slot matrix in several passes and hands it to ValidateAndSavePIDMatrix. The
 * matrix is kept only if every checked slot passes; otherwise Create returns null. GetDPIDConfig
 * later turns the saved matrix into DPIDConfig entries.
 */
using System;
using System.Collections.Generic;

namespace PELVALIN.GM.PID
{
    public class DPIDManager : IDPIDManager
    {
        /// <summary>
        /// Number of slots used for non-DMA PIDs and checked by validation; Create replaces this
        /// default with its argument.
        /// </summary>
        private int MAX_DPID_ALLOWED = 10;    //10 standard DPIDS

        private PID[] pidlist;
        /// <summary>
        /// Once built it has sixteen slots. Non-DMA PIDs go into indexes below MAX_DPID_ALLOWED,
        /// DMA groups 1 to 6 go into indexes 10 to 15, and unused slots stay null.
        /// </summary>
        private List<(PID, byte)>[] dpidmatrix;  //(dpid#)[(PID, length in bytes of PID)]

        private DPIDManager()
        {   //no default construction 
        }

        public static DPIDManager Create(PID[] pidlist, int maxdpidallowed)
        {   //build a new DPIDManager
            // A null or empty list yields no manager rather than an exception.
            if (pidlist == null || pidlist.Length == 0)
                return null;

            DPIDManager dpidmanager = new DPIDManager();
            dpidmanager.MAX_DPID_ALLOWED = maxdpidallowed;
            dpidmanager.pidlist = pidlist;
            if (!dpidmanager.CreateDPIDMatrix())
                return null;

            return dpidmanager;
        }

        public PID[] PIDList { get { return pidlist; } }

        /// <summary>
        /// Builds fresh arrays from the saved matrix on each call.
        /// </summary>
        public DPIDConfig[] GetDPIDConfig()
        {
            return InternalGetDPIDConfig();
        }

        #region INTERNAL_IMPLEMENTATION

        private bool CreateDPIDMatrix()
        {   //build a DPIDconfig, variable DPID assignments
            List<PID> lNonDMAPIDs = new List<PID>();
            foreach (PID p in pidlist)
            {   //build list of non-dma pids
                if (!p.IsDMA)
                    lNonDMAPIDs.Add(p);
            }

            //now build 16 lists of PIDs, 1 byte PIDs first, 2 byte PIDs, DMAs last
            List<(PID, byte)>[] m = new List<(PID, byte)>[16];
            int dpid = 0;
            // ConvertAll with the identity converter iterates a copy, so removing from lNonDMAPIDs
            // inside the loop doesn't disturb the enumeration. Each 1-byte PID opens its own slot.
            // Once MAX_DPID_ALLOWED slots are used, the remaining 1-byte PIDs fall through to the
            // leftover pass.
            foreach (PID p in lNonDMAPIDs.ConvertAll(new Converter<PID, PID>(pidtopid)))
            {   //we'll put single byte lengths at the beginning of each dpid
                if (p.Length == 1)
                {
                    if (m[dpid] == null)
                        m[dpid] = new List<(PID, byte)>();
                    m[dpid].Add((p, 1));
                    lNonDMAPIDs.Remove(p);
                    dpid++;
                    if (dpid == MAX_DPID_ALLOWED)
                        break;
                }
            }

            // 2-byte PIDs are appended round-robin from slot 0, wrapping at the limit.
            dpid = 0;   //now fill in 2 byte PIDs, if possible
            foreach (PID p in lNonDMAPIDs.ConvertAll(new Converter<PID, PID>(pidtopid)))
            {   //we'll put double byte lengths at the ending of each dpid
                if (p.Length == 2)
                {
                    if (m[dpid] == null)
                        m[dpid] = new List<(PID, byte)>();
                    m[dpid].Add((p, 2));
                    lNonDMAPIDs.Remove(p);
                    dpid++;
                    if (dpid == MAX_DPID_ALLOWED)
                        dpid = 0;   //start loading at the beginning
                }
            }

            //anything remaining, we'll load up one PID per slot, each with its own length
            foreach (PID p in lNonDMAPIDs.ConvertAll(new Converter<PID, PID>(pidtopid)))
            {
                // dpid is not reset here, so leftovers continue from where the 2-byte pass
                // stopped. Example with limit 3 and lengths 1,1,2,2,2,4: slots 0 and 1 each get a
                // 1-byte PID, and the three 2-byte PIDs land in slots 0, 1 and 2, wrapping dpid to
                // 0. The 4-byte PID then joins slot 0 for a total of 7, which passes.
                if (m[dpid] == null)
                    m[dpid] = new List<(PID, byte)>();
                // Leftovers are recorded with their declared Length, so a 4-byte non-DMA PID
                // counts four bytes toward the 7-byte check.
                m[dpid].Add((p, p.Length));
                lNonDMAPIDs.Remove(p);
                dpid++;
                if (dpid == MAX_DPID_ALLOWED)
                    dpid = 0;   //start loading at the beginning
            }

            //DMAs go into their own DPIDs, one DPID per DMA group
            foreach (PID p in pidlist)
            {
                // DMA PIDs are matched by exact runtime type, not by IsDMA. The digit in the type
                // name picks the slot, from group 1 at index 10 to group 6 at index 15, so a DMA
                // PID of none of these types lands in no slot.
                if (p.GetType() == typeof(GENERIC_DMA_FP1) ||
                    p.GetType() == typeof(GENERIC_DMA_WORD1) ||
                    p.GetType() == typeof(GENERIC_DMA_BYTE1))
                {
                    if (m[10] == null)
                        m[10] = new List<(PID, byte)>();
                    m[10].Add((p, getPidLengthForType(p)));
                }
                else if (p.GetType() == typeof(GENERIC_DMA_FP2) ||
                    p.GetType() == typeof(GENERIC_DMA_WORD2) ||
                    p.GetType() == typeof(GENERIC_DMA_BYTE2))
                {
                    if (m[11] == null)
                        m[11] = new List<(PID, byte)>();
                    m[11].Add((p, getPidLengthForType(p)));
                }
                else if (p.GetType() == typeof(GENERIC_DMA_FP3) ||
                    p.GetType() == typeof(GENERIC_DMA_WORD3) ||
                    p.GetType() == typeof(GENERIC_DMA_BYTE3))
                {
                    if (m[12] == null)
                        m[12] = new List<(PID, byte)>();
                    m[12].Add((p, getPidLengthForType(p)));
                }
                else if (p.GetType() == typeof(GENERIC_DMA_FP4) ||
                    p.GetType() == typeof(GENERIC_DMA_WORD4) ||
                    p.GetType() == typeof(GENERIC_DMA_BYTE4))
                {
                    if (m[13] == null)
                        m[13] = new List<(PID, byte)>();
                    m[13].Add((p, getPidLengthForType(p)));
                }
                else if (p.GetType() == typeof(GENERIC_DMA_FP5) ||
                    p.GetType() == typeof(GENERIC_DMA_WORD5) ||
                    p.GetType() == typeof(GENERIC_DMA_BYTE5))
                {
                    if (m[14] == null)
                        m[14] = new List<(PID, byte)>();
                    m[14].Add((p, getPidLengthForType(p)));
                }
                else if (p.GetType() == typeof(GENERIC_DMA_FP6) ||
                    p.GetType() == typeof(GENERIC_DMA_WORD6) ||
                    p.GetType() == typeof(GENERIC_DMA_BYTE6))
                {
                    if (m[15] == null)
                        m[15] = new List<(PID, byte)>();
                    m[15].Add((p, getPidLengthForType(p)));
                }
            }

            return ValidateAndSavePIDMatrix(m);
        }

        /// <summary>
        /// Gives the byte width of a DMA PID from its type family: FP is 4, WORD is 2 and BYTE is
        /// 1. Any other type throws ArgumentException.
        /// </summary>
        private static byte getPidLengthForType(PID p)
        {
            byte l = 0;

            if (p is GENERIC_DMA_FP1 ||
                p is GENERIC_DMA_FP2 ||
                p is GENERIC_DMA_FP3 ||
                p is GENERIC_DMA_FP4 ||
                p is GENERIC_DMA_FP5 ||
                p is GENERIC_DMA_FP6)
                l = 4;
            else if (p is GENERIC_DMA_WORD1 ||
                p is GENERIC_DMA_WORD2 ||
                p is GENERIC_DMA_WORD3 ||
                p is GENERIC_DMA_WORD4 ||
                p is GENERIC_DMA_WORD5 ||
                p is GENERIC_DMA_WORD6)
                l = 2;
            else if (p is GENERIC_DMA_BYTE1 ||
                p is GENERIC_DMA_BYTE2 ||
                p is GENERIC_DMA_BYTE3 ||
                p is GENERIC_DMA_BYTE4 ||
                p is GENERIC_DMA_BYTE5 ||
                p is GENERIC_DMA_BYTE6)
                l = 1;
            else
                throw new ArgumentException("Unknown PID type", "p");

            return l;
        }

        /// <summary>
        /// Identity converter, used with ConvertAll to take a copy of a list.
        /// </summary>
        public static PID pidtopid(PID p)
        {
            return p;
        }

        /// <summary>
        /// Sums the byte lengths in slots 0 through MAX_DPID_ALLOWED minus 1 and rejects the whole
        /// matrix if any slot exceeds 7. With the default limit of 10, DMA slots 10 to 15 are not
        /// summed. The matrix is saved only on success.
        /// </summary>
        private bool ValidateAndSavePIDMatrix(List<(PID, byte)>[] matrix)
        {
            //can't have more than 7 bytes in a row per DPID
            for (int i = 0; i < this.MAX_DPID_ALLOWED; i++)
            {
                byte totallength = 0;
                if (matrix[i] != null)
                {
                    foreach (var b in matrix[i])
                    {
                        totallength += b.Item2;
                    }
                    if (totallength > 7)
                        return false;   //too many
                }
            }

            this.dpidmatrix = matrix;

            return true;
        }

        private DPIDConfig[] InternalGetDPIDConfig()
        {   //convert our list into array of DPIDConfig
            List<DPIDConfig> config = new List<DPIDConfig>();

            // DPID numbers are handed out in slot order from 0xFE downward, counting only non-null
            // slots, so gaps in the matrix leave no gaps in the numbering. For example, filled
            // slots 0, 1 and 10 become 0xFE, 0xFD and 0xFC.
            byte j = 0xFE;  //starting at the highest DPID value, and working down
            foreach (List<(PID p, byte len)> l in dpidmatrix)
            {
                if (l != null)
                {
                    List<PIDEntry> pids = new List<PIDEntry>();
                    foreach (var (p, len) in l)
                    {
                        // Each entry keeps the length recorded in the matrix, which for DMA PIDs
                        // comes from the type rather than from PID.Length.
                        pids.Add(new PIDEntry(p.PIDNum, len));
                    }
                    config.Add(new DPIDConfig() { DPID = j, PIDs = pids.ToArray() });
                    j--;
                }
            }

            return config.ToArray();
        }


        #endregion
    }


}
