#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Jp.Co.Welbelia.Stf.Proto {

  /// <summary>Holder for reflection information generated from wire.proto</summary>
  public static partial class WireReflection {

    #region Descriptor
    /// <summary>File descriptor for wire.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The runtime runs the static constructor before this getter's first use, so callers never
      // see the field unassigned. If the constructor throws, for example because of a corrupted
      // Base64 chunk, Descriptor does not return null. Instead, every access raises
      // TypeInitializationException, so a broken descriptor shows up at the first use of the
      // class. Every successful read returns the same instance, so callers share one descriptor
      // and do not build copies of it.
      get { return descriptor; }
    }
    /// <summary>
    /// The static constructor assigns this field as its final step, after the whole descriptor has
    /// been built. It is not declared readonly, so it stays fixed only as long as nothing else in
    /// the class writes to it. A later assignment would silently replace the definitions that every
    /// reader of Descriptor sees.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this static constructor exactly once and blocks other threads until it
    /// finishes, so concurrent first calls to Descriptor need no locking. The steps must stay in
    /// this order: the bytes are decoded first because FromGeneratedCode parses them. The field is
    /// assigned last, so it holds a value only if decoding and building both succeeded.
    /// </summary>
    static WireReflection() {
      // string.Concat joins the chunks back into a single Base64 string, and FromBase64String
      // turns it into the serialized descriptor bytes. The concatenation must reproduce the exact
      // encoded text. A character dropped, added or changed in any chunk either makes
      // FromBase64String throw FormatException or yields bytes that no longer match the CLR type
      // table passed below. Either failure surfaces as a type initialization error rather than at
      // this line's caller.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cgp3aXJlLnByb3RvEhpqcC5jby5jeWJlcmFnZW50LnN0Zi5wcm90byJeCghF",
            "bnZlbG9wZRIKCgJpZBgBIAEoDRI1CgR0eXBlGAIgASgOMicuanAuY28uY3li",
            "ZXJhZ2VudC5zdGYucHJvdG8uTWVzc2FnZVR5cGUSDwoHbWVzc2FnZRgDIAEo",
            "DCIkChFBaXJwbGFuZU1vZGVFdmVudBIPCgdlbmFibGVkGAEgASgIInsKDEJh",
            "dHRlcnlFdmVudBIOCgZzdGF0dXMYASABKAkSDgoGaGVhbHRoGAIgASgJEg4K",
            "BnNvdXJjZRgDIAEoCRINCgVsZXZlbBgEIAEoDRINCgVzY2FsZRgFIAEoDRIM",
            "CgR0ZW1wGAYgASgBEg8KB3ZvbHRhZ2UYByABKAEiTwoKQnJvd3NlckFwcBIM",
            "CgRuYW1lGAEgASgJEhEKCWNvbXBvbmVudBgCIAEoCRIQCghzZWxlY3RlZBgD",
            "IAEoCBIOCgZzeXN0ZW0YBCABKAgiXQoTQnJvd3NlclBhY2thZ2VFdmVudBIQ",
            "CghzZWxlY3RlZBgBIAEoCBI0CgRhcHBzGAIgAygLMiYuanAuY28uY3liZXJh",
            "Z2VudC5zdGYucHJvdG8uQnJvd3NlckFwcCJoChFDb25uZWN0aXZpdHlFdmVu",
            "dBIRCgljb25uZWN0ZWQYASABKAgSDAoEdHlwZRgCIAEoCRIPCgdzdWJ0eXBl",
            "GAMgASgJEhAKCGZhaWxvdmVyGAQgASgIEg8KB3JvYW1pbmcYBSABKAgiQgoP",
            "UGhvbmVTdGF0ZUV2ZW50Eg0KBXN0YXRlGAEgASgJEg4KBm1hbnVhbBgCIAEo",
            "CBIQCghvcGVyYXRvchgDIAEoCSIhCg1Sb3RhdGlvbkV2ZW50EhAKCHJvdGF0",
            "aW9uGAEgASgFIhMKEUdldFZlcnNpb25SZXF1ZXN0IjYKEkdldFZlcnNpb25S",
            "ZXNwb25zZRIPCgdzdWNjZXNzGAEgASgIEg8KB3ZlcnNpb24YAiABKAkiKgoX",
            "U2V0S2V5Z3VhcmRTdGF0ZVJlcXVlc3QSDwoHZW5hYmxlZBgBIAEoCCIrChhT",
            "ZXRLZXlndWFyZFN0YXRlUmVzcG9uc2USDwoHc3VjY2VzcxgBIAEoCCIlChJT",
            "ZXRXYWtlTG9ja1JlcXVlc3QSDwoHZW5hYmxlZBgBIAEoCCImChNTZXRXYWtl",
            "TG9ja1Jlc3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgiXAoTU2V0Q2xpcGJvYXJk",
            "UmVxdWVzdBI3CgR0eXBlGAEgASgOMikuanAuY28uY3liZXJhZ2VudC5zdGYu",
            "cHJvdG8uQ2xpcGJvYXJkVHlwZRIMCgR0ZXh0GAIgASgJIicKFFNldENsaXBi",
            "b2FyZFJlc3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgiTgoTR2V0Q2xpcGJvYXJk",
            "UmVxdWVzdBI3CgR0eXBlGAEgASgOMikuanAuY28uY3liZXJhZ2VudC5zdGYu",
            "cHJvdG8uQ2xpcGJvYXJkVHlwZSJuChRHZXRDbGlwYm9hcmRSZXNwb25zZRIP",
            "CgdzdWNjZXNzGAEgASgIEjcKBHR5cGUYAiABKA4yKS5qcC5jby5jeWJlcmFn",
            "ZW50LnN0Zi5wcm90by5DbGlwYm9hcmRUeXBlEgwKBHRleHQYAyABKAkiFAoS",
            "R2V0QnJvd3NlcnNSZXF1ZXN0Im4KE0dldEJyb3dzZXJzUmVzcG9uc2USDwoH",
            "c3VjY2VzcxgBIAEoCBIQCghzZWxlY3RlZBgCIAEoCBI0CgRhcHBzGAMgAygL",
            "MiYuanAuY28uY3liZXJhZ2VudC5zdGYucHJvdG8uQnJvd3NlckFwcCIfChFH",
            "ZXREaXNwbGF5UmVxdWVzdBIKCgJpZBgBIAEoBSKgAQoSR2V0RGlzcGxheVJl",
            "c3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgSDQoFd2lkdGgYAiABKAUSDgoGaGVp",
            "Z2h0GAMgASgFEgwKBHhkcGkYBCABKAISDAoEeWRwaRgFIAEoAhILCgNmcHMY",
            "BiABKAISDwoHZGVuc2l0eRgHIAEoAhIQCghyb3RhdGlvbhgIIAEoBRIOCgZz",
            "ZWN1cmUYCSABKAgiJwoIUHJvcGVydHkSDAoEbmFtZRgBIAEoCRINCgV2YWx1",
            "ZRgCIAEoCSIqChRHZXRQcm9wZXJ0aWVzUmVxdWVzdBISCgpwcm9wZXJ0aWVz",
            "GAEgAygJImIKFUdldFByb3BlcnRpZXNSZXNwb25zZRIPCgdzdWNjZXNzGAEg",
            "ASgIEjgKCnByb3BlcnRpZXMYAiADKAsyJC5qcC5jby5jeWJlcmFnZW50LnN0",
            "Zi5wcm90by5Qcm9wZXJ0eSIjChFEb0lkZW50aWZ5UmVxdWVzdBIOCgZzZXJp",
            "YWwYASABKAkiJQoSRG9JZGVudGlmeVJlc3BvbnNlEg8KB3N1Y2Nlc3MYASAB",
            "KAgiIgoSR2V0QWNjb3VudHNSZXF1ZXN0EgwKBHR5cGUYASABKAkiOAoTR2V0",
            "QWNjb3VudHNSZXNwb25zZRIPCgdzdWNjZXNzGAEgASgIEhAKCGFjY291bnRz",
            "GAIgAygJIhkKF0RvQWRkQWNjb3VudE1lbnVSZXF1ZXN0IisKGERvQWRkQWNj",
            "b3VudE1lbnVSZXNwb25zZRIPCgdzdWNjZXNzGAEgASgIIjcKFkRvUmVtb3Zl",
            "QWNjb3VudFJlcXVlc3QSDAoEdHlwZRgBIAEoCRIPCgdhY2NvdW50GAIgASgJ",
            "IioKF0RvUmVtb3ZlQWNjb3VudFJlc3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgi",
            "TAoUU2V0UmluZ2VyTW9kZVJlcXVlc3QSNAoEbW9kZRgBIAEoDjImLmpwLmNv",
            "LmN5YmVyYWdlbnQuc3RmLnByb3RvLlJpbmdlck1vZGUiKAoVU2V0UmluZ2Vy",
            "TW9kZVJlc3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgiFgoUR2V0UmluZ2VyTW9k",
            "ZVJlcXVlc3QiXgoVR2V0UmluZ2VyTW9kZVJlc3BvbnNlEg8KB3N1Y2Nlc3MY",
            "ASABKAgSNAoEbW9kZRgCIAEoDjImLmpwLmNvLmN5YmVyYWdlbnQuc3RmLnBy",
            "b3RvLlJpbmdlck1vZGUiKAoVU2V0V2lmaUVuYWJsZWRSZXF1ZXN0Eg8KB2Vu",
            "YWJsZWQYASABKAgiKQoWU2V0V2lmaUVuYWJsZWRSZXNwb25zZRIPCgdzdWNj",
            "ZXNzGAEgASgIIhYKFEdldFdpZmlTdGF0dXNSZXF1ZXN0IjgKFUdldFdpZmlT",
            "dGF0dXNSZXNwb25zZRIPCgdzdWNjZXNzGAEgASgIEg4KBnN0YXR1cxgCIAEo",
            "CCIUChJHZXRTZFN0YXR1c1JlcXVlc3QiNwoTR2V0U2RTdGF0dXNSZXNwb25z",
            "ZRIPCgdzdWNjZXNzGAEgASgIEg8KB21vdW50ZWQYAiABKAgiJwoUU2V0TWFz",
            "dGVyTXV0ZVJlcXVlc3QSDwoHZW5hYmxlZBgBIAEoCCIoChVTZXRNYXN0ZXJN",
            "dXRlUmVzcG9uc2USDwoHc3VjY2VzcxgBIAEoCCKAAgoPS2V5RXZlbnRSZXF1",
            "ZXN0EjMKBWV2ZW50GAEgASgOMiQuanAuY28uY3liZXJhZ2VudC5zdGYucHJv",
            "dG8uS2V5RXZlbnQSDwoHa2V5Q29kZRgCIAEoBRIQCghzaGlmdEtleRgDIAEo",
            "CBIPCgdjdHJsS2V5GAQgASgIEg4KBmFsdEtleRgFIAEoCBIPCgdtZXRhS2V5",
            "GAYgASgIEg4KBnN5bUtleRgHIAEoCBITCgtmdW5jdGlvbktleRgIIAEoCBIT",
            "CgtjYXBzTG9ja0tleRgJIAEoCBIVCg1zY3JvbGxMb2NrS2V5GAogASgIEhIK",
            "Cm51bUxvY2tLZXkYCyABKAgiHQoNRG9UeXBlUmVxdWVzdBIMCgR0ZXh0GAEg",
            "ASgJIjQKElNldFJvdGF0aW9uUmVxdWVzdBIQCghyb3RhdGlvbhgBIAEoBRIM",
            "CgRsb2NrGAIgASgIIg8KDURvV2FrZVJlcXVlc3Qq0wQKC01lc3NhZ2VUeXBl",
            "EhQKEE1FU1NBR0VUWVBFX05PTkUQABIPCgtET19JREVOVElGWRABEg8KC0RP",
            "X0tFWUVWRU5UEAISCwoHRE9fVFlQRRADEgsKB0RPX1dBS0UQBBIXChNET19B",
            "RERfQUNDT1VOVF9NRU5VEBgSFQoRRE9fUkVNT1ZFX0FDQ09VTlQQFBIQCgxH",
            "RVRfQUNDT1VOVFMQGhIQCgxHRVRfQlJPV1NFUlMQBRIRCg1HRVRfQ0xJUEJP",
            "QVJEEAYSDwoLR0VUX0RJU1BMQVkQExISCg5HRVRfUFJPUEVSVElFUxAHEhMK",
            "D0dFVF9SSU5HRVJfTU9ERRAbEhEKDUdFVF9TRF9TVEFUVVMQGRIPCgtHRVRf",
            "VkVSU0lPThAIEhMKD0dFVF9XSUZJX1NUQVRVUxAXEhEKDVNFVF9DTElQQk9B",
            "UkQQCRIWChJTRVRfS0VZR1VBUkRfU1RBVEUQChITCg9TRVRfUklOR0VSX01P",
            "REUQFRIQCgxTRVRfUk9UQVRJT04QDBIRCg1TRVRfV0FLRV9MT0NLEAsSFAoQ",
            "U0VUX1dJRklfRU5BQkxFRBAWEhMKD1NFVF9NQVNURVJfTVVURRAcEhcKE0VW",
            "RU5UX0FJUlBMQU5FX01PREUQDRIRCg1FVkVOVF9CQVRURVJZEA4SFgoSRVZF",
            "TlRfQ09OTkVDVElWSVRZEA8SFQoRRVZFTlRfUEhPTkVfU1RBVEUQEBISCg5F",
            "VkVOVF9ST1RBVElPThAREhkKFUVWRU5UX0JST1dTRVJfUEFDS0FHRRASKjEK",
            "DUNsaXBib2FyZFR5cGUSFgoSQ0xJUEJPQVJEVFlQRV9OT05FEAASCAoEVEVY",
            "VBABKjEKClJpbmdlck1vZGUSCgoGU0lMRU5UEAASCwoHVklCUkFURRABEgoK",
            "Bk5PUk1BTBACKicKCEtleUV2ZW50EggKBERPV04QABIGCgJVUBABEgkKBVBS",
            "RVNTEAJCBkIEV2lyZWIGcHJvdG8z"));
      // FromGeneratedCode parses the bytes and pairs each enum and top-level message with the CLR
      // entry at the same position, so inserting, removing or reordering an entry shifts every
      // later pairing. The empty FileDescriptor array declares no dependencies on other files.
      // Each message entry supplies its type, its static Parser and its C# property names in field
      // order. The three trailing nulls mean no oneofs, nested enums or nested messages. For
      // example, BatteryEvent's seven names, Status through Voltage, match its seven fields, while
      // field-less messages such as GetVersionRequest or DoWakeRequest pass null for the names.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Jp.Co.Welbelia.Stf.Proto.MessageType), typeof(global::Jp.Co.Welbelia.Stf.Proto.ClipboardType), typeof(global::Jp.Co.Welbelia.Stf.Proto.RingerMode), typeof(global::Jp.Co.Welbelia.Stf.Proto.KeyEvent), }, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.Envelope), global::Jp.Co.Welbelia.Stf.Proto.Envelope.Parser, new[]{ "Id", "Type", "Message" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.AirplaneModeEvent), global::Jp.Co.Welbelia.Stf.Proto.AirplaneModeEvent.Parser, new[]{ "Enabled" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.BatteryEvent), global::Jp.Co.Welbelia.Stf.Proto.BatteryEvent.Parser, new[]{ "Status", "Health", "Source", "Level", "Scale", "Temp", "Voltage" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.BrowserApp), global::Jp.Co.Welbelia.Stf.Proto.BrowserApp.Parser, new[]{ "Name", "Component", "Selected", "System" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.BrowserPackageEvent), global::Jp.Co.Welbelia.Stf.Proto.BrowserPackageEvent.Parser, new[]{ "Selected", "Apps" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.ConnectivityEvent), global::Jp.Co.Welbelia.Stf.Proto.ConnectivityEvent.Parser, new[]{ "Connected", "Type", "Subtype", "Failover", "Roaming" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.PhoneStateEvent), global::Jp.Co.Welbelia.Stf.Proto.PhoneStateEvent.Parser, new[]{ "State", "Manual", "Operator" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.RotationEvent), global::Jp.Co.Welbelia.Stf.Proto.RotationEvent.Parser, new[]{ "Rotation" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetVersionRequest), global::Jp.Co.Welbelia.Stf.Proto.GetVersionRequest.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetVersionResponse), global::Jp.Co.Welbelia.Stf.Proto.GetVersionResponse.Parser, new[]{ "Success", "Version" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetKeyguardStateRequest), global::Jp.Co.Welbelia.Stf.Proto.SetKeyguardStateRequest.Parser, new[]{ "Enabled" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetKeyguardStateResponse), global::Jp.Co.Welbelia.Stf.Proto.SetKeyguardStateResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetWakeLockRequest), global::Jp.Co.Welbelia.Stf.Proto.SetWakeLockRequest.Parser, new[]{ "Enabled" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetWakeLockResponse), global::Jp.Co.Welbelia.Stf.Proto.SetWakeLockResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetClipboardRequest), global::Jp.Co.Welbelia.Stf.Proto.SetClipboardRequest.Parser, new[]{ "Type", "Text" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetClipboardResponse), global::Jp.Co.Welbelia.Stf.Proto.SetClipboardResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetClipboardRequest), global::Jp.Co.Welbelia.Stf.Proto.GetClipboardRequest.Parser, new[]{ "Type" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetClipboardResponse), global::Jp.Co.Welbelia.Stf.Proto.GetClipboardResponse.Parser, new[]{ "Success", "Type", "Text" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetBrowsersRequest), global::Jp.Co.Welbelia.Stf.Proto.GetBrowsersRequest.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetBrowsersResponse), global::Jp.Co.Welbelia.Stf.Proto.GetBrowsersResponse.Parser, new[]{ "Success", "Selected", "Apps" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetDisplayRequest), global::Jp.Co.Welbelia.Stf.Proto.GetDisplayRequest.Parser, new[]{ "Id" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetDisplayResponse), global::Jp.Co.Welbelia.Stf.Proto.GetDisplayResponse.Parser, new[]{ "Success", "Width", "Height", "Xdpi", "Ydpi", "Fps", "Density", "Rotation", "Secure" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.Property), global::Jp.Co.Welbelia.Stf.Proto.Property.Parser, new[]{ "Name", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetPropertiesRequest), global::Jp.Co.Welbelia.Stf.Proto.GetPropertiesRequest.Parser, new[]{ "Properties" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetPropertiesResponse), global::Jp.Co.Welbelia.Stf.Proto.GetPropertiesResponse.Parser, new[]{ "Success", "Properties" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.DoIdentifyRequest), global::Jp.Co.Welbelia.Stf.Proto.DoIdentifyRequest.Parser, new[]{ "Serial" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.DoIdentifyResponse), global::Jp.Co.Welbelia.Stf.Proto.DoIdentifyResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetAccountsRequest), global::Jp.Co.Welbelia.Stf.Proto.GetAccountsRequest.Parser, new[]{ "Type" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetAccountsResponse), global::Jp.Co.Welbelia.Stf.Proto.GetAccountsResponse.Parser, new[]{ "Success", "Accounts" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.DoAddAccountMenuRequest), global::Jp.Co.Welbelia.Stf.Proto.DoAddAccountMenuRequest.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.DoAddAccountMenuResponse), global::Jp.Co.Welbelia.Stf.Proto.DoAddAccountMenuResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.DoRemoveAccountRequest), global::Jp.Co.Welbelia.Stf.Proto.DoRemoveAccountRequest.Parser, new[]{ "Type", "Account" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.DoRemoveAccountResponse), global::Jp.Co.Welbelia.Stf.Proto.DoRemoveAccountResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetRingerModeRequest), global::Jp.Co.Welbelia.Stf.Proto.SetRingerModeRequest.Parser, new[]{ "Mode" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetRingerModeResponse), global::Jp.Co.Welbelia.Stf.Proto.SetRingerModeResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetRingerModeRequest), global::Jp.Co.Welbelia.Stf.Proto.GetRingerModeRequest.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetRingerModeResponse), global::Jp.Co.Welbelia.Stf.Proto.GetRingerModeResponse.Parser, new[]{ "Success", "Mode" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetWifiEnabledRequest), global::Jp.Co.Welbelia.Stf.Proto.SetWifiEnabledRequest.Parser, new[]{ "Enabled" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetWifiEnabledResponse), global::Jp.Co.Welbelia.Stf.Proto.SetWifiEnabledResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetWifiStatusRequest), global::Jp.Co.Welbelia.Stf.Proto.GetWifiStatusRequest.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetWifiStatusResponse), global::Jp.Co.Welbelia.Stf.Proto.GetWifiStatusResponse.Parser, new[]{ "Success", "Status" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetSdStatusRequest), global::Jp.Co.Welbelia.Stf.Proto.GetSdStatusRequest.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.GetSdStatusResponse), global::Jp.Co.Welbelia.Stf.Proto.GetSdStatusResponse.Parser, new[]{ "Success", "Mounted" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetMasterMuteRequest), global::Jp.Co.Welbelia.Stf.Proto.SetMasterMuteRequest.Parser, new[]{ "Enabled" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetMasterMuteResponse), global::Jp.Co.Welbelia.Stf.Proto.SetMasterMuteResponse.Parser, new[]{ "Success" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.KeyEventRequest), global::Jp.Co.Welbelia.Stf.Proto.KeyEventRequest.Parser, new[]{ "Event", "KeyCode", "ShiftKey", "CtrlKey", "AltKey", "MetaKey", "SymKey", "FunctionKey", "CapsLockKey", "ScrollLockKey", "NumLockKey" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.DoTypeRequest), global::Jp.Co.Welbelia.Stf.Proto.DoTypeRequest.Parser, new[]{ "Text" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.SetRotationRequest), global::Jp.Co.Welbelia.Stf.Proto.SetRotationRequest.Parser, new[]{ "Rotation", "Lock" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Jp.Co.Welbelia.Stf.Proto.DoWakeRequest), global::Jp.Co.Welbelia.Stf.Proto.DoWakeRequest.Parser, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
