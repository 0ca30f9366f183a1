// A stand-in for an ELM327-style adapter (with the ST-series commands) and the vehicle behind it
// (a device), not a real one. It serves its end of a pty pair that stubs/start-adapter.sh makes
// with socat, and answers the other end as the adapter would, from the settings it has been given
// and the simulated controllers in Vehicle.cs.
// Usage: StandInAdapter PTY [--no-banner] [--plain-elm]
//   --no-banner  ATZ answers without the "ELM327 v1.5" banner
//   --plain-elm  a plain ELM327: the ST commands answer "?"
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace StandInAdapter;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: StandInAdapter PTY [--no-banner] [--plain-elm]");
            return 2;
        }
        using var pty = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
        var adapter = new Adapter(pty, args.Contains("--no-banner"), args.Contains("--plain-elm"));
        Console.WriteLine("ready");
        adapter.Run();
        return 0;
    }
}

sealed class Adapter(Stream pty, bool noBanner, bool plainElm)
{
    const string Banner = "ELM327 v1.5";
    static readonly string[] ProtocolNames =
    {
        "AUTO", "SAE J1850 PWM", "SAE J1850 VPW", "ISO 9141-2", "ISO 14230-4 (KWP 5BAUD)",
        "ISO 14230-4 (KWP FAST)", "ISO 15765-4 (CAN 11/500)", "ISO 15765-4 (CAN 29/500)",
        "ISO 15765-4 (CAN 11/250)", "ISO 15765-4 (CAN 29/250)", "SAE J1939 (CAN 29/250)",
        "USER1 (CAN 11/125)", "USER2 (CAN 11/50)",
    };
    readonly BlockingCollection<char> input = new();
    readonly Vehicle vehicle = new();

    // The settings, as ATZ leaves them.
    bool echo, linefeeds, headers, spaces, autoFormat, responses, flowControl;
    uint header;                 // ATSH
    uint? fcHeader;              // ATFCSH
    byte[] fcData;               // ATFCSD
    int fcMode;                  // ATFCSM
    uint filter, mask;           // ATCRA, ATCF, ATCM: an id passes when (id & mask) == (filter & mask)
    byte? extAddress;            // ATCEA
    int protocol;                // ATSP (0 auto, 1..C) or STP (31..34)
    bool autoProtocol;
    (int, bool) savedProtocol = (6, false);   // ATSP keeps it over ATZ (ATTP does not)
    int timeoutMs;               // ATST (x 4 ms) or STPTO
    int adaptive;                // ATAT

    void Reset()
    {
        (echo, linefeeds, headers, spaces, autoFormat, responses, flowControl) = (true, false, false, true, true, true, true);
        (header, fcHeader, fcData, fcMode, filter, mask, extAddress) = (0x7DF, null, null, 0, 0, 0, null);
        ((protocol, autoProtocol), timeoutMs, adaptive) = (savedProtocol, 200, 1);
    }

    public void Run()
    {
        new Thread(ReadLoop) { IsBackground = true }.Start();
        Reset();
        var line = new StringBuilder();
        foreach (char c in input.GetConsumingEnumerable())
        {
            if (c == '\r')
            {
                Answer(line.ToString());
                line.Clear();
            }
            else if (c >= ' ' && c < 127) line.Append(c);
        }
    }

    void ReadLoop()
    {
        var buf = new byte[256];
        try
        {
            int n;
            while ((n = pty.Read(buf, 0, buf.Length)) > 0)
                for (int i = 0; i < n; i++) input.Add((char)buf[i]);
        }
        catch (IOException) { }
        input.CompleteAdding();
    }

    string Eol => linefeeds ? "\r\n" : "\r";

    void Write(string s)
    {
        var bytes = Encoding.ASCII.GetBytes(s);
        pty.Write(bytes, 0, bytes.Length);
        pty.Flush();
    }

    void Line(string s) => Write(s + Eol);

