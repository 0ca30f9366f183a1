// A stand-in for the vehicle behind an ELM327-style adapter (a device), not a real one: two
// simulated controllers on an 11-bit 500 kbit/s CAN bus. Their values come from a clock, so every
// answer is computed from the controller's state at the time it is asked.
using System.Diagnostics;
using System.Text;

namespace StandInAdapter;

/// <summary>A message a controller puts on the bus: a USDT reply (ISO-TP, segmented when long)
/// or, when Raw, one UUDT frame as it is.</summary>
sealed record Reply(Ecu From, uint Id, byte[] Data, bool Raw);

sealed class Vehicle
{
    public readonly Ecu[] Ecus = { Ecu.Engine(), Ecu.Transmission() };

    /// <summary>One frame sent by the adapter with header id. 7DF is the OBD functional id, 101
    /// the GM broadcast id whose first byte is the extended address (FE: every controller).</summary>
    public List<Reply> Receive(uint id, byte[] frame)
    {
        var replies = new List<Reply>();
        foreach (var ecu in Ecus)
        {
            bool functional = id == 0x7DF || id == 0x101 && frame is [0xFE, ..];
            byte[] f = frame;
            if (id == 0x101)
            {
                if (f.Length == 0 || (f[0] != 0xFE && f[0] != ecu.DiagAddress)) continue;
                f = f[1..];
            }
            else if (id != 0x7DF && id != ecu.RequestId) continue;
            byte[] payload = SingleFramePayload(f);
            // To a functional request a controller keeps "not supported / out of range" to itself.
            if (payload != null)
                replies.AddRange(ecu.Handle(payload).Where(r => !(functional && r.Data is [0x7F, _, 0x11 or 0x12 or 0x31])));
        }
        return replies;
    }

    /// <summary>The periodic frames that have fallen due since the last call.</summary>
    public List<Reply> Due() => Ecus.SelectMany(e => e.Due()).ToList();

    static byte[] SingleFramePayload(byte[] f)
    {
        if (f.Length < 2 || f[0] >> 4 != 0) return null;
        int len = f[0] & 0x0F;
        return len == 0 || len > f.Length - 1 ? null : f[1..(1 + len)];
    }

    /// <summary>ISO-TP frames of one message: a single frame, or a first frame and consecutive
    /// frames. The consecutive frames follow only once a flow control reaches the sender.</summary>
    public static List<byte[]> Segment(byte[] p)
    {
        if (p.Length <= 7) return [[(byte)p.Length, .. p]];
        List<byte[]> frames = [[(byte)(0x10 | p.Length >> 8), (byte)p.Length, .. p[..6]]];
        for (int i = 6, seq = 1; i < p.Length; i += 7, seq++)
            frames.Add([(byte)(0x20 | seq & 0x0F), .. p[i..Math.Min(i + 7, p.Length)]]);
        return frames;
    }
}

sealed class Ecu
{
    public uint RequestId, ReplyId, UudtId;
    public byte DiagAddress;
    string vin;
    /// <summary>Data by 16-bit PID (OBD mode 01 PIDs are 00xx), each read from the clock.</summary>
    Dictionary<ushort, Func<byte[]>> pids;
    /// <summary>Dynamic packets ($2C): DPID to the PIDs it carries.</summary>
    readonly Dictionary<byte, ushort[]> dpids = new();
    /// <summary>Periodic packets ($AA 03, 04): DPID to its interval and next due time.</summary>
    readonly Dictionary<byte, (long Every, long Next)> schedule = new();
    static readonly Stopwatch Clock = Stopwatch.StartNew();

    static double T => Clock.Elapsed.TotalSeconds;
    static double Wave(double period) => (1 - Math.Cos(2 * Math.PI * T / period)) / 2;
    static int Rpm => 750 + (int)(2250 * Wave(12));
    static int SpeedKmh => (int)(90 * Wave(40));

    public static Ecu Engine() => new()
    {
        RequestId = 0x7E0, ReplyId = 0x7E8, UudtId = 0x5E8, DiagAddress = 0x11,
        vin = "1G1ZT53826F109149",
        pids = new()
        {
            [0x05] = () => [(byte)(40 + Math.Min(90, 20 + (int)(T * 2)))],          // coolant, warming up
            [0x0C] = () => { int v = Rpm * 4; return [(byte)(v >> 8), (byte)v]; },   // engine speed
            [0x0D] = () => [(byte)SpeedKmh],                                          // vehicle speed
            [0x0F] = () => [(byte)(40 + 25 + (int)(4 * Wave(60)))],                  // intake air
            [0x11] = () => [(byte)(255 * (0.12 + 0.5 * Wave(12)))],                  // throttle
        },
    };

