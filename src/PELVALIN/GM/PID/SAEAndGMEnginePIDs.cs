using System.Linq;

namespace PELVALIN.GM.PID
{
    // SAE-J1979

    /// <summary>
    /// Air Flow Rate from Mass Air Flow Sensor (SAE.MAF)
    /// </summary>
    public class SAE_MAF : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Air Flow Rate from Mass Air Flow Sensor";
            pidIdentifier = "SAE.MAF";
            pidNum = 16;
            pidLength = 2;
            englishUnits = "lb/min";
            metricUnits = "g/sec";
            isString = false;
            isMetricEnglishSame = false;
        }

        /// <summary>
        /// Metric reading to raw count: the controller counts MAF flow in hundredths of a g/sec, so
        /// 12.34 g/sec becomes 1234. The cast to long truncates toward zero and does not round.
        /// </summary>
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue * 100.0f);
            return true;
        }

        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            // The value is converted back to g/sec by dividing by the lb/min factor, then scaled
            // to hundredths. For example, 1.0 lb/min / 0.13227735 ≈ 7.56 g/sec, which gives a
            // count of 756 after truncation.
            value = (long)(englishvalue / 0.13227735f * 100.0f);
            return true;
        }

        /// <summary>
        /// A raw count of 1234 gives 12.34 g/sec and 12.34 * 0.13227735 ≈ 1.632 lb/min. Both out
        /// values are always set and the method always reports success.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            // The uint is cast to float before dividing, so the fraction is kept instead of being
            // lost to integer division.
            metricvalue = (float)value / 100.0f;
            englishvalue = metricvalue * 0.13227735f;
            return true;
        }
    }

    /// <summary>
    /// GM Engine -- GM.Engine.MAF2
    /// </summary>
    public class GM_ENGINE_MAF2 : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Air Flow Rate from Mass Air Flow Sensor Bank 2";
            pidIdentifier = "GM.ENGINE.MAF2";
            pidNum = 8358;
            pidLength = 2;
            englishUnits = "lb/min";
            metricUnits = "g/sec";
            isString = false;
            isMetricEnglishSame = false;
        }

        /// <summary>
        /// Same hundredths-of-g/sec scaling as SAE_MAF. Only the PID number and identifier differ,
        /// so any change to the factor here must be made in both classes.
        /// </summary>
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue * 100.0f);
            return true;
        }

        /// <summary>
        /// The lb/min value is first converted to g/sec by dividing by 0.13227735 and then scaled
        /// by 100. The two steps must stay in that order for the count to match OnConvertToValue.
        /// </summary>
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)(englishvalue / 0.13227735f * 100.0f);
            return true;
        }

        /// <summary>
        /// The inverse of the two methods above: count / 100 gives g/sec, and g/sec * 0.13227735
        /// gives lb/min.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            metricvalue = (float)value / 100.0f;
            englishvalue = metricvalue * 0.13227735f;
            return true;
        }
    }



    /// <summary>
    /// Absolute Throttle Position SAE.TP
    /// </summary>
    public class SAE_TP : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Absolute Throttle Position";
            pidIdentifier = "SAE.TP";
            pidNum = 17;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Percent to a one-byte count: 100 % * 2.55 = 255, the largest value that fits pidLength
        /// 1. Inputs above 100 % produce counts that no longer fit one byte, and nothing here
        /// clamps them.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// A count of 255 gives 100 % and 128 gives about 50.2 %. Truncation on the way in means a
        /// percent value does not round-trip exactly. For example, 50 % gives 127, which reads back
        /// as about 49.8 %.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }






    /// <summary>
    /// SAE.FRP_C (Fuel Rail Pressure (High Pressure))
    /// </summary>
    public class SAE_FRP_C : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Fuel Rail Pressure (High Pressure)";
            pidIdentifier = "SAE.FRP_C";
            pidNum = 35;
            pidLength = 2;
            englishUnits = "psi";
            metricUnits = "kPa";
            isString = false;
            isMetricEnglishSame = false;
        }

        /// <summary>
        /// The controller counts rail pressure in steps of 10 kPa, so 5000 kPa becomes 500. Any
        /// remainder below 10 kPa is truncated away.
        /// </summary>
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue / 10.0f);
            return true;
        }

        /// <summary>
        /// The psi value is converted to kPa by dividing by the double-precision psi-per-kPa
        /// factor, then to 10 kPa steps. For example, 1000 psi ≈ 6894.76 kPa, which gives a count
        /// of 689.
        /// </summary>
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)(englishvalue / 0.14503773773020923 / 10.0);
            return true;
        }

        /// <summary>
        /// A count of 689 gives 6890 kPa and 6890 * 0.14503774 ≈ 999.3 psi. Because steps are 10
        /// kPa wide, round trips lose up to one step.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            metricvalue = (float)value * 10.0f;
            // This is the float form of the same factor used in OnConvertFromEnglishValue, so the
            // reverse conversion matches to float precision.
            englishvalue = metricvalue * 0.14503774f;

            return true;
        }
    }





    /// <summary>
    /// SAE.FLI (Fuel Level Input)
    /// </summary>
    public class SAE_FLI : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Fuel Level Input";
            pidIdentifier = "SAE.FLI";
            pidNum = 47;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Same one-byte percent scaling as throttle position: 0–100 % maps to counts 0–255.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// Count / 2.55, so a count of 255 reads 100 %.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }



    /// <summary>
    /// Barometric Pressure
    /// </summary>
    public class SAE_BARO : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Barometric Pressure";
            pidIdentifier = "SAE.BARO";
            pidNum = 51;
            pidLength = 1;
            englishUnits = "psi";
            metricUnits = "kPa";
            isString = false;
            isMetricEnglishSame = false;
        }

        /// <summary>
        /// Barometric pressure is sent as whole kPa with no offset or scale. A value of 101.3 kPa
        /// truncates to 101.
        /// </summary>
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)metricvalue;
            return true;
        }

        /// <summary>
        /// For example, 14.7 psi / 0.14503774 ≈ 101.35 kPa, which gives a count of 101.
        /// </summary>
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)(englishvalue / 0.14503774f);     // kPa(a) = psia * 6.894757 = psia/0.14503774
            return true;
        }

        /// <summary>
        /// A count of 101 gives 101 kPa and about 14.65 psi.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            metricvalue = (float)value;
            englishvalue = metricvalue * 0.14503774f;       // psia = kPa(a) / 6.894757 = kPa(a) * 0.14503774
            return true;
        }
    }



    /// <summary>
    /// GM.ENGINE.BARO2 - Barometric Pressure Bank 2
    /// </summary>
    public class GM_ENGINE_BARO2 : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Barometric Pressure Bank 2";
            pidIdentifier = "GM.ENGINE.BARO2";
            pidNum = 8362;
            pidLength = 1;
            englishUnits = "psi";
            metricUnits = "kPa";
            isString = false;
            isMetricEnglishSame = false;
        }

        /// <summary>
        /// Same whole-kPa encoding as SAE_BARO. Keep the two in step.
        /// </summary>
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)metricvalue;
            return true;
        }

        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)(englishvalue / 0.14503774f);     // kPa(a) = psia * 6.894757 = psia/0.14503774
            return true;
        }

        /// <summary>
        /// Metric value equals the raw count. The English value uses the same psi-per-kPa factor as
        /// SAE_BARO.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            metricvalue = (float)value;
            englishvalue = metricvalue * 0.14503774f;       // psia = kPa(a) / 6.894757 = kPa(a) * 0.14503774
            return true;
        }
    }

    /// <summary>
    /// Oxygen Sensor (Wideband) Bank 1 - Sensor 1 Equivalence Ratio (lambda)
    /// </summary>
    public class SAE_WO2S11_B_LAMBDA : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Oxygen Sensor (Wideband) Bank 1 - Sensor 1 Equivalence Ratio (lambda)";
            pidIdentifier = "SAE.WO2S11_B.LAMBDA";
            pidNum = 52;
            pidLength = 4;
            englishUnits = "Lambda";
            metricUnits = "Lambda";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Lambda takes the upper 16 bits of a four-byte reply, in steps of 1/32768
        /// (0.000030517578). For example, lambda 1.0 gives 32768, shifted left 16 gives 0x80000000.
        /// The lower 16 bits are left zero.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // The shift applies to the long produced by the cast, not to the float, so the
            // fraction is dropped before shifting.
            value = (long)(universalvalue / 0.000030517578f) << 16;
            return true;
        }

        /// <summary>
        /// Only the upper word is read. The mask and shift give 0–65535, so the result range is 0
        /// to just under 2.0 lambda. A raw value of 0x80000000 gives 1.0.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            // The mask and shift are done in uint before the float cast, so the top bit is never
            // read as a sign.
            singlevalue = (float)((value & 0xffff0000) >> 16) * 0.000030517578f;
            return true;
        }
    }

    /// SAE.WO2S21_B.LAMBDA = SAE.WO2S11_B.LAMBDA
    public class SAE_WO2S21_B_LAMBDA : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Oxygen Sensor (Wideband) Bank 2 - Sensor 1 Equivalence Ratio (lambda)";
            pidIdentifier = "SAE.WO2S21_B.LAMBDA";
            pidNum = 56;
            pidLength = 4;
            englishUnits = "Lambda";
            metricUnits = "Lambda";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Same upper-word lambda encoding as bank 1: 1.0 maps to 0x80000000.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue / 0.000030517578f) << 16;
            return true;
        }

        /// <summary>
        /// Upper 16 bits * 1/32768. The lower word is ignored.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)((value & 0xffff0000) >> 16) * 0.000030517578f;
            return true;
        }
    }

    /// <summary>
    /// Catalyst Temperature Bank 1 - Sensor 1
    /// </summary>
    public class SAE_CATEMP11 : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Catalyst Temperature Bank 1 - Sensor 1";
            pidIdentifier = "SAE.CATEMP11";
            pidNum = 60;
            pidLength = 2;
            englishUnits = "°F";
            metricUnits = "°C";
            isString = false;
            isMetricEnglishSame = false;
        }

        /// <summary>
        /// Catalyst temperature is stored as (°C + 40) * 10, so 400 °C gives (400 + 40) * 10 =
        /// 4400. The truncating cast happens before the offset, so 400.9 °C also gives 4400. The
        /// encoding resolves only whole degrees, even though the reading is in tenths.
        /// </summary>
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue);
            // The offset must be added before scaling by 10. Reversing those two steps would store
            // °C*10 + 40 instead.
            value += 40L;
            value *= 10L;
            return true;
        }

        /// <summary>
        /// °F is converted to °C first. For example, 752 °F gives 400 °C, then (400 + 40) * 10 =
        /// 4400.
        /// </summary>
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)((englishvalue - 32.0f) * 5.0f / 9.0f);
            value += 40L;
            value *= 10L;
            return true;
        }

        /// <summary>
        /// A count of 4400 gives 4400 / 10 - 40 = 400 °C and 400 * 9 / 5 + 32 = 752 °F. A count of
        /// 0 is -40 in both scales.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            metricvalue = (float)value / 10.0f - 40.0f;
            englishvalue = metricvalue * 9.0f / 5.0f + 32.0f;
            return true;
        }
    }

    /// <summary>
    /// Catalyst Temperature Bank 2 - Sensor 1
    /// </summary>
    public class SAE_CATEMP21 : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Catalyst Temperature Bank 2 - Sensor 1";
            pidIdentifier = "SAE.CATEMP21";
            pidNum = 61;
            pidLength = 2;
            englishUnits = "°F";
            metricUnits = "°C";
            isString = false;
            isMetricEnglishSame = false;
        }

        /// <summary>
        /// Same (°C + 40) * 10 encoding as bank 1. For example, 0 °C gives 400.
        /// </summary>
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue);
            value += 40L;
            value *= 10L;
            return true;
        }

        /// <summary>
        /// For example, 32 °F gives 0 °C, which gives 400.
        /// </summary>
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)((englishvalue - 32.0f) * 5.0f / 9.0f);
            value += 40L;
            value *= 10L;
            return true;
        }

        /// <summary>
        /// The inverse: count / 10 - 40 gives °C, then the Fahrenheit formula.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            metricvalue = (float)value / 10.0f - 40.0f;
            englishvalue = metricvalue * 9.0f / 5.0f + 32.0f;
            return true;
        }
    }

    /// <summary>
    /// System Voltage
    /// </summary>
    public class SAE_VPRW : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "System Voltage";
            pidIdentifier = "SAE.VPWR";
            pidNum = 66;
            pidLength = 2;
            englishUnits = "Volts";
            metricUnits = "Volts";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Volts are stored in millivolts, so 13.8 V gives 13800. This fits the two-byte length up
        /// to 65.535 V.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 1000.0f);
            return true;
        }

        /// <summary>
        /// A count of 13800 gives 13.8 V.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 1000.0f;
            return true;
        }
    }

    /// <summary>
    /// Oxygen Sensor Voltage Bank 1 - Sensor 1
    /// </summary>
    public class SAE_O2S11_O2SV : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Oxygen Sensor Voltage Bank 1 - Sensor 1";
            pidIdentifier = "SAE.O2S11.O2SVWR";
            pidNum = 20;
            pidLength = 2;
            englishUnits = "Volts";
            metricUnits = "Volts";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// O2 voltage sits in the high byte of the two-byte value, in 5 mV steps. For example, 0.45
        /// V / 0.005 gives 90, shifted left 8 gives 23040. The low byte is left zero.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue / 0.005f) << 8;
            return true;
        }

        /// <summary>
        /// Only the high byte is taken, by shifting right 8, so whatever is in the low byte is
        /// discarded. A high byte of 255 gives 1.275 V, the largest value readable here.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)(value >> 8) * 0.005f;
            return true;
        }
    }

    /// <summary>
    /// Oxygen Sensor Voltage Bank 2 - Sensor 1
    /// </summary>
    public class SAE_O2S21_O2SV : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Oxygen Sensor Voltage Bank 2 - Sensor 1";
            pidIdentifier = "SAE.O2S21.O2SVWR";
            pidNum = 24;
            pidLength = 2;
            englishUnits = "Volts";
            metricUnits = "Volts";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Same high-byte, 5 mV encoding as bank 1.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue / 0.005f) << 8;
            return true;
        }

        /// <summary>
        /// The shift keeps the high byte only. The range is 0–1.275 V.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)(value >> 8) * 0.005f;
            return true;
        }
    }

    /// <summary>
    /// Engine Absolute Load Value
    /// </summary>
    public class SAE_LOAD_ABS : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Engine Absolute Load";
            pidIdentifier = "SAE.LOAD_ABS";
            pidNum = 67;
            pidLength = 2;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// 0.39215687 is 100 / 255, so dividing by it multiplies by 2.55. For example, 100 % gives
        /// 255. The two-byte length allows counts above 255, which covers loads over 100 %.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue / 0.39215687f);   // value * (255 / 100)
            return true;
        }

        /// <summary>
        /// A count of 255 gives 100 % and 510 gives 200 %.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value * 0.39215687f;   // value * (100 / 255)
            return true;
        }
    }

    /// <summary>
    /// Commanded Equivalence Ratio
    /// </summary>
    public class SAE_LAMBDA : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Commanded Equivalence Ratio";
            pidIdentifier = "SAE.LAMBDA";
            pidNum = 68;
            pidLength = 2;
            englishUnits = "Lambda";
            metricUnits = "Lambda";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Commanded lambda uses the full two-byte value in 1/32768 steps, with no shift, unlike
        /// the wideband sensor PIDs. For example, 1.0 gives 32768.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue / 0.000030517578f);
            return true;
        }

        /// <summary>
        /// A count of 32768 gives 1.0 and 65535 gives about 2.0, the largest value that fits two
        /// bytes.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value * 0.000030517578f;
            return true;
        }
    }

    /// <summary>
    /// SAE_TP_R - Relative Throttle Position
    /// </summary>
    public class SAE_TP_R : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Relative Throttle Position";
            pidIdentifier = "SAE.TP_R";
            pidNum = 69;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// One-byte percent: 0–100 % maps to 0–255.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// Count / 2.55.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }

    /// <summary>
    /// SAE_AAT - Ambient Air Temperature (AAT)
    /// </summary>
    public class SAE_AAT : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Ambient Air Temperature (AAT)";
            pidIdentifier = "SAE.AAT";
            pidNum = 70;
            pidLength = 1;
            englishUnits = "°F";
            metricUnits = "°C";
            isString = false;
            isMetricEnglishSame = false;
        }

        /// <summary>
        /// Ambient temperature is a single byte with a +40 offset and no scaling, so the range is
        /// -40 to 215 °C. For example, 20 °C gives 60.
        /// </summary>
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue + 40.0f);
            return true;
        }

        /// <summary>
        /// The offset is added before the cast here, so truncation happens after the offset. For
        /// example, 68 °F gives 20 °C, which gives 60.
        /// </summary>
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)((englishvalue - 32.0f) * 5.0f / 9.0f + 40.0f);
            return true;
        }

        /// <summary>
        /// A count of 60 gives 20 °C and 68 °F. A count of 0 gives -40 in both.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            metricvalue = (float)value - 40.0f;
            englishvalue = metricvalue * 9.0f / 5.0f + 32.0f;
            return true;
        }
    }

    /// <summary>
    /// SAE_TP_B - Absolute Throttle Position B
    /// </summary>
    public class SAE_TP_B : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Absolute Throttle Position B";
            pidIdentifier = "SAE.TP_B";
            pidNum = 71;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// One-byte percent: 0–100 % maps to 0–255.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// Count / 2.55.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }

    /// <summary>
    /// SAE_TP_C - Absolute Throttle Position C
    /// </summary>
    public class SAE_TP_C : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Absolute Throttle Position C";
            pidIdentifier = "SAE.TP_C";
            pidNum = 72;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// One-byte percent: 0–100 % maps to 0–255.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// Count / 2.55.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }

    /// <summary>
    /// SAE_APP_D - Accelerator Pedal Position D
    /// </summary>
    public class SAE_APP_D : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Accelerator Pedal Position D";
            pidIdentifier = "SAE.APP_D";
            pidNum = 73;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// One-byte percent: 0–100 % maps to 0–255.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// Count / 2.55.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }

    /// <summary>
    /// SAE_APP_E - Accelerator Pedal Position E
    /// </summary>
    public class SAE_APP_E : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Accelerator Pedal Position E";
            pidIdentifier = "SAE.APP_E";
            pidNum = 74;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// One-byte percent: 0–100 % maps to 0–255.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// Count / 2.55.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }

    /// <summary>
    /// SAE_APP_F - Accelerator Pedal Position F
    /// </summary>
    public class SAE_APP_F : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Accelerator Pedal Position F";
            pidIdentifier = "SAE.APP_F";
            pidNum = 75;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// One-byte percent: 0–100 % maps to 0–255.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// Count / 2.55.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }

    /// <summary>
    /// SAE_TAC_PCT - Commanded Throttle Actuator Control
    /// </summary>
    public class SAE_TAC_PCT : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Commanded Throttle Actuator Control";
            pidIdentifier = "SAE.TAC_PCT";
            pidNum = 76;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// One-byte percent: 0–100 % maps to 0–255.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// Count / 2.55.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }

    /// <summary>
    /// SAE_FLX - Fuel Alcohol Content
    /// </summary>
    public class SAE_FLX : PID
    {
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            friendlyName = "Fuel Alcohol Content";
            pidIdentifier = "SAE.FLX";
            pidNum = 82;
            pidLength = 1;
            englishUnits = "%";
            metricUnits = "%";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Alcohol content uses the same one-byte percent scaling: 85 % gives 216 after truncation.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }

        /// <summary>
        /// A count of 216 reads back as about 84.7 %, not 85 %.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 2.55f;
            return true;
        }
    }

    /// <summary>
    /// A specialized PID type for GM Engine PIDs
    /// </summary>
    public abstract class GM_ENGINE_PID : PID
    {
        /// <summary>
        /// Sealed-in prefixing: subclasses supply only the short name, and every identifier
        /// produced here starts with "GM.ENGINE.". For example, "MAF" becomes "GM.ENGINE.MAF".
        /// </summary>
        protected override void OnGetPIDConfigInfo(
            out string friendlyName,        // friendly name
            out string pidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame)   // are units same for both metric/english?
        {
            OnGetGMEnginePIDConfigInfo(
                out friendlyName, out string gmenginepidIdentifier,
                out pidNum, out pidLength, out englishUnits, out metricUnits, out isString, out isMetricEnglishSame);

            // The prefix is joined only after the subclass call returns, because the out value is
            // not assigned until then.
            pidIdentifier = "GM.ENGINE." + gmenginepidIdentifier;
        }

        /// <summary>
        /// Subclasses fill every field except that the identifier is given without the "GM.ENGINE."
        /// prefix. Passing an already prefixed name would double it.
        /// </summary>
        protected abstract void OnGetGMEnginePIDConfigInfo(
            out string friendlyName,        // friendly name
            out string gmenginepidIdentifier,       // Use GM.ENGINE.SAE... so you can name the PID yourself.
            out ushort pidNum,              // PID identifier
            out byte pidLength,             // PID Length
            out string englishUnits,        // english units
            out string metricUnits,         // metric units
            out bool isString,              // interpret value as a string
            out bool isMetricEnglishSame);   // are units same for both metric/english?
    }

    /// <summary>
    /// GM PID for Mass Air Flow Frequency In Hz for Bank 1
    /// </summary>
    public class GM_ENGINE_MAF : GM_ENGINE_PID
    {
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
            friendlyName = "Mass Air Flow (MAF) Frequency";
            gmenginepidIdentifier = "MAF";
            pidNum = 4826;
            pidLength = 2;
            englishUnits = "Hz";
            metricUnits = "Hz";
            isString = false;
            isMetricEnglishSame = true; 
        }

        /// <summary>
        /// Frequency is sent as whole hertz with no scaling. Fractions are truncated.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue);
            return true;
        }

        /// <summary>
        /// The raw count is the frequency in Hz.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value;
            return true;
        }
    }

    /// <summary>
    /// GM PID for Mass Air Flow Frequency In Hz for Bank 2
    /// </summary>
    public class GM_ENGINE_MAF_HZ2 : GM_ENGINE_PID
    {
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
            friendlyName = "Mass Air Flow (MAF) Frequency Bank 2";
            gmenginepidIdentifier = "MAFHZ2";
            pidNum = 8359;
            pidLength = 2;
            englishUnits = "Hz";
            metricUnits = "Hz";
            isString = false;
            isMetricEnglishSame = true;
        }

        /// <summary>
        /// Same whole-hertz encoding as GM_ENGINE_MAF.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue);
            return true;
        }

        /// <summary>
        /// The raw count is the frequency in Hz.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value;
            return true;
        }
    }

    /// <summary>
    /// Injector pulsewidth for Bank 1 in ms
    /// </summary>
    public class GM_ENGINE_INJ_PWM_B1 : GM_ENGINE_INJ_PWM
    {
        /// <summary>
        /// Scaling comes from GM_ENGINE_INJ_PWM. Only the identity and length are set here.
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
            friendlyName = "Injector pulsewidth Bank 1";
            gmenginepidIdentifier = "INJ_PWM_B1";
            pidNum = 4803;
            pidLength = 2;
            englishUnits = "ms";
            metricUnits = "ms";
            isString = false;
            isMetricEnglishSame = true;
        }
    }

    /// <summary>
    /// Injector pulsewidth for Bank 2 in ms
    /// </summary>
    public class GM_ENGINE_INJ_PWM_B2 : GM_ENGINE_INJ_PWM
    {
        /// <summary>
        /// Shares the bank 1 scaling through GM_ENGINE_INJ_PWM.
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
            friendlyName = "Injector pulsewidth Bank 2";
            gmenginepidIdentifier = "INJ_PWM_B2";
            pidNum = 4804;
            pidLength = 2;
            englishUnits = "ms";
            metricUnits = "ms";
            isString = false;
            isMetricEnglishSame = true;
        }
    }

    /// <summary>
    /// Common pulse-width scaling for the injector bank PIDs. Subclasses supply only config info.
    /// </summary>
    public abstract class GM_ENGINE_INJ_PWM : GM_ENGINE_PID
    {
        /// <summary>
        /// Milliseconds are stored as ms * 66.56. For example, 2.5 ms gives 166.4, which truncates
        /// to 166. The two-byte limit of 65535 corresponds to about 984.6 ms.
        /// </summary>
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 66.56f);
            return true;
        }

        /// <summary>
        /// A count of 166 gives about 2.494 ms.
        /// </summary>
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value / 66.56f;
            return true;
        }
    }
}
