namespace PELVALIN.GM.PID
{
	/// <summary>
	/// GM PID ID FC1E
	/// </summary>
	public class GM_ENGINE_FC1E : GM_ENGINE_16bit_0_100
	{
		/// <summary>
		/// Conversion is inherited from GM_ENGINE_16bit_0_100. This method sets only the identity,
		/// and the identifier becomes "GM.ENGINE.FC1E".
		/// </summary>
		protected override void OnGetGMEnginePIDConfigInfo(
			out string friendlyName,        // friendly name
			out string gmenginepidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
			out ushort pidNum,              // PID identifier
			out byte pidLength,             // PID Length
			out string englishUnits,        // english units
			out string metricUnits,         // metric units
			out bool isString,              // interpret value as a string
			out bool isMetricEnglishSame)   // are units same for both metric/english?
		{
			friendlyName = "GM PID FC1E";
			gmenginepidIdentifier = "FC1E";
			// 64542 is the same number as hex FC1E used in the name.
			pidNum = 64542;
			pidLength = 2;
			englishUnits = "%";
			metricUnits = "%";
			isString = false;
			isMetricEnglishSame = true;
		}
	}

	/// <summary>
	/// GM PID ID 1172
	/// </summary>
	public class GM_ENGINE_1172 : GM_ENGINE_16bit_0_100
	{
		/// <summary>
		/// The identifier becomes "GM.ENGINE.1172". Conversion is inherited from
		/// GM_ENGINE_16bit_0_100.
		/// </summary>
		protected override void OnGetGMEnginePIDConfigInfo(
			out string friendlyName,        // friendly name
			out string gmenginepidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
			out ushort pidNum,              // PID identifier
			out byte pidLength,             // PID Length
			out string englishUnits,        // english units
			out string metricUnits,         // metric units
			out bool isString,              // interpret value as a string
			out bool isMetricEnglishSame)   // are units same for both metric/english?
		{
			friendlyName = "GM PID 1172";
			gmenginepidIdentifier = "1172";
			// 4466 is the same number as hex 1172 used in the name.
			pidNum = 4466;
			pidLength = 2;
			englishUnits = "%";
			metricUnits = "%";
			isString = false;
			isMetricEnglishSame = true;
		}
	}

	/// <summary>
	/// GM PID ID 12E0
	/// </summary>
	public class GM_ENGINE_12E0 : GM_ENGINE_16bit_0_100
	{
		/// <summary>
		/// The identifier becomes "GM.ENGINE.12E0". Conversion is inherited from
		/// GM_ENGINE_16bit_0_100.
		/// </summary>
		protected override void OnGetGMEnginePIDConfigInfo(
			out string friendlyName,        // friendly name
			out string gmenginepidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
			out ushort pidNum,              // PID identifier
			out byte pidLength,             // PID Length
			out string englishUnits,        // english units
			out string metricUnits,         // metric units
			out bool isString,              // interpret value as a string
			out bool isMetricEnglishSame)   // are units same for both metric/english?
		{
			friendlyName = "GM PID 12E0";
			gmenginepidIdentifier = "12E0";
			// 4832 is the same number as hex 12E0 used in the name.
			pidNum = 4832;
			pidLength = 2;
			englishUnits = "%";
			metricUnits = "%";
			isString = false;
			isMetricEnglishSame = true;
		}
	}

	/// <summary>
	/// GM PID ID 1250
	/// </summary>
	public class GM_ENGINE_1250 : GM_ENGINE_16bit_0_100
	{
		/// <summary>
		/// The identifier becomes "GM.ENGINE.1250". Conversion is inherited from
		/// GM_ENGINE_16bit_0_100.
		/// </summary>
		protected override void OnGetGMEnginePIDConfigInfo(
			out string friendlyName,        // friendly name
			out string gmenginepidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
			out ushort pidNum,              // PID identifier
			out byte pidLength,             // PID Length
			out string englishUnits,        // english units
			out string metricUnits,         // metric units
			out bool isString,              // interpret value as a string
			out bool isMetricEnglishSame)   // are units same for both metric/english?
		{
			friendlyName = "GM PID 1250";
			gmenginepidIdentifier = "1250";
			// 4688 is the same number as hex 1250 used in the name.
			pidNum = 4688;
			pidLength = 2;
			englishUnits = "%";
			metricUnits = "%";
			isString = false;
			isMetricEnglishSame = true;
		}
	}
}
