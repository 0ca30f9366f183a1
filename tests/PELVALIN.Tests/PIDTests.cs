/*
 * Checks the PID classes: conversion among raw bytes, English and metric values, range checks
 * against each PID's byte length, string-valued PIDs, PIDMapMatrix lookups between types, mapping
 * codes and PID numbers, the standard PID list, DPIDManager's packing of PIDs into DPIDs, and
 * float bit conversion. Most tests build a PID with its parameterless constructor, set one
 * representation, and read the others back. The reflection test covers every concrete PID
 * subclass. Each new one therefore needs its own mapping code, its own PID number and a public
 * parameterless constructor.
 */
using PELVALIN.GM.PID;
using Xunit;

namespace PELVALIN.Tests;

public class PIDTests
{
    /// <summary>
    /// Exactly one of the three representations is written, chosen by the letter; the other two are
    /// then derived from it.
    /// </summary>
    static PID Set(Type t, char how, double v)
    {
        var p = (PID)Activator.CreateInstance(t);
        if (how == 'r') p.RawData = (uint)v;
        else if (how == 'e') p.EnglishValue = (float)v;
        else p.MetricValue = (float)v;
        return p;
    }

    // r = RawData, e = EnglishValue, m = MetricValue is set; expected values from the SAE J1979 / GM scalings.
    [Theory]
    [InlineData(typeof(SAE_RPM), 'e', 800.25, 3201u, 800.25f, 800.25f)]           // rpm * 4
    [InlineData(typeof(SAE_ECT), 'e', 212, 140u, 212f, 100f)]                     // (F - 32) * 5/9 + 40
    [InlineData(typeof(SAE_VSS), 'e', 60, 96u, 59.652f, 96f)]                     // 60 mph = 96.56 km/h, truncated
    [InlineData(typeof(SAE_CATEMP11), 'm', 400.9, 4400u, 752f, 400f)]             // (C + 40) * 10
    [InlineData(typeof(SAE_O2S11_O2SV), 'r', 0x5AFF, 0x5AFFu, 0.45f, 0.45f)]      // A * 0.005 V, B ignored
    [InlineData(typeof(GM_ENGINE_EOP), 'e', 5, 137u, 4.968f, 34.25f)]             // kPa * 4; 5 psi = 34.47 kPa
    [InlineData(typeof(GM_ENGINE_TCS_TORQ_DEL), 'e', -10, 0xFE00u, -10f, -13.558f)] // signed, 51.2 per ft-lb
    [InlineData(typeof(GM_ENGINE_CMP_ANG_INT_POSNEG), 'm', -10, 0xE7u, -9.766f, -9.766f)] // signed byte, 2.56 per degree
    [InlineData(typeof(GM_ENGINE_BOOST_ELEC_WG_POS_DES), 'm', -50, 192u, -49.606f, -49.606f)] // -(255 - A) / 1.27
    [InlineData(typeof(GENERIC_DMA_FP1), 'e', 2.5, 0x40200000u, 2.5f, 2.5f)]      // IEEE 754 bit pattern
    public void ConvertsBetweenRawAndUnits(Type t, char how, double v, uint raw, float english, float metric)
    {
        // Worked cases: 212 F is 100 C, and adding 40 gives raw 140. 60 mph is 96.56 km/h, stored
        // as 96 and read back as 59.652 mph. -10 ft-lb times 51.2 is -512, which is 0xFE00 in 16
        // bits. -10 degrees times 2.56 is -25.6, kept as -25, byte 0xE7, read back as -9.766.
        var p = Set(t, how, v);
        Assert.Equal(raw, p.RawData);
        // Precision 3 compares the values rounded to three decimal places.
        Assert.Equal(english, p.EnglishValue, 3);
        Assert.Equal(metric, p.MetricValue, 3);
    }

