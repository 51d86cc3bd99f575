namespace GalvoMex
{
    /// <summary>
    /// Result class with status and string-based results.
    /// </summary>
    public sealed class OKResult<TPayload> : OKResult, IPayloadResult<TPayload> where TPayload : class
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
                return typeof(OKResult).FullName;
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="OKResult{TPayload}"/>.
        /// </summary>
        /// <param name="recordsAffected">Number of records affected during the operation.</param>
        public OKResult(int recordsAffected = default(int)) : base(recordsAffected) { }

        /// <summary>
        /// Creates an instance of <see cref="OKResult{TPayload}"/>.
        /// </summary>
        /// <param name="payload">Instance of <see cref="TPayload"/> to include into the result.</param>
        /// <param name="recordsAffected">Number of records affected during the operation.</param>
        public OKResult(TPayload payload, int recordsAffected = default(int)) : base(recordsAffected)
        {
            Payload = payload;
        }
    }
}
