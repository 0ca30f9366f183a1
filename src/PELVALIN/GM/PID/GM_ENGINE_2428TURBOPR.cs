/*
 * Describes one 2-byte engine PID and scales it linearly: each raw count is worth 0.0045777066 in
 * both unit systems, so OnConvertToValue multiplies by that factor and OnConvertFromValue divides
 * by it.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_2428TURBOPR : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Turbo Pressure Ratio";
			gmenginepidIdentifier = "PRESSURERATIO";
			pidNum = 9256;
			pidLength = 2;
			englishUnits = "Units";
			metricUnits = "Units";
			isString = false;
			isMetricEnglishSame = true;
		}

		protected override bool OnConvertFromValue(float universalvalue, out long value)
		{
			// Raw 1000 decodes to about 4.5777; encoding divides back and the long cast truncates
			// toward zero, dropping any fractional count.
			value = (long)(universalvalue / 0.0045777066f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float singlevalue)
		{
			float dvalue = (float)value;
			singlevalue = dvalue * 0.0045777066f;
			return true;
		}
	}
}