    /// <summary>
    /// Each case needs more bits than the PID's length holds, or falls below raw 0, and the setter
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    [Theory]
    [InlineData(typeof(SAE_VSS), 'm', 256)]     // over one byte
    [InlineData(typeof(SAE_RPM), 'r', 0x10000)] // raw over two bytes
    [InlineData(typeof(SAE_ECT), 'r', 0x182)]   // raw over one byte
    [InlineData(typeof(SAE_ECT), 'm', -50)]     // below the -40 that raw 0 stands for
    public void RejectsValuesBeyondThePidLength(Type t, char how, double v) =>
        Assert.Throws<ArgumentOutOfRangeException>(() => Set(t, how, v));

    /// <summary>
    /// A minimal string PID: its config takes the length from Len and marks it a string PID, and
    /// the raw value shows as two hex digits. It overrides no unit converter.
    /// </summary>
    class HexPid : PID
    {
        protected virtual byte Len => 1;
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength,
            out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = pidIdentifier = englishUnits = metricUnits = "";
            pidNum = 1; pidLength = Len; isString = true; isMetricEnglishSame = false;
        }
        protected override bool OnConvertToStringValue(uint value, out string strvalue) { strvalue = value.ToString("X2"); return true; }
    }
    /// <summary>
    /// Constructing this throws, so the base constructor already reads the config info and checks
    /// the length there.
    /// </summary>
    class Len3Pid : HexPid { protected override byte Len => 3; }

    [Fact]
    public void StringPidAndBaseRules()
    {
        var p = new HexPid { RawData = 0xAB };
        Assert.Equal("AB", p.StringValue);
        Assert.Throws<InvalidOperationException>(() => p.EnglishValue = 1); // no converter from units
        Assert.Throws<InvalidOperationException>(() => new Len3Pid());     // only 1, 2 or 4 bytes
    }

    [Theory]
    [InlineData(typeof(SAE_RPM), 19, 12)]
    public void MapMatrixLooksUpBothWaysAndByNumber(Type t, ushort code, ushort pidNum)
    {
        // SAE_RPM maps to code 19, and PID number 12 maps to that same code.
        Assert.Equal(code, PIDMapMatrix.GetMappingForType(t));
        Assert.Equal(t, PIDMapMatrix.GetTypeForMapping(code));
        Assert.Equal(code, PIDMapMatrix.GetMappingForPIDNum(pidNum));
    }

    [Fact]
    public void MapMatrixMisses()
    {
        // Zero is the miss value: codes 0 and 1009 have no type, and an unknown type or PID number
        // gives 0.
        Assert.Null(PIDMapMatrix.GetTypeForMapping(0));
        Assert.Null(PIDMapMatrix.GetTypeForMapping(1009));
        Assert.Equal(0, PIDMapMatrix.GetMappingForType(typeof(string)));
        Assert.Equal(0, PIDMapMatrix.GetMappingForPIDNum(0xFFFF));
    }

    [Fact]
    public void EveryPidHasItsOwnCodeAndNumber()
    {
        // The type round trip shows that each type has a distinct code. Looking up each type's own
        // PID number and getting its code back means no two types share a number.
        foreach (var t in typeof(PID).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(PID)) && !t.IsAbstract))
        {
            var code = PIDMapMatrix.GetMappingForType(t);
            Assert.Equal(t, PIDMapMatrix.GetTypeForMapping(code));
            Assert.Equal(code, PIDMapMatrix.GetMappingForPIDNum(((PID)Activator.CreateInstance(t)).PIDNum));
        }
    }

    [Theory] // bank 2 PIDs are named for bank 2; GM PIDs get the GM.ENGINE. prefix
    [InlineData(typeof(SAE_O2S21_O2SV), "SAE.O2S21.O2SVWR", "Oxygen Sensor Voltage Bank 2 - Sensor 1")]
    [InlineData(typeof(GM_ENGINE_WO2S21_B_LAMBDA), "GM.ENGINE.WO2S21_B_LAMBDA", "Wideband (Lambda) Bank 2")]
    [InlineData(typeof(GM_ENGINE_CMP_ANG_EXH2), "GM.ENGINE.CMP_ANG_EXH2", "Exhaust Cam Angle Position Bank 2")]
    public void Bank2Identity(Type t, string id, string name)
    {
        var p = (PID)Activator.CreateInstance(t);
        // Comparing as a tuple reports both values together on failure.
        Assert.Equal((id, name), (p.PIDIdentifier, p.FriendlyName));
    }

    [Fact]
    public void StandardPidsAreFreshAndNonDma()
    {
        var a = E889099PID.GetStandardPIDs();
        Assert.Equal(44, a.Length);
        // Each call builds new instances, so changing one list leaves the others untouched.
        Assert.NotSame(a[0], E889099PID.GetStandardPIDs()[0]);
        Assert.DoesNotContain(a, p => p.IsDMA);
    }

    [Fact]
    public void DpidsForTheStandardList()
    {
        // 27 one-byte, 17 two-byte PIDs in 10 DPIDs: one 1-byte PID each, 2-byte PIDs round robin
        // (slots 0-9, 0-6), the 17 left-over 1-byte ones from slot 7 on (7-9, 0-9, 0-3).
        var cfg = DPIDManager.Create(E889099PID.GetStandardPIDs(), 10).GetDPIDConfig();
        // DPIDs are numbered down from 0xFE: FE, FD and so on to F5 for ten.
        Assert.Equal(Enumerable.Range(0, 10).Select(i => (byte)(0xFE - i)), cfg.Select(c => c.DPID));
        // Byte totals: 27 one-byte plus 17 two-byte PIDs make 61 bytes, split as 4×7 + 3×6 + 3×5 =
        // 61.
        Assert.Equal(new[] { 7, 7, 7, 7, 6, 6, 6, 5, 5, 5 }, cfg.Select(c => c.PIDs.Sum(e => e.PIDLength)));
        Assert.Equal(new[] { new PIDEntry(14, 1), new PIDEntry(12, 2) }, cfg[0].PIDs[..2]); // SPARKADV, RPM
        // Every one of the 44 standard PIDs is placed in some DPID.
        Assert.Equal(44, cfg.SelectMany(c => c.PIDs).Select(e => e.PID).Distinct().Count());
    }

    [Fact]
    public void DpidsPutDmaInGroupSlotsAndRefuseOverflow()
    {   // a 4-byte non-DMA PID is left over and goes in with its four bytes
        var m = DPIDManager.Create(new PID[] { new GENERIC_DMA_BYTE2(), new SAE_ECT(), new GENERIC_DMA_FP2(), new GENERIC_DMA_WORD1(), new SAE_WO2S11_B_LAMBDA() }, 10);
        // Each DPID prints as its hex number, a colon, then comma-separated PID number/length
        // pairs.
        Assert.Equal("FE:5/1,52/4 FD:65040/2 FC:65057/1,65025/4", string.Join(" ", m.GetDPIDConfig().Select(c => $"{c.DPID:X2}:" + string.Join(",", c.PIDs.Select(e => $"{e.PID}/{e.PIDLength}")))));
        // Four PIDs totalling 8 bytes do not fit in one DPID, and an empty list also gives null
        // rather than an empty manager.
        Assert.Null(DPIDManager.Create(new PID[] { new SAE_RPM(), new SAE_MAF(), new SAE_LAMBDA(), new SAE_VPRW() }, 1)); // 8 bytes
        Assert.Null(DPIDManager.Create(new PID[0], 10));
    }

    [Theory]
    [InlineData(-2.0f, 0xC0000000u)]
    public void FloatBitsRoundTrip(float f, uint bits)
    {
        // -2.0f has sign bit 1, exponent 128 and a zero mantissa, hence 0xC0000000; the bits
        // convert back to the same float.
        Assert.Equal(bits, FloatingPointConversion.FloatToUint(f));
        Assert.Equal(f, FloatingPointConversion.UintToFloat(bits));
    }
}
