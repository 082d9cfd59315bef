namespace ElbaridSoapService
{
    /// <summary>
    /// This interface represents a Soap Envelope.
    /// Implementations of Soap Envelopes can be used by the WebproxyClient.SendRequest methode.
    /// </summary>
    public interface ISoapEnvelope 
    {
        /// <summary>
        /// This method returns the implementation of the Soap Envelope.
        /// It is declared as a method to make sure no-one sets any property of the Soap Envelope after the SendRequest was invoked.
        /// </summary>
        /// <returns>The Soap Envelope as a string.</returns>
        string GetEnvelope();
    }
}
