/*
 * Exception that carries either one reason string or a collection of Error objects, and each
 * constructor sets only one of them. FromResponse reads a JSON body as a dictionary of Error lists
 * and builds the multi-error form from the list under the errors key. When Json.NET raises
 * JsonSerializationException, FromResponse returns null instead of throwing, so callers must check
 * the result.
 */
using MessageBird.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MessageBird.Exceptions
{
    internal class ErrorException : Exception
    {
        private readonly ICollection<Error> errors;

        public IEnumerable<Error> Errors
        {
            get { return errors; }
        }

        public string Reason { get; private set; }

        public bool HasErrors
        {
            // An exception built from a reason leaves the collection null, so this is false for
            // it; an empty collection is also false.
            get { return Errors != null && errors.Count > 0; }
        }

        public bool HasReason
        {
            get { return !String.IsNullOrEmpty(Reason); }
        }

        public ErrorException(string reason, Exception innerException = null)
            : base(reason, innerException)
        {
            Reason = reason;
        }

        public ErrorException(ICollection<Error> errors, Exception innerException)
            : base("multiple errors", innerException)
        {
            this.errors = errors;
        }

        public static ErrorException FromResponse(string response, Exception innerException)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<Dictionary<string, List<Error>>>(response);

                return new ErrorException(data["errors"], innerException);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }
    }
}