    /// <summary>Any character received while answering stops the answer; that character is
    /// dropped.</summary>
    bool Stopped()
    {
        if (!input.TryTake(out _)) return false;
        Line("STOPPED");
        return true;
    }

    /// <summary>One command line: echo, the answer, then a blank line and the prompt.</summary>
    void Answer(string received)
    {
        if (echo) Line(received);
        string c = received.Replace(" ", "").ToUpperInvariant();
        if (c.StartsWith("AT"))
            foreach (var l in At(c[2..]) ?? ["?"]) Line(l);
        else if (c.StartsWith("ST") && !plainElm)
        {
            if (Match(c, @"STPXL:(\d+)", out var m)) TransferPayload(int.Parse(m[1]));
            else foreach (var l in St(c[2..]) ?? ["?"]) Line(l);
        }
        else if (c.Length > 0) Request(c);
        Write(Eol + ">");
    }

    static bool Match(string s, string pattern, out string[] groups)
    {
        var m = Regex.Match(s, "^(?:" + pattern + ")$");
        groups = m.Success ? m.Groups.Cast<Group>().Select(g => g.Value).ToArray() : null;
        return m.Success;
    }

    static uint Hex(string s) => Convert.ToUInt32(s, 16);

    /// <summary>An AT command (without "AT"); null for one it does not know.</summary>
    string[] At(string a)
    {
        const string Id = "([0-9A-F]{3}|[0-9A-F]{6}|[0-9A-F]{8})";
        string[] ok = ["OK"];
        string[] m;
        if (a is "Z" or "WS")
        {
            Reset();
            return noBanner ? [] : [Banner];
        }
        if (a == "D") { Reset(); return ok; }
        if (a == "I") return [Banner];
        if (a == "@1") return ["OBDII to RS232 Interpreter"];
        if (a == "RV") return [$"{12.4 + 0.3 * Math.Sin(Environment.TickCount64 / 5000.0):0.0}V"];
        if (a == "DP") return [(autoProtocol ? "AUTO, " : "") + (protocol < ProtocolNames.Length ? ProtocolNames[protocol] : $"STP {protocol}")];
        if (a == "DPN") return [(autoProtocol ? "A" : "") + protocol.ToString("X")];
        if (a is "PC" or "AL" or "NL") return ok;
        if (a == "MA") { Monitor(); return []; }
        if (Match(a, "(E|L|H|S|R|CAF|CFC|M|V|CSM)([01])", out m))
        {
            bool on = m[2] == "1";
            switch (m[1])
            {
                case "E": echo = on; break;
                case "L": linefeeds = on; break;
                case "H": headers = on; break;
                case "S": spaces = on; break;
                case "R": responses = on; break;
                case "CAF": autoFormat = on; break;
                case "CFC": flowControl = on; break;
            }
            return ok;
        }
        if (Match(a, "AT([012])", out m)) { adaptive = int.Parse(m[1]); return ok; }
        if (Match(a, "(SP|TP)(A?)([0-9A-C])", out m))
        {
            protocol = (int)Hex(m[3]);
            autoProtocol = protocol == 0 || m[2] == "A";
            if (m[1] == "SP") savedProtocol = (protocol, autoProtocol);
            return ok;
        }
        if (Match(a, "SH" + Id, out m)) { header = Hex(m[1]); return ok; }
        if (Match(a, "FCSH" + Id, out m)) { fcHeader = Hex(m[1]); return ok; }
        if (Match(a, "FCSD((?:[0-9A-F]{2}){1,5})", out m)) { fcData = Convert.FromHexString(m[1]); return ok; }
        if (Match(a, "FCSM([012])", out m)) { fcMode = int.Parse(m[1]); return ok; }
        if (Match(a, "CRA([0-9A-FX]{3}|[0-9A-FX]{8})?", out m))
        {
            string f = m[1];
            (filter, mask) = f == "" ? (0u, 0u)
                : (Hex(f.Replace('X', '0')), Hex(new string(f.Select(ch => ch == 'X' ? '0' : 'F').ToArray())) & (f.Length == 3 ? 0x7FFu : 0x1FFFFFFFu));
            return ok;
        }
        if (Match(a, "CF" + Id, out m)) { filter = Hex(m[1]); return ok; }
        if (Match(a, "CM" + Id, out m)) { mask = Hex(m[1]); return ok; }
        if (Match(a, "CEA([0-9A-F]{2})?", out m)) { extAddress = m[1] == "" ? null : (byte)Hex(m[1]); return ok; }
        if (Match(a, "ST([0-9A-F]{2})", out m)) { timeoutMs = Hex(m[1]) == 0 ? 200 : (int)Hex(m[1]) * 4; return ok; }
        return null;
    }

