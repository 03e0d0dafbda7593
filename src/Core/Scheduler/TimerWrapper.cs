/*
 * Fluent wrapper over System.Timers.Timer: give the interval in milliseconds, chain AutoReset and
 * OnFinish, then call Start.
 */
using System;
using System.Timers;

namespace CallAdmin.Core.Scheduler;

internal class TimerWrapper
{
	private readonly Timer timer;

	public TimerWrapper(double time)
	{
		timer = new Timer(time);
	}

	public TimerWrapper AutoReset(bool reset)
	{
		timer.AutoReset = reset;
		return this;
	}

	public TimerWrapper OnFinish(Action task)
	{
		// Each call adds another handler, and Elapsed runs on a thread-pool thread.
		timer.Elapsed += delegate
		{
			task();
		};
		return this;
	}

	public void Start()
	{
		timer.Start();
	}

	public void Stop()
	{
		timer.Stop();
	}
}
