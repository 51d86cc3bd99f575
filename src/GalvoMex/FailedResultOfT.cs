using System;

namespace GalvoMex
{
    /// <summary>
    /// Failed result class with status and string-based results.
    /// </summary>
    public sealed class FailedResult<TPayload> : FailedResult, IPayloadResult<TPayload> where TPayload : class
    {
        /// <summary>
        /// The <see cref="IPayloadResult{TPayload}"/> payload.
        /// </summary>
        public TPayload Payload
        {
            get; private set;
        }

        /// <summary>
        /// Protected table name.
        /// </summary>
        protected override string ClassTypeName
        {
            get
            {
                return typeof(FailedResult).FullName;
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="FailedResult{TPayload}"/>.
        /// </summary>
        /// <param name="ex">An instance of <see cref="Exception"/>.</param>
        public FailedResult(Exception ex) : base(ex) { }

        /// <summary>
        /// Creates an instance of <see cref="FailedResult{TPayload}"/>.
        /// </summary>
        /// <param name="error">A composite format string.</param>
        /// <param name="args">An array of objects to format.</param>
        public FailedResult(string error, params object[] args) : base(error, args) { }

        /// <summary>
        /// Creates an instance of <see cref="FailedResult{TPayload}"/>.
        /// </summary>
        /// <param name="payload">Instance of <see cref="TPayload"/> to include into the result.</param>
        /// <param name="ex">An instance of <see cref="Exception"/>.</param>
        public FailedResult(TPayload payload, Exception ex) : base(ex)
        {
            Payload = payload;
        }

        /// <summary>
        /// Creates an instance of <see cref="FailedResult{TPayload}"/>.
        /// </summary>
        /// <param name="payload">Instance of <see cref="TPayload"/> to include into the result.</param>
        /// <param name="error">A composite format string.</param>
        /// <param name="args">An array of objects to format.</param>
        public FailedResult(TPayload payload, string error, params object[] args) : base(error, args)
        {
            Payload = payload;
        }
    }
}
