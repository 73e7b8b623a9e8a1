/*
 * Holds a device status report as a protobuf message tree. StatusReport carries up to six optional
 * sub-messages, and PeripheralStatus in turn carries ImuStatus, which carries ImuTare, plus
 * AsicStatus. Every class follows the same cycle: its static Parser makes an empty instance, and
 * MergeFrom(CodedInputStream) fills it tag by tag, creating child messages the first time they
 * appear. CalculateSize and WriteTo walk the fields in field-number order and skip any field that
 * still holds its starting value. Tags a class does not recognise go into that instance's
 * unknown-field set and are written back after the known fields, so a parse-then-write pass keeps
 * them.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
/// <summary>
/// Each of the six fields refers to a nested message and starts as null. Null means absent:
/// WriteTo, CalculateSize and GetHashCode skip the field, and Equals treats two nulls as equal. A
/// present but empty child still counts as present and is written as a tag with length 0.
/// </summary>
public sealed class StatusReport : pb::IMessage<StatusReport> {
  /// <summary>
  /// One parser is shared by all callers. The factory lambda gives each parse a fresh, empty
  /// StatusReport, which MergeFrom(CodedInputStream) then fills, so one parse never carries state
  /// into the next.
  /// </summary>
  private static readonly pb::MessageParser<StatusReport> _parser = new pb::MessageParser<StatusReport>(() => new StatusReport());
  /// <summary>
  /// Keeps fields read under tags this class has no case for. It stays null until the first such
  /// field arrives, so every method below checks it for null or passes it to a library helper that
  /// accepts null.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<StatusReport> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Uses position 1 in ResponsePacketReflection's list of top-level message types. The nested
    // classes reach their own descriptors through this one, so this index has to match the order
    // of that list or reflection and JSON output describe the wrong message.
    get { return global::ResponsePacketReflection.Descriptor.MessageTypes[1]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    // Implements the interface member by returning the static descriptor, so code that holds the
    // message only as pb::IMessage sees the same metadata as code using the concrete type.
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public StatusReport() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public StatusReport(StatusReport other) : this() {
    // Makes a deep copy. Each present child is cloned and a null child stays null, so later
    // changes to the copy's sub-reports never reach the source, and the other way round.
    deviceInformation_ = other.deviceInformation_ != null ? other.deviceInformation_.Clone() : null;
    fdsStatus_ = other.fdsStatus_ != null ? other.fdsStatus_.Clone() : null;
    batteryStatus_ = other.batteryStatus_ != null ? other.batteryStatus_.Clone() : null;
    peripheralStatus_ = other.peripheralStatus_ != null ? other.peripheralStatus_.Clone() : null;
    modelStatus_ = other.modelStatus_ != null ? other.modelStatus_.Clone() : null;
    bluetoothStatus_ = other.bluetoothStatus_ != null ? other.bluetoothStatus_.Clone() : null;
    // Clones the unknown fields as well, so the copy and the source do not share one mutable set
    // of unrecognised data.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public StatusReport Clone() {
    // Goes through the copy constructor, so Clone returns a deep copy with children and unknown
    // fields duplicated, not a shallow copy that shares them.
    return new StatusReport(this);
  }

  /// <summary>Field number for the "device_information" field.</summary>
  public const int DeviceInformationFieldNumber = 1;
  /// <summary>
  /// Field 1 is written with tag 10, which is (1 &lt;&lt; 3) | 2. Wire type 2 marks a
  /// length-delimited value, the form every embedded message uses.
  /// </summary>
  private global::StatusReport.Types.DeviceInformation deviceInformation_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::StatusReport.Types.DeviceInformation DeviceInformation {
    get { return deviceInformation_; }
    // The setter has no null check, unlike the string setters in DeviceInformation. Assigning null
    // marks the sub-report as absent, which removes it from the output, the hash and equality.
    set {
      deviceInformation_ = value;
    }
  }

  /// <summary>Field number for the "fds_status" field.</summary>
  public const int FdsStatusFieldNumber = 2;
  /// <summary>
  /// Field 2 is written with tag 18, which is (2 &lt;&lt; 3) | 2, the same length-delimited form as
  /// the other sub-reports.
  /// </summary>
  private global::StatusReport.Types.FdsStatus fdsStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::StatusReport.Types.FdsStatus FdsStatus {
    get { return fdsStatus_; }
    set {
      fdsStatus_ = value;
    }
  }

  /// <summary>Field number for the "battery_status" field.</summary>
  public const int BatteryStatusFieldNumber = 3;
  /// <summary>
  /// Field 3 is written with tag 26, which is (3 &lt;&lt; 3) | 2.
  /// </summary>
  private global::StatusReport.Types.BatteryStatus batteryStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::StatusReport.Types.BatteryStatus BatteryStatus {
    get { return batteryStatus_; }
    set {
      batteryStatus_ = value;
    }
  }

  /// <summary>Field number for the "peripheral_status" field.</summary>
  public const int PeripheralStatusFieldNumber = 4;
  /// <summary>
  /// Field 4 is written with tag 34, which is (4 &lt;&lt; 3) | 2. This child is the only one in
  /// StatusReport that has children of its own.
  /// </summary>
  private global::StatusReport.Types.PeripheralStatus peripheralStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::StatusReport.Types.PeripheralStatus PeripheralStatus {
    get { return peripheralStatus_; }
    set {
      peripheralStatus_ = value;
    }
  }

  /// <summary>Field number for the "model_status" field.</summary>
  public const int ModelStatusFieldNumber = 5;
  /// <summary>
  /// Field 5 is written with tag 42, which is (5 &lt;&lt; 3) | 2.
  /// </summary>
  private global::StatusReport.Types.ModelStatus modelStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::StatusReport.Types.ModelStatus ModelStatus {
    get { return modelStatus_; }
    set {
      modelStatus_ = value;
    }
  }

  /// <summary>Field number for the "bluetooth_status" field.</summary>
  public const int BluetoothStatusFieldNumber = 6;
  /// <summary>
  /// Field 6 is written with tag 50, which is (6 &lt;&lt; 3) | 2. Its descriptor index among the
  /// nested types is 3, not 5, because descriptor order and field numbers are independent.
  /// </summary>
  private global::StatusReport.Types.BluetoothStatus bluetoothStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::StatusReport.Types.BluetoothStatus BluetoothStatus {
    get { return bluetoothStatus_; }
    set {
      bluetoothStatus_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    // The 'as' cast turns any object that is not a StatusReport into null, and the typed overload
    // answers null with false. A string or another message type therefore never equals a report.
    return Equals(other as StatusReport);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(StatusReport other) {
    // Null is never equal. The same reference is equal right away, without comparing any field.
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // object.Equals copes with nulls. Two absent children are equal, one absent and one present
    // are not, and two present children are compared field by field through their own Equals.
    if (!object.Equals(DeviceInformation, other.DeviceInformation)) return false;
    if (!object.Equals(FdsStatus, other.FdsStatus)) return false;
    if (!object.Equals(BatteryStatus, other.BatteryStatus)) return false;
    if (!object.Equals(PeripheralStatus, other.PeripheralStatus)) return false;
    if (!object.Equals(ModelStatus, other.ModelStatus)) return false;
    if (!object.Equals(BluetoothStatus, other.BluetoothStatus)) return false;
    // Unknown fields take part in equality. Two reports with the same known fields but different
    // unrecognised data compare unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // The hash starts at 1 and each present child's hash is XORed in, so a report with every child
    // absent hashes to 1. Absent children add nothing, which agrees with Equals treating two
    // absent children as equal.
    int hash = 1;
    if (deviceInformation_ != null) hash ^= DeviceInformation.GetHashCode();
    if (fdsStatus_ != null) hash ^= FdsStatus.GetHashCode();
    if (batteryStatus_ != null) hash ^= BatteryStatus.GetHashCode();
    if (peripheralStatus_ != null) hash ^= PeripheralStatus.GetHashCode();
    if (modelStatus_ != null) hash ^= ModelStatus.GetHashCode();
    if (bluetoothStatus_ != null) hash ^= BluetoothStatus.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    // Renders the message as JSON text for logs and debugging through the library's diagnostic
    // formatter, which also lists fields that hold their default values.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    // Fields go out in field-number order. Each present child is written as a one-byte tag, then
    // its length as a varint, then its bytes, and an absent child writes nothing at all.
    if (deviceInformation_ != null) {
      // The raw tag 10 is field 1 with wire type 2, written as one byte, so no varint encoding of
      // the tag is needed at run time.
      output.WriteRawTag(10);
      output.WriteMessage(DeviceInformation);
    }
    if (fdsStatus_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(FdsStatus);
    }
    if (batteryStatus_ != null) {
      output.WriteRawTag(26);
      output.WriteMessage(BatteryStatus);
    }
    if (peripheralStatus_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(PeripheralStatus);
    }
    if (modelStatus_ != null) {
      output.WriteRawTag(42);
      output.WriteMessage(ModelStatus);
    }
    if (bluetoothStatus_ != null) {
      output.WriteRawTag(50);
      output.WriteMessage(BluetoothStatus);
    }
    // Unknown fields are written last, after all known ones. A parse-and-write round trip
    // therefore keeps data this class does not understand, though it may come out in a different
    // position.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    // Has to give exactly the number of bytes WriteTo produces, because the library uses it to
    // size buffers and the length prefix a parent writes before this message.
    int size = 0;
    if (deviceInformation_ != null) {
      // The 1 counts the tag byte. Every field number here is below 16, so (n << 3) | 2 fits in
      // one varint byte. ComputeMessageSize adds the child's length prefix and its own
      // CalculateSize.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DeviceInformation);
    }
    if (fdsStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(FdsStatus);
    }
    if (batteryStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(BatteryStatus);
    }
    if (peripheralStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(PeripheralStatus);
    }
    if (modelStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ModelStatus);
    }
    if (bluetoothStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(BluetoothStatus);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(StatusReport other) {
    // Merging from null leaves this instance unchanged.
    if (other == null) {
      return;
    }
    // Only children that are present in other are merged. A child absent in other leaves this side
    // untouched, so merging can add or update a sub-report but never clear one.
    if (other.deviceInformation_ != null) {
      // A missing child is first created empty, and then other's child is merged into it field by
      // field instead of being shared. Editing other's DeviceInformation afterwards does not
      // change this one.
      if (deviceInformation_ == null) {
        DeviceInformation = new global::StatusReport.Types.DeviceInformation();
      }
      DeviceInformation.MergeFrom(other.DeviceInformation);
    }
    if (other.fdsStatus_ != null) {
      if (fdsStatus_ == null) {
        FdsStatus = new global::StatusReport.Types.FdsStatus();
      }
      FdsStatus.MergeFrom(other.FdsStatus);
    }
    if (other.batteryStatus_ != null) {
      if (batteryStatus_ == null) {
        BatteryStatus = new global::StatusReport.Types.BatteryStatus();
      }
      BatteryStatus.MergeFrom(other.BatteryStatus);
    }
    if (other.peripheralStatus_ != null) {
      if (peripheralStatus_ == null) {
        PeripheralStatus = new global::StatusReport.Types.PeripheralStatus();
      }
      PeripheralStatus.MergeFrom(other.PeripheralStatus);
    }
    if (other.modelStatus_ != null) {
      if (modelStatus_ == null) {
        ModelStatus = new global::StatusReport.Types.ModelStatus();
      }
      ModelStatus.MergeFrom(other.ModelStatus);
    }
    if (other.bluetoothStatus_ != null) {
      if (bluetoothStatus_ == null) {
        BluetoothStatus = new global::StatusReport.Types.BluetoothStatus();
      }
      BluetoothStatus.MergeFrom(other.BluetoothStatus);
    }
    // Appends other's unknown fields to this side's, creating the set if needed. Fields with the
    // same number are kept from both sides.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, or at the end of the enclosing length-limited
    // message, and that ends the loop. Fields may come in any order and any number of times.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Any tag without a case is stored as an unknown field rather than rejected. That
          // includes a known field number sent with another wire type: tag 8 (field 1, varint)
          // lands here, not in case 10.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 10: {
          // If tag 10 appears twice, the second occurrence is merged into the DeviceInformation
          // already built and does not replace it, which is how protobuf combines repeated
          // embedded messages.
          if (deviceInformation_ == null) {
            DeviceInformation = new global::StatusReport.Types.DeviceInformation();
          }
          // ReadMessage reads the length prefix and limits the child's MergeFrom to that many
          // bytes, so the child's loop ends at its own boundary and not at the end of the whole
          // input.
          input.ReadMessage(DeviceInformation);
          break;
        }
        case 18: {
          if (fdsStatus_ == null) {
            FdsStatus = new global::StatusReport.Types.FdsStatus();
          }
          input.ReadMessage(FdsStatus);
          break;
        }
        case 26: {
          if (batteryStatus_ == null) {
            BatteryStatus = new global::StatusReport.Types.BatteryStatus();
          }
          input.ReadMessage(BatteryStatus);
          break;
        }
        case 34: {
          if (peripheralStatus_ == null) {
            PeripheralStatus = new global::StatusReport.Types.PeripheralStatus();
          }
          input.ReadMessage(PeripheralStatus);
          break;
        }
        case 42: {
          if (modelStatus_ == null) {
            ModelStatus = new global::StatusReport.Types.ModelStatus();
          }
          input.ReadMessage(ModelStatus);
          break;
        }
        case 50: {
          if (bluetoothStatus_ == null) {
            BluetoothStatus = new global::StatusReport.Types.BluetoothStatus();
          }
          input.ReadMessage(BluetoothStatus);
          break;
        }
      }
    }
  }

  #region Nested types
  /// <summary>Container for nested types declared in the StatusReport message type.</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static class Types {
    /// <summary>
    /// Holds nine scalar fields: six strings that start empty, two enums taken from
    /// ConfigurationCommand that start at Right and Medium, and a bool. A field equal to its
    /// starting value counts as unset when writing, hashing and merging.
    /// </summary>
    public sealed class DeviceInformation : pb::IMessage<DeviceInformation> {
      private static readonly pb::MessageParser<DeviceInformation> _parser = new pb::MessageParser<DeviceInformation>(() => new DeviceInformation());
      private pb::UnknownFieldSet _unknownFields;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pb::MessageParser<DeviceInformation> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pbr::MessageDescriptor Descriptor {
        // Uses index 0 among StatusReport's nested message types.
        get { return global::StatusReport.Descriptor.NestedTypes[0]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public DeviceInformation() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public DeviceInformation(DeviceInformation other) : this() {
        // Plain assignment is enough here. Strings are immutable and the other fields are value
        // types, so the copy shares nothing that can change.
        hardwareVersion_ = other.hardwareVersion_;
        firmwareVersion_ = other.firmwareVersion_;
        bootloaderVersion_ = other.bootloaderVersion_;
        applicationVersion_ = other.applicationVersion_;
        serialNumber_ = other.serialNumber_;
        deviceName_ = other.deviceName_;
        handedness_ = other.handedness_;
        gloveSize_ = other.gloveSize_;
        readBackProtectionEnabled_ = other.readBackProtectionEnabled_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public DeviceInformation Clone() {
        return new DeviceInformation(this);
      }

      /// <summary>Field number for the "hardware_version" field.</summary>
      public const int HardwareVersionFieldNumber = 1;
      /// <summary>
      /// Starts as an empty string rather than null, so the Length checks further down never meet
      /// null.
      /// </summary>
      private string hardwareVersion_ = "";
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string HardwareVersion {
        get { return hardwareVersion_; }
        set {
          // CheckNotNull throws ArgumentNullException for null, which keeps the non-null rule the
          // Length checks rely on. To clear the field, assign the empty string.
          hardwareVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "firmware_version" field.</summary>
      public const int FirmwareVersionFieldNumber = 2;
      private string firmwareVersion_ = "";
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string FirmwareVersion {
        get { return firmwareVersion_; }
        set {
          firmwareVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "bootloader_version" field.</summary>
      public const int BootloaderVersionFieldNumber = 3;
      private string bootloaderVersion_ = "";
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string BootloaderVersion {
        get { return bootloaderVersion_; }
        set {
          bootloaderVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "application_version" field.</summary>
      public const int ApplicationVersionFieldNumber = 4;
      private string applicationVersion_ = "";
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string ApplicationVersion {
        get { return applicationVersion_; }
        set {
          applicationVersion_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "serial_number" field.</summary>
      public const int SerialNumberFieldNumber = 5;
      private string serialNumber_ = "";
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string SerialNumber {
        get { return serialNumber_; }
        set {
          serialNumber_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "device_name" field.</summary>
      public const int DeviceNameFieldNumber = 6;
      private string deviceName_ = "";
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string DeviceName {
        get { return deviceName_; }
        set {
          deviceName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "handedness" field.</summary>
      public const int HandednessFieldNumber = 7;
      /// <summary>
      /// Starts at Right, and Right is the value treated as unset. A device reporting Right sends
      /// no bytes for this field, and a reader gets Right from this initialiser.
      /// </summary>
      private global::ConfigurationCommand.Types.Handedness handedness_ = global::ConfigurationCommand.Types.Handedness.Right;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public global::ConfigurationCommand.Types.Handedness Handedness {
        get { return handedness_; }
        set {
          handedness_ = value;
        }
      }

      /// <summary>Field number for the "glove_size" field.</summary>
      public const int GloveSizeFieldNumber = 8;
      /// <summary>
      /// Starts at Medium, which is likewise treated as unset, so Medium is never written and
      /// always comes back from the initialiser when the field is absent.
      /// </summary>
      private global::ConfigurationCommand.Types.GloveSize gloveSize_ = global::ConfigurationCommand.Types.GloveSize.Medium;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public global::ConfigurationCommand.Types.GloveSize GloveSize {
        get { return gloveSize_; }
        set {
          gloveSize_ = value;
        }
      }

      /// <summary>Field number for the "read_back_protection_enabled" field.</summary>
      public const int ReadBackProtectionEnabledFieldNumber = 9;
      /// <summary>
      /// Starts false, and only true is ever written.
      /// </summary>
      private bool readBackProtectionEnabled_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool ReadBackProtectionEnabled {
        get { return readBackProtectionEnabled_; }
        set {
          readBackProtectionEnabled_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override bool Equals(object other) {
        return Equals(other as DeviceInformation);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool Equals(DeviceInformation other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        // String != compares ordinal character values, so values that differ only in letter case
        // make two records unequal.
        if (HardwareVersion != other.HardwareVersion) return false;
        if (FirmwareVersion != other.FirmwareVersion) return false;
        if (BootloaderVersion != other.BootloaderVersion) return false;
        if (ApplicationVersion != other.ApplicationVersion) return false;
        if (SerialNumber != other.SerialNumber) return false;
        if (DeviceName != other.DeviceName) return false;
        if (Handedness != other.Handedness) return false;
        if (GloveSize != other.GloveSize) return false;
        if (ReadBackProtectionEnabled != other.ReadBackProtectionEnabled) return false;
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override int GetHashCode() {
        int hash = 1;
        // Fields at their starting value are left out of the hash. Equal instances hold equal
        // values, so they still hash alike.
        if (HardwareVersion.Length != 0) hash ^= HardwareVersion.GetHashCode();
        if (FirmwareVersion.Length != 0) hash ^= FirmwareVersion.GetHashCode();
        if (BootloaderVersion.Length != 0) hash ^= BootloaderVersion.GetHashCode();
        if (ApplicationVersion.Length != 0) hash ^= ApplicationVersion.GetHashCode();
        if (SerialNumber.Length != 0) hash ^= SerialNumber.GetHashCode();
        if (DeviceName.Length != 0) hash ^= DeviceName.GetHashCode();
        if (Handedness != global::ConfigurationCommand.Types.Handedness.Right) hash ^= Handedness.GetHashCode();
        if (GloveSize != global::ConfigurationCommand.Types.GloveSize.Medium) hash ^= GloveSize.GetHashCode();
        if (ReadBackProtectionEnabled != false) hash ^= ReadBackProtectionEnabled.GetHashCode();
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
        // A string field goes out as its tag, then the UTF-8 byte length, then the bytes. An empty
        // string is skipped entirely.
        if (HardwareVersion.Length != 0) {
          output.WriteRawTag(10);
          output.WriteString(HardwareVersion);
        }
        if (FirmwareVersion.Length != 0) {
          output.WriteRawTag(18);
          output.WriteString(FirmwareVersion);
        }
        if (BootloaderVersion.Length != 0) {
          output.WriteRawTag(26);
          output.WriteString(BootloaderVersion);
        }
        if (ApplicationVersion.Length != 0) {
          output.WriteRawTag(34);
          output.WriteString(ApplicationVersion);
        }
        if (SerialNumber.Length != 0) {
          output.WriteRawTag(42);
          output.WriteString(SerialNumber);
        }
        if (DeviceName.Length != 0) {
          output.WriteRawTag(50);
          output.WriteString(DeviceName);
        }
        // Writes the enum's integer value as a varint under tag 56, which is (7 << 3) | 0. Right
        // itself never reaches the wire.
        if (Handedness != global::ConfigurationCommand.Types.Handedness.Right) {
          output.WriteRawTag(56);
          output.WriteEnum((int) Handedness);
        }
        if (GloveSize != global::ConfigurationCommand.Types.GloveSize.Medium) {
          // Tag 64 is (8 << 3) | 0, the varint form for field 8.
          output.WriteRawTag(64);
          output.WriteEnum((int) GloveSize);
        }
        if (ReadBackProtectionEnabled != false) {
          // Tag 72 is (9 << 3) | 0. Only true gets here, and it is written as the single byte 1.
          output.WriteRawTag(72);
          output.WriteBool(ReadBackProtectionEnabled);
        }
        if (_unknownFields != null) {
          _unknownFields.WriteTo(output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public int CalculateSize() {
        int size = 0;
        if (HardwareVersion.Length != 0) {
          // ComputeStringSize counts the UTF-8 length prefix plus the encoded bytes. For "1.2"
          // that is 1 + 3 = 4, so the field costs 5 bytes once its tag byte is added.
          size += 1 + pb::CodedOutputStream.ComputeStringSize(HardwareVersion);
        }
        if (FirmwareVersion.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(FirmwareVersion);
        }
        if (BootloaderVersion.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(BootloaderVersion);
        }
        if (ApplicationVersion.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(ApplicationVersion);
        }
        if (SerialNumber.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(SerialNumber);
        }
        if (DeviceName.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceName);
        }
        if (Handedness != global::ConfigurationCommand.Types.Handedness.Right) {
          size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Handedness);
        }
        if (GloveSize != global::ConfigurationCommand.Types.GloveSize.Medium) {
          size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) GloveSize);
        }
        if (ReadBackProtectionEnabled != false) {
          // A true bool always takes one tag byte and one value byte.
          size += 1 + 1;
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(DeviceInformation other) {
        if (other == null) {
          return;
        }
        // Only non-empty strings overwrite. Merging a DeviceInformation whose name is empty leaves
        // the existing name in place, so a merge cannot blank a string.
        if (other.HardwareVersion.Length != 0) {
          HardwareVersion = other.HardwareVersion;
        }
        if (other.FirmwareVersion.Length != 0) {
          FirmwareVersion = other.FirmwareVersion;
        }
        if (other.BootloaderVersion.Length != 0) {
          BootloaderVersion = other.BootloaderVersion;
        }
        if (other.ApplicationVersion.Length != 0) {
          ApplicationVersion = other.ApplicationVersion;
        }
        if (other.SerialNumber.Length != 0) {
          SerialNumber = other.SerialNumber;
        }
        if (other.DeviceName.Length != 0) {
          DeviceName = other.DeviceName;
        }
        // In the same way, other's Handedness wins only when it is not Right, so merging can never
        // switch this side back to Right. The same holds for GloveSize and Medium, and for the
        // flag and false.
        if (other.Handedness != global::ConfigurationCommand.Types.Handedness.Right) {
          Handedness = other.Handedness;
        }
        if (other.GloveSize != global::ConfigurationCommand.Types.GloveSize.Medium) {
          GloveSize = other.GloveSize;
        }
        if (other.ReadBackProtectionEnabled != false) {
          ReadBackProtectionEnabled = other.ReadBackProtectionEnabled;
        }
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(pb::CodedInputStream input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
              break;
            case 10: {
              // For scalar fields a repeated tag overwrites, so the last value read wins.
              // ReadString decodes the length-prefixed bytes as UTF-8.
              HardwareVersion = input.ReadString();
              break;
            }
            case 18: {
              FirmwareVersion = input.ReadString();
              break;
            }
            case 26: {
              BootloaderVersion = input.ReadString();
              break;
            }
            case 34: {
              ApplicationVersion = input.ReadString();
              break;
            }
            case 42: {
              SerialNumber = input.ReadString();
              break;
            }
            case 50: {
              DeviceName = input.ReadString();
              break;
            }
            case 56: {
              // The cast accepts any integer. A number that names no Handedness member is stored
              // as it is and written back unchanged by WriteTo.
              Handedness = (global::ConfigurationCommand.Types.Handedness) input.ReadEnum();
              break;
            }
            case 64: {
              GloveSize = (global::ConfigurationCommand.Types.GloveSize) input.ReadEnum();
              break;
            }
            case 72: {
              ReadBackProtectionEnabled = input.ReadBool();
              break;
            }
          }
        }
      }

    }

    /// <summary>
    /// Holds eight unsigned counters and a Corruption flag, each as a varint. Zero and false count
    /// as unset, so an Fds report with everything at zero and no unknown fields encodes to zero
    /// bytes.
    /// </summary>
    public sealed class FdsStatus : pb::IMessage<FdsStatus> {
      private static readonly pb::MessageParser<FdsStatus> _parser = new pb::MessageParser<FdsStatus>(() => new FdsStatus());
      private pb::UnknownFieldSet _unknownFields;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pb::MessageParser<FdsStatus> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pbr::MessageDescriptor Descriptor {
        // Uses index 1 among StatusReport's nested message types.
        get { return global::StatusReport.Descriptor.NestedTypes[1]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public FdsStatus() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public FdsStatus(FdsStatus other) : this() {
        // All fields are value types, so plain assignment gives an independent copy. Only the
        // unknown-field set needs a real clone.
        pagesAvailable_ = other.pagesAvailable_;
        openRecords_ = other.openRecords_;
        validRecords_ = other.validRecords_;
        dirtyRecords_ = other.dirtyRecords_;
        wordsReserved_ = other.wordsReserved_;
        wordsUsed_ = other.wordsUsed_;
        largestContig_ = other.largestContig_;
        freeableWords_ = other.freeableWords_;
        corruption_ = other.corruption_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public FdsStatus Clone() {
        return new FdsStatus(this);
      }

      /// <summary>Field number for the "pages_available" field.</summary>
      public const int PagesAvailableFieldNumber = 1;
      /// <summary>
      /// Field 1 uses tag 8, which is (1 &lt;&lt; 3) | 0, the varint wire type. The fields that
      /// follow step the tag by 8: 16, 24 and so on up to 72.
      /// </summary>
      private uint pagesAvailable_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint PagesAvailable {
        get { return pagesAvailable_; }
        set {
          pagesAvailable_ = value;
        }
      }

      /// <summary>Field number for the "open_records" field.</summary>
      public const int OpenRecordsFieldNumber = 2;
      private uint openRecords_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint OpenRecords {
        get { return openRecords_; }
        set {
          openRecords_ = value;
        }
      }

      /// <summary>Field number for the "valid_records" field.</summary>
      public const int ValidRecordsFieldNumber = 3;
      private uint validRecords_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint ValidRecords {
        get { return validRecords_; }
        set {
          validRecords_ = value;
        }
      }

      /// <summary>Field number for the "dirty_records" field.</summary>
      public const int DirtyRecordsFieldNumber = 4;
      private uint dirtyRecords_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint DirtyRecords {
        get { return dirtyRecords_; }
        set {
          dirtyRecords_ = value;
        }
      }

      /// <summary>Field number for the "words_reserved" field.</summary>
      public const int WordsReservedFieldNumber = 5;
      private uint wordsReserved_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint WordsReserved {
        get { return wordsReserved_; }
        set {
          wordsReserved_ = value;
        }
      }

      /// <summary>Field number for the "words_used" field.</summary>
      public const int WordsUsedFieldNumber = 6;
      private uint wordsUsed_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint WordsUsed {
        get { return wordsUsed_; }
        set {
          wordsUsed_ = value;
        }
      }

      /// <summary>Field number for the "largest_contig" field.</summary>
      public const int LargestContigFieldNumber = 7;
      private uint largestContig_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint LargestContig {
        get { return largestContig_; }
        set {
          largestContig_ = value;
        }
      }

      /// <summary>Field number for the "freeable_words" field.</summary>
      public const int FreeableWordsFieldNumber = 8;
      private uint freeableWords_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint FreeableWords {
        get { return freeableWords_; }
        set {
          freeableWords_ = value;
        }
      }

      /// <summary>Field number for the "corruption" field.</summary>
      public const int CorruptionFieldNumber = 9;
      /// <summary>
      /// Corruption is field 9, tag 72, and is written only when true.
      /// </summary>
      private bool corruption_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool Corruption {
        get { return corruption_; }
        set {
          corruption_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override bool Equals(object other) {
        return Equals(other as FdsStatus);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool Equals(FdsStatus other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        if (PagesAvailable != other.PagesAvailable) return false;
        if (OpenRecords != other.OpenRecords) return false;
        if (ValidRecords != other.ValidRecords) return false;
        if (DirtyRecords != other.DirtyRecords) return false;
        if (WordsReserved != other.WordsReserved) return false;
        if (WordsUsed != other.WordsUsed) return false;
        if (LargestContig != other.LargestContig) return false;
        if (FreeableWords != other.FreeableWords) return false;
        if (Corruption != other.Corruption) return false;
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override int GetHashCode() {
        int hash = 1;
        // Each counter enters the hash only when it is nonzero, matching the rule that zero means
        // unset.
        if (PagesAvailable != 0) hash ^= PagesAvailable.GetHashCode();
        if (OpenRecords != 0) hash ^= OpenRecords.GetHashCode();
        if (ValidRecords != 0) hash ^= ValidRecords.GetHashCode();
        if (DirtyRecords != 0) hash ^= DirtyRecords.GetHashCode();
        if (WordsReserved != 0) hash ^= WordsReserved.GetHashCode();
        if (WordsUsed != 0) hash ^= WordsUsed.GetHashCode();
        if (LargestContig != 0) hash ^= LargestContig.GetHashCode();
        if (FreeableWords != 0) hash ^= FreeableWords.GetHashCode();
        if (Corruption != false) hash ^= Corruption.GetHashCode();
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
        // Writes each nonzero counter as a one-byte tag and a varint, so small counts cost only 2
        // bytes each.
        if (PagesAvailable != 0) {
          output.WriteRawTag(8);
          output.WriteUInt32(PagesAvailable);
        }
        if (OpenRecords != 0) {
          output.WriteRawTag(16);
          output.WriteUInt32(OpenRecords);
        }
        if (ValidRecords != 0) {
          output.WriteRawTag(24);
          output.WriteUInt32(ValidRecords);
        }
        if (DirtyRecords != 0) {
          output.WriteRawTag(32);
          output.WriteUInt32(DirtyRecords);
        }
        if (WordsReserved != 0) {
          output.WriteRawTag(40);
          output.WriteUInt32(WordsReserved);
        }
        if (WordsUsed != 0) {
          output.WriteRawTag(48);
          output.WriteUInt32(WordsUsed);
        }
        if (LargestContig != 0) {
          output.WriteRawTag(56);
          output.WriteUInt32(LargestContig);
        }
        if (FreeableWords != 0) {
          output.WriteRawTag(64);
          output.WriteUInt32(FreeableWords);
        }
        if (Corruption != false) {
          output.WriteRawTag(72);
          output.WriteBool(Corruption);
        }
        if (_unknownFields != null) {
          _unknownFields.WriteTo(output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public int CalculateSize() {
        int size = 0;
        if (PagesAvailable != 0) {
          // ComputeUInt32Size gives the varint length: 1 byte up to 127, 2 bytes up to 16383, and
          // up to 5 bytes for the largest uint. PagesAvailable of 300 therefore costs 1 + 2 = 3
          // bytes.
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(PagesAvailable);
        }
        if (OpenRecords != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(OpenRecords);
        }
        if (ValidRecords != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(ValidRecords);
        }
        if (DirtyRecords != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(DirtyRecords);
        }
        if (WordsReserved != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(WordsReserved);
        }
        if (WordsUsed != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(WordsUsed);
        }
        if (LargestContig != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(LargestContig);
        }
        if (FreeableWords != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(FreeableWords);
        }
        if (Corruption != false) {
          // Corruption costs exactly 2 bytes when set and nothing when false.
          size += 1 + 1;
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(FdsStatus other) {
        if (other == null) {
          return;
        }
        // A zero in other is read as unset. Merging {PagesAvailable = 0} into {PagesAvailable =
        // 12} keeps 12, so a counter cannot be reset to zero by merging. Use the setter for that.
        if (other.PagesAvailable != 0) {
          PagesAvailable = other.PagesAvailable;
        }
        if (other.OpenRecords != 0) {
          OpenRecords = other.OpenRecords;
        }
        if (other.ValidRecords != 0) {
          ValidRecords = other.ValidRecords;
        }
        if (other.DirtyRecords != 0) {
          DirtyRecords = other.DirtyRecords;
        }
        if (other.WordsReserved != 0) {
          WordsReserved = other.WordsReserved;
        }
        if (other.WordsUsed != 0) {
          WordsUsed = other.WordsUsed;
        }
        if (other.LargestContig != 0) {
          LargestContig = other.LargestContig;
        }
        if (other.FreeableWords != 0) {
          FreeableWords = other.FreeableWords;
        }
        if (other.Corruption != false) {
          Corruption = other.Corruption;
        }
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(pb::CodedInputStream input) {
        uint tag;
        // Same loop as in StatusReport. A counter sent twice keeps its last value, and unmatched
        // tags go to the unknown fields.
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
              break;
            // ReadUInt32 reads a varint and keeps its low 32 bits.
            case 8: {
              PagesAvailable = input.ReadUInt32();
              break;
            }
            case 16: {
              OpenRecords = input.ReadUInt32();
              break;
            }
            case 24: {
              ValidRecords = input.ReadUInt32();
              break;
            }
            case 32: {
              DirtyRecords = input.ReadUInt32();
              break;
            }
            case 40: {
              WordsReserved = input.ReadUInt32();
              break;
            }
            case 48: {
              WordsUsed = input.ReadUInt32();
              break;
            }
            case 56: {
              LargestContig = input.ReadUInt32();
              break;
            }
            case 64: {
              FreeableWords = input.ReadUInt32();
              break;
            }
            case 72: {
              Corruption = input.ReadBool();
              break;
            }
          }
        }
      }

    }

    /// <summary>
    /// Holds two unsigned readings, BatteryLevel and BatteryAdcRaw. Both are varints that are left
    /// out when zero.
    /// </summary>
    public sealed class BatteryStatus : pb::IMessage<BatteryStatus> {
      private static readonly pb::MessageParser<BatteryStatus> _parser = new pb::MessageParser<BatteryStatus>(() => new BatteryStatus());
      private pb::UnknownFieldSet _unknownFields;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pb::MessageParser<BatteryStatus> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pbr::MessageDescriptor Descriptor {
        // Uses index 2 among StatusReport's nested message types.
        get { return global::StatusReport.Descriptor.NestedTypes[2]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public BatteryStatus() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public BatteryStatus(BatteryStatus other) : this() {
        // Both fields are value types, so plain copies are enough.
        batteryLevel_ = other.batteryLevel_;
        batteryAdcRaw_ = other.batteryAdcRaw_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public BatteryStatus Clone() {
        return new BatteryStatus(this);
      }

      /// <summary>Field number for the "battery_level" field.</summary>
      public const int BatteryLevelFieldNumber = 1;
      private uint batteryLevel_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint BatteryLevel {
        get { return batteryLevel_; }
        set {
          batteryLevel_ = value;
        }
      }

      /// <summary>Field number for the "battery_adc_raw" field.</summary>
      public const int BatteryAdcRawFieldNumber = 2;
      private uint batteryAdcRaw_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint BatteryAdcRaw {
        get { return batteryAdcRaw_; }
        set {
          batteryAdcRaw_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override bool Equals(object other) {
        return Equals(other as BatteryStatus);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool Equals(BatteryStatus other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        if (BatteryLevel != other.BatteryLevel) return false;
        if (BatteryAdcRaw != other.BatteryAdcRaw) return false;
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override int GetHashCode() {
        int hash = 1;
        // A zero reading adds nothing to the hash, so {0, 0} with no unknown fields hashes to 1.
        if (BatteryLevel != 0) hash ^= BatteryLevel.GetHashCode();
        if (BatteryAdcRaw != 0) hash ^= BatteryAdcRaw.GetHashCode();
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
        if (BatteryLevel != 0) {
          // BatteryLevel uses tag 8 and BatteryAdcRaw tag 16, which are fields 1 and 2 with the
          // varint wire type.
          output.WriteRawTag(8);
          output.WriteUInt32(BatteryLevel);
        }
        if (BatteryAdcRaw != 0) {
          output.WriteRawTag(16);
          output.WriteUInt32(BatteryAdcRaw);
        }
        if (_unknownFields != null) {
          _unknownFields.WriteTo(output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public int CalculateSize() {
        int size = 0;
        // Worked size: BatteryLevel 85 costs 1 + 1 = 2 bytes and BatteryAdcRaw 2048 costs 1 + 2 =
        // 3, so the message is 5 bytes.
        if (BatteryLevel != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(BatteryLevel);
        }
        if (BatteryAdcRaw != 0) {
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(BatteryAdcRaw);
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(BatteryStatus other) {
        if (other == null) {
          return;
        }
        // A zero level in other leaves this side's level unchanged. Only nonzero readings are
        // copied.
        if (other.BatteryLevel != 0) {
          BatteryLevel = other.BatteryLevel;
        }
        if (other.BatteryAdcRaw != 0) {
          BatteryAdcRaw = other.BatteryAdcRaw;
        }
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(pb::CodedInputStream input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
              break;
            // The tag values here match WriteTo. A reading sent under any other tag is kept as an
            // unknown field and not mistaken for a level.
            case 8: {
              BatteryLevel = input.ReadUInt32();
              break;
            }
            case 16: {
              BatteryAdcRaw = input.ReadUInt32();
              break;
            }
          }
        }
      }

    }

    /// <summary>
    /// Holds one counter, PeerCount. A report with zero peers and no unknown fields serializes to
    /// nothing.
    /// </summary>
    public sealed class BluetoothStatus : pb::IMessage<BluetoothStatus> {
      private static readonly pb::MessageParser<BluetoothStatus> _parser = new pb::MessageParser<BluetoothStatus>(() => new BluetoothStatus());
      private pb::UnknownFieldSet _unknownFields;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pb::MessageParser<BluetoothStatus> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pbr::MessageDescriptor Descriptor {
        // Uses index 3 among StatusReport's nested types, while its field in StatusReport is
        // number 6. Descriptor order and field numbers are independent, so neither can be inferred
        // from the other.
        get { return global::StatusReport.Descriptor.NestedTypes[3]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public BluetoothStatus() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public BluetoothStatus(BluetoothStatus other) : this() {
        // The counter is a value type, so assignment copies it.
        peerCount_ = other.peerCount_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public BluetoothStatus Clone() {
        return new BluetoothStatus(this);
      }

      /// <summary>Field number for the "peer_count" field.</summary>
      public const int PeerCountFieldNumber = 1;
      private uint peerCount_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint PeerCount {
        get { return peerCount_; }
        set {
          peerCount_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override bool Equals(object other) {
        return Equals(other as BluetoothStatus);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool Equals(BluetoothStatus other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        if (PeerCount != other.PeerCount) return false;
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override int GetHashCode() {
        int hash = 1;
        if (PeerCount != 0) hash ^= PeerCount.GetHashCode();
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
        // Tag 8 is field 1 as a varint, and it is written only for a nonzero count.
        if (PeerCount != 0) {
          output.WriteRawTag(8);
          output.WriteUInt32(PeerCount);
        }
        if (_unknownFields != null) {
          _unknownFields.WriteTo(output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public int CalculateSize() {
        int size = 0;
        if (PeerCount != 0) {
          // A PeerCount of 3 gives 1 + 1 = 2 bytes, and a count of 200 gives 1 + 2 = 3.
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(PeerCount);
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(BluetoothStatus other) {
        if (other == null) {
          return;
        }
        // Merging a zero count keeps this side's count.
        if (other.PeerCount != 0) {
          PeerCount = other.PeerCount;
        }
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(pb::CodedInputStream input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
              break;
            // Reads the count as a varint. A later occurrence replaces an earlier one.
            case 8: {
              PeerCount = input.ReadUInt32();
              break;
            }
          }
        }
      }

    }

    /// <summary>
    /// Holds two DataRate enums, a repeated list of uint values and two optional children. The list
    /// is never null and cannot be replaced, only edited in place.
    /// </summary>
    public sealed class PeripheralStatus : pb::IMessage<PeripheralStatus> {
      private static readonly pb::MessageParser<PeripheralStatus> _parser = new pb::MessageParser<PeripheralStatus>(() => new PeripheralStatus());
      private pb::UnknownFieldSet _unknownFields;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pb::MessageParser<PeripheralStatus> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pbr::MessageDescriptor Descriptor {
        // Uses index 4 among StatusReport's nested message types.
        get { return global::StatusReport.Descriptor.NestedTypes[4]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public PeripheralStatus() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public PeripheralStatus(PeripheralStatus other) : this() {
        bleOutputFrequency_ = other.bleOutputFrequency_;
        imuPollingFrequency_ = other.imuPollingFrequency_;
        // The list is cloned, so the copy has its own list, and clearing or appending to one does
        // not affect the other.
        peripheralBlacklist_ = other.peripheralBlacklist_.Clone();
        // Both children are deep-copied when present, and a null child stays null.
        imuStatus_ = other.imuStatus_ != null ? other.imuStatus_.Clone() : null;
        asicStatus_ = other.asicStatus_ != null ? other.asicStatus_.Clone() : null;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public PeripheralStatus Clone() {
        return new PeripheralStatus(this);
      }

      /// <summary>Field number for the "ble_output_frequency" field.</summary>
      public const int BleOutputFrequencyFieldNumber = 1;
      /// <summary>
      /// Starts at Rate10Hz, and Rate10Hz is the value treated as unset for writing, hashing and
      /// merging. ImuPollingFrequency follows the same rule.
      /// </summary>
      private global::DataRateCommand.Types.DataRate bleOutputFrequency_ = global::DataRateCommand.Types.DataRate.Rate10Hz;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public global::DataRateCommand.Types.DataRate BleOutputFrequency {
        get { return bleOutputFrequency_; }
        set {
          bleOutputFrequency_ = value;
        }
      }

      /// <summary>Field number for the "imu_polling_frequency" field.</summary>
      public const int ImuPollingFrequencyFieldNumber = 2;
      private global::DataRateCommand.Types.DataRate imuPollingFrequency_ = global::DataRateCommand.Types.DataRate.Rate10Hz;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public global::DataRateCommand.Types.DataRate ImuPollingFrequency {
        get { return imuPollingFrequency_; }
        set {
          imuPollingFrequency_ = value;
        }
      }

      /// <summary>Field number for the "peripheral_blacklist" field.</summary>
      public const int PeripheralBlacklistFieldNumber = 3;
      /// <summary>
      /// The codec for field 3 is built with tag 26, which is (3 &lt;&lt; 3) | 2, so the list is
      /// written packed: one tag, one byte count, then each value as a varint. For [5, 300] that is
      /// tag 26, length 3, then 1 + 2 value bytes, 5 bytes in all.
      /// </summary>
      private static readonly pb::FieldCodec<uint> _repeated_peripheralBlacklist_codec
          = pb::FieldCodec.ForUInt32(26);
      /// <summary>
      /// The field is readonly and the property has no setter, so callers change it with Add,
      /// Remove or Clear, and every instance always owns exactly one list.
      /// </summary>
      private readonly pbc::RepeatedField<uint> peripheralBlacklist_ = new pbc::RepeatedField<uint>();
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public pbc::RepeatedField<uint> PeripheralBlacklist {
        get { return peripheralBlacklist_; }
      }

      /// <summary>Field number for the "imu_status" field.</summary>
      public const int ImuStatusFieldNumber = 4;
      private global::StatusReport.Types.PeripheralStatus.Types.ImuStatus imuStatus_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public global::StatusReport.Types.PeripheralStatus.Types.ImuStatus ImuStatus {
        get { return imuStatus_; }
        set {
          imuStatus_ = value;
        }
      }

      /// <summary>Field number for the "asic_status" field.</summary>
      public const int AsicStatusFieldNumber = 5;
      private global::StatusReport.Types.PeripheralStatus.Types.AsicStatus asicStatus_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public global::StatusReport.Types.PeripheralStatus.Types.AsicStatus AsicStatus {
        get { return asicStatus_; }
        set {
          asicStatus_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override bool Equals(object other) {
        return Equals(other as PeripheralStatus);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool Equals(PeripheralStatus other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        if (BleOutputFrequency != other.BleOutputFrequency) return false;
        if (ImuPollingFrequency != other.ImuPollingFrequency) return false;
        // RepeatedField.Equals compares the lengths and each element in order, so [1, 2] and [2,
        // 1] are unequal.
        if(!peripheralBlacklist_.Equals(other.peripheralBlacklist_)) return false;
        if (!object.Equals(ImuStatus, other.ImuStatus)) return false;
        if (!object.Equals(AsicStatus, other.AsicStatus)) return false;
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override int GetHashCode() {
        int hash = 1;
        if (BleOutputFrequency != global::DataRateCommand.Types.DataRate.Rate10Hz) hash ^= BleOutputFrequency.GetHashCode();
        if (ImuPollingFrequency != global::DataRateCommand.Types.DataRate.Rate10Hz) hash ^= ImuPollingFrequency.GetHashCode();
        // The list's hash is always mixed in, even when the list is empty. Equal lists hash alike,
        // so this stays consistent with Equals.
        hash ^= peripheralBlacklist_.GetHashCode();
        if (imuStatus_ != null) hash ^= ImuStatus.GetHashCode();
        if (asicStatus_ != null) hash ^= AsicStatus.GetHashCode();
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
        if (BleOutputFrequency != global::DataRateCommand.Types.DataRate.Rate10Hz) {
          output.WriteRawTag(8);
          output.WriteEnum((int) BleOutputFrequency);
        }
        if (ImuPollingFrequency != global::DataRateCommand.Types.DataRate.Rate10Hz) {
          output.WriteRawTag(16);
          output.WriteEnum((int) ImuPollingFrequency);
        }
        // Writes nothing for an empty list, and otherwise the packed form set by the codec. It
        // sits between fields 2 and 4 so that the output stays in field-number order.
        peripheralBlacklist_.WriteTo(output, _repeated_peripheralBlacklist_codec);
        if (imuStatus_ != null) {
          output.WriteRawTag(34);
          output.WriteMessage(ImuStatus);
        }
        if (asicStatus_ != null) {
          output.WriteRawTag(42);
          output.WriteMessage(AsicStatus);
        }
        if (_unknownFields != null) {
          _unknownFields.WriteTo(output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public int CalculateSize() {
        int size = 0;
        if (BleOutputFrequency != global::DataRateCommand.Types.DataRate.Rate10Hz) {
          size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) BleOutputFrequency);
        }
        if (ImuPollingFrequency != global::DataRateCommand.Types.DataRate.Rate10Hz) {
          size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ImuPollingFrequency);
        }
        // Adds the tag, the length prefix and the varints of every element, or 0 when the list is
        // empty.
        size += peripheralBlacklist_.CalculateSize(_repeated_peripheralBlacklist_codec);
        if (imuStatus_ != null) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(ImuStatus);
        }
        if (asicStatus_ != null) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(AsicStatus);
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(PeripheralStatus other) {
        if (other == null) {
          return;
        }
        // A Rate10Hz value in other counts as unset, so merging can never move this side back to
        // Rate10Hz.
        if (other.BleOutputFrequency != global::DataRateCommand.Types.DataRate.Rate10Hz) {
          BleOutputFrequency = other.BleOutputFrequency;
        }
        if (other.ImuPollingFrequency != global::DataRateCommand.Types.DataRate.Rate10Hz) {
          ImuPollingFrequency = other.ImuPollingFrequency;
        }
        // Appends other's values after this list's own and keeps duplicates: [1, 2] merged with
        // [2, 3] becomes [1, 2, 2, 3].
        peripheralBlacklist_.Add(other.peripheralBlacklist_);
        // Present children are merged field by field, and a missing child on this side is created
        // empty first.
        if (other.imuStatus_ != null) {
          if (imuStatus_ == null) {
            ImuStatus = new global::StatusReport.Types.PeripheralStatus.Types.ImuStatus();
          }
          ImuStatus.MergeFrom(other.ImuStatus);
        }
        if (other.asicStatus_ != null) {
          if (asicStatus_ == null) {
            AsicStatus = new global::StatusReport.Types.PeripheralStatus.Types.AsicStatus();
          }
          AsicStatus.MergeFrom(other.AsicStatus);
        }
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(pb::CodedInputStream input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
              break;
            case 8: {
              // The cast keeps any integer, including values DataRate does not name, and such a
              // value is written back as the same number.
              BleOutputFrequency = (global::DataRateCommand.Types.DataRate) input.ReadEnum();
              break;
            }
            case 16: {
              ImuPollingFrequency = (global::DataRateCommand.Types.DataRate) input.ReadEnum();
              break;
            }
            // Both forms of field 3 are accepted. Tag 26 is a packed run of varints and tag 24,
            // which is (3 << 3) | 0, is a single unpacked varint. AddEntriesFrom handles both by
            // appending, so lists written in either style parse the same.
            case 26:
            case 24: {
              peripheralBlacklist_.AddEntriesFrom(input, _repeated_peripheralBlacklist_codec);
              break;
            }
            case 34: {
              // A second tag 34 merges into the existing ImuStatus and does not replace it.
              if (imuStatus_ == null) {
                ImuStatus = new global::StatusReport.Types.PeripheralStatus.Types.ImuStatus();
              }
              input.ReadMessage(ImuStatus);
              break;
            }
            case 42: {
              if (asicStatus_ == null) {
                AsicStatus = new global::StatusReport.Types.PeripheralStatus.Types.AsicStatus();
              }
              input.ReadMessage(AsicStatus);
              break;
            }
          }
        }
      }

      #region Nested types
      /// <summary>Container for nested types declared in the PeripheralStatus message type.</summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static class Types {
        /// <summary>
        /// Holds an optional ImuTare child and two range enums. The enums start at Accelerometer4G
        /// and Gryoscope250Dps, and those are the values left off the wire.
        /// </summary>
        public sealed class ImuStatus : pb::IMessage<ImuStatus> {
          private static readonly pb::MessageParser<ImuStatus> _parser = new pb::MessageParser<ImuStatus>(() => new ImuStatus());
          private pb::UnknownFieldSet _unknownFields;
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public static pb::MessageParser<ImuStatus> Parser { get { return _parser; } }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public static pbr::MessageDescriptor Descriptor {
            // Uses index 1 among PeripheralStatus's nested types, while AsicStatus uses index 0.
            // Each index has to line up with that descriptor's own order, not with the order of
            // the classes here.
            get { return global::StatusReport.Types.PeripheralStatus.Descriptor.NestedTypes[1]; }
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          pbr::MessageDescriptor pb::IMessage.Descriptor {
            get { return Descriptor; }
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public ImuStatus() {
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public ImuStatus(ImuStatus other) : this() {
            // The tare child is cloned when present, and the enums are value types copied by
            // assignment.
            imuTare_ = other.imuTare_ != null ? other.imuTare_.Clone() : null;
            accelerometerResolution_ = other.accelerometerResolution_;
            gyroscopeResolution_ = other.gyroscopeResolution_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public ImuStatus Clone() {
            return new ImuStatus(this);
          }

          /// <summary>Field number for the "imu_tare" field.</summary>
          public const int ImuTareFieldNumber = 1;
          private global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.ImuTare imuTare_;
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.ImuTare ImuTare {
            get { return imuTare_; }
            set {
              imuTare_ = value;
            }
          }

          /// <summary>Field number for the "accelerometer_resolution" field.</summary>
          public const int AccelerometerResolutionFieldNumber = 2;
          /// <summary>
          /// Starts at Accelerometer4G, which counts as unset.
          /// </summary>
          private global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution accelerometerResolution_ = global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution.Accelerometer4G;
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution AccelerometerResolution {
            get { return accelerometerResolution_; }
            set {
              accelerometerResolution_ = value;
            }
          }

          /// <summary>Field number for the "gyroscope_resolution" field.</summary>
          public const int GyroscopeResolutionFieldNumber = 3;
          /// <summary>
          /// Starts at Gryoscope250Dps, which counts as unset.
          /// </summary>
          private global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution gyroscopeResolution_ = global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution.Gryoscope250Dps;
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution GyroscopeResolution {
            get { return gyroscopeResolution_; }
            set {
              gyroscopeResolution_ = value;
            }
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public override bool Equals(object other) {
            return Equals(other as ImuStatus);
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public bool Equals(ImuStatus other) {
            if (ReferenceEquals(other, null)) {
              return false;
            }
            if (ReferenceEquals(other, this)) {
              return true;
            }
            // Compares the tare child by value, so two absent tares are equal, while an absent one
            // and a present all-zero one are not.
            if (!object.Equals(ImuTare, other.ImuTare)) return false;
            if (AccelerometerResolution != other.AccelerometerResolution) return false;
            if (GyroscopeResolution != other.GyroscopeResolution) return false;
            return Equals(_unknownFields, other._unknownFields);
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public override int GetHashCode() {
            int hash = 1;
            if (imuTare_ != null) hash ^= ImuTare.GetHashCode();
            if (AccelerometerResolution != global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution.Accelerometer4G) hash ^= AccelerometerResolution.GetHashCode();
            if (GyroscopeResolution != global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution.Gryoscope250Dps) hash ^= GyroscopeResolution.GetHashCode();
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
            // Tag 10 is field 1, length-delimited. A present tare is written even if all its
            // components are zero, and then it costs 2 bytes.
            if (imuTare_ != null) {
              output.WriteRawTag(10);
              output.WriteMessage(ImuTare);
            }
            if (AccelerometerResolution != global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution.Accelerometer4G) {
              // Tags 16 and 24 are fields 2 and 3 as varints, and each is written only when it
              // differs from its starting value.
              output.WriteRawTag(16);
              output.WriteEnum((int) AccelerometerResolution);
            }
            if (GyroscopeResolution != global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution.Gryoscope250Dps) {
              output.WriteRawTag(24);
              output.WriteEnum((int) GyroscopeResolution);
            }
            if (_unknownFields != null) {
              _unknownFields.WriteTo(output);
            }
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public int CalculateSize() {
            int size = 0;
            if (imuTare_ != null) {
              size += 1 + pb::CodedOutputStream.ComputeMessageSize(ImuTare);
            }
            if (AccelerometerResolution != global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution.Accelerometer4G) {
              // Each non-default range costs 2 bytes: a tag byte and the enum value, which for 1
              // to 3 fits in one varint byte.
              size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) AccelerometerResolution);
            }
            if (GyroscopeResolution != global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution.Gryoscope250Dps) {
              size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) GyroscopeResolution);
            }
            if (_unknownFields != null) {
              size += _unknownFields.CalculateSize();
            }
            return size;
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public void MergeFrom(ImuStatus other) {
            if (other == null) {
              return;
            }
            // The tare is merged component by component and not shared, so later edits to other's
            // tare stay out of this one.
            if (other.imuTare_ != null) {
              if (imuTare_ == null) {
                ImuTare = new global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.ImuTare();
              }
              ImuTare.MergeFrom(other.ImuTare);
            }
            // Only a range other than Accelerometer4G is copied, so merging can change the range
            // but never set it back to Accelerometer4G. The gyroscope range works the same way.
            if (other.AccelerometerResolution != global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution.Accelerometer4G) {
              AccelerometerResolution = other.AccelerometerResolution;
            }
            if (other.GyroscopeResolution != global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution.Gryoscope250Dps) {
              GyroscopeResolution = other.GyroscopeResolution;
            }
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public void MergeFrom(pb::CodedInputStream input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
              switch(tag) {
                default:
                  _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                  break;
                // A second tag 10 merges into the existing tare, so components missing from the
                // later occurrence keep their earlier values.
                case 10: {
                  if (imuTare_ == null) {
                    ImuTare = new global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.ImuTare();
                  }
                  input.ReadMessage(ImuTare);
                  break;
                }
                case 16: {
                  // ReadEnum returns an int, and the cast keeps numbers beyond 3 as they are.
                  AccelerometerResolution = (global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.AccelerometerResolution) input.ReadEnum();
                  break;
                }
                case 24: {
                  GyroscopeResolution = (global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Types.GryoscopeResolution) input.ReadEnum();
                  break;
                }
              }
            }
          }

          #region Nested types
          /// <summary>Container for nested types declared in the ImuStatus message type.</summary>
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public static class Types {
            /// <summary>
            /// Wire values run from 0 to 3. OriginalName keeps the schema spelling, which JSON
            /// output and reflection report. Value 0 is the field's starting value and is never
            /// written.
            /// </summary>
            public enum AccelerometerResolution {
              [pbr::OriginalName("ACCELEROMETER_4G")] Accelerometer4G = 0,
              [pbr::OriginalName("ACCELEROMETER_8G")] Accelerometer8G = 1,
              [pbr::OriginalName("ACCELEROMETER_16G")] Accelerometer16G = 2,
              [pbr::OriginalName("ACCELEROMETER_32G")] Accelerometer32G = 3,
            }

            /// <summary>
            /// Also wire values 0 to 3, with 0 as the unset value. The member names are used
            /// exactly as spelled here, and reflection and JSON output report the OriginalName
            /// strings.
            /// </summary>
            public enum GryoscopeResolution {
              [pbr::OriginalName("GRYOSCOPE_250DPS")] Gryoscope250Dps = 0,
              [pbr::OriginalName("GRYOSCOPE_500DPS")] Gryoscope500Dps = 1,
              [pbr::OriginalName("GRYOSCOPE_1000DPS")] Gryoscope1000Dps = 2,
              [pbr::OriginalName("GRYOSCOPE_2000DPS")] Gryoscope2000Dps = 3,
            }

            /// <summary>
            /// Holds four floats, X, Y, Z and W. Each is sent as a fixed four-byte value rather
            /// than a varint, and any of them equal to 0 is left out.
            /// </summary>
            public sealed class ImuTare : pb::IMessage<ImuTare> {
              private static readonly pb::MessageParser<ImuTare> _parser = new pb::MessageParser<ImuTare>(() => new ImuTare());
              private pb::UnknownFieldSet _unknownFields;
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public static pb::MessageParser<ImuTare> Parser { get { return _parser; } }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public static pbr::MessageDescriptor Descriptor {
                // Uses index 0 among ImuStatus's nested types.
                get { return global::StatusReport.Types.PeripheralStatus.Types.ImuStatus.Descriptor.NestedTypes[0]; }
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              pbr::MessageDescriptor pb::IMessage.Descriptor {
                get { return Descriptor; }
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public ImuTare() {
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public ImuTare(ImuTare other) : this() {
                // Floats are value types, so plain assignment copies them.
                x_ = other.x_;
                y_ = other.y_;
                z_ = other.z_;
                w_ = other.w_;
                _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public ImuTare Clone() {
                return new ImuTare(this);
              }

              /// <summary>Field number for the "x" field.</summary>
              public const int XFieldNumber = 1;
              /// <summary>
              /// Field 1 uses tag 13, which is (1 &lt;&lt; 3) | 5, where wire type 5 is fixed
              /// 32-bit. Y, Z and W follow at 21, 29 and 37.
              /// </summary>
              private float x_;
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public float X {
                get { return x_; }
                set {
                  x_ = value;
                }
              }

              /// <summary>Field number for the "y" field.</summary>
              public const int YFieldNumber = 2;
              private float y_;
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public float Y {
                get { return y_; }
                set {
                  y_ = value;
                }
              }

              /// <summary>Field number for the "z" field.</summary>
              public const int ZFieldNumber = 3;
              private float z_;
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public float Z {
                get { return z_; }
                set {
                  z_ = value;
                }
              }

              /// <summary>Field number for the "w" field.</summary>
              public const int WFieldNumber = 4;
              private float w_;
              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public float W {
                get { return w_; }
                set {
                  w_ = value;
                }
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public override bool Equals(object other) {
                return Equals(other as ImuTare);
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public bool Equals(ImuTare other) {
                if (ReferenceEquals(other, null)) {
                  return false;
                }
                if (ReferenceEquals(other, this)) {
                  return true;
                }
                // Compares bit patterns rather than using ==. A NaN equals a NaN with the same
                // bits, and 0.0 and -0.0 compare unequal.
                if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(X, other.X)) return false;
                if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Y, other.Y)) return false;
                if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Z, other.Z)) return false;
                if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(W, other.W)) return false;
                return Equals(_unknownFields, other._unknownFields);
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public override int GetHashCode() {
                int hash = 1;
                // Hashes the bit pattern, which keeps the hash consistent with the bitwise
                // comparison in Equals.
                if (X != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(X);
                if (Y != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Y);
                if (Z != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Z);
                if (W != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(W);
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
                // X != 0F is true for NaN, so a NaN is written. It is false for -0F, so -0F is
                // left out in the same way as 0.
                if (X != 0F) {
                  output.WriteRawTag(13);
                  output.WriteFloat(X);
                }
                if (Y != 0F) {
                  output.WriteRawTag(21);
                  output.WriteFloat(Y);
                }
                if (Z != 0F) {
                  output.WriteRawTag(29);
                  output.WriteFloat(Z);
                }
                if (W != 0F) {
                  output.WriteRawTag(37);
                  output.WriteFloat(W);
                }
                if (_unknownFields != null) {
                  _unknownFields.WriteTo(output);
                }
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public int CalculateSize() {
                int size = 0;
                if (X != 0F) {
                  // A present float always costs 5 bytes: one tag byte and four little-endian
                  // bytes. With all four components set the message is 20 bytes.
                  size += 1 + 4;
                }
                if (Y != 0F) {
                  size += 1 + 4;
                }
                if (Z != 0F) {
                  size += 1 + 4;
                }
                if (W != 0F) {
                  size += 1 + 4;
                }
                if (_unknownFields != null) {
                  size += _unknownFields.CalculateSize();
                }
                return size;
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public void MergeFrom(ImuTare other) {
                if (other == null) {
                  return;
                }
                // A zero in other keeps this side's value. Merging {X = 0, W = 1} into {X = 0.5, W
                // = 0.2} gives X 0.5 and W 1.
                if (other.X != 0F) {
                  X = other.X;
                }
                if (other.Y != 0F) {
                  Y = other.Y;
                }
                if (other.Z != 0F) {
                  Z = other.Z;
                }
                if (other.W != 0F) {
                  W = other.W;
                }
                _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
              }

              [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
              public void MergeFrom(pb::CodedInputStream input) {
                uint tag;
                while ((tag = input.ReadTag()) != 0) {
                  switch(tag) {
                    default:
                      _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                      break;
                    // ReadFloat reads exactly four bytes. A later occurrence of the same tag
                    // overwrites the earlier value.
                    case 13: {
                      X = input.ReadFloat();
                      break;
                    }
                    case 21: {
                      Y = input.ReadFloat();
                      break;
                    }
                    case 29: {
                      Z = input.ReadFloat();
                      break;
                    }
                    case 37: {
                      W = input.ReadFloat();
                      break;
                    }
                  }
                }
              }

            }

          }
          #endregion

        }

        /// <summary>
        /// Holds two calibration flags and a calibration count. False and 0 count as unset.
        /// </summary>
        public sealed class AsicStatus : pb::IMessage<AsicStatus> {
          private static readonly pb::MessageParser<AsicStatus> _parser = new pb::MessageParser<AsicStatus>(() => new AsicStatus());
          private pb::UnknownFieldSet _unknownFields;
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public static pb::MessageParser<AsicStatus> Parser { get { return _parser; } }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public static pbr::MessageDescriptor Descriptor {
            // Uses index 0 among PeripheralStatus's nested types, ahead of ImuStatus at index 1.
            get { return global::StatusReport.Types.PeripheralStatus.Descriptor.NestedTypes[0]; }
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          pbr::MessageDescriptor pb::IMessage.Descriptor {
            get { return Descriptor; }
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public AsicStatus() {
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public AsicStatus(AsicStatus other) : this() {
            // All three fields are value types, so plain assignment copies them.
            zeroCalibration_ = other.zeroCalibration_;
            forceCalibration_ = other.forceCalibration_;
            calibrationCount_ = other.calibrationCount_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public AsicStatus Clone() {
            return new AsicStatus(this);
          }

          /// <summary>Field number for the "zero_calibration" field.</summary>
          public const int ZeroCalibrationFieldNumber = 1;
          private bool zeroCalibration_;
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public bool ZeroCalibration {
            get { return zeroCalibration_; }
            set {
              zeroCalibration_ = value;
            }
          }

          /// <summary>Field number for the "force_calibration" field.</summary>
          public const int ForceCalibrationFieldNumber = 2;
          private bool forceCalibration_;
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public bool ForceCalibration {
            get { return forceCalibration_; }
            set {
              forceCalibration_ = value;
            }
          }

          /// <summary>Field number for the "calibration_count" field.</summary>
          public const int CalibrationCountFieldNumber = 3;
          private uint calibrationCount_;
          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public uint CalibrationCount {
            get { return calibrationCount_; }
            set {
              calibrationCount_ = value;
            }
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public override bool Equals(object other) {
            return Equals(other as AsicStatus);
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public bool Equals(AsicStatus other) {
            if (ReferenceEquals(other, null)) {
              return false;
            }
            if (ReferenceEquals(other, this)) {
              return true;
            }
            // Two flags and the count are compared directly, then the unknown fields.
            if (ZeroCalibration != other.ZeroCalibration) return false;
            if (ForceCalibration != other.ForceCalibration) return false;
            if (CalibrationCount != other.CalibrationCount) return false;
            return Equals(_unknownFields, other._unknownFields);
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public override int GetHashCode() {
            int hash = 1;
            if (ZeroCalibration != false) hash ^= ZeroCalibration.GetHashCode();
            if (ForceCalibration != false) hash ^= ForceCalibration.GetHashCode();
            if (CalibrationCount != 0) hash ^= CalibrationCount.GetHashCode();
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
            // The tags are 8, 16 and 24, which are fields 1 to 3 with the varint wire type.
            if (ZeroCalibration != false) {
              output.WriteRawTag(8);
              output.WriteBool(ZeroCalibration);
            }
            if (ForceCalibration != false) {
              output.WriteRawTag(16);
              output.WriteBool(ForceCalibration);
            }
            if (CalibrationCount != 0) {
              output.WriteRawTag(24);
              output.WriteUInt32(CalibrationCount);
            }
            if (_unknownFields != null) {
              _unknownFields.WriteTo(output);
            }
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public int CalculateSize() {
            int size = 0;
            if (ZeroCalibration != false) {
              // Each true flag costs 2 bytes. With both flags true and CalibrationCount 5 the size
              // is 2 + 2 + 2 = 6.
              size += 1 + 1;
            }
            if (ForceCalibration != false) {
              size += 1 + 1;
            }
            if (CalibrationCount != 0) {
              size += 1 + pb::CodedOutputStream.ComputeUInt32Size(CalibrationCount);
            }
            if (_unknownFields != null) {
              size += _unknownFields.CalculateSize();
            }
            return size;
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public void MergeFrom(AsicStatus other) {
            if (other == null) {
              return;
            }
            // A true flag in other sets this side's flag, and a false one leaves it as it is, so
            // merging can turn a flag on but never off.
            if (other.ZeroCalibration != false) {
              ZeroCalibration = other.ZeroCalibration;
            }
            if (other.ForceCalibration != false) {
              ForceCalibration = other.ForceCalibration;
            }
            if (other.CalibrationCount != 0) {
              CalibrationCount = other.CalibrationCount;
            }
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
          }

          [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
          public void MergeFrom(pb::CodedInputStream input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
              switch(tag) {
                default:
                  _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                  break;
                // ReadBool reads a varint for each flag. A repeated tag overwrites the earlier
                // value.
                case 8: {
                  ZeroCalibration = input.ReadBool();
                  break;
                }
                case 16: {
                  ForceCalibration = input.ReadBool();
                  break;
                }
                case 24: {
                  CalibrationCount = input.ReadUInt32();
                  break;
                }
              }
            }
          }

        }

      }
      #endregion

    }

    /// <summary>
    /// Holds a validity flag and a node count, both left out when false or zero.
    /// </summary>
    public sealed class ModelStatus : pb::IMessage<ModelStatus> {
      private static readonly pb::MessageParser<ModelStatus> _parser = new pb::MessageParser<ModelStatus>(() => new ModelStatus());
      private pb::UnknownFieldSet _unknownFields;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pb::MessageParser<ModelStatus> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pbr::MessageDescriptor Descriptor {
        // Uses index 5 among StatusReport's nested types, though its field in StatusReport is
        // number 5 and its descriptor slot is the last one.
        get { return global::StatusReport.Descriptor.NestedTypes[5]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public ModelStatus() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public ModelStatus(ModelStatus other) : this() {
        // Both fields are value types, so plain assignment copies them.
        modelValid_ = other.modelValid_;
        nodeCount_ = other.nodeCount_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public ModelStatus Clone() {
        return new ModelStatus(this);
      }

      /// <summary>Field number for the "model_valid" field.</summary>
      public const int ModelValidFieldNumber = 1;
      private bool modelValid_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool ModelValid {
        get { return modelValid_; }
        set {
          modelValid_ = value;
        }
      }

      /// <summary>Field number for the "node_count" field.</summary>
      public const int NodeCountFieldNumber = 2;
      private uint nodeCount_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public uint NodeCount {
        get { return nodeCount_; }
        set {
          nodeCount_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override bool Equals(object other) {
        return Equals(other as ModelStatus);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool Equals(ModelStatus other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        if (ModelValid != other.ModelValid) return false;
        if (NodeCount != other.NodeCount) return false;
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override int GetHashCode() {
        int hash = 1;
        // A false flag and a zero count add nothing to the hash.
        if (ModelValid != false) hash ^= ModelValid.GetHashCode();
        if (NodeCount != 0) hash ^= NodeCount.GetHashCode();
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
        if (ModelValid != false) {
          // ModelValid uses tag 8 and NodeCount tag 16, both varints.
          output.WriteRawTag(8);
          output.WriteBool(ModelValid);
        }
        if (NodeCount != 0) {
          output.WriteRawTag(16);
          output.WriteUInt32(NodeCount);
        }
        if (_unknownFields != null) {
          _unknownFields.WriteTo(output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public int CalculateSize() {
        int size = 0;
        if (ModelValid != false) {
          size += 1 + 1;
        }
        if (NodeCount != 0) {
          // A NodeCount of 1000 takes a 2-byte varint, so with ModelValid true the message is 2 +
          // 3 = 5 bytes.
          size += 1 + pb::CodedOutputStream.ComputeUInt32Size(NodeCount);
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(ModelStatus other) {
        if (other == null) {
          return;
        }
        // Merging cannot clear ModelValid or zero NodeCount. Only true and nonzero values are
        // copied over.
        if (other.ModelValid != false) {
          ModelValid = other.ModelValid;
        }
        if (other.NodeCount != 0) {
          NodeCount = other.NodeCount;
        }
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(pb::CodedInputStream input) {
        uint tag;
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
              break;
            // The flag and the count are read as varints. Any other tag is kept as an unknown
            // field.
            case 8: {
              ModelValid = input.ReadBool();
              break;
            }
            case 16: {
              NodeCount = input.ReadUInt32();
              break;
            }
          }
        }
      }

    }

  }
  #endregion

}

#endregion Designer generated code
