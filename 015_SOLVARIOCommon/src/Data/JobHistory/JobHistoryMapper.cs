/*
 * Converts output job packages between the job model and the serializable history model, in both
 * directions. Each of the two base-typed Map overloads tests the runtime type against four
 * concrete kinds and forwards to a one-to-one overload. Null or any other subtype ends in
 * InvalidOperationException. Remote packages keep their primary URI as a string in history and
 * parse it back into a Uri when restored.
 */
namespace SOLVARIO.Common.Data.JobHistory
{
	using System;

	public static class JobHistoryMapper
	{
		public static JobHistoryOutputPackage Map(this Job.OutputJobPackage package)
		{
			// The cast gives the argument its concrete static type, so the call binds to the
			// matching specific overload instead of recursing into this one.
			if (package is Job.SingleFileLocalPackage)
			{
				return Map((Job.SingleFileLocalPackage)package);
			}

			if (package is Job.MultipleFilesLocalPackage)
			{
				return Map((Job.MultipleFilesLocalPackage)package);
			}

			if (package is Job.SingleLinkRemotePackage)
			{
				return Map((Job.SingleLinkRemotePackage)package);
			}

			if (package is Job.MultipleLinksRemotePackage)
			{
				return Map((Job.MultipleLinksRemotePackage)package);
			}

			throw new InvalidOperationException();
		}

		public static Job.OutputJobPackage Map(this JobHistoryOutputPackage package)
		{
			if (package is JobHistorySingleFileLocalPackage)
			{
				return Map((JobHistorySingleFileLocalPackage)package);
			}
			
			if (package is JobHistoryMultipleFilesLocalPackage)
			{
				return Map((JobHistoryMultipleFilesLocalPackage)package);
			}
			
			if (package is JobHistorySingleFileRemotePackage)
			{
				return Map((JobHistorySingleFileRemotePackage)package);
			}
			
			if (package is JobHistoryMultipleFilesRemotePackage)
			{
				return Map((JobHistoryMultipleFilesRemotePackage)package);
			}
			
			throw new InvalidOperationException();
		}

		public static JobHistorySingleFileLocalPackage Map(this Job.SingleFileLocalPackage package)
		{
			return new JobHistorySingleFileLocalPackage(package.FilePath);
		}

		public static JobHistoryMultipleFilesLocalPackage Map(this Job.MultipleFilesLocalPackage package)
		{
			return new JobHistoryMultipleFilesLocalPackage(package.Directory, package.PrimaryFile, package.Assets);
		}

		public static JobHistorySingleFileRemotePackage Map(this Job.SingleLinkRemotePackage package)
		{
			// A single-link remote package becomes a JobHistorySingleFileRemotePackage, with its
			// Uri stored in string form.
			return new JobHistorySingleFileRemotePackage(package.PrimaryUri.ToString());
		}

		public static JobHistoryMultipleFilesRemotePackage Map(this Job.MultipleLinksRemotePackage package)
		{
			return new JobHistoryMultipleFilesRemotePackage(package.PrimaryUri.ToString(), package.Assets);
		}

		public static Job.SingleFileLocalPackage Map(this JobHistorySingleFileLocalPackage package)
		{
			return new Job.SingleFileLocalPackage(package.FilePath);
		}

		public static Job.MultipleFilesLocalPackage Map(this JobHistoryMultipleFilesLocalPackage package)
		{
			return new Job.MultipleFilesLocalPackage(package.Directory, package.PrimaryFile, package.Assets);
		}

		public static Job.SingleLinkRemotePackage Map(this JobHistorySingleFileRemotePackage package)
		{
			// new Uri throws if the stored link is null or is not a valid absolute URI, so a
			// damaged history entry fails at this point.
			return new Job.SingleLinkRemotePackage(new Uri(package.PrimaryLink));
		}

		public static Job.MultipleLinksRemotePackage Map(this JobHistoryMultipleFilesRemotePackage package)
		{
			return new Job.MultipleLinksRemotePackage(new Uri(package.PrimaryLink), package.Assets);
		}
	}
}
