/*
 * Supplies only identity data for 1-byte torque PID 9271. GM_ENGINE_ENG_FLYWHEEL_TORQUE converts
 * raw to Nm as (raw - 106) * 8 and derives lb-ft from that.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_TRQ_CMD : GM_ENGINE_ENG_FLYWHEEL_TORQUE
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Engine Commanded Torque";
			gmenginepidIdentifier = "TRQ_CMD";
			pidNum = 9271;
			pidLength = 1;
			englishUnits = "lb-ft";
			metricUnits = "Nm";
			isString = false;
			isMetricEnglishSame = false;
		}
	}
}
