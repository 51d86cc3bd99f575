using System;
using System.Web.Script.Serialization;

using GalvoMex;
using GalvoMex.DataAccess;

namespace ELROVAN.AutomationManager.Entities.Licenses
{
	/// <summary>
	/// Represents the aggregated usage data over a period of time that is submitted on report.
	/// </summary>
	[Serializable]
	public class ReportDataEntity
	{
		/// <summary>
		/// Usage peak for given time frame.
		/// </summary>
		public Int32 Peak { get; set; }

		/// <summary>
		/// UTC date and time peak measured. 
		/// </summary>
		public String DateTimePeakMeasuredUtc { get; set; }

		/// <summary>
		/// Type of usage. The name of the Performer
		/// </summary>
		public String PeakType { get; set; }

		/// <summary>
		/// Number of Server devices in inventory in the setup given.
		/// </summary>
		/// <remarks>
		/// Always zero when capability is Automation.
		/// </remarks>
		public Int32 Servers { get; set; }

		/// <summary>
		/// Number of Desktop Devices in inventory for the setup given.
		/// </summary>
		/// <remarks>
		/// Always zero when capability is Automation.
		/// </remarks>
		public Int32 Desktops { get; set; }

		public ReportDataEntity()
		{
		}

		public ReportDataEntity(Int32 peak, DateTime peakMeasuredUtc, Int32 serverCount, Int32 desktopCount)
		{
			Peak = peak;
			DateTimePeakMeasuredUtc = DateTime.SpecifyKind(peakMeasuredUtc, DateTimeKind.Utc).ToString("yyyy-MM-dd HH:mm:ss");
			PeakType = "Automation";
			Servers = serverCount;
			Desktops = desktopCount;
		}

		/// <summary>
		/// Translate the instance to a JSON string.
		/// </summary>
		/// <param name="json">On failure this is not assigned.</param>
		/// <returns>The outcome of the operation.</returns>
		public Result ToJson(out String json)
		{
			Result r = null;
			json = null;

			try
			{
				var jss = new JavaScriptSerializer();

				json = jss.Serialize(this);

				r = Result.OKResult;
			}
			catch (Exception ex)
			{
				r = new FailedResult(ex);
			}

			return r;
		}

		/// <summary>
		/// Translate a JSON string to an instance.
		/// </summary>
		/// <param name="json">The JSON string.</param>
		/// <param name="entity">On success assigned an instance.</param>
		/// <returns>The outcome of the operation.</returns>
		/// <remarks>
		/// On failure the instance is not assigned.
		/// </remarks>
		public static Result FromJson(String json, out ReportDataEntity entity)
		{
			Result r = null;
			entity = null;

			try
			{
				JavaScriptSerializer jss = new JavaScriptSerializer();
				entity = jss.Deserialize<ReportDataEntity>(json);

				r = Result.OKResult;
			}
			catch (Exception ex)
			{
				r = new FailedResult(ex);
			}

			return r;
		}
	}
}
