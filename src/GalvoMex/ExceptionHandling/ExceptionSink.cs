using System;

namespace GalvoMex.ExceptionHandling
{
	///<summary>Abstract definition that all sinks must inherit from.</summary>
	/// <remarks>
	///<para>
	///The <see cref="ExceptionSink"/> is the abstract base class for all listeners in the Exception Handling Application Block.
	///They all have a standard method, <see cref="LogException(String,String)"/>, that is used to distribute the message to the specific logger.
	///</para>
	///<para>
	///As listeners are added to the Exception Handling Application Block, the <see cref="LogException(String,String)"/>-method is added to an INotifyPropertyChanged-ExceptionSinkCollection-type.
	///Whenever a new message is passed to the <see cref="LogException(String,String)"/>-method, the method goes through the collection of <see cref="ExceptionSink"/> objects and passes the message to each&#160;such listener.
	///</para>
	///</remarks>
	public abstract class ExceptionSink : IEquatable<ExceptionSink>
	{
		///<summary>When creating a specific listener for the Exception Handling Application Block, the Log-method of the custom listeners has to be overridden to follow the desired logging strategy.</summary>
		///<param name="message">The message-parameter is used to specify the exception message that is sent to the specific custom listener.</param>
		///<param name="source">The source that raised or needs to handle the exception.</param>
		public abstract void LogException(string message, string source);

		public virtual void LogException(Exception exception, string message, string source)
		{
			LogException(message, source);
		}

		public bool Equals(ExceptionSink other)
		{
			if (other == null)
				return false;
			return GetType() == other.GetType();
		}
	}
}
