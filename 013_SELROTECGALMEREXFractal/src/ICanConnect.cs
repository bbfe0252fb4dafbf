/*
 * Disposable contract identifying an instrument by make, model and id, listing driver versions,
 * connecting, disconnecting and raising Feedback events.
 */
using System;
using System.Collections.Generic;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal
{
	public interface ICanConnect : IDisposable
	{
		string Make { get; }
		string Model { get; }
		string InstrumentId { get; }
		event EventHandler<FeedbackArgs> Feedback;
		IEnumerable<KeyValuePair<string, Version>> DriverVersions { get; }
		bool Connected { get; }
		bool Connect();
		void Disconnect();
	}
}
