using System;
using System.Xml;

namespace GalvoMex
{
	/// <summary>
	/// Result based on common success metrics.
	/// </summary>
	/// <seealso cref="GalvoMex.IResult" />
	public abstract class Result : IResult
	{
		#region Constants
		private const string ROOT_NODE_NAME = "Result";
		private const string ELEMENT_CLASS_TYPE = "ClassType";
		private const string ELEMENT_OK = "Ok";
		private const string ELEMENT_NOTCONNECTED = "NotConnected";
		private const string ELEMENT_RECORDS_AFFECTED = "RecordsAffected";
		private const string ELEMENT_ERROR = "Error";
		#endregion

		#region Properties
		/// <summary>
		/// Gets the ok result instance.
		/// </summary>
		/// <value>
		/// The ok result.
		/// </value>
		public static Result OKResult { get { return GalvoMex.OKResult.Instance; } }

		/// <summary>The ok result (<see cref="OKResult"/>).</summary>
		public static Result OK { get { return OKResult; } }

		/// <summary>A new failed result "Not executed", the start value of an operation not run yet.</summary>
		public static Result NotOKResult { get { return new FailedResult("Not executed"); } }

		/// <summary>The same as <see cref="NotOKResult"/>.</summary>
		public static Result NotOK { get { return NotOKResult; } }

		/// <summary>A new failed result "Not done.".</summary>
		public static FailedResult FailedResult { get { return new FailedResult("Not done."); } }

		/// <summary>A new successful data result with no records affected.</summary>
		public static Result Empty() { return new GalvoMex.DataAccess.DataOKResult(0); }

		/// <summary>
		/// Whether the result was successful.
		/// </summary>
		/// <value>
		///   <c>true</c> if [is ok]; otherwise, <c>false</c>.
		/// </value>
		public abstract bool IsOk { get; }

		/// <summary>
		/// Whether this result means were not connected (e.g in the context of connection to a database).
		/// </summary>
		/// <value>
		///   <c>true</c> if [not connected]; otherwise, <c>false</c>.
		/// </value>
		public abstract bool NotConnected { get; }

		/// <summary>
		/// Gets the error of the result.
		/// </summary>
		/// <value>
		/// The error.
		/// </value>
		public abstract string Error { get; }

