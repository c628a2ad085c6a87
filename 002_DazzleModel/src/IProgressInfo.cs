using System.ComponentModel;

namespace Dazzle.Model
{
	// used for setting property names in PropertyChanged events
	public static class pIProgressInfo
	{
		/// <summary>
		/// Each value equals the name of an IProgressInfo property and is used in PropertyChanged
		/// events; keep them in step with the properties.
		/// </summary>
		public const string Job = "Job";
		public const string Percentage = "Percentage";
		public const string ErrorType = "ErrorType";
		public const string HasError = "HasError";
		public const string InProgress = "InProgress";
	}

	public enum StatusType
	{
		Text,
		DownloadProgress,
		RefreshProgress,
		ContextMessage
	};

	/// <summary>
	/// The gaps between values leave room to add new levels without renumbering.
	/// </summary>
	public enum ProgressErrorType
	{
		None = 0,
		Temporary = 10, // offer a retry option on the status line
		Permanent = 20 // offer a dismiss option on the status line
	};

	public enum JobType
	{
		None = 0,
		VersionCheck = 10,
		Install = 20,
		Uninstall = 30,
		Update = 40,
		Download = 50
	};

	public interface IProgressInfo : INotifyPropertyChanged, IDbDump
	{
		JobType Job { get; }
		/// <summary>
		/// Callers must test for -1 before treating this as a 0-100 figure.
		/// </summary>
		double Percentage { get; } // -1 for unknown/indeterminate
		bool InProgress { get; }

		ProgressErrorType ErrorType { get; }
		void CancelAllErrors();
		/// <summary>
		/// Clears only the shown error status, unlike CancelAllErrors.
		/// </summary>
		void CancelAllErrorsStatusOnly();

		void Retry();
		void Cancel();
	}
}
