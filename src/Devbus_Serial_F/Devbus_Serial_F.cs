/*
 * Opens a serial port by name and exposes its base stream as F# async operations: reading one
 * character, and writing a line of ASCII text ended by a carriage return. Devbus.Create opens the
 * port and returns a record holding the Devbus and curried read and write closures, all bound to
 * the same stream. DeviceIOBus offers the same two operations through IDeviceIOBus over an
 * IDevbusPortState, such as one built by Init.portOpen. A read allocates a one-byte buffer, awaits
 * Stream.ReadAsync, and binds the byte count to a step that either reads again or returns the byte
 * as a char. The port has to be opened by portinit before any stream is used, and it is closed
 * through Dispose or the Close property.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.IO;
using System.Threading;
using Closures;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PortPair = Devbus_Serial_F.StreamPortPair<System.IO.Stream, System.IO.Ports.SerialPort>;
using ReadCharFunc = Microsoft.FSharp.Core.FSharpFunc<System.Threading.CancellationToken, Microsoft.FSharp.Control.FSharpAsync<char>>;
using WriteLineFunc = Microsoft.FSharp.Core.FSharpFunc<System.Threading.CancellationToken, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>>;

namespace Devbus_Serial_F
{
  /// <summary>
  /// Pairs an opened SerialPort with the stream used for I/O, so DeviceIOBus can read and write
  /// through Stream and close through SerialPort.
  /// </summary>
  public interface IDevbusPortState {
    SerialPort SerialPort { get; }
    Stream Stream { get; }
  };

  /// <summary>
  /// Forwards reads and writes to IO over the state's stream, and closes the underlying SerialPort
  /// when disposed.
  /// </summary>
  [Serializable]
  public class DeviceIOBus : IDeviceIOBus
  {
    internal IDevbusPortState port;
    /// <summary>
    /// Set on the first Dispose so that later Dispose calls do not call Close on the port again.
    /// </summary>
    internal bool isDisposed;

    public DeviceIOBus(IDevbusPortState port)
    {
      this.port = port;
    }

    FSharpAsync<char> IDeviceIOBus.ReadChar(CancellationToken cancellationToken)
    {
      return IO.readchasync(this.port.Stream, cancellationToken);
    }

    FSharpAsync<Unit> IDeviceIOBus.WriteLine(CancellationToken cancellationToken, string dataToWrite)
    {
      return IO.writelnasync(this.port.Stream, cancellationToken, dataToWrite);
    }

    void IDisposable.Dispose()
    {
      if (!(this.isDisposed)) {
        this.port.SerialPort.Close();
        this.isDisposed = true;
      }
    }
  }

  /// <summary>
  /// The returned asyncs do no work until they are run, and each run does its own read or write.
  /// </summary>
  public interface IDeviceIOBus : IDisposable
  {
    FSharpAsync<char> ReadChar(CancellationToken cancellationToken);
    FSharpAsync<Unit> WriteLine(CancellationToken cancellationToken, string dataToWrite);
  }


  [Serializable]
  public partial class Devbus
  {
    internal PortPair m_port;

    /// <summary>
    /// Opens the port at once, so construction fails if SerialPort.Open throws.
    /// </summary>
    public Devbus(string portname)
    {
      this.m_port = Init.portopen(portname);
    }

    public PortPair port
    {
        get { return this.m_port; }
    }
    // Initiate Devbus to spec a device
    // This for Serial ports
    public static DevbusIOFunctions<Devbus, ReadCharFunc, WriteLineFunc> Create(string portname)
    {
      // Both closures capture this one stream, so reads and writes share the port, and the Dev
      // field keeps the Devbus that Close acts on.
      Devbus inst = new Devbus(portname);
      Stream str = inst.m_port.IOStream;
      return new DevbusIOFunctions<Devbus, ReadCharFunc, WriteLineFunc>(inst, new StreamBindings.StreamReadCharFunc(str),
        new StreamBindings.StreamWriteLineFunc(str));
    }

    /// <summary>
    /// Reading this property closes the port as a side effect and yields the F# unit value, which
    /// is null in C#.
    /// </summary>
    public Unit Close
    {
      get
      {
        this.m_port.Port.Close();
        return null;
      }
    }
  }

  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Init
  {
    /// <summary>
    /// Returns the stream first and the port second, matching the field order of StreamPortPair.
    /// </summary>
    public static PortPair portopen(string portname)
    {
      SerialPort port = new SerialPort(portname);
      return new PortPair(Init.portinit(port), port);
    }

    internal sealed partial class SerialPortState : IDevbusPortState
    {
      /// <summary>
      /// Set once by the constructor and exposed only through the explicit IDevbusPortState
      /// members.
      /// </summary>
      public SerialPort port;
      public Stream stream;

      internal SerialPortState(SerialPort port, Stream stream)
      {
        this.port = port;
        this.stream = stream;
      }

      SerialPort IDevbusPortState.SerialPort
      {
        get { return this.port; }
      }

      Stream IDevbusPortState.Stream
      {
        get { return this.stream; }
      }
    }


    /// <summary>
    /// Does the same opening as portopen, but wraps the result as IDevbusPortState so it can be
    /// passed to DeviceIOBus.
    /// </summary>
    public static IDevbusPortState portOpen(string portName)
    {
      SerialPort sp = new SerialPort(portName);
      Stream str = Init.portinit(sp);
      return new SerialPortState(sp, str);
    }

    /// <summary>
    /// The port must be opened before BaseStream is read, so these two steps cannot be swapped.
    /// </summary>
    public static Stream portinit(SerialPort port)
    {
      port.Open();
      return port.BaseStream;
    }
  }

  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class IO
  {
    /// <summary>
    /// Delay runs ReadCharComputation each time the async is started, so each run gets its own
    /// buffer and its own ReadAsync call.
    /// </summary>
    public static FSharpAsync<char> readchasync(Stream str, CancellationToken token)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<char>(new ReadCharComputation(str, token));
    }

    /// <summary>
    /// Like readchasync, no bytes are encoded or written until the returned async is run.
    /// </summary>
    public static FSharpAsync<Unit> writelnasync(Stream str, CancellationToken token, string data)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new WriteLineComputation(str, token, data));
    }

    /// <summary>
    /// Completes the async activation at once with the char captured at construction.
    /// </summary>
    [Serializable]
    internal sealed class CharSuccessContinuation : FSharpFunc<AsyncActivation<char>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal CharSuccessContinuation(char value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<char> ctxt)
      {
        return AsyncActivation<char>.Success(ctxt, this.value);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public char value;
    }

    /// <summary>
    /// Runs only after a read that returned at least one byte, so slot 0 holds the fresh byte.
    /// </summary>
    [Serializable]
    internal sealed class BufferedCharReader : FSharpFunc<Unit, FSharpAsync<char>>
    {
      [DebuggerNonUserCode]
      internal BufferedCharReader(FSharpRef<byte[]> buf)
      {
        this.buf = buf;
      }

      public override FSharpAsync<char> Invoke(Unit unitVar)
      {
        // The byte maps straight to the char with the same code, for example 0x41 becomes 'A', and
        // values up to 255 are never decoded as a multi-byte sequence.
        char value = (char)this.buf.contents[0];
        return AsyncPrimitives.MakeAsync<char>(new CharSuccessContinuation(value));
      }

      public FSharpRef<byte[]> buf;
    }

    /// <summary>
    /// Receives the count from ReadAsync, which for a one-byte buffer is either 0 or 1.
    /// </summary>
    [Serializable]
    internal sealed class ReadByteBinder : FSharpFunc<int, FSharpAsync<char>>
    {
      [DebuggerNonUserCode]
      internal ReadByteBinder(Stream str, CancellationToken token, FSharpRef<byte[]> buf)
      {
        this.str = str;
        this.token = token;
        this.buf = buf;
      }

      public override FSharpAsync<char> Invoke(int bytesRead)
      {
        switch (bytesRead)
        {
        // A count of 0 starts a new one-byte read with the same token instead of yielding a char,
        // so the result completes only when a byte arrives or the read fails or is cancelled.
        case 0:
          return IO.readchasync(this.str, this.token);
        default:
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<char>(new BufferedCharReader(this.buf));
        }
      }

      public Stream str;

      public CancellationToken token;

      public FSharpRef<byte[]> buf;
    }

    /// <summary>
    /// AsyncPrimitives.Bind runs the count computation within the caller's activation and passes
    /// its result to the binder, so cancellation and errors flow through the same continuations.
    /// </summary>
    [Serializable]
    internal sealed class BindReadCount : FSharpFunc<AsyncActivation<char>, AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal BindReadCount(FSharpAsync<int> computation, FSharpFunc<int, FSharpAsync<char>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<char> ctxt)
      {
        return AsyncPrimitives.Bind<char, int>(ctxt, this.computation, this.binder);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<int> computation;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<int, FSharpAsync<char>> binder;
    }

    /// <summary>
    /// Builds the read when the delayed async starts: a buffer, the awaited ReadAsync, and the
    /// binder that inspects the count.
    /// </summary>
    [Serializable]
    internal sealed class ReadCharComputation : FSharpFunc<Unit, FSharpAsync<char>>
    {
      [DebuggerNonUserCode]
      internal ReadCharComputation(Stream str, CancellationToken token)
      {
        this.str = str;
        this.token = token;
      }

      public override FSharpAsync<char> Invoke(Unit unitVar)
      {
        // The buffer is shared by reference between the pending read and the binder, which later
        // reads slot 0.
        FSharpRef<byte[]> buf = new FSharpRef<byte[]>(new byte[] { 0 });
        // Requests at most one byte, so every char costs one ReadAsync call.
        FSharpAsync<int> computation = FSharpAsync.AwaitTask<int>(this.str.ReadAsync(buf.contents, 0, 1, this.token));
        FSharpFunc<int, FSharpAsync<char>> binder = new ReadByteBinder(this.str, this.token, buf);
        return AsyncPrimitives.MakeAsync<char>(new BindReadCount(computation, binder));
      }

      public Stream str;

      public CancellationToken token;
    }

    [Serializable]
    internal sealed partial class WriteLineComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [DebuggerNonUserCode]
      internal WriteLineComputation(Stream str, CancellationToken token, string data)
      {
        this.str = str;
        this.token = token;
        this.data = data;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // The line goes out with the "\r" that ends a command for the adapter.
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(this.data + "\r");
        // For data "ID" the array is three bytes: 'I', 'D' and 0x0D; characters outside ASCII are
        // encoded as '?' by Encoding.ASCII.
        return FSharpAsync.AwaitTask(this.str.WriteAsync(bytes, 0, bytes.Length, this.token));
      }

      public Stream str;

      public CancellationToken token;

      public string data;
    }
  }

  /// <summary>
  /// A two-field record with the I/O stream at index 0 and the port at index 1.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class StreamPortPair<TStream, TPort>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly TStream ioStreamValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly TPort portValue;

    public StreamPortPair(TStream stream, TPort port)
    {
      this.ioStreamValue = stream;
      this.portValue = port;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public TStream IOStream => this.ioStreamValue;

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public TPort Port => this.portValue;
  }

  /// <summary>
  /// A record of the device, its read function and its write function, in that field order.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class DevbusIOFunctions<TDev, TRead, TWrite>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly TDev devValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly TRead readValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly TWrite writeValue;

    public DevbusIOFunctions(TDev dev, TRead read, TWrite write)
    {
      this.devValue = dev;
      this.readValue = read;
      this.writeValue = write;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public TDev Dev => this.devValue;

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public TRead Read => this.readValue;

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public TWrite Write => this.writeValue;
  }
}

namespace Closures
{
  /// <summary>
  /// Adapts IO's stream functions to the F# function types that DevbusIOFunctions holds, with the
  /// stream already bound.
  /// </summary>
  internal static class StreamBindings
  {
    [Serializable]
    internal sealed class StreamReadCharFunc : FSharpFunc<CancellationToken, FSharpAsync<char>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Stream str;

      [DebuggerNonUserCode]
      internal StreamReadCharFunc(Stream str)
      {
        this.str = str;
      }

      public override FSharpAsync<char> Invoke(CancellationToken token)
      {
        return Devbus_Serial_F.IO.readchasync(this.str, token);
      }
    }

    /// <summary>
    /// Derives from the two-argument optimized closure, so callers can pass the token and the line
    /// together or one at a time.
    /// </summary>
    [Serializable]
    internal sealed class StreamWriteLineFunc : OptimizedClosures.FSharpFunc<CancellationToken, string, FSharpAsync<Unit>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Stream str;

      [DebuggerNonUserCode]
      internal StreamWriteLineFunc(Stream str)
      {
        this.str = str;
      }

      public override FSharpAsync<Unit> Invoke(CancellationToken token, string data)
      {
        return Devbus_Serial_F.IO.writelnasync(this.str, token, data);
      }
    }
  }
}
