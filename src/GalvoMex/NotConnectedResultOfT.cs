/*
 * Extends the not-connected result with an optional reference-type payload; each constructor hands
 * any exception or formatted message to the base and keeps the payload here.
 */
using System;

namespace GalvoMex
{
    public sealed class NotConnectedResult<TPayload> : NotConnectedResult, IPayloadResult<TPayload> where TPayload : class
    {
        public TPayload Payload { get; private set; }

        /// <summary>
        /// Returns the non-generic type's full name, not this generic type's.
        /// </summary>
        protected override string ClassTypeName => typeof(NotConnectedResult).FullName;

        public NotConnectedResult()
        {
        }
        public NotConnectedResult(TPayload payload)
        {
            Payload = payload;
        }
        public NotConnectedResult(Exception ex) : base(ex)
        {
        }
        /// <summary>
        /// The message passes through string.Format, so a brace without a matching argument throws
        /// FormatException.
        /// </summary>
        public NotConnectedResult(string error, params object[] args) : base(string.Format(error, args))
        {
        }
        public NotConnectedResult(TPayload payload, Exception ex) : base(ex)
        {
            Payload = payload;
        }
        public NotConnectedResult(TPayload payload, string error, params object[] args) : base(string.Format(error, args))
        {
            Payload = payload;
        }
    }
}
