// Stand-in for the JetBrains.Annotations that Unity ships inside UnityEngine: the project's files
// import the namespace (IKTargeting, CalibrationManager, InputData, Haptic_Feedback_Data); InputData
// marks its ToString with StringFormatMethod. Plain markers for the code analysis Unity's IDEs do.
using System;

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName) => FormatParameterName = formatParameterName;
        public string FormatParameterName { get; }
    }
}