    public static Ecu Transmission() => new()
    {
        RequestId = 0x7E2, ReplyId = 0x7EA, UudtId = 0x5EA, DiagAddress = 0x18,
        pids = new()
        {
            [0x0D] = () => [(byte)SpeedKmh],
            [0x05] = () => [(byte)(40 + Math.Min(80, 20 + (int)T))],                 // its own temperature
        },
    };

    Reply Usdt(params byte[] data) => new(this, ReplyId, data, false);
    Reply Negative(byte sid, byte code) => Usdt(0x7F, sid, code);

    /// <summary>A request payload; no reply for what a controller stays silent on.</summary>
    public IEnumerable<Reply> Handle(byte[] p)
    {
        byte sid = p[0];
        switch (sid)
        {
            case 0x01 when p.Length == 2:                                   // OBD current data
                if (p[1] % 0x20 == 0) return p[1] == 0 ? [Usdt([0x41, 0x00, .. Bitmap(pids.Keys.Select(k => (int)k))])] : [];
                return pids.TryGetValue(p[1], out var read) ? [Usdt([0x41, p[1], .. read()])] : [];
            case 0x09 when p.Length == 2 && vin != null:                    // OBD vehicle information
                if (p[1] == 0x00) return [Usdt([0x49, 0x00, .. Bitmap([0x02])])];
                return p[1] == 0x02 ? [Usdt([0x49, 0x02, 0x01, .. Encoding.ASCII.GetBytes(vin)])] : [];
            case 0x01 or 0x09:
                return [Negative(sid, 0x12)];
            case 0x1A when p.Length == 2:                                   // read data by identifier
                if (p[1] == 0xB0) return [Usdt(0x5A, 0xB0, DiagAddress)];
                return [Negative(sid, 0x31)];
            case 0x2C when p.Length >= 4 && p.Length % 2 == 0:              // define a dynamic packet
            {
                var list = Enumerable.Range(0, (p.Length - 2) / 2).Select(i => (ushort)(p[2 + 2 * i] << 8 | p[3 + 2 * i])).ToArray();
                if (!list.All(pids.ContainsKey) || list.Sum(k => pids[k]().Length) > 7) return [Negative(sid, 0x31)];
                dpids[p[1]] = list;
                schedule.Remove(p[1]);
                return [Usdt(0x6C, p[1])];
            }
            case 0xAA when p.Length >= 2:                                   // read data by packet
                return ReadPackets(p[1], p[2..]);
            case 0x1A or 0x2C or 0xAA:                                      // any of those, malformed
                return [Negative(sid, 0x12)];
            case 0x20: schedule.Clear(); return [Usdt(0x60)];
            case 0x28: return [Usdt(0x68)];
            case 0x3E: return [Usdt(0x7E)];
            default: return [Negative(sid, 0x11)];
        }
    }

    IEnumerable<Reply> ReadPackets(byte rate, byte[] ids)
    {
        if (rate is not (0x03 or 0x04) || ids.Length == 0) return [Negative(0xAA, 0x12)];
        if (!ids.All(dpids.ContainsKey)) return [Negative(0xAA, 0x31)];
        long every = rate == 0x03 ? 100 : 25;
        foreach (var id in ids) schedule[id] = (every, Clock.ElapsedMilliseconds);
        return [];
    }

    /// <summary>A UUDT frame: the DPID, then the current values of its PIDs.</summary>
    Reply Packet(byte dpid) => new(this, UudtId, [dpid, .. dpids[dpid].SelectMany(k => pids[k]())], true);

    public IEnumerable<Reply> Due()
    {
        long now = Clock.ElapsedMilliseconds;
        var due = new List<Reply>();
        foreach (var (id, (every, next)) in schedule.ToList())
        {
            if (next > now) continue;
            due.Add(Packet(id));
            schedule[id] = (every, Math.Max(next + every, now));
        }
        return due;
    }

    /// <summary>The OBD support bitmap of PIDs 01..20.</summary>
    static byte[] Bitmap(IEnumerable<int> ids)
    {
        uint bits = 0;
        foreach (int id in ids.Where(i => i is >= 1 and <= 0x20)) bits |= 1u << (32 - id);
        return [(byte)(bits >> 24), (byte)(bits >> 16), (byte)(bits >> 8), (byte)bits];
    }
}
