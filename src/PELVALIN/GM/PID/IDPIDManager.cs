/*
 * Exposes a manager's source PID list and its generated DPID assignments.
 */
namespace PELVALIN.GM.PID
{
    public interface IDPIDManager
    {
        PID[] PIDList { get; }

        DPIDConfig[] GetDPIDConfig();
    }
}
