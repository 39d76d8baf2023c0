/*
 * Holds three job-history message types, each a Messages.BaseMessage carrying a job Guid. All
 * three are marked [Obsolete], so every use of them makes the compiler warn.
 */
using System;


namespace SOLVARIO.Common
{
	public static class JobMsg
	{
		#region		History

			[Obsolete]
			public class OnJobHistoryAddedMessage : Messages.BaseMessage
			{
				public OnJobHistoryAddedMessage( Guid jobId )
				{
					JobId = jobId;
				}

				public Guid JobId { get; protected set; }
			}

			[Obsolete]
			public class OnJobHistoryRemovedMessage : Messages.BaseMessage
			{
				/// <summary>
				/// ParentJobId is nullable, so a removal can be described without any parent id.
				/// </summary>
				public OnJobHistoryRemovedMessage( Guid jobId, Guid? parentJobId )
				{
					JobId = jobId;
					ParentJobId = parentJobId;
				}

				public Guid JobId { get; protected set; }
				public Guid? ParentJobId { get; protected set; }
			}

			[Obsolete]
			public class OnJobHistoryChangedMessage : Messages.BaseMessage
			{
				public OnJobHistoryChangedMessage( Guid jobId )
				{
					JobId = jobId;
				}

				public Guid JobId { get; protected set; }
			}

		#endregion	//	History
	}
}
