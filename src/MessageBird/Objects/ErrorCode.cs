namespace MessageBird.Objects
{
    /// <summary>
    /// This enum holds the possible error code values which can be received from the API.
    /// This enum will me independent of API method or calling method.
    /// </summary>
    internal enum ErrorCode
    {
        /// <summary>
        /// Numeric codes from the API. They are sparse, so an unlisted code casts to an undefined
        /// member.
        /// </summary>
        RequestNotAllowed = 2,
        MissingParameters = 9,
        InvalidParameters = 10,
        NotFound = 20,
        NotEnoughBalance = 25, 
        ApiNotFound = 98,
        InternalError = 99,
    }
}
