using System;
using System.Threading;
using MeltaRo;

namespace Diarium
{
	/// <summary>
	/// Debounces an action: every ResetAndTick restarts the wait, and the action runs once on the UI
	/// thread when the given time has passed without another call.
	/// </summary>
	public class Delayer
	{
		readonly int milliseconds;
		readonly Action action;
		readonly Timer timer;

		public Delayer(int milliseconds, Action action)
		{
			this.milliseconds = milliseconds;
			this.action = action;
			timer = new Timer(_ => Tools.RunOnUiThread(action), null, Timeout.Infinite, Timeout.Infinite);
		}

		public void ResetAndTick()
		{
			timer.Change(milliseconds, Timeout.Infinite);
		}
	}
}