		/// <summary>
		/// Number of records affected by the operation.
		/// </summary>
		/// <value>
		/// The records affected.
		/// </value>
		public int RecordsAffected { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this result has [records affected].
		/// </summary>
		/// <value>
		///   <c>true</c> if [has records affected]; otherwise, <c>false</c>.
		/// </value>
		public bool HasRecordsAffected { get { return RecordsAffected > 0; } }

		/// <summary>
		/// Gets a value indicating whether this result did not succeed.
		/// </summary>
		/// <value>
		///   <c>true</c> if [is failed]; otherwise, <c>false</c>.
		/// </value>
		public bool IsFailed { get { return !IsOk; } }

		/// <summary>The same as <see cref="IsOk"/>.</summary>
		public bool IsSuccessful { get { return IsOk; } }

		/// <summary>The same as <see cref="IsOk"/>.</summary>
		public bool IsSuccess { get { return IsOk; } }

		/// <summary>The same as <see cref="IsOk"/>.</summary>
		public bool Success { get { return IsOk; } }

		/// <summary>The same as <see cref="IsOk"/>.</summary>
		public bool IsOK { get { return IsOk; } }

		/// <summary>
		/// Gets the name of the class type.
		/// </summary>
		/// <value>
		/// The name of the class type.
		/// </value>
		protected virtual string ClassTypeName { get { return GetType().FullName; } }
		#endregion

		#region Constructor		
		/// <summary>
		/// Initializes a new instance of the <see cref="Result"/> class.
		/// </summary>
		/// <param name="recordsAffected">The records affected.</param>
		protected Result(int recordsAffected)
		{
			RecordsAffected = recordsAffected;
		}
		#endregion

		#region Conversions
		/// <summary>
		/// Performs an implicit conversion from <see cref="Result"/> to <see cref="System.Boolean"/>.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <returns>
		/// The result of the conversion.
		/// </returns>
		public static implicit operator bool(Result instance)
		{
			return instance == null ? false : instance.IsOk;
		}
		#endregion

		#region Xml

		/// <summary>
		/// Set the current result to a <see cref="System.Xml.XmlNode"/>.
		/// </summary>
		/// <param name="resultNode">The result node that the data will be inserted into.</param>
		public void ToXml(XmlNode resultNode)
		{
			if (resultNode == null)
			{
				throw new ArgumentNullException("resultNode");
			}

			var resultClassType = XmlOperations.SetNodeValue(resultNode, ELEMENT_CLASS_TYPE, ClassTypeName);
			var resultOk = XmlOperations.SetBoolNodeValue(resultNode, ELEMENT_OK, IsOk);

			if (IsOk)
			{
				if (RecordsAffected > 0)
				{
					XmlOperations.SetIntNodeValue(resultNode, ELEMENT_RECORDS_AFFECTED, RecordsAffected);
				}
			}
			else
			{
				XmlOperations.SetBoolNodeValue(resultNode, ELEMENT_NOTCONNECTED, NotConnected);
				XmlOperations.SetNodeValue(resultNode, ELEMENT_ERROR, Error);
			}
		}

		/// <summary>
		/// Set the current result to a <see cref="System.Xml.XmlDocument"/>.
		/// </summary>
		public XmlDocument ToXml()
		{
			var document = XmlOperations.CreateDocument(string.Format("<{0}/>", ROOT_NODE_NAME));

			ToXml(document.DocumentElement);

			return document;
		}

		/// <summary>
		/// Gets a result based on results the data in the <see cref="System.Xml.XmlNode"/> provided.
		/// </summary>
		/// <param name="resultNode">The result node.</param>
		public static Result FromXml(XmlNode resultNode)
		{
			if (resultNode == null)
			{
				throw new ArgumentNullException("resultNode");
			}

			Result result = null;

			var classTypeName = XmlOperations.GetNodeValue(resultNode, ELEMENT_CLASS_TYPE);
			var recordsAffected = XmlOperations.GetIntNodeValue(resultNode, ELEMENT_RECORDS_AFFECTED, 0);
			var error = XmlOperations.GetNodeValue(resultNode, ELEMENT_ERROR, string.Empty);

			TypeSwitch.Do(
				System.Type.GetType(classTypeName, throwOnError: false, ignoreCase: true),
				true,
				TypeSwitch.Case<OKResult>				(() => result = OKResult),
				TypeSwitch.Case<FailedResult>			(() => result = new FailedResult(error)),
				TypeSwitch.Case<GalvoMex.DataAccess.DataOKResult>	(() => result = new GalvoMex.DataAccess.DataOKResult(recordsAffected)),
				TypeSwitch.Case<NotConnectedResult>		(() => result = new NotConnectedResult(error)),
				TypeSwitch.Case<GalvoMex.DataAccess.DeadlockResult>	(() => result = new GalvoMex.DataAccess.DeadlockResult(error)),
				TypeSwitch.Default(() =>
				{
					var resultOk = XmlOperations.GetBoolNodeValue(resultNode, ELEMENT_OK, false);

					if (resultOk)
					{
						result = recordsAffected > 0 ? (Result)new GalvoMex.DataAccess.DataOKResult(recordsAffected) : OKResult;
					}
					else
					{
						var notConnected = XmlOperations.GetBoolNodeValue(resultNode, ELEMENT_NOTCONNECTED, false);

						result = notConnected ? (Result)new NotConnectedResult(error) : new FailedResult(error);
					}
				}));

			return result;
		}

		/// <summary>
		/// Gets a result based on results the data in the <see cref="System.Xml.XmlDocument"/> provided.
		/// </summary>
		/// <param name="document">The document.</param>		
		public static Result FromXml(XmlDocument document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			return FromXml(document.DocumentElement);
		}
		#endregion
	}
}