    /// <summary>An ST command (without "ST"); null for one it does not know.</summary>
    string[] St(string a)
    {
        string[] ok = ["OK"];
        string[] m;
        if (a == "I") return ["STN1110 v4.2.1"];
        if (a is "PC" or "PO") return ok;
        if (Match(a, "P(3[1-4])", out m)) { protocol = int.Parse(m[1]); autoProtocol = false; return ok; }
        if (Match(a, "PTO(\\d+)", out m))                  // milliseconds, at most 65535
        {
            string d = m[1].TrimStart('0');
            timeoutMs = d.Length == 0 ? 200 : d.Length > 5 ? 65535 : Math.Min(int.Parse(d), 65535);
            return ok;
        }
        if (Match(a, "AT([01])", out m)) { adaptive = int.Parse(m[1]); return ok; }
        if (Match(a, "(CSEGT|CSEGR|CMM)([0-2])", out _)) return ok;
        return null;
    }

    /// <summary>"STPXL:n": DATA, then the n-byte payload (hex) is read and sent as a request.</summary>
    void TransferPayload(int n)
    {
        Write("DATA>");
        var received = new StringBuilder();
        int digits = 0;
        while (digits < 2 * n && input.TryTake(out char c, 5000) && c != '\r')
        {
            if (c < ' ' || c >= 127) continue;
            received.Append(c);
            if (Uri.IsHexDigit(c)) digits++;
        }
        if (digits == 2 * n && input.TryTake(out char end, 100) && end != '\r' && end != '\n')
            received.Append(end);                          // more than n bytes: not a payload
        if (echo) Line(received.ToString());
        string hex = received.ToString().Replace(" ", "");
        if (hex.Length != 2 * n || n == 0 || !hex.All(Uri.IsHexDigit)) { Line("?"); return; }
        Send(Convert.FromHexString(hex), 0, true);
    }

    /// <summary>A hex request line; an odd last digit is the number of replies to wait for.</summary>
    void Request(string c)
    {
        int expect = 0;
        if (c.Length % 2 == 1) { expect = Uri.IsHexDigit(c[^1]) ? Convert.ToInt32(c[^1..], 16) : -1; c = c[..^1]; }
        if (expect < 0 || c.Length == 0 || !c.All(Uri.IsHexDigit)) { Line("?"); return; }
        Send(Convert.FromHexString(c), expect, false);
    }

    string BusError(int p) => p switch
    {
        6 or 31 or 33 => null,                                  // the vehicle's bus: 11 bit, 500 kbit/s
        8 or 9 or 0xB or 0xC => "CAN ERROR",                     // another bit rate
        3 or 4 or 5 => "BUS INIT: ...ERROR",
        _ => "NO DATA",                                          // nobody answers there
    };

