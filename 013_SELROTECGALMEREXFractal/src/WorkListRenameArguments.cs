/*
 * Event arguments carrying names; Names exposes the stored array itself as a fixed-size IList.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
	public class WorkListRenameArguments : EventArgs
	{
		private string[] names;

		public IList<string> Names { get { return names; } }

		public WorkListRenameArguments(string[] names)
		{
			this.names = names;
		}
	}
}
