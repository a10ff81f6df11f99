using System;
using System.IO;
using System.Timers;
using System.Text;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// Log is a customizable logging class that can be used in a variety of applications. The class will attempt to open
	/// and close the file with each write attempt, consequently allowing the log file to remain available to the user.
	/// </summary>	
	public class Log
	{
		/// <summary>
		/// The lock object used to dictate cross-channel IO access
		/// </summary>
		private object lockObj = new object();

		/// <summary>
		/// The date that this log file is writing to
		/// </summary>
		private DateTime logDate = DateTime.Now;

		/// <summary>
		/// The base file name
		/// </summary>
		private string baseFileName = "";

		/// <summary>
		/// The file path
		/// </summary>
		private string filePath = @"c:\Logs\testLog.log";

		/// <summary>
		/// The logs path
		/// </summary>
		private string path = @"c:\ZallaLio\Logs";

		/// <summary>
		/// The log builder
		/// </summary>
		private StringBuilder logBuilder = new StringBuilder(16384);

		/// <summary>
		/// The timer used to control IO buffer flushes.
		/// </summary>
		System.Timers.Timer logTimer = new System.Timers.Timer(15000);

		/// <summary>
		/// Ticks since the last flushing of the buffer
		/// </summary>
		private long lastFlush = Environment.TickCount;

		/// <summary>
		/// The level of log messages to output.
		/// Anything below this value will not be logged.
		/// </summary>
		public int logLevel = 1000;

		/// <summary>
		/// Whether or not to flush on every line
		/// </summary>
		public static bool flushEveryLine = false;

		/// <summary>
		/// Creates a new Log object.
		/// </summary>
		public Log(string fileName, int logLevel)
		{
			path = Path.GetDirectoryName(fileName);
			this.logLevel = logLevel;
			baseFileName = Path.GetFileName(fileName);

			// The file name gets a day prefix, for example "2024.03.05 - mail.log" for base name
			// mail.log.
			filePath = Path.Combine(path, DateTime.Now.ToString("yyyy.MM.dd") + " - " + baseFileName);
			
			// The timer is started before the file is created, so timed flushes run even if
			// directory or file creation fails.
			logTimer.Elapsed += new ElapsedEventHandler(TimedFlush);
			logTimer.Start();

			//create log file if it does not already exist
			try
			{
				if(!Directory.Exists(Path.GetDirectoryName(filePath)))
					Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				if (!File.Exists(filePath))
					File.Create(filePath).Close();
			}
			catch
			{ }
		}

		/// <summary>
		/// Writes a log entry with current date and time
		/// </summary>
		/// <param name="logStr">log entry</param>
		/// <param name="importance">The importance/severity of the log entry</param>
		public void Add(string logStr, LogLevels importance)
		{
			try
			{
				//determine whether to log or not based on log level/severity
				if((int)importance < logLevel)
					return;

				//since we are aggregating our appends until we are ready to flush, flush if the buffer's capacity will be exceeded
				if((flushEveryLine || logBuilder.Length + logStr.Length + 2 >= logBuilder.Capacity))
					Flush();

				//APPEND USED INSTEAD OF WRITING TO FILE SO WE CAN LET THE FILE SHARE FOR READING, VIA "logBuilder" MEMBER VAR
				lock(logBuilder)
					logBuilder.AppendFormat("{0} {1}\r\n", DateTime.Now.ToString("HH:mm:ss"), logStr);
                
				//flush right away to ensure error messages are written
				//also if flusheveryline is true
				if(flushEveryLine || importance >= LogLevels.Exception)
					Flush();
			}
			catch(Exception ex)
			{
				// Failures are written to a separate daily error file in the log directory, so a
				// failure inside the logger cannot raise into the caller.
				LogError(path, ex);
			}
		}

		/// <summary>
		/// Disables automatic timed flushing of the log buffer
		/// </summary>
		public void DisableTimedFlush()
		{
			logTimer.Enabled = false;
		}

		/// <summary>
		/// Called by the timer every fifteen seconds; flushes the buffer if more than fifteen seconds
		/// have passed since the last flush.
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="eea">event args</param>
		private void TimedFlush(object sender, ElapsedEventArgs eea)
		{
			try
			{
				// Unchecked subtraction keeps the elapsed time correct when TickCount wraps past
				// int.MaxValue; the timer fires every 15000 ms, so a flush from Add just before a
				// tick delays the timed flush to the next tick.
				if(unchecked(Environment.TickCount - (int)lastFlush) > 15000)
					Flush();
			}
			catch(Exception ex)
			{
				LogError(path, ex);
			}
		}

		/// <summary>
		/// Flushes the buffer, intelligent enough to know whether or not the buffer is empty, and whether
		/// it must renew the file due to pass midnight flux.  designed for external use if desired, but will
		/// likely be called by it's internal caller.
		/// </summary>
		public void Flush()
		{
			//reset flush timer
			lastFlush = Environment.TickCount;

			//do not process if there is nothing to flush
			if(logBuilder.Length == 0) return;

			//determine if the file should be rolled over based on date changes
			if(logDate.Day != DateTime.Now.Day)
			{
				// Only the day of month is compared, so a change to the same day in another month
				// does not start a new file.
				logDate = DateTime.Now;
				filePath = Path.Combine(path, DateTime.Now.ToString("yyyy.MM.dd") + " - " + baseFileName);
			}

			//open the log for appending, append, and close
			lock(lockObj)
			{
				// lockObj serializes file access between the timer thread and callers; the builder
				// lock keeps appends from landing between the write and the clear.
				using (StreamWriter writer = new StreamWriter(filePath, true))
				{
					//flush only if it could obtain exclusive access to the StringBuilder object
					lock(logBuilder)
					{
						writer.Write(logBuilder.ToString());
						logBuilder.Length = 0; //clear existing buffer
					}
				}
			}
		}

		/// <summary>
		/// Logs thread exceptions to the alternative logging system
		/// </summary>
		/// <param name="dir">Directory</param>
		/// <param name="ex">Exception</param>
		private static void LogError(string dir, Exception ex)
		{
			try
			{
				// Uses the same yyyy.MM.dd prefix as the main log; any failure here is swallowed
				// so error logging never throws.
				using (var errLog = new StreamWriter(Path.Combine(dir, string.Format("{0} - logErrors.log", DateTime.Now.ToString("yyyy.MM.dd"))), true))
				{
					errLog.WriteLine(ex.Message);
					errLog.WriteLine(ex.StackTrace);
				}
			}
			catch
			{
			}
		}
	}
}
