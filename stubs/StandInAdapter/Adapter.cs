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
    readonly BlockingCollection<char> input = new();
    readonly Vehicle vehicle = new();

    // The settings, as ATZ leaves them.
    bool echo, linefeeds, headers, autoFormat, responses, flowControl;
    uint header;                 // ATSH
    uint? fcHeader;              // ATFCSH
    byte[] fcData;               // ATFCSD
    int fcMode;                  // ATFCSM
    uint filter, mask;           // ATCRA, ATCF, ATCM: an id passes when (id & mask) == (filter & mask)
    byte? extAddress;            // ATCEA
    int protocol;                // ATSP6 or STP31/STP33
    int timeoutMs;               // ATST (x 4 ms) or STPTO
    int adaptive;                // ATAT

    void Reset()
    {
        (echo, linefeeds, headers, autoFormat, responses, flowControl) = (true, false, false, true, true, true);
        (header, fcHeader, fcData, fcMode, filter, mask, extAddress) = (0x7DF, null, null, 0, 0, 0, null);
        (protocol, timeoutMs, adaptive) = (6, 200, 1);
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
        const string Id = "([0-9A-F]{3})";
        string[] ok = ["OK"];
        string[] m;
        if (a == "Z")
        {
            Reset();
            return noBanner ? [] : [Banner];
        }
        if (a == "I") return [Banner];
        if (a == "AL") return ok;
        if (Match(a, "(E|L|H|R|CAF|CFC)([01])", out m))
        {
            bool on = m[2] == "1";
            switch (m[1])
            {
                case "E": echo = on; break;
                case "L": linefeeds = on; break;
                case "H": headers = on; break;
                case "R": responses = on; break;
                case "CAF": autoFormat = on; break;
                case "CFC": flowControl = on; break;
            }
            return ok;
        }
        if (Match(a, "AT([012])", out m)) { adaptive = int.Parse(m[1]); return ok; }
        if (a == "SP6") { protocol = 6; return ok; }
        if (Match(a, "SH" + Id, out m)) { header = Hex(m[1]); return ok; }
        if (Match(a, "FCSH" + Id, out m)) { fcHeader = Hex(m[1]); return ok; }
        if (Match(a, "FCSD((?:[0-9A-F]{2}){1,5})", out m)) { fcData = Convert.FromHexString(m[1]); return ok; }
        if (Match(a, "FCSM([012])", out m)) { fcMode = int.Parse(m[1]); return ok; }
        if (Match(a, "CRA" + Id + "?", out m)) { (filter, mask) = m[1] == "" ? (0u, 0u) : (Hex(m[1]), 0x7FFu); return ok; }
        if (Match(a, "CF" + Id, out m)) { filter = Hex(m[1]); return ok; }
        if (Match(a, "CM([0-9A-F]{8})", out m)) { mask = Hex(m[1]); return ok; }
        if (Match(a, "CEA([0-9A-F]{2})?", out m)) { extAddress = m[1] == "" ? null : (byte)Hex(m[1]); return ok; }
        if (Match(a, "ST([0-9A-F]{2})", out m)) { timeoutMs = Hex(m[1]) == 0 ? 200 : (int)Hex(m[1]) * 4; return ok; }
        return null;
    }

    /// <summary>An ST command (without "ST"); null for one it does not know.</summary>
    string[] St(string a)
    {
        string[] ok = ["OK"];
        string[] m;
        if (a == "I") return ["STANDIN v1.0"];
        if (Match(a, "P(3[13])", out m)) { protocol = int.Parse(m[1]); return ok; }
        if (Match(a, "PTO(\\d+)", out m))                  // milliseconds, at most 65535
        {
            string d = m[1].TrimStart('0');
            timeoutMs = d.Length == 0 ? 200 : d.Length > 5 ? 65535 : Math.Min(int.Parse(d), 65535);
            return ok;
        }
        if (Match(a, "AT([01])", out m)) { adaptive = int.Parse(m[1]); return ok; }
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
        Send(Convert.FromHexString(hex), true);
    }

    /// <summary>A hex request line.</summary>
    void Request(string c)
    {
        if (c.Length % 2 == 1 || !c.All(Uri.IsHexDigit)) { Line("?"); return; }
        Send(Convert.FromHexString(c), false);
    }

    void Send(byte[] data, bool stpx)
    {
        bool raw = !autoFormat || protocol == 31;
        vehicle.Due();                                           // what went by before is not shown
        byte[] frame = raw ? data : [(byte)data.Length, .. data];
        if (extAddress != null) frame = [extAddress.Value, .. frame];
        if (frame.Length > 8 || data.Length == 0) { Line("?"); return; }
        var replies = vehicle.Receive(header, frame);
        if (!responses) return;
        int shown = 0;
        foreach (var r in replies.Where(r => Passes(r.Id)))
        {
            foreach (var l in Format(r, raw, stpx))
            {
                if (Stopped()) return;
                Line(l);
            }
            shown++;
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
                shown++;
            }
            Thread.Sleep(2);
        }
        if (shown == 0) Line("NO DATA");
    }

    bool Passes(uint id) => (id & mask) == (filter & mask);

    string Bytes(IEnumerable<byte> b) => string.Join(" ", b.Select(x => x.ToString("X2")));

    string WithId(uint id, byte[] frame) => headers ? id.ToString("X3") + " " + Bytes(frame) : Bytes(frame);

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
        return frames.Select((f, i) => $"{i & 0xF:X}: " + Bytes(i == 0 ? f[2..] : f[1..]))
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
