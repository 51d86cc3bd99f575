using System.Xml;

namespace GalvoMex
{
	/// <summary>
	/// The outcome of an operation.
	/// </summary>
	public interface IResult
	{
		bool IsOk { get; }
		bool IsFailed { get; }
		bool NotConnected { get; }
		string Error { get; }
		int RecordsAffected { get; }
		bool HasRecordsAffected { get; }
		void ToXml(XmlNode resultNode);
		XmlDocument ToXml();
	}

	/// <summary>
	/// A failed result whose operation may succeed when it is tried again.
	/// </summary>
	public interface ITransientFailedResult : IResult
	{
	}

	/// <summary>
	/// A result that carries a payload.
	/// </summary>
	public interface IPayloadResult<TPayload> where TPayload : class
	{
		TPayload Payload { get; }
	}
}
