using System;

using ValteVik.Kr.Utilitles;

using SOLVARIO.Common.Data;

namespace SOLVARIO.Common
{
	/// <summary>
	/// Общие команды
	/// </summary>
	public static class Messages
	{
		#region Base

			/// <summary>
			/// Root of all messages. Deriving from EventArgs lets a message be passed as event
			/// arguments, and IsUndo stays settable after construction.
			/// </summary>
			public class BaseMessage : EventArgs
			{
				public bool IsUndo { get; set; }
			}

			/// <summary>
			/// Сообщение с флагом отмены
			/// </summary>
			public class CancelMessage : BaseMessage
			{
				public bool Cancel { get; set; }
			}

			/// <summary>
			/// Сообщение с флагом ошибки
			/// </summary>
			public class FaultableMessage : BaseMessage
			{
				public bool IsFailed { get; set; }
			}

		#endregion
	}
}
