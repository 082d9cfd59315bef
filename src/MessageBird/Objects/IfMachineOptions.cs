using System.Runtime.Serialization;

namespace MessageBird.Objects
{
    /// <summary>
    /// With no explicit numbers, Continue is 0, so an unset value means continue. Reordering the
    /// members changes their numbers.
    /// </summary>
    internal enum IfMachineOptions
    {
        /// <summary>
        /// Voicecall goes through anyway.
        /// </summary>
        [EnumMember(Value = "continue")]
        Continue,
        /// <summary>
        /// Delays the voicecall for 10 minutes.
        /// </summary>
        [EnumMember(Value = "delay")]
        Delay,
        /// <summary>
        /// When an answering machine is detected, the voice call is canceled.
        /// </summary>
        [EnumMember(Value = "hangup")]
        Hangup,
    }
}
