using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PELVALIN.Communications.CYREZA;

/// <summary>
/// This assembly contains the functionality necessary to create a message for any one of the commands, parameters, and data applicable to the ELM327 processor
/// </summary>
namespace ValleRel
{
  namespace ELM
  {
    /// <summary>
    /// Functions dealing with the commands to configure and control the ELM processor
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Commands
    {
      // Checks to see if the ELM responded with any reply. We expect a last reply line of at least 3 chars starting with "ELM".
      internal static bool isELMResp(IEnumerable<string> s)
      {
        // An empty reply sequence is treated as no banner rather than an error, so the caller
        // reports "No ELM response received".
        if (SeqModule.IsEmpty(s))
          return false;
        // A last line of fewer than 3 characters is rejected here so that Take(3) below always
        // yields exactly 3 characters; a 2-character line can therefore never match.
        if (Enumerable.Count(SeqModule.Last(s)) < 3)
          return false;
        // Only the first three characters of the last reply line are compared, so any trailing
        // text such as a version string after the banner is ignored. Earlier lines, for example an
        // echoed command, are never inspected.
        string recd = new string(ArrayModule.OfSeq(SeqModule.Take(3, SeqModule.Last(s))));
        // The comparison is ordinal and case-sensitive, so a lower-case "elm" on the last line
        // does not count as a banner.
        bool flag = string.Equals(recd, "ELM");
        if (flag)
          return true;
        else
          return false;        
      }

      /// @brief
      /// Determines if an arbitrary command to the ELM returns a valid result
      /// @param cf
      /// The command function, which accepts a command and returns the raw reply
      /// @param cmd
      /// The command to send
      /// @return
      /// Twos possibilities:
      /// ELMResult.OK - Everything is OK
      /// ELMResult.ERROR - String contains an error
      public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> isCommandOk<a>(FSharpFunc<a, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, a cmd) => ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<ELMStatus, ELMStatus>>(new Commands.SendCommandAsync<a>(cf, cmd));

      /// @brief
      /// Determines if an arbitrary command to the ELM returns a valid result
      /// @param cf
      /// The command function, which accepts a string, returns 
      /// @param cmd
      /// The command to send
      /// @param state
      /// Essnetially adding an ON or OFF to a command
      /// @return
      /// Twos possibilities:
      /// ELMResult.OK - Everything is OK
      /// ELMResult.ERROR - String contains an error
      internal static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> isCommandOkToggle(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        string cmd,
        Toggle state)
      {
        // The suffix is "1" only when the toggle is enabled. Any other Toggle case sends "0".
        if (state.IsENABLED)
          return Commands.isCommandOk<string>(cf, cmd + "1");
        else
          return Commands.isCommandOk<string>(cf, cmd + "0");
      }

      /// @brief
      /// Hard reboots the ELM processor.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @return
      /// Twos possibilities:
      /// ELMResult.OK - Everything is OK
      /// ELMResult.ERROR - String contains an error
      public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> hardReset(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<ELMStatus, ELMStatus>>(new Commands.SendAtzAsync(cf));
      }

      /// @brief
      /// Set the adaptive timing mode.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param mode
      /// Mode of adaptive timing. Off:= no adaptive timing.
      /// Mode1:= basically ELM's algorithim.
      /// Mode2:= More aggressive timing changes.
      /// @return
      /// Twos possibilities:
      /// ELMResult.OK - Everything is OK
      /// ELMResult.ERROR - String contains an error
      public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setAdaptiveTimingMode(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        AdaptiveMode mode)
      {
        // The command is chosen by union tag position: tag 0 sends "atat0" and tag 1 sends
        // "atat1". Every other tag falls to "atat2", so adding a fourth case to AdaptiveMode would
        // silently send "atat2". Keep this switch in step with the order of the union's cases.
        switch (mode.Tag)
        {
          case 0:
            return Commands.isCommandOk<string>(cf, "atat0");
          case 1:
            return Commands.isCommandOk<string>(cf, "atat1");
          default:
            return Commands.isCommandOk<string>(cf, "atat2");
        }
      }

      /// @brief
      /// Send a command that sets a CAN ID.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param id
      /// ID. Bit-length dependent on what Flow control PCI is expected.
      /// @param cmd
      /// "ath", "fcsh", etc. Basically the name of the command without the set question
      /// @return
      /// Twos possibilities:
      /// ELMResult.OK - Everything is OK
      /// ELMResult.ERROR - String contains an error
      internal static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setIdCommand(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> id,
        string cmd)
      {
        // IdToStr yields None when the id is missing or cannot be formatted. In that case nothing
        // is sent and the result is "Invalid ID or unable to parse".
        FSharpOption<string> idText = CAN.CANID.IdToStr(id);
        if (idText != null)
        {
          string str = idText.Value;
          // The formatted id is appended directly to the command prefix with no separator. For
          // example, cmd "ath" with id text "7E0" sends "ath7E0".
          return Commands.isCommandOk<string>(cf, cmd + str);
        }
        else
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<ELMStatus, ELMStatus>>(Commands.InvalidIdError.Instance);
      }

      /// @brief
      /// Set ELM's CAN address mask.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param mask
      /// mask object. Must be a mask.
      /// @return
      /// Twos possibilities:
      /// ELMResult.OK - Everything is OK
      /// ELMResult.ERROR - String contains an error
      public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setCANMask(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> mask)
      {
        // A missing mask is rejected without any IO, unlike setCANAEAddress, where None means
        // "send the bare command".
        if (mask == null)
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<ELMStatus, ELMStatus>>(Commands.InvalidMaskError.Instance);
        CAN.CANID canid = mask.Value;
        // A CANID that exists but is not a Mask is rejected here with the mask error.
        if (canid.IsMask)
        {
          uint num = ((CAN.CANID.Mask) canid).Item;
          // The mask is always written as 8 upper-case hex digits with leading zeros. For example,
          // a mask of 0x7FF sends "atcm000007FF".
          return Commands.isCommandOk<string>(cf, "atcm" + string.Format("{0:X8}", num));
        }
        else
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<ELMStatus, ELMStatus>>(Commands.InvalidMaskError.Instance);
      }

      /// @brief
      /// Address extension. Used for some CAN network applications that require this.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param ae
      /// AE object. Must be an AE object.
      /// @return
      /// Twos possibilities:
      /// ELMResult.OK - Everything is OK
      /// ELMResult.ERROR - String contains an error
      public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setCANAEAddress(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> ae)
      {
        // With no AE value, the bare "atcea" is sent instead of failing.
        if (ae == null)
          return Commands.isCommandOk<string>(cf, "atcea");
        CAN.CANID canid = ae.Value;
        if (canid.IsAE)
        {
          byte num = ((CAN.CANID.AE) canid).Item;
          // The AE byte is padded to 2 upper-case hex digits. For example, 0x0A sends "atcea0A".
          return Commands.isCommandOk<string>(cf, "atcea" + string.Format("{0:X2}", num));
        }
        else
          return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpResult<ELMStatus, ELMStatus>>(Commands.InvalidAeErrorAlt.Instance);
      }

      /// @brief
      /// ELM command to set the mode of the flow control PCI's. This applies to the subsequent flow control commands after the header is set with the atfcsh command.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param mode
      ///  Mode determinets the mess that can fill tehflow control PCI
      /// @return
      /// Twos possibilities:
      /// ELMResult.OK - Everything is OK
      /// ELMResult.ERROR - String contains an error
      public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setFCMode(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FlowControlMode mode)
      {
        // As with adaptive timing, the tag position selects the digit: 0 and 1 map directly, and
        // any other tag sends "atfcsm2". Reordering FlowControlMode's cases changes which command
        // is sent.
        switch (mode.Tag)
        {
          case 0:
            return Commands.isCommandOk<string>(cf, "atfcsm0");
          case 1:
            return Commands.isCommandOk<string>(cf, "atfcsm1");
          default:
            return Commands.isCommandOk<string>(cf, "atfcsm2");
        }
      }

      /// @brief
      /// Select the protocol the ELM talks on the bus.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param protocol
      /// CAN_ISO15765_11bit is ELM protocol 6 (ISO 15765-4 CAN, 11-bit ids, 500 kbaud).
      /// @return
      /// ELMResult.OK, or the error status.
      public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setProtocol(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        OBDProtocol protocol)
      {
        return Commands.isCommandOk<string>(cf, "atsp6");
      }

      /// @brief
      /// Set the longest frame the ELM sends and accepts.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param length
      /// Long allows frames of more than 7 data bytes ("atal").
      /// @return
      /// ELMResult.OK, or the error status.
      public static FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> setMessageLength(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        MessageLength length)
      {
        return Commands.isCommandOk<string>(cf, "atal");
      }

      /// @brief
      /// CACHEABLE Set the current transmit header.
      /// See corresponding 'set' property for argument details.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param id
      /// ID. Bit-length dependent on what Flow control PCI is expected.
      /// @return
      /// A cacheable property holding the value and the function that sends it.
      public static Types.CacheableProp<FSharpOption<CAN.CANID>> getNewHeaderCacheable(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> id)
      {
        // The getter returns the id captured here, and HeaderSetter holds the command function
        // that sends a new value. Which command it sends is defined by HeaderSetter's Invoke.
        return new Types.CacheableProp<FSharpOption<CAN.CANID>>(new Commands.CanIdGetterHeader(id), new Commands.HeaderSetter(cf));
      }

      /// @brief
      /// CACHEABLE Set the current flow control header.
      /// See corresponding 'set' property for argument details.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param id
      /// ID. Bit-length dependent on what Flow control PCI is expected.
      /// @return
      /// A cacheable property holding the value and the function that sends it.
      public static Types.CacheableProp<FSharpOption<CAN.CANID>> getNewFCHeaderCacheable(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> id)
      {
        return new Types.CacheableProp<FSharpOption<CAN.CANID>>(new Commands.CanIdGetterFCHeader(id), new Commands.FCHeaderSetter(cf));
      }

      /// @brief
      /// CACHEABLE Receive filter. Determine what CAN IDs are to be received.
      /// See corresponding 'set' property for argument details.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param id
      /// id. Must be the same bit mask as the receive mask.
      /// @return
      /// A cacheable property holding the value and the function that sends it.
      public static Types.CacheableProp<FSharpOption<CAN.CANID>> getNewCANFilterCacheable(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> id)
      {
        return new Types.CacheableProp<FSharpOption<CAN.CANID>>(new Commands.CanIdGetterCANFilter(id), new Commands.CANFilterSetter(cf));
      }

      /// @brief
      /// CACHEABLE Set ELM's CAN address mask.
      /// See corresponding 'set' property for argument details.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param id
      /// mask object. Must be a mask
      /// @return
      /// A cacheable property holding the value and the function that sends it.
      public static Types.CacheableProp<FSharpOption<CAN.CANID>> getNewCANMaskCacheable(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> id)
      {
        return new Types.CacheableProp<FSharpOption<CAN.CANID>>(new Commands.CanIdGetterCANMask(id), new Commands.CANMaskSetter(cf));
      }

      /// @brief
      /// CACHEABLE ELM's address of CAN response.
      /// See corresponding 'set' property for argument details.
      /// @param cf:
      /// Command to send. Can be any IO device.
      /// @param id:
      /// ID. Must be the same bit mask as the receive mask.
      /// @return:
      /// A cacheable property holding the value and the function that sends it.
      public static Types.CacheableProp<FSharpOption<CAN.CANID>> getNewCANResponseIDCacheable(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> id)
      {
        return new Types.CacheableProp<FSharpOption<CAN.CANID>>(new Commands.CanIdGetterResponseId(id), new Commands.CANResponseIdSetter(cf));
      }

      /// @brief
      /// CACHEABLE Address extension. Used for some CAN network applications that require this.
      /// See corresponding 'set' property for argument details.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param id
      /// AE object. Must be an AE object.
      /// @return
      /// A cacheable property holding the value and the function that sends it.
      public static Types.CacheableProp<FSharpOption<CAN.CANID>> getNewCANAEAddressCacheable(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        FSharpOption<CAN.CANID> id)
      {
        return new Types.CacheableProp<FSharpOption<CAN.CANID>>(new Commands.CanIdGetterAEAddress(id), new Commands.CANAEAddressSetter(cf));
      }

      /// @brief
      /// CACHEABLE Determine if the ECU header for a response is displayed or not.
      /// See corresponding 'set' property for argument details.
      /// @param cf
      /// Command function. Can be any IO device.
      /// @param isenabled
      /// Boolean enabled or not. defalut on
      /// @return
      /// A cacheable property holding the value and the function that sends it.
      public static Types.CacheableProp<Toggle> getNewDisplayHeaderOnOffCacheable(
        FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf,
        Toggle isenabled)
      {
        // The toggle captured here is the initial cached value. DisplayToggleSender sends later
        // changes through cf.
        return new Types.CacheableProp<Toggle>(new Commands.ToggleGetterDisplay(isenabled), new Commands.DisplayToggleSender(cf));
      }

      // CACHEABLE Determine if the ELM auto formatting is enabled or not.
      // @param cf
      // Command function. Can be any IO device.
      // @param isenabled
      // Boolean enabled or not. defalut on
      // @return
      // A cacheable property holding the value and the function that sends it.
      public static Types.CacheableProp<Toggle> getNewAutoFormatOnOffCacheable(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Toggle isenabled) => new Types.CacheableProp<Toggle>(new Commands.ToggleGetterAutoFormat(isenabled), new Commands.AutoFormatToggleSender(cf));

      /// <summary>
      /// These Return* classes each complete an async with a fixed result. They differ only in
      /// name, and all of them call Success even when the stored result is an Error, so failure
      /// travels in the Result value rather than as an async exception.
      /// </summary>
      [Serializable]
      internal sealed class ReturnOkStatus : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpResult<ELMStatus, ELMStatus> value;

        [DebuggerNonUserCode]
        internal ReturnOkStatus(FSharpResult<ELMStatus, ELMStatus> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.value);
      }

