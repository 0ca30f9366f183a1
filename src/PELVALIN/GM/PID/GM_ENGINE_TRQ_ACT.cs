/*
 * Supplies only identity data for 1-byte torque PID 9255. GM_ENGINE_ENG_FLYWHEEL_TORQUE converts
 * raw to Nm as (raw - 106) * 8 and derives lb-ft from that.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_TRQ_ACT : GM_ENGINE_ENG_FLYWHEEL_TORQUE
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Engine Actual Torque";
			gmenginepidIdentifier = "TRQ_ACT";
			pidNum = 9255;
			pidLength = 1;
			englishUnits = "lb-ft";
			metricUnits = "Nm";
			isString = false;
			isMetricEnglishSame = false;
		}
	}
}
