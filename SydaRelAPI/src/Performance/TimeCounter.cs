/*
 * Measures wall-clock time and process CPU time between a Tick and the following Tock and formats
 * them as text. Tock measures from whatever values Tick last stored.
 */
using System;
using System.Diagnostics;

namespace SydaRel.API.Performance
{
	public class TimeCounter
	{
		DateTime startTime;
		TimeSpan startTimeCPU;
		
		public void Tick()
		{
			try
			{
				Process p = Process.GetCurrentProcess();
				startTime = DateTime.Now;
				startTimeCPU = p.TotalProcessorTime;
			}
			catch(Exception ex)
			{
				// A failure is logged as critical and leaves the previous start values in place.
				Debugger.Critical(ex.ToString());
			}
		}
		
		public string Tock()
		{
			return Tock(1);
		}
		
		public string Tock(int iterationsMade)
		{
		    try
		    {
				TimeSpan ts = DateTime.Now - startTime;

				double totalms = ts.TotalMilliseconds;
				// Example: 500 ms over 4 iterations gives 125 ms each and 8 per second. With zero
				// iterations or zero elapsed time these double divisions give infinity or NaN
				// rather than throwing.
				double iterationsms = totalms / iterationsMade;
				double perSecond = 1000.0d * iterationsMade / totalms;

			    Process p = Process.GetCurrentProcess();
			    TimeSpan tsCPU = p.TotalProcessorTime - startTimeCPU;
			    
				string result =
					String.Format(
						"Time elasped:            {0} ms \r\n" +
						"CPU time:                {1} ms",
						Math.Round(totalms, 3),
						Math.Round(tsCPU.TotalMilliseconds, 3)
					);

				// Per-iteration lines appear only for more than one iteration.
				if(iterationsMade > 1)
				{
					result +=
						String.Format(
							"\r\n" +
							"Iterations:              {0}\r\n" +
							"Per ieration:            {1} ms\r\n" +
							"Iterations per second:   {2}",
							iterationsMade,
							iterationsms,
							perSecond
						);
				}

				return result;
		    }
		    catch(Exception ex)
		    {
		    	Debugger.Critical(ex.ToString());
		    	return "Performance counter error: " + ex.Message;
		    }
		}
	}
}
