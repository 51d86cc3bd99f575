using System;

namespace GalvoMex
{
	/// <summary>
	/// An <see cref="IResult"/> that should be returned when an entity is not connected.
	/// </summary>
	/// <seealso cref="GalvoMex.FailedResult" />
	public class NotConnectedResult : FailedResult, ITransientFailedResult
	{
		#region Constants
		/// <summary>
		/// The standard not connected error message
		/// </summary>
		private const string NOT_CONNECTED_MESSAGE = "Not connected";
		#endregion

		#region Properties
		/// <summary>
		/// Whether this result means were not connected (Always returns true).
		/// </summary>
		/// <value>
		///   <c>true</c> if [not connected]; otherwise, <c>false</c>.
		/// </value>
		public override bool NotConnected { get { return true; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="NotConnectedResult" /> class.
		/// </summary>
		public NotConnectedResult() : base(NOT_CONNECTED_MESSAGE) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="NotConnectedResult" /> class.
		/// </summary>
		/// <param name="error">Specified error.</param>
		public NotConnectedResult(string error) : base(error) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="NotConnectedResult" /> class.
		/// </summary>
		/// <param name="exception">Exception.</param>
		public NotConnectedResult(Exception exception) : base(exception) { }
		#endregion

		#region Methods
		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString() { return NOT_CONNECTED_MESSAGE; }
		#endregion
	}
}
