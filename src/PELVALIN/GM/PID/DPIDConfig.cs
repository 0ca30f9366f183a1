/*
 * Holds one DPID number and the PID entries assigned to it.
 */
namespace PELVALIN.GM.PID
{
    public class DPIDConfig
    {
        public byte DPID;
        public PIDEntry[] PIDs;
    }
}
