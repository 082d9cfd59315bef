namespace MessageBird.Objects
{
    /// <summary>
    /// Has no EnumMember values, so the text form uses the names Flash and Normal.
    /// </summary>
    internal enum MessageClass
    {
        /// <summary>
        /// Flash messages will be shown immediately on screen instead of storing the message on the SIM.
        /// </summary>
        Flash,
        /// <summary>
        /// Classifying a message as normal uses the settings in the receiving device.
        /// </summary>
        Normal,
    }
}