      [Serializable]
      internal sealed class ReturnErrorStatus : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpResult<ELMStatus, ELMStatus> value;

        [DebuggerNonUserCode]
        internal ReturnErrorStatus(FSharpResult<ELMStatus, ELMStatus> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.value);
      }

      [Serializable]
      internal sealed class ReturnResultValue : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        public FSharpResult<ELMStatus, ELMStatus> Result;

        [DebuggerNonUserCode]
        internal ReturnResultValue(FSharpResult<ELMStatus, ELMStatus> r) => this.Result = r;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.Result);
      }

      [Serializable]
      internal sealed class ExpectOkStatus : FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
        [DebuggerNonUserCode]
        internal ExpectOkStatus()
        {
        }

        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(
          FSharpResult<ELMStatus, ELMStatus> r)
        {
          // An Error result from the command function is forwarded as is, so the caller sees the
          // original failure rather than a generic one.
          if (r.IsError)
          {
            return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnResultValue(r));
          }
          // Only the Ok branch reaches here. The IO error from SendAndReceive has already been passed
          // through unchanged above, so transport failures keep their own message instead of "No
          // OK received".
          ELMStatus resp = r.ResultValue;
          FSharpResult<ELMStatus, ELMStatus> result;
          
          // Any status other than OK, including a Response carrying text, is turned into a
          // CommandError. Commands sent through isCommandOk must therefore answer with a plain OK.
          if (resp.IsOK)
          {
            result = FSharpResult<ELMStatus, ELMStatus>.NewOk(resp);
            return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnOkStatus(result));
          } else {
            result = FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.NewCommandError("No OK received"));
            return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnErrorStatus(result));
          }
        }

        /// <summary>
        /// ExpectOkStatus holds no state, so a single shared instance is reused by every
        /// isCommandOk call.
        /// </summary>
        internal static readonly Commands.ExpectOkStatus Instance = new Commands.ExpectOkStatus();
      }

      /// <summary>
      /// BindSendResult runs the send computation and then passes its result to the binder. The
      /// binder is ExpectOkStatus for ordinary commands.
      /// </summary>
      [Serializable]
      internal sealed class BindSendResult : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>> binder;

        [DebuggerNonUserCode]
        internal BindSendResult(FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation, FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>> binder)
        {
          this.computation = computation;
          this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncPrimitives.Bind<FSharpResult<ELMStatus, ELMStatus>, FSharpResult<ELMStatus, ELMStatus>>(ctxt, this.computation, this.binder);
      }

      [Serializable]
      internal sealed class SendCommandAsync<a> : FSharpFunc<Unit,
                                    FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>
      >
      {
          public FSharpFunc<a, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;
          public a cmd;

          [DebuggerNonUserCode]
          internal SendCommandAsync(FSharpFunc<a, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, a cmd)
          {
              this.cf = cf;
              this.cmd = cmd;
          }
          
        /// <summary>
        /// The command function runs only when this thunk is invoked, and isCommandOk wraps it in
        /// Delay. A returned async that is never started therefore sends nothing, and starting it
        /// twice sends the command twice.
        /// </summary>
        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(Unit unitVar) => 
              AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(
                        new BindSendResult(
                            PELVALIN.Communications.CYREZA.CYREZA.SendAndReceive(
                                this.cf.Invoke(this.cmd)),
                            Commands.ExpectOkStatus.Instance));
      }

      [Serializable]
      internal sealed class ReturnResponseOk : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpResult<ELMStatus, ELMStatus> value;

        [DebuggerNonUserCode]
        internal ReturnResponseOk(FSharpResult<ELMStatus, ELMStatus> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.value);
      }

      [Serializable]
      internal sealed class ReturnResponseError : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpResult<ELMStatus, ELMStatus> value;

        [DebuggerNonUserCode]
        internal ReturnResponseError(FSharpResult<ELMStatus, ELMStatus> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.value);
      }

      [Serializable]
      internal sealed class ReturnResponseResult : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        public FSharpResult<ELMStatus, ELMStatus> Result;

        [DebuggerNonUserCode]
        internal ReturnResponseResult(FSharpResult<ELMStatus, ELMStatus> r) => this.Result = r;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.Result);
      }

      [Serializable]
      internal sealed class ExpectElmResponse : FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
        [DebuggerNonUserCode]
        internal ExpectElmResponse()
        {
        }

        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(
          FSharpResult<ELMStatus, ELMStatus> r)
        {
          // A transport error skips the banner check and is returned unchanged.
          if (r.IsError)
          {
            return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnResponseResult(r));
          }
          ELMStatus resp = r.ResultValue;
          FSharpResult<ELMStatus, ELMStatus> result;
          
          // Only a Response status can carry the reply lines. An OK or any other status falls
          // through to the same error as a Response whose last line lacks the banner.
          if (resp.IsResponse) {
              ELMStatus.Response rs = (ELMStatus.Response) resp;
              if (Commands.isELMResp(rs.Item))
              {
                  result = FSharpResult<ELMStatus, ELMStatus>.NewOk(resp);
                  return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(
                              new Commands.ReturnResponseOk(result));
              }
          }
          result = FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.NewCommandError("No ELM response received"));
          return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnResponseError(result));
        }

        internal static readonly Commands.ExpectElmResponse Instance = new Commands.ExpectElmResponse();
      }

      /// <summary>
      /// BindResponseResult has the same shape as BindSendResult, but SendAtzAsync pairs it with
      /// ExpectElmResponse.
      /// </summary>
      [Serializable]
      internal sealed class BindResponseResult : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>> binder;

        [DebuggerNonUserCode]
        internal BindResponseResult(FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> computation, FSharpFunc<FSharpResult<ELMStatus, ELMStatus>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>> binder)
        {
          this.computation = computation;
          this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncPrimitives.Bind<FSharpResult<ELMStatus, ELMStatus>, FSharpResult<ELMStatus, ELMStatus>>(ctxt, this.computation, this.binder);
      }

      [Serializable]
      internal sealed class SendAtzAsync : FSharpFunc<Unit, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
          public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

          [DebuggerNonUserCode]
          internal SendAtzAsync(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(
          Unit unitVar)
        {
          // A reset reply is not expected to be OK. It is checked for the banner on its last line
          // instead, so hardReset uses ExpectElmResponse rather than ExpectOkStatus.
          return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new BindResponseResult(PELVALIN.Communications.CYREZA.CYREZA.SendAndReceive(this.cf.Invoke("atz")), Commands.ExpectElmResponse.Instance));
        }
      }

      [Serializable]
      internal sealed class ReturnInvalidIdResult : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpResult<ELMStatus, ELMStatus> value;

        [DebuggerNonUserCode]
        internal ReturnInvalidIdResult(FSharpResult<ELMStatus, ELMStatus>value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.value);
      }

      [Serializable]
      internal sealed class InvalidIdError : FSharpFunc<Unit, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
        [DebuggerNonUserCode]
        internal InvalidIdError()
        {
        }

        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(
          Unit unitVar)
        {
          // A new error result is built on each invocation, while the shared Instance carries no
          // state.
          return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnInvalidIdResult(FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.NewCommandError("Invalid ID or unable to parse"))));
        }

        internal static readonly Commands.InvalidIdError Instance = new Commands.InvalidIdError();
      }

      [Serializable]
      internal sealed class ReturnInvalidMaskResult : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpResult<ELMStatus, ELMStatus> value;

        [DebuggerNonUserCode]
        internal ReturnInvalidMaskResult(FSharpResult<ELMStatus, ELMStatus> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.value);
      }

      [Serializable]
      internal sealed class InvalidMaskError : FSharpFunc<Unit, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
        [DebuggerNonUserCode]
        internal InvalidMaskError()
        {
        }

        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(
          Unit unitVar)
        {
          return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnInvalidMaskResult(FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.NewCommandError("Invalid Mask object"))));
        }

        internal static readonly Commands.InvalidMaskError Instance = new Commands.InvalidMaskError();
      }

      [Serializable]
      internal sealed class ReturnInvalidAeResult : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpResult<ELMStatus, ELMStatus> value;

        [DebuggerNonUserCode]
        internal ReturnInvalidAeResult(FSharpResult<ELMStatus, ELMStatus> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.value);
      }

      [Serializable]
      internal sealed class InvalidAeError : FSharpFunc<Unit, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
        [DebuggerNonUserCode]
        internal InvalidAeError()
        {
        }

        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(
          Unit unitVar)
        {
          // InvalidAeError and InvalidAeErrorAlt produce the same message. setCANAEAddress uses
          // the second for a CANID that is not an AE.
          return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnInvalidAeResult(FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.NewCommandError("Invalid AE object"))));
        }

        internal static readonly Commands.InvalidAeError Instance = new Commands.InvalidAeError();
      }

      [Serializable]
      internal sealed class ReturnInvalidAeResultAlt : FSharpFunc<AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>, AsyncReturn>
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public FSharpResult<ELMStatus, ELMStatus> value;

        [DebuggerNonUserCode]
        internal ReturnInvalidAeResultAlt(FSharpResult<ELMStatus, ELMStatus> value) => this.value = value;

        public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ELMStatus, ELMStatus>> ctxt) => AsyncActivation<FSharpResult<ELMStatus, ELMStatus>>.Success(ctxt, this.value);
      }

      [Serializable]
      internal sealed class InvalidAeErrorAlt : FSharpFunc<Unit, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
        [DebuggerNonUserCode]
        internal InvalidAeErrorAlt()
        {
        }

        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(
          Unit unitVar)
        {
          return AsyncPrimitives.MakeAsync<FSharpResult<ELMStatus, ELMStatus>>(new Commands.ReturnInvalidAeResultAlt(FSharpResult<ELMStatus, ELMStatus>.NewError(ELMStatus.NewCommandError("Invalid AE object"))));
        }

        internal static readonly Commands.InvalidAeErrorAlt Instance = new Commands.InvalidAeErrorAlt();
      }

      /// <summary>
      /// The CanIdGetter* classes return whatever id was captured at construction, None included.
      /// They never query the chip.
      /// </summary>
      [Serializable]
      internal sealed class CanIdGetterHeader : FSharpFunc<Unit, FSharpOption<CAN.CANID>>
      {
        public FSharpOption<CAN.CANID> id;

        [DebuggerNonUserCode]
        internal CanIdGetterHeader(FSharpOption<CAN.CANID> id) => this.id = id;

        public override FSharpOption<CAN.CANID> Invoke(Unit unitVar0) => this.id;
      }

      [Serializable]
      internal sealed partial class HeaderSetter : FSharpFunc<FSharpOption<CAN.CANID>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
          public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

          [DebuggerNonUserCode]
          internal HeaderSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

          public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(FSharpOption<CAN.CANID> id) => Commands.setIdCommand(this.cf, id, "atsh");
      }

      [Serializable]
      internal sealed class CanIdGetterFCHeader : FSharpFunc<Unit, FSharpOption<CAN.CANID>>
      {
        public FSharpOption<CAN.CANID> id;

        [DebuggerNonUserCode]
        internal CanIdGetterFCHeader(FSharpOption<CAN.CANID> id) => this.id = id;

        public override FSharpOption<CAN.CANID> Invoke(Unit unitVar0) => this.id;
      }

      [Serializable]
      internal sealed partial class FCHeaderSetter : FSharpFunc<FSharpOption<CAN.CANID>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
          public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

          [DebuggerNonUserCode]
          internal FCHeaderSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

          public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(FSharpOption<CAN.CANID> id) => Commands.setIdCommand(this.cf, id, "atfcsh");
      }

      [Serializable]
      internal sealed class CanIdGetterCANFilter : FSharpFunc<Unit, FSharpOption<CAN.CANID>>
      {
        public FSharpOption<CAN.CANID> id;

        [DebuggerNonUserCode]
        internal CanIdGetterCANFilter(FSharpOption<CAN.CANID> id) => this.id = id;

        public override FSharpOption<CAN.CANID> Invoke(Unit unitVar0) => this.id;
      }

      [Serializable]
      internal sealed partial class CANFilterSetter : FSharpFunc<FSharpOption<CAN.CANID>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
          public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

          [DebuggerNonUserCode]
          internal CANFilterSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

          public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(FSharpOption<CAN.CANID> id) => Commands.setIdCommand(this.cf, id, "atcf");
      }

      [Serializable]
      internal sealed class CanIdGetterCANMask : FSharpFunc<Unit, FSharpOption<CAN.CANID>>
      {
        public FSharpOption<CAN.CANID> id;

        [DebuggerNonUserCode]
        internal CanIdGetterCANMask(FSharpOption<CAN.CANID> id) => this.id = id;

        public override FSharpOption<CAN.CANID> Invoke(Unit unitVar0) => this.id;
      }

      [Serializable]
      internal sealed partial class CANMaskSetter : FSharpFunc<FSharpOption<CAN.CANID>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
          public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

          [DebuggerNonUserCode]
          internal CANMaskSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

          public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(FSharpOption<CAN.CANID> id) => Commands.setCANMask(this.cf, id);
      }

      [Serializable]
      internal sealed class CanIdGetterResponseId : FSharpFunc<Unit, FSharpOption<CAN.CANID>>
      {
        public FSharpOption<CAN.CANID> id;

        [DebuggerNonUserCode]
        internal CanIdGetterResponseId(FSharpOption<CAN.CANID> id) => this.id = id;

        public override FSharpOption<CAN.CANID> Invoke(Unit unitVar0) => this.id;
      }

      [Serializable]
      internal sealed partial class CANResponseIdSetter : FSharpFunc<FSharpOption<CAN.CANID>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
          public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

          [DebuggerNonUserCode]
          internal CANResponseIdSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

          /// <summary>
          /// With no id, the bare "atcra" is sent, which resets the ELM's receive address so that
          /// every id is received again; Config.ELM sends it this way, after the filter and mask.
          /// </summary>
          public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(FSharpOption<CAN.CANID> id) => id == null ? Commands.isCommandOk<string>(this.cf, "atcra") : Commands.setIdCommand(this.cf, id, "atcra");
      }

      [Serializable]
      internal sealed class CanIdGetterAEAddress : FSharpFunc<Unit, FSharpOption<CAN.CANID>>
      {
        public FSharpOption<CAN.CANID> id;

        [DebuggerNonUserCode]
        internal CanIdGetterAEAddress(FSharpOption<CAN.CANID> id) => this.id = id;

        public override FSharpOption<CAN.CANID> Invoke(Unit unitVar0) => this.id;
      }

      [Serializable]
      internal sealed partial class CANAEAddressSetter : FSharpFunc<FSharpOption<CAN.CANID>, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
       public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

        [DebuggerNonUserCode]
        internal CANAEAddressSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

        public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(FSharpOption<CAN.CANID> id) => Commands.setCANAEAddress(this.cf, id);
      }

      /// <summary>
      /// Returns the Toggle passed to getNewDisplayHeaderOnOffCacheable, unchanged on every call.
      /// </summary>
      [Serializable]
      internal sealed class ToggleGetterDisplay : FSharpFunc<Unit, Toggle>
      {
        public Toggle isenabled;

        [DebuggerNonUserCode]
        internal ToggleGetterDisplay(Toggle isenabled) => this.isenabled = isenabled;

        public override Toggle Invoke(Unit unitVar0) => this.isenabled;
      }

      [Serializable]
      internal sealed partial class DisplayToggleSender : FSharpFunc<Toggle, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
          public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

          [DebuggerNonUserCode]
          internal DisplayToggleSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

          public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(Toggle isenabled) => Commands.isCommandOkToggle(this.cf, "ath", isenabled);
      }

      /// <summary>
      /// Returns the Toggle passed to getNewAutoFormatOnOffCacheable, unchanged on every call.
      /// </summary>
      [Serializable]
      internal sealed class ToggleGetterAutoFormat : FSharpFunc<Unit, Toggle>
      {
          public Toggle isenabled;

          [DebuggerNonUserCode]
          internal ToggleGetterAutoFormat(Toggle isenabled) => this.isenabled = isenabled;

        public override Toggle Invoke(Unit unitVar0) => this.isenabled;
      }

      [Serializable]
      internal sealed partial class AutoFormatToggleSender :FSharpFunc<Toggle, FSharpAsync<FSharpResult<ELMStatus, ELMStatus>>>
      {
          public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

          [DebuggerNonUserCode]
          internal AutoFormatToggleSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf) => this.cf = cf;

          public override FSharpAsync<FSharpResult<ELMStatus, ELMStatus>> Invoke(Toggle isenabled) => Commands.isCommandOkToggle(this.cf, "atcaf", isenabled);
      }
    }
  }
}
