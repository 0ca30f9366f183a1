/*
 * Supplies only identity data for 1-byte percentage PID 5697. Scaling between the raw byte and
 * percent is inherited from GM_ENGINE_8bit_0_100, since nothing is overridden here.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_COOL_FAN_CMD : GM_ENGINE_8bit_0_100
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Cooling Fan Command";
			gmenginepidIdentifier = "COOL_FAN_CMD";
			pidNum = 5697;
			pidLength = 1;
			englishUnits = "%";
			metricUnits = "%";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