    void Send(byte[] data, int expect, bool stpx)
    {
        if (autoProtocol && BusError(protocol) != null)
        {
            Line("SEARCHING...");
            protocol = 6;
        }
        string error = BusError(protocol);
        if (error != null)
        {
            if (error == "NO DATA" && WaitStopped(timeoutMs)) return;
            Line(error);
            return;
        }
        bool raw = !autoFormat || protocol == 31;
        vehicle.Due();                                           // what went by before is not shown
        List<Reply> replies;
        if (stpx && !raw && data.Length > 7) replies = vehicle.ReceiveMessage(header, data);
        else
        {
            byte[] frame = raw ? data : [(byte)data.Length, .. data];
            if (extAddress != null) frame = [extAddress.Value, .. frame];
            if (frame.Length > 8 || data.Length == 0) { Line("?"); return; }
            replies = vehicle.Receive(header, frame);
        }
        if (!responses) return;
        int shown = 0;
        foreach (var r in replies.Where(r => Passes(r.Id)))
        {
            if (r.DelayMs > 0 && WaitStopped(r.DelayMs)) return;
            foreach (var l in Format(r, raw, stpx))
            {
                if (Stopped()) return;
                Line(l);
            }
            if (++shown == expect) return;
        }
        // Frames that come later (periodic packets) are shown until none has come for the time-out.
        var sw = Stopwatch.StartNew();
        long last = 0;
        while (sw.ElapsedMilliseconds - last < (shown > 0 && adaptive > 0 ? Math.Min(timeoutMs, 150 / adaptive) : timeoutMs))
        {
            if (Stopped()) return;
            foreach (var r in vehicle.Due().Where(r => Passes(r.Id)))
            {
                foreach (var l in Format(r, raw, stpx)) Line(l);
                last = sw.ElapsedMilliseconds;
                if (++shown == expect) return;
            }
            Thread.Sleep(2);
        }
        if (shown == 0) Line("NO DATA");
    }

    bool WaitStopped(int ms)
    {
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < ms)
        {
            if (Stopped()) return true;
            Thread.Sleep(2);
        }
        return false;
    }

    /// <summary>ATMA: every frame that passes the filter, until a character arrives.</summary>
    void Monitor()
    {
        vehicle.Due();
        while (!Stopped())
        {
            foreach (var r in vehicle.Due().Where(r => Passes(r.Id))) Line(WithId(r.Id, r.Data));
            Thread.Sleep(2);
        }
    }

    bool Passes(uint id) => (id & mask) == (filter & mask);

    string Bytes(IEnumerable<byte> b) => string.Join(spaces ? " " : "", b.Select(x => x.ToString("X2")));

    string WithId(uint id, byte[] frame) =>
        headers ? (id > 0x7FF ? id.ToString("X8") : id.ToString("X3")) + (spaces ? " " : "") + Bytes(frame) : Bytes(frame);

    /// <summary>The lines ELM shows for one reply: raw frames (ATCAF0, headers, UUDT), the data
    /// of a single frame, or a long message as its length and numbered frames.</summary>
    IEnumerable<string> Format(Reply r, bool raw, bool stpx)
    {
        if (r.Raw) return [WithId(r.Id, r.Data)];
        if (stpx && r.Data.Length > 7) return [WithId(r.Id, r.Data)];
        var frames = Vehicle.Segment(r.Data);
        if (frames.Count > 1 && !FlowControlReaches(r)) frames = frames.Take(1).ToList();
        if (raw || headers) return frames.Select(f => WithId(r.Id, f));
        if (frames.Count == 1) return [Bytes(frames[0][1..])];
        return frames.Select((f, i) => $"{i & 0xF:X}:{(spaces ? " " : "")}" + Bytes(i == 0 ? f[2..] : f[1..]))
            .Prepend(r.Data.Length.ToString("X3"));
    }

    /// <summary>The controller sends its consecutive frames only when the adapter's flow control
    /// (ATCFC1, ATFCSM/ATFCSH/ATFCSD) is addressed to it and says continue.</summary>
    bool FlowControlReaches(Reply r)
    {
        if (!flowControl) return false;
        uint? id = fcMode == 1 ? fcHeader : r.Id - 8;
        byte[] d = fcMode == 0 ? [0x30, 0, 0] : fcData;
        return id == r.From.RequestId && d is { Length: > 0 } && d[0] == 0x30;
    }
}
