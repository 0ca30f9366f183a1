/*
 * Describes a set of engine PIDs. Each class supplies one PID's name, identifier, number, byte
 * length and units through OnGetGMEnginePIDConfigInfo, plus the arithmetic that turns its raw
 * integer into a reading and back. Decoding (OnConvertToValue) scales a raw uint into a float.
 * Encoding (OnConvertFromValue, or the metric and English variants) scales a reading back and
 * casts it to an integer, so it truncates toward zero. Abstract classes hold scaling shared by
 * several PIDs and leave the config to their subclasses; the static Conversion class holds a
 * signed one-byte mapping. In this file, classes with isMetricEnglishSame true override the
 * single-value hooks and the rest override the metric and English hooks; no member keeps state and
 * every conversion returns true.
 */
namespace PELVALIN.GM.PID
{
    /// <summary>
    /// Supplies only config. Its scaling comes from GM_ENGINE_16bit_0_100, whose step of 0.01953125
    /// needs the two-byte length set here to reach a reading of 100 (raw 5120).
    /// </summary>
    public class GM_ENGINE_TP_IANGTP : GM_ENGINE_16bit_0_100
    {
        /// <summary>
        /// Only assigns the eight out parameters, with no logic. Setting isMetricEnglishSame to
        /// true matches the base class, which overrides the single-value conversion hooks rather
        /// than the metric and English pair.
        /// </summary>
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Indicated Throttle Position";
            gmenginepidIdentifier = @"TP_IANG";
            // PID numbers are distinct across this file, but several identifiers are not (BOOST_P,
            // BOOST_DSD, BOOST_DC, CMP_ANG_EXH), so the number is what tells those classes apart.
            pidNum = 0x12B1;
            pidLength = 2;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// Uses the same base scaling as GM_ENGINE_TP_IANGTP, so indicated and desired values decode
    /// onto the same scale and can be compared directly.
    /// </summary>
    public class GM_ENGINE_TPDES_ANGTP : GM_ENGINE_16bit_0_100
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Desired Throttle Position";
            gmenginepidIdentifier = @"TPDES_ANG";
            pidNum = 0x131E;
            pidLength = 2;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// A one-byte PID with its own fixed step of 0.087890625 per raw count, applied in both
    /// directions.
    /// </summary>
    public class GM_ENGINE_KR : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Knock Retard (General)";
            gmenginepidIdentifier = @"KR";
            pidNum = 0x11A6;
            pidLength = 1;
            englishUnits = @"°";
            metricUnits = @"°";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // The division result is truncated by the long cast. 0.9 gives 10.24, which becomes
            // 10, and 10 decodes back to 0.87890625, so a round trip can lose part of a step.
            value = (long)(universalvalue / 0.087890625f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            // The largest one-byte raw value, 255, decodes to 22.412109375 degrees. The step is
            // exactly representable as a float, so decoding adds no rounding of its own.
            singlevalue = f * 0.087890625f;
            return true;
        }
    }
    /// <summary>
    /// Same shape as GM_ENGINE_KR, but each raw count is worth 0.17578125, twice the KR step, so
    /// raw 255 decodes to 44.82421875.
    /// </summary>
    public class GM_ENGINE_KRB : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Knock Retard (General) B";
            gmenginepidIdentifier = @"KRB";
            pidNum = 0x12D9;
            pidLength = 1;
            englishUnits = @"°";
            metricUnits = @"°";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // Truncation example: 2.0 divided by 0.17578125 is about 11.38, which encodes as 11,
            // and 11 decodes to 1.93359375.
            value = (long)(universalvalue / 0.17578125f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f * 0.17578125f;
            return true;
        }
    }
    /// <summary>
    /// Shared unsigned 16-bit scaling with a step of 0.01953125. Subclasses add only config. Raw
    /// 5120 decodes to exactly 100, and the full two-byte range reaches about 1280.
    /// </summary>
    public abstract class GM_ENGINE_16bit_0_100 : GM_ENGINE_PID
    {
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // 33.3 divided by the step is 1704.96, which truncates to 1704; decoding 1704 gives
            // 33.28125. Negative readings produce a negative long.
            value = (long)(universalvalue / 0.01953125f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f * 0.01953125f;
            return true;
        }
    }
    /// <summary>
    /// Shared one-byte percentage scaling with a step of about 0.39216, so raw 255 decodes to about
    /// 100. In this file only GM_ENGINE_BYPASS_DC derives from it.
    /// </summary>
    public abstract class GM_ENGINE_8bit_0_100 : GM_ENGINE_PID
    {
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // 50 divided by the step is 127.5, which the cast truncates to 127; decoding 127 gives
            // about 49.80.
            value = (long)(universalvalue / 0.392156862745098f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f * 0.392156862745098f;
            return true;
        }
    }
    /// <summary>
    /// Shared one-byte voltage scaling at 51 counts per volt, so raw 255 decodes to 5.0.
    /// GM_ENGINE_TP_S1 and GM_ENGINE_TP_S2 use it.
    /// </summary>
    public abstract class GM_ENGINE_8bit_5v : GM_ENGINE_PID
    {
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // Multiplies, where the decode divides: 2.5 gives 127.5, which truncates to 127, and
            // 127 decodes back to about 2.490.
            value = (long)(universalvalue * 51);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f / 51;
            return true;
        }
    }
    /// <summary>
    /// A signed two-byte torque. The raw pattern is treated as a 16-bit two's complement count in
    /// 1/51.2 of a ft-lb, and the Nm value is derived from that.
    /// </summary>
    public class GM_ENGINE_TCS_TORQ_DEL : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Engine Delivered Torque";
            gmenginepidIdentifier = @"TCS_TORQ_DEL";
            pidNum = 0x1337;
            pidLength = 2;
            englishUnits = @"ft-lb";
            metricUnits = @"Nm";
            isString = false;
            isMetricEnglishSame = false;
        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            // First converts Nm to ft-lb by dividing by 1.3558179, then scales like the English
            // path. 100 Nm gives about 73.756 ft-lb, times 51.2 is about 3776.3, which encodes as
            // 3776.
            value = (ushort)(short)((metricvalue / 1.3558179f) * 51.2f);
            return true;
        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            // The cast goes through short before ushort so that a negative torque becomes its
            // 16-bit pattern rather than a negative long. -10 ft-lb gives -512, which is handed
            // over as 65024 (0xFE00).
            value = (ushort)(short)(englishvalue * 51.2f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            // Casting the uint to short keeps only the low 16 bits and reads them as signed. This
            // undoes the encode: 65024 becomes -512, which decodes to -10 ft-lb.
            float f = (short)value;
            englishvalue = f / 51.2f;
            // The metric output is derived from the English one, so both outputs always come from
            // the same raw count. -10 ft-lb gives about -13.558 Nm.
            metricvalue = englishvalue * 1.3558179f;
            return true;
        }
    }
    /// <summary>
    /// Identical arithmetic to GM_ENGINE_TCS_TORQ_DEL; only the name, identifier and PID number
    /// differ.
    /// </summary>
    public class GM_ENGINE_TCS_TORQ_REQ_BTCS : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Engine Desired Torque";
            gmenginepidIdentifier = @"TCS_TORQ_REQ_BTCS";
            pidNum = 0x1336;
            pidLength = 2;
            englishUnits = @"ft-lb";
            metricUnits = @"Nm";
            isString = false;
            isMetricEnglishSame = false;
        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            // Same signed 16-bit encoding as the torque class above; a change to one class's
            // scaling is not picked up by the other.
            value = (ushort)(short)((metricvalue / 1.3558179f) * 51.2f);
            return true;
        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (ushort)(short)(englishvalue * 51.2f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float f = (short)value;
            englishvalue = f / 51.2f;
            metricvalue = englishvalue * 1.3558179f;
            return true;
        }
    }
    /// <summary>
    /// A one-byte absolute pressure at 2 kPa per raw count, so raw 255 reaches 510 kPa. The psi
    /// value is derived from the kPa value.
    /// </summary>
    public class GM_ENGINE_BOOST_DSD__BOSCH : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Engine Desired Boost (Absolute Pressure)";
            // The identifier BOOST_DSD is also used by GM_ENGINE_BOOST_DSD__DELPHI under 0x328A,
            // with a different length and scaling.
            gmenginepidIdentifier = @"BOOST_DSD";
            pidNum = 0x1A09;
            pidLength = 1;
            englishUnits = @"psi";
            metricUnits = @"kPa";
            isString = false;
            isMetricEnglishSame = false;
        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue / 2.0f);
            return true;
        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            // Converts psi to kPa first, then halves. 29 psi gives about 199.95 kPa, halved to
            // 99.97, which truncates to 99, one count below the raw 100 that decodes to 29.0075
            // psi.
            value = (long)((englishvalue / 0.14503774f) / 2.0f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float f = (float)value;
            // Raw 100 gives 200 kPa, which multiplied by 0.14503774 is about 29.0075 psi.
            metricvalue = f * 2.0f;
            englishvalue = metricvalue * 0.14503774f;
            return true;
        }
    }
    /// <summary>
    /// A one-byte pressure with an 8 kPa offset and a step of about 0.78118 kPa. It shares its
    /// friendly name and identifier with two other classes in this file.
    /// </summary>
    public class GM_ENGINE_BOOST_PB__BOSCH : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Engine Boost Pressure (Absolute Pressure)";
            gmenginepidIdentifier = @"BOOST_P";
            pidNum = 0x116E;
            pidLength = 1;
            englishUnits = @"psi";
            metricUnits = @"kPa";
            isString = false;
            isMetricEnglishSame = false;
        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            // The offset is removed before dividing. 100 kPa gives 92 / 0.78118, about 117.77,
            // which encodes as 117. Any input below 8 kPa yields a negative long.
            value = (long)((metricvalue - 8) / 0.7811764706071666f);
            return true;
        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)((((englishvalue / 0.14503774f) - 8) / 0.7811764706071666f));
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float f = (float)value;
            // Raw 0 decodes to the 8 kPa offset and raw 255 to 207.2 kPa. Raw 117 gives about
            // 99.40 kPa, showing the loss from the truncating encode.
            metricvalue = (f * 0.7811764706071666f) + 8;
            englishvalue = metricvalue * 0.14503774f;
            return true;
        }
    }
    /// <summary>
    /// Same scaling as GM_ENGINE_BOOST_DSD__BOSCH (2 kPa per count), but a different PID number
    /// than GM_ENGINE_BOOST_PB__BOSCH, which shares this identifier.
    /// </summary>
    public class GM_ENGINE_BOOST_P__BOSCH : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Engine Boost Pressure (Absolute Pressure)";
            gmenginepidIdentifier = @"BOOST_P";
            pidNum = 0x308D;
            pidLength = 1;
            englishUnits = @"psi";
            metricUnits = @"kPa";
            isString = false;
            isMetricEnglishSame = false;
        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue / 2.0f);
            return true;
        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)((englishvalue / 0.14503774f) / 2.0f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float f = (float)value;
            metricvalue = f * 2.0f;
            englishvalue = metricvalue * 0.14503774f;
            return true;
        }
    }
    /// <summary>
    /// One-byte percentage at 2.55 counts per percent, so 100 % is raw 255. It shares the
    /// identifier BOOST_DC with GM_ENGINE_BOOST_DC__DELPHI.
    /// </summary>
    public class GM_ENGINE_BOOST_DC__BOSCH : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Turbocharger Boost Control Solenoid Command";
            gmenginepidIdentifier = @"BOOST_DC";
            pidNum = 0x1A0A;
            pidLength = 1;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // 50 % gives 127.5, which truncates to 127.
            value = (long)(universalvalue * 2.55f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            // Raw 127 decodes to about 49.80 %, so 50 % does not survive a round trip exactly.
            singlevalue = f / 2.55f;
            return true;
        }
    }
    /// <summary>
    /// Repeats the 51-counts-per-volt arithmetic of GM_ENGINE_8bit_5v in its own overrides instead
    /// of deriving from it, so changes to that base do not reach this class.
    /// </summary>
    public class GM_ENGINE_BOOST_V : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Turbocharger Boost Pressure Sensor Voltage";
            gmenginepidIdentifier = @"BOOST_V";
            pidNum = 0x3088;
            pidLength = 1;
            englishUnits = @"Volts";
            metricUnits = @"Volts";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 51);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f / 51;
            return true;
        }
    }
    /// <summary>
    /// A two-byte pressure in hundredths of a kPa, so the full 16-bit range reaches 655.35 kPa. The
    /// psi value is derived from the kPa value.
    /// </summary>
    public class GM_ENGINE_BOOST_DSD__DELPHI : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Engine Desired Boost (Absolute Pressure)";
            gmenginepidIdentifier = @"BOOST_DSD";
            pidNum = 0x328A;
            pidLength = 2;
            englishUnits = @"psi";
            metricUnits = @"kPa";
            isString = false;
            isMetricEnglishSame = false;
        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            // 250 kPa encodes as 25000.
            value = (long)(metricvalue * 100.0f);
            return true;
        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            // 30 psi is about 206.843 kPa, which encodes as 20684 after truncation.
            value = (long)((englishvalue / 0.14503774f) * 100.0f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float f = (float)value;
            // Raw 25000 gives 250 kPa, about 36.26 psi.
            metricvalue = f / 100.0f;
            englishvalue = metricvalue * 0.14503774f;
            return true;
        }
    }
    /// <summary>
    /// Same 2.55-per-percent arithmetic and identifier as GM_ENGINE_BOOST_DC__BOSCH, under a
    /// different PID number.
    /// </summary>
    public class GM_ENGINE_BOOST_DC__DELPHI : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Turbocharger Boost Control Solenoid Command";
            gmenginepidIdentifier = @"BOOST_DC";
            pidNum = 0x328B;
            pidLength = 1;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f / 2.55f;
            return true;
        }
    }
    /// <summary>
    /// Stateless helpers for a signed one-byte value with a caller-given scalar. In this file only
    /// GM_ENGINE_BOOST_ELEC_WG_POS_DES calls them, with scalar 1.27.
    /// </summary>
    public static class Conversion
    {
        /// <summary>
        /// When the top bit is set, the result is negative with magnitude (255 - raw) / scalar;
        /// otherwise it is raw / scalar. At scalar 1.27, 0x7F gives 100, 0x80 gives -100 and 0xFF
        /// gives negative zero. Paired with ToSignedByteValue, -1 encodes to 0xFE and decodes to
        /// about -0.787.
        /// </summary>
        public static float FromSignedByteValue(byte value, float scalar)
        {
            float f = (float)value;
            return ((value & 0x80) != 0) ? -((255 - f) / scalar) : f / scalar;
        }
        /// <summary>
        /// Encodes a signed value into one byte. Negatives take (value * scalar) - 1, truncated to
        /// an int and wrapped into the byte, so -100 with scalar 1.27 gives 0x80; zero maps to 0
        /// and positives to value * scalar, truncated. With scalar 1.27, 100 gives 127.
        /// </summary>
        public static byte ToSignedByteValue(float value, float scalar)
        {
            // The extra -1 on negatives is what lets FromSignedByteValue's 255 - raw undo the
            // wrap: an encoded byte of 256 + (-v*s - 1) equals 255 - v*s, and decoding subtracts
            // that from 255 to get back v*s before dividing.
            return (value < 0) ? ((byte)(int)((value * scalar) - 1)) : ((value > 0) ? ((byte)(value * scalar)) : (byte)0);
        }
    }
    /// <summary>
    /// Unlike the actual and commanded wastegate classes, which use unsigned 2.55-per-percent
    /// scaling, this one reads the byte as signed through Conversion.
    /// </summary>
    public class GM_ENGINE_BOOST_ELEC_WG_POS_DES : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Turbocharger Elec. Wastegate Position Desired";
            gmenginepidIdentifier = @"BOOST_ELEC_WG_DES";
            pidNum = 0x35BE;
            pidLength = 1;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // The returned byte widens to long, so negative percentages reach the caller as 128 to
            // 255, not as negative numbers.
            value = Conversion.ToSignedByteValue(universalvalue, 1.27f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            // The byte cast keeps only the low 8 bits of the raw value before the sign test in
            // FromSignedByteValue.
            singlevalue = Conversion.FromSignedByteValue((byte) value, 1.27f);
            return true;
        }
    }
    /// <summary>
    /// Unsigned one-byte percentage, 2.55 counts per percent: raw 255 decodes to 100.
    /// </summary>
    public class GM_ENGINE_BOOST_ELEC_WG_POS_ACT : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Turbocharger Elec. Wastegate Position Actual";
            gmenginepidIdentifier = @"BOOST_ELEC_WG_ACT";
            pidNum = 0x233F;
            pidLength = 1;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // 75 % gives 191.25, which truncates to 191.
            value = (long)(universalvalue * 2.55f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f / 2.55f;
            return true;
        }
    }
    /// <summary>
    /// Same unsigned 2.55-per-percent scaling as the actual-position class, under an adjacent PID
    /// number.
    /// </summary>
    public class GM_ENGINE_BOOST_ELEC_WG_POS_CMD : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Turbocharger Elec. Wastegate Position Commanded";
            gmenginepidIdentifier = @"BOOST_ELEC_WG_CMD";
            pidNum = 0x233E;
            pidLength = 1;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f / 2.55f;
            return true;
        }
    }
    /// <summary>
    /// A second bank of the boost solenoid command, with the same 2.55-per-percent arithmetic as
    /// the other BOOST_DC classes but its own identifier.
    /// </summary>
    public class GM_ENGINE_BOOST_DC__DELPHI2 : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Turbocharger Boost Control Solenoid Command Bank 2";
            gmenginepidIdentifier = @"BOOST_DC2";
            pidNum = 0x2030;
            pidLength = 1;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            value = (long)(universalvalue * 2.55f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f / 2.55f;
            return true;
        }
    }
    /// <summary>
    /// Supplies only config and takes the 8-bit percentage scaling from GM_ENGINE_8bit_0_100.
    /// </summary>
    public class GM_ENGINE_BYPASS_DC : GM_ENGINE_8bit_0_100
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Bypass Valve Control Solenoid Command DC";
            gmenginepidIdentifier = @"BYPASS_DC";
            pidNum = 0x328D;
            pidLength = 1;
            englishUnits = @"%";
            metricUnits = @"%";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// Passes the raw count through unchanged in both directions, with unit "val".
    /// </summary>
    public class GM_ENGINE_BPV_CMD : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Bypass Valve Control Solenoid Command";
            gmenginepidIdentifier = @"BPV_CMD";
            pidNum = 0x1523;
            pidLength = 1;
            englishUnits = @"val";
            metricUnits = @"val";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // Only the cast acts here: 2.7 encodes as 2, and a negative input stays a negative
            // long.
            value = (long)(universalvalue);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = (float)value;
            return true;
        }
    }
    /// <summary>
    /// Same hundredths-of-a-kPa two-byte scaling as GM_ENGINE_BOOST_DSD__DELPHI. It is the third
    /// class in this file with the identifier BOOST_P.
    /// </summary>
    public class GM_ENGINE_BOOST_P__DELPHI : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Engine Boost Pressure (Absolute Pressure)";
            gmenginepidIdentifier = @"BOOST_P";
            pidNum = 0x3298;
            pidLength = 2;
            englishUnits = @"psi";
            metricUnits = @"kPa";
            isString = false;
            isMetricEnglishSame = false;
        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue * 100.0f);
            return true;
        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)((englishvalue / 0.14503774f) * 100.0f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float f = (float)value;
            metricvalue = f / 100.0f;
            englishvalue = metricvalue * 0.14503774f;
            return true;
        }
    }
    /// <summary>
    /// A two-byte pressure in 1/32 kPa steps, so the full 16-bit range reaches about 2048 kPa. It
    /// has a boost friendly name but the identifier MAP.
    /// </summary>
    public class GM_ENGINE_MAP16__DELPHI : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Engine Boost Pressure (Absolute Pressure)";
            gmenginepidIdentifier = @"MAP";
            pidNum = 0x208A;
            pidLength = 2;
            englishUnits = @"psi";
            metricUnits = @"kPa";
            isString = false;
            isMetricEnglishSame = false;
        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            // 100 kPa encodes as 3200.
            value = (long)(metricvalue * 32);
            return true;
        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {
            value = (long)((englishvalue / 0.14503774f) * 32);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float f = (float)value;
            // Raw 3200 gives 100 kPa, about 14.504 psi.
            metricvalue = f / 32;
            englishvalue = metricvalue * 0.14503774f;
            return true;
        }
    }
    /// <summary>
    /// Shared one-byte scaling for the four HO2S classes. Decoding divides the raw count by 0.2304,
    /// so raw 255 gives about 1106.77, and encoding multiplies.
    /// </summary>
    public abstract class GM_ENGINE_HO2_BASE : GM_ENGINE_PID
    {
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // 450 gives 103.68, which truncates to 103, and 103 decodes to about 447.05.
            value = (long)(universalvalue * 0.2304f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f / 0.2304f;
            return true;
        }
    }
    /// <summary>
    /// Supplies only config; the scaling comes from GM_ENGINE_HO2_BASE.
    /// </summary>
    public class GM_ENGINE_HO2S11 : GM_ENGINE_HO2_BASE
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"HO2S Bank 1 Sensor 1";
            gmenginepidIdentifier = @"HO2S11";
            pidNum = 0x1145;
            pidLength = 1;
            englishUnits = @"mv";
            metricUnits = @"mv";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// Same base scaling as the other HO2S classes; only the name, identifier and number differ.
    /// </summary>
    public class GM_ENGINE_HO2S12 : GM_ENGINE_HO2_BASE
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"HO2S Bank 1 Sensor 2";
            gmenginepidIdentifier = @"HO2S12";
            pidNum = 0x1146;
            pidLength = 1;
            englishUnits = @"mv";
            metricUnits = @"mv";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// Same base scaling as the other HO2S classes.
    /// </summary>
    public class GM_ENGINE_HO2S21 : GM_ENGINE_HO2_BASE
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"HO2S Bank 2 Sensor 1";
            gmenginepidIdentifier = @"HO2S21";
            pidNum = 0x1148;
            pidLength = 1;
            englishUnits = @"mv";
            metricUnits = @"mv";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// Same base scaling as the other HO2S classes.
    /// </summary>
    public class GM_ENGINE_HO2S22 : GM_ENGINE_HO2_BASE
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"HO2S Bank 2 Sensor 2";
            gmenginepidIdentifier = @"HO2S22";
            pidNum = 0x1149;
            pidLength = 1;
            englishUnits = @"mv";
            metricUnits = @"mv";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// One-byte voltage in tenths, so raw 255 reaches 25.5.
    /// </summary>
    public class GM_ENGINE_IGN1 : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Ignition 1 Voltage";
            gmenginepidIdentifier = @"IGN1";
            pidNum = 0x1141;
            pidLength = 1;
            englishUnits = @"Volts";
            metricUnits = @"Volts";
            isString = false;
            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // 14.25 gives 142.5, which truncates to 142; decoding gives 14.2.
            value = (long)(universalvalue * 10.0f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f / 10.0f;
            return true;
        }
    }
    /// <summary>
    /// Supplies only config; voltage scaling of 51 counts per volt comes from GM_ENGINE_8bit_5v.
    /// </summary>
    public class GM_ENGINE_TP_S1 : GM_ENGINE_8bit_5v
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"TP Sensor 1";
            gmenginepidIdentifier = @"TP_S1";
            pidNum = 0x12BA;
            pidLength = 1;
            englishUnits = @"Volts";
            metricUnits = @"Volts";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// Same scaling as TP Sensor 1, under its own number.
    /// </summary>
    public class GM_ENGINE_TP_S2 : GM_ENGINE_8bit_5v
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"TP Sensor 2";
            gmenginepidIdentifier = @"TP_S2";
            pidNum = 0x12B9;
            pidLength = 1;
            englishUnits = @"Volts";
            metricUnits = @"Volts";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// Unsigned angle at 0.2 per raw count, so one byte reaches 51.
    /// </summary>
    public abstract class GM_ENGINE_CMP_ANG : GM_ENGINE_PID
    {
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // 12.3 divided by 0.2 is about 61.5, which truncates to 61; decoding 61 gives 12.2.
            value = (long)(universalvalue / 0.2f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float f = (float)value;
            singlevalue = f * 0.2f;
            return true;
        }
    }
    /// <summary>
    /// Signed angle at 2.56 counts per degree, with the byte read as two's complement. Raw 0x7F
    /// decodes to about 49.6 and 0x80 to -50.
    /// </summary>
    public abstract class GM_ENGINE_CMP_ANG_POSNEG : GM_ENGINE_PID
    {
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // The result is cast to sbyte, so out-of-range inputs wrap instead of saturating. An
            // angle of -10 gives -25.6, which truncates to -25, handed over as its byte 0xE7.
            value = (byte)(sbyte)(universalvalue * 2.56f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            // The sbyte cast takes the low byte as signed. 0xE7 becomes -25, which decodes to
            // -9.765625, so an input of -10 comes back about a quarter degree smaller in
            // magnitude.
            float f = (sbyte)value;
            singlevalue = f / 2.56f;
            return true;
        }
    }
    /// <summary>
    /// Supplies only config over the unsigned 0.2-per-count scaling.
    /// </summary>
    public class GM_ENGINE_CMP_ANG_EXH : GM_ENGINE_CMP_ANG
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Exhaust Cam Angle Position Bank 1";
            gmenginepidIdentifier = @"CMP_ANG_EXH";
            pidNum = 0x168D;
            pidLength = 1;
            englishUnits = @"°";
            metricUnits = @"°";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
    /// <summary>
    /// Shares its friendly name and identifier with GM_ENGINE_CMP_ANG_EXH but decodes the byte as
    /// signed, so the same raw byte gives different angles in the two classes.
    /// </summary>
    public class GM_ENGINE_CMP_ANG_EXH_POSNEG : GM_ENGINE_CMP_ANG_POSNEG
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = @"Exhaust Cam Angle Position Bank 1";
            gmenginepidIdentifier = @"CMP_ANG_EXH";
            pidNum = 0x24FC;
            pidLength = 1;
            englishUnits = @"°";
            metricUnits = @"°";
            isString = false;
            isMetricEnglishSame = true;
        }
    }
}
