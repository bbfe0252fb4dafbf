using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Event data sent from an instrument to the client, which may write back a choice in Response.
	/// </summary>
	public class FeedbackArgs : EventArgs
	{
		#region Properties
		///<summary>
		///User friendly description of the action(s) or action desired
		///</summary>
		public FeedbackStatus Status { get; set; }
		///<summary>
		///Additional information
		///</summary>
		public string Information { get; set; }
		///<summary>
		///List of possible options for response
		///</summary>
		public FeedbackOptions? Options { get; set; }
		///<summary>
		///Response from the user in the client application
		///</summary>
		public FeedbackChoice Response { get; set; }
		/// <summary>
		/// Contains detailed information for debugging purposes.
		/// This object could be created by the instrument class,
		/// but is to be used by the client application's debugger or logger.
		/// </summary>
		public Exception Exception { get; set; }
		#endregion
		#region Constructor
		/// <summary>
		/// Response starts as the given default, so a handler that never answers leaves OK (or the
		/// given default) in place.
		/// </summary>
		public FeedbackArgs(FeedbackStatus status, string information = null, FeedbackOptions? options = null, FeedbackChoice @default = FeedbackChoice.OK, Exception exception = null)
		{
			Status = status;
			Response = @default;
			// A null Options means no choice is offered to the user.
			Options = options;
			Information = information;
			Exception = exception;
		}
		#endregion
	}
}
