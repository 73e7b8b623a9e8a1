/*
 * Defines a protobuf message, ResponsePacket, whose single oneof slot holds either a raw debug
 * byte payload or a StatusReport message, and a reflection holder that builds the file descriptor
 * the message reports. The static constructor of ResponsePacketReflection turns an embedded base64
 * descriptor into a FileDescriptor that depends on CommandPacketReflection's descriptor. It also
 * maps each message to its CLR type, parser and property names. ResponsePacket keeps its payload
 * in one object field plus a case enum that says which branch is set. The setters, Clone, Equals,
 * hashing, WriteTo, CalculateSize and both MergeFrom overloads all branch on that case.
 * Unrecognized wire tags are kept so they survive a parse and write round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
/// <summary>Holder for reflection information generated from response_packet.proto</summary>
public static class ResponsePacketReflection {
	#region Descriptor
	/// <summary>
	/// Assigned only in the static constructor, which the runtime runs before the Descriptor getter
	/// can first be read.
	/// </summary>
	private static pbr::FileDescriptor descriptor;

	public static pbr::FileDescriptor Descriptor {
		get { return descriptor; }
	}
	/// <summary>
	/// The descriptor bytes are passed as-is to FromGeneratedCode; the CommandPacketReflection
	/// descriptor is listed as a dependency and must be resolvable first, so touching it here runs
	/// that class's static constructor.
	/// </summary>
	static ResponsePacketReflection() {
		byte[] descriptorData = global::System.Convert.FromBase64String(
			string.Concat(
			  "ChVyZXNwb25zZV9wYWNrZXQucHJvdG8aFGNvbW1hbmRfcGFja2V0LnByb3Rv",
			  "ImQKDlJlc3BvbnNlUGFja2V0EhcKDWRlYnVnX21lc3NhZ2UYASABKAxIABIm",
			  "Cg1zdGF0dXNfcmVwb3J0GAIgASgLMg0uU3RhdHVzUmVwb3J0SABCEQoPcmVz",
			  "cG9uc2VfcGFja2V0Ir4PCgxTdGF0dXNSZXBvcnQSOwoSZGV2aWNlX2luZm9y",
			  "bWF0aW9uGAEgASgLMh8uU3RhdHVzUmVwb3J0LkRldmljZUluZm9ybWF0aW9u",
			  "EisKCmZkc19zdGF0dXMYAiABKAsyFy5TdGF0dXNSZXBvcnQuRmRzU3RhdHVz",
			  "EjMKDmJhdHRlcnlfc3RhdHVzGAMgASgLMhsuU3RhdHVzUmVwb3J0LkJhdHRl",
			  "cnlTdGF0dXMSOQoRcGVyaXBoZXJhbF9zdGF0dXMYBCABKAsyHi5TdGF0dXNS",
			  "ZXBvcnQuUGVyaXBoZXJhbFN0YXR1cxIvCgxtb2RlbF9zdGF0dXMYBSABKAsy",
			  "GS5TdGF0dXNSZXBvcnQuTW9kZWxTdGF0dXMSNwoQYmx1ZXRvb3RoX3N0YXR1",
			  "cxgGIAEoCzIdLlN0YXR1c1JlcG9ydC5CbHVldG9vdGhTdGF0dXMavQIKEURl",
			  "dmljZUluZm9ybWF0aW9uEhgKEGhhcmR3YXJlX3ZlcnNpb24YASABKAkSGAoQ",
			  "ZmlybXdhcmVfdmVyc2lvbhgCIAEoCRIaChJib290bG9hZGVyX3ZlcnNpb24Y",
			  "AyABKAkSGwoTYXBwbGljYXRpb25fdmVyc2lvbhgEIAEoCRIVCg1zZXJpYWxf",
			  "bnVtYmVyGAUgASgJEhMKC2RldmljZV9uYW1lGAYgASgJEjQKCmhhbmRlZG5l",
			  "c3MYByABKA4yIC5Db25maWd1cmF0aW9uQ29tbWFuZC5IYW5kZWRuZXNzEjMK",
			  "Cmdsb3ZlX3NpemUYCCABKA4yHy5Db25maWd1cmF0aW9uQ29tbWFuZC5HbG92",
			  "ZVNpemUSJAoccmVhZF9iYWNrX3Byb3RlY3Rpb25fZW5hYmxlZBgJIAEoCBrY",
			  "AQoJRmRzU3RhdHVzEhcKD3BhZ2VzX2F2YWlsYWJsZRgBIAEoDRIUCgxvcGVu",
			  "X3JlY29yZHMYAiABKA0SFQoNdmFsaWRfcmVjb3JkcxgDIAEoDRIVCg1kaXJ0",
			  "eV9yZWNvcmRzGAQgASgNEhYKDndvcmRzX3Jlc2VydmVkGAUgASgNEhIKCndv",
			  "cmRzX3VzZWQYBiABKA0SFgoObGFyZ2VzdF9jb250aWcYByABKA0SFgoOZnJl",
			  "ZWFibGVfd29yZHMYCCABKA0SEgoKY29ycnVwdGlvbhgJIAEoCBo/Cg1CYXR0",
			  "ZXJ5U3RhdHVzEhUKDWJhdHRlcnlfbGV2ZWwYASABKA0SFwoPYmF0dGVyeV9h",
			  "ZGNfcmF3GAIgASgNGiUKD0JsdWV0b290aFN0YXR1cxISCgpwZWVyX2NvdW50",
			  "GAEgASgNGq4HChBQZXJpcGhlcmFsU3RhdHVzEjcKFGJsZV9vdXRwdXRfZnJl",
			  "cXVlbmN5GAEgASgOMhkuRGF0YVJhdGVDb21tYW5kLkRhdGFSYXRlEjgKFWlt",
			  "dV9wb2xsaW5nX2ZyZXF1ZW5jeRgCIAEoDjIZLkRhdGFSYXRlQ29tbWFuZC5E",
			  "YXRhUmF0ZRIcChRwZXJpcGhlcmFsX2JsYWNrbGlzdBgDIAMoDRI8CgppbXVf",
			  "c3RhdHVzGAQgASgLMiguU3RhdHVzUmVwb3J0LlBlcmlwaGVyYWxTdGF0dXMu",
			  "SW11U3RhdHVzEj4KC2FzaWNfc3RhdHVzGAUgASgLMikuU3RhdHVzUmVwb3J0",
			  "LlBlcmlwaGVyYWxTdGF0dXMuQXNpY1N0YXR1cxpcCgpBc2ljU3RhdHVzEhgK",
			  "EHplcm9fY2FsaWJyYXRpb24YASABKAgSGQoRZm9yY2VfY2FsaWJyYXRpb24Y",
			  "AiABKAgSGQoRY2FsaWJyYXRpb25fY291bnQYAyABKA0arAQKCUltdVN0YXR1",
			  "cxJCCghpbXVfdGFyZRgBIAEoCzIwLlN0YXR1c1JlcG9ydC5QZXJpcGhlcmFs",
			  "U3RhdHVzLkltdVN0YXR1cy5JbXVUYXJlEmIKGGFjY2VsZXJvbWV0ZXJfcmVz",
			  "b2x1dGlvbhgCIAEoDjJALlN0YXR1c1JlcG9ydC5QZXJpcGhlcmFsU3RhdHVz",
			  "LkltdVN0YXR1cy5BY2NlbGVyb21ldGVyUmVzb2x1dGlvbhJaChRneXJvc2Nv",
			  "cGVfcmVzb2x1dGlvbhgDIAEoDjI8LlN0YXR1c1JlcG9ydC5QZXJpcGhlcmFs",
			  "U3RhdHVzLkltdVN0YXR1cy5Hcnlvc2NvcGVSZXNvbHV0aW9uGjUKB0ltdVRh",
			  "cmUSCQoBeBgBIAEoAhIJCgF5GAIgASgCEgkKAXoYAyABKAISCQoBdxgEIAEo",
			  "AiJzChdBY2NlbGVyb21ldGVyUmVzb2x1dGlvbhIUChBBQ0NFTEVST01FVEVS",
			  "XzRHEAASFAoQQUNDRUxFUk9NRVRFUl84RxABEhUKEUFDQ0VMRVJPTUVURVJf",
			  "MTZHEAISFQoRQUNDRUxFUk9NRVRFUl8zMkcQAyJvChNHcnlvc2NvcGVSZXNv",
			  "bHV0aW9uEhQKEEdSWU9TQ09QRV8yNTBEUFMQABIUChBHUllPU0NPUEVfNTAw",
			  "RFBTEAESFQoRR1JZT1NDT1BFXzEwMDBEUFMQAhIVChFHUllPU0NPUEVfMjAw",
			  "MERQUxADGjYKC01vZGVsU3RhdHVzEhMKC21vZGVsX3ZhbGlkGAEgASgIEhIK",
			  "Cm5vZGVfY291bnQYAiABKA1CBUgD+AEBYgZwcm90bzM="));
		// The nested GeneratedClrTypeInfo arrays mirror the message nesting and order in the
		// descriptor: StatusReport holds DeviceInformation through ModelStatus, PeripheralStatus
		// holds AsicStatus and ImuStatus, and ImuStatus carries two enum types and ImuTare. Each
		// name array lists properties in field order, and reordering any entry breaks reflection
		// lookups.
		descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
			new pbr::FileDescriptor[] { global::CommandPacketReflection.Descriptor, },
			new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
				new pbr::GeneratedClrTypeInfo(typeof(global::ResponsePacket), global::ResponsePacket.Parser, new[]{ "DebugMessage", "StatusReport" }, new[]{ "ResponsePacket" }, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport), global::StatusReport.Parser, new[]{ "DeviceInformation", "FdsStatus", "BatteryStatus", "PeripheralStatus", "ModelStatus", "BluetoothStatus" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.DeviceInformation), global::StatusReport.Types.DeviceInformation.Parser, new[]{ "HardwareVersion", "FirmwareVersion", "BootloaderVersion", "ApplicationVersion", "SerialNumber", "DeviceName", "Handedness", "GloveSize", "ReadBackProtectionEnabled" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.FdsStatus), global::StatusReport.Types.FdsStatus.Parser, new[]{ "PagesAvailable", "OpenRecords", "ValidRecords", "DirtyRecords", "WordsReserved", "WordsUsed", "LargestContig", "FreeableWords", "Corruption" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.BatteryStatus), global::StatusReport.Types.BatteryStatus.Parser, new[]{ "BatteryLevel", "BatteryAdcRaw" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.BluetoothStatus), global::StatusReport.Types.BluetoothStatus.Parser, new[]{ "PeerCount" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.PeripheralStatus), global::StatusReport.Types.PeripheralStatus.Parser, new[]{ "BleOutputFrequency", "ImuPollingFrequency", "PeripheralBlacklist", "ImuStatus", "AsicStatus" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.PeripheralStatus.Types.AsicStatus), global::StatusReport.Types.PeripheralStatus.Types.AsicStatus.Parser, new[]{ "ZeroCalibration", "ForceCalibration", "CalibrationCount" }, null, null, null, null),
					new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.PeripheralStatus.Types.ImuStatus), global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Parser, new[]{ "ImuTare", "AccelerometerResolution", "GyroscopeResolution" }, null, new[]{ typeof(global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution), typeof(global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution) }, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.ImuTare), global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.ImuTare.Parser, new[]{ "X", "Y", "Z", "W" }, null, null, null, null)})}),
				new pbr::GeneratedClrTypeInfo(typeof(global::StatusReport.Types.ModelStatus), global::StatusReport.Types.ModelStatus.Parser, new[]{ "ModelValid", "NodeCount" }, null, null, null, null)})
			}));
	}
	#endregion
}
#region Messages
/// <summary>
/// Wire message whose content is exactly one of a debug byte string (field 1) or a StatusReport
/// (field 2), or neither.
/// </summary>
public sealed class ResponsePacket : pb::IMessage<ResponsePacket> {
	/// <summary>
	/// Stays null until an unknown tag is read or merged in; every use below checks for null first.
	/// </summary>
	private pb::UnknownFieldSet _unknownFields;
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public static pb::MessageParser<ResponsePacket> Parser { get { return _parser; } }

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public static pbr::MessageDescriptor Descriptor {
		// Index 0 relies on ResponsePacket being the first top-level message in the descriptor
		// built above.
		get { return global::ResponsePacketReflection.Descriptor.MessageTypes[0]; }
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	pbr::MessageDescriptor pb::IMessage.Descriptor {
		get { return Descriptor; }
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public ResponsePacket() {
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public ResponsePacket(ResponsePacket other) : this() {
		switch (other.ResponsePacketCase) {
		case ResponsePacketOneofCase.DebugMessage:
		DebugMessage = other.DebugMessage;
		break;
		case ResponsePacketOneofCase.StatusReport:
		StatusReport = other.StatusReport.Clone();
		break;
		}

		_unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public ResponsePacket Clone() {
		return new ResponsePacket(this);
	}

	/// <summary>Field number for the "debug_message" field.</summary>
	public const int DebugMessageFieldNumber = 1;
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public pb::ByteString DebugMessage {
		// When another branch is active this returns ByteString.Empty, so an empty debug message
		// and an unset one read the same; check ResponsePacketCase to tell them apart.
		get { return responsePacketCase_ == ResponsePacketOneofCase.DebugMessage ? (pb::ByteString) responsePacket_ : pb::ByteString.Empty; }
		set {
			// A null value throws from CheckNotNull. A non-null value replaces any StatusReport
			// currently held.
			responsePacket_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
			responsePacketCase_ = ResponsePacketOneofCase.DebugMessage;
		}
	}

	/// <summary>Field number for the "status_report" field.</summary>
	public const int StatusReportFieldNumber = 2;
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public global::StatusReport StatusReport {
		get { return responsePacketCase_ == ResponsePacketOneofCase.StatusReport ? (global::StatusReport) responsePacket_ : null; }
		set {
			// Assigning null clears the oneof to None, while any other value replaces a held debug
			// message.
			responsePacket_ = value;
			responsePacketCase_ = value == null ? ResponsePacketOneofCase.None : ResponsePacketOneofCase.StatusReport;
		}
	}

	/// <summary>
	/// Holds either a ByteString or a StatusReport, and its runtime type must always agree with
	/// responsePacketCase_.
	/// </summary>
	private object responsePacket_;
	/// <summary>Enum of possible cases for the "response_packet" oneof.</summary>
	public enum ResponsePacketOneofCase {
		/// <summary>
		/// The nonzero values equal the proto field numbers of the branches.
		/// </summary>
		None = 0,
		DebugMessage = 1,
		StatusReport = 2,
	}
	private ResponsePacketOneofCase responsePacketCase_;
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public ResponsePacketOneofCase ResponsePacketCase {
		get { return responsePacketCase_; }
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public void ClearResponsePacket() {
		responsePacketCase_ = ResponsePacketOneofCase.None;
		responsePacket_ = null;
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public override bool Equals(object other) {
		// The as cast yields null for any other type, which the typed overload turns into false.
		return Equals(other as ResponsePacket);
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public bool Equals(ResponsePacket other) {
		if (ReferenceEquals(other, null)) {
			return false;
		}
		if (ReferenceEquals(other, this)) {
			return true;
		}
		// Comparing both accessors works because the inactive branch reads as Empty or null. The
		// case check is still needed: a packet whose DebugMessage was set to an empty ByteString
		// and a packet with case None give identical accessor results, and only the case differs.
		if (DebugMessage != other.DebugMessage) return false;
		if (!object.Equals(StatusReport, other.StatusReport)) return false;
		if (ResponsePacketCase != other.ResponsePacketCase) return false;
		return Equals(_unknownFields, other._unknownFields);
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public override int GetHashCode() {
		int hash = 1;
		// The active payload's hash is XORed with the case number. For example, an empty packet
		// with no unknown fields hashes to 1 ^ 0 = 1.
		if (responsePacketCase_ == ResponsePacketOneofCase.DebugMessage) hash ^= DebugMessage.GetHashCode();
		if (responsePacketCase_ == ResponsePacketOneofCase.StatusReport) hash ^= StatusReport.GetHashCode();
		hash ^= (int) responsePacketCase_;
		if (_unknownFields != null) {
			hash ^= _unknownFields.GetHashCode();
		}
		return hash;
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public override string ToString() {
		return pb::JsonFormatter.ToDiagnosticString(this);
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public void WriteTo(pb::CodedOutputStream output) {
		// Branching on the case rather than the content means an empty debug message is still
		// written, as the tag followed by a zero length.
		if (responsePacketCase_ == ResponsePacketOneofCase.DebugMessage) {
			// Tag 10 is (1 << 3) | 2, which is field 1 with the length-delimited wire type; tag 18
			// below is (2 << 3) | 2 for field 2.
			output.WriteRawTag(10);
			output.WriteBytes(DebugMessage);
		}
		if (responsePacketCase_ == ResponsePacketOneofCase.StatusReport) {
			output.WriteRawTag(18);
			output.WriteMessage(StatusReport);
		}
		if (_unknownFields != null) {
			_unknownFields.WriteTo(output);
		}
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public int CalculateSize() {
		int size = 0;
		if (responsePacketCase_ == ResponsePacketOneofCase.DebugMessage) {
			// The leading 1 is the one-byte tag, because both tags are below 128 and fit in a
			// single varint byte. ComputeBytesSize includes the length prefix, so a 5-byte message
			// costs 1 + 1 + 5 = 7.
			size += 1 + pb::CodedOutputStream.ComputeBytesSize(DebugMessage);
		}
		if (responsePacketCase_ == ResponsePacketOneofCase.StatusReport) {
			size += 1 + pb::CodedOutputStream.ComputeMessageSize(StatusReport);
		}
		if (_unknownFields != null) {
			size += _unknownFields.CalculateSize();
		}
		return size;
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public void MergeFrom(ResponsePacket other) {
		if (other == null) {
			return;
		}
		switch (other.ResponsePacketCase) {
		case ResponsePacketOneofCase.DebugMessage:
		DebugMessage = other.DebugMessage;
		break;
		case ResponsePacketOneofCase.StatusReport:
		if (StatusReport == null) {
			StatusReport = new global::StatusReport();
		}
		StatusReport.MergeFrom(other.StatusReport);
		break;
		}

		_unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
	}

	[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
	public void MergeFrom(pb::CodedInputStream input) {
		uint tag;
		// ReadTag returns 0 at the end of the input, which ends the loop.
		while ((tag = input.ReadTag()) != 0) {
		switch(tag) {
			default:
			// Any tag other than 10 or 18, including field 1 or 2 sent with another wire type, is
			// preserved in _unknownFields rather than dropped.
			_unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
			break;
			case 10: {
				DebugMessage = input.ReadBytes();
				break;
			}
			case 18: {
				// If a StatusReport is already present, its contents are copied in first, so a
				// repeated field 2 merges with the earlier one instead of replacing it. The fresh
				// object is then assigned, which also displaces a debug message.
				global::StatusReport subBuilder = new global::StatusReport();
				if (responsePacketCase_ == ResponsePacketOneofCase.StatusReport) {
					subBuilder.MergeFrom(StatusReport);
				}
				input.ReadMessage(subBuilder);
				StatusReport = subBuilder;
				break;
			}
		}
		}
	}

	/// <summary>
	/// The factory hands the parser a new empty packet, into which the parser reads input through
	/// MergeFrom.
	/// </summary>
	private static readonly pb::MessageParser<ResponsePacket> _parser = new pb::MessageParser<ResponsePacket>(() => new ResponsePacket());
}
#endregion
#endregion Designer generated code
