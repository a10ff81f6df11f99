/*
 * Stores per-hour mail traffic counters in one binary file per month and reads them back over date
 * ranges. StatHeader describes the file layout: a 602-byte header of type/offset pairs, then one
 * block per statistic type, each holding 31 days × 24 hours of 8-byte totals. StatWriter keeps the
 * current hour's running totals in a StatData, rewrites that hour's slot after each message, and
 * adds missing blocks when a write needs them. StatReader opens one month's file and sums the
 * slots between two day/hour points, and ReadRange chains readers across months. Both compute a
 * slot as block start + (day − 1) × 192 + hour × 8, and both name files yyyyMM.stat in the given
 * directory.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Globalization;

namespace EvbeDex.ZallaLio.MailStore
{
	/// <summary>
	/// StatItem is an item which represents information on a certain type of stat
	/// within a stat file
	/// </summary>
	public class StatItem
	{
		private StatisticDataType type;
		/// <summary>
		/// Byte position in the stat file where this type's block begins.
		/// </summary>
		private int offset = 0;

		public StatisticDataType Type { get { return this.type; } }
		public int Offset { get { return this.offset; } }

		public StatItem(StatisticDataType type, int offset)
		{
			this.type = type;
			this.offset = offset;
		}
	}
	
	/// <summary>
	/// StatHeader holds the list of stat items of a stat file, stored as
	/// 2 byte keys and 4 byte values (block position specifiers)
	/// </summary>
	public class StatHeader
	{
		/// <summary>
		/// Two bytes for the item count plus room for 100 entries of a 2-byte key and a 4-byte
		/// offset: 2 + 100 × 6 = 602. StatReader.ToString also dumps exactly this many entries.
		/// </summary>
		public const int headerSize = 602;
		/// <summary>
		/// Indexed by the numeric value of StatisticDataType, so only values 0 to 4 have a size;
		/// any other value throws IndexOutOfRangeException in GetBlockSize. 5952 = 31 days × 24
		/// hours × 8 bytes. Index 0 has size 0, and Load rejects key 0.
		/// </summary>
		private static int[] blockSizes = {0, 5952, 5952, 5952, 5952};
		/// <summary>
		/// StatItem entries in file order. GetNextBlockStart relies on the last entry being the
		/// block that ends furthest into the file.
		/// </summary>
		private ArrayList items = new ArrayList();

		public ArrayList Items { get { return this.items; } }

		/// <summary>
		/// Appends the type after the current last block. It does not check for duplicates and
		/// writes nothing to a file, so callers must also zero-fill the block and call Write.
		/// </summary>
		public void AddItem(StatisticDataType statType)
		{
			int nextBlock = GetNextBlockStart();
			items.Add(new StatItem(statType, nextBlock));
		}

		/// <summary>
		/// Linear scan in which a later entry for the same type overrides an earlier one. The
		/// result -1 means the type has no block, and both GetFilePosition methods pass that on to
		/// their callers.
		/// </summary>
		public int GetBlockStart(StatisticDataType statType)
		{
			int blockStart = -1;
			foreach (StatItem item in items)
			{
				if (statType == item.Type)
					blockStart = item.Offset;
			}

			return blockStart;
		}

		/// <summary>
		/// With no items, the first block starts right after the header at 602. After one 5952-byte
		/// block the next starts at 6554, and after two at 12506.
		/// </summary>
		public int GetNextBlockStart()
		{
			// all block types are of same size... blocks are 5952 bytes.
			int nextBlock = headerSize;
			if (items.Count > 0)
			{
				StatItem lastItem = (StatItem)items[items.Count - 1];
				nextBlock = lastItem.Offset + GetBlockSize(lastItem.Type);
			}

			return nextBlock;
		}

		/// <summary>
		/// Uses FileMode.Open, so a missing file throws FileNotFoundException. The StatReader
		/// constructor lets that exception reach its caller.
		/// </summary>
		public void Load(string filePath)
		{
			FileStream statFile = null;
			BinaryReader binReader = null;

			try
			{
				statFile = File.Open(filePath, FileMode.Open);
				binReader = new BinaryReader(statFile);

				Load(binReader);
			}
			finally
			{
				// Closing the BinaryReader also closes its stream, so the stream is closed
				// directly only when the reader was never created.
				if (binReader != null)
					binReader.Close();
				else if (statFile != null)
					statFile.Close();
			}
		}

		/// <summary>
		/// Replaces the in-memory items with the header found at the start of the stream. The
		/// stream is left positioned after the last entry read.
		/// </summary>
		public void Load(BinaryReader binReader)
		{
			int key = -1;
			int value = 0;

			// Seeking to the start lets a reader be passed in at any position, such as one
			// StatWriter has just opened.
			binReader.BaseStream.Seek(0, SeekOrigin.Begin);
			items.Clear();

			// Read number of items in the header
			int itemCount = binReader.ReadInt16();

			for (int ix = 0; ix < itemCount; ix++)
			{
				key = binReader.ReadInt16();
				value = binReader.ReadInt32();

				// Key 0 has no block size, so it is rejected. In a file built by CreateNewStatFile
				// the unused entries are zero padding, so a count larger than the stored entries
				// ends here.
				if (key == 0)
					throw new Exception("Bad stat file header. Item type does not exist.");

				items.Add(new StatItem((StatisticDataType)key, value));
			}
		}

		/// <summary>
		/// Writes the count and every entry from offset 0. Bytes after the last entry are left as
		/// they are, which keeps the zero padding CreateNewStatFile wrote. The 602-byte header has
		/// room for 100 entries.
		/// </summary>
		public void Write(BinaryWriter binWriter)
		{
			binWriter.BaseStream.Seek(0, SeekOrigin.Begin);
			binWriter.Write((short)items.Count);

			foreach (StatItem item in items)
			{
				binWriter.Write((short)item.Type);
				binWriter.Write(item.Offset);
			}
		}

		public static int GetBlockSize(StatisticDataType statType) { return blockSizes[(int)statType]; }
	}


	/// <summary>
	/// Read-only view of one month's file. The header is loaded once in the constructor, and its
	/// offsets are used for every later read.
	/// </summary>
	public class StatReader
	{
		private int year;
		private int month;
		private StatHeader header;
		private string filePath;
		private string directory;

		public StatReader(string directory, int year, int month)
		{
			// make sure that the year is x > 2001 and < CurrentYear
			DateTime currentDateTime = DateTime.Now;

			// The year must be after 2001 and not in the future, and the month must be 1 to 12.
			// The file must also exist, because the header is loaded below.
			if (year <= 2001 || year > currentDateTime.Year || month < 1 || month > 12)
				throw new Exception("Year or month fields are out of bounds. 2001 <= year <= current year. 1 <= month <= 12.");

			this.year = year;
			this.month = month;
			// A trailing backslash is added when missing so the file name can be appended
			// directly.
			this.directory = directory.EndsWith("\\") ? directory : directory + "\\";
			
			// create the file name
			filePath = string.Format("{0}{1}{2:00}.stat",this.directory,year, month);

			// The name is the year followed by a two-digit month, e.g. year 2004 and month 3 give
			// 200403.stat, the same name StatWriter.GetFilePath produces. Loading throws if that
			// file is missing.
			header = new StatHeader();
			header.Load(filePath);
		}

		/// <summary>
		/// Debug dump: the raw header as 100 key/offset pairs, ten per line, then each header
		/// item's block as 31 rows of 24 values.
		/// </summary>
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			FileStream binFile = null;
			BinaryReader binReader = null;

			if (!File.Exists(filePath))
				return "File does not exist";

			try
			{
				binFile = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read);
				binReader = new BinaryReader(binFile);

				str.Append("***** HEADER *****\r\n\r\n");
				str.AppendFormat("{0} items\r\n", binReader.ReadInt16());

				// Always prints 100 entries, the header's full capacity, whatever the item count
				// just printed.
				for (int ix = 0; ix < 100; ix++)
				{
					if (ix % 10 == 0)
						str.Append("\r\n");

					str.AppendFormat("[{0,-2},{1,-7}]  ", binReader.ReadInt16(), binReader.ReadInt32());
				}

				str.Append("\r\n\r\n");

				// Blocks are read back to back from the end of the header, in header order. This
				// matches the layout AddItem builds, where each block follows the previous one.
				binReader.BaseStream.Seek(StatHeader.headerSize, SeekOrigin.Begin);

				foreach (StatItem item in header.Items)
				{
					str.AppendFormat("***** {0} *****\r\n\r\n", item.Type.ToString());

					// 31 × 24 reads of 8 bytes consume exactly one 5952-byte block.
					for (int day = 1; day <= 31; day++)
					{
						for (int hour = 0; hour < 24; hour++)
						{
							str.AppendFormat(" {0,-7}", binReader.ReadInt64());
						}

						str.Append("\r\n");
					}

					str.Append("\r\n");
				}
			}
			finally
			{
				if (binReader != null)
					binReader.Close();
				else if (binFile != null)
					binFile.Close();
			}

			return str.ToString();
		}

		/// <summary>
		/// Both dates must fall in this reader's month. Only their day and hour are used, so
		/// minutes and seconds are ignored.
		/// </summary>
		public StatData Read(DateTime dateStart, DateTime dateEnd)
		{
			if (dateStart > dateEnd)
				throw new Exception("The dateStart parameter must be earlier then the dateEnd parameter.");

			if (dateStart.Year != this.year || dateStart.Month != this.month || dateEnd.Year != this.year || dateEnd.Month != this.month)
				throw new Exception("A date parameter is outside the search range.");

			return Read(dateStart.Day, dateStart.Hour, dateEnd.Day, dateEnd.Hour);
		}

		/// <summary>
		/// Sums every hourly slot from (dayStart, hourStart) to (dayEnd, hourEnd), both ends
		/// included. For example, day 3 hour 22 to day 4 hour 1 sums hours 22 and 23 of day 3 and
		/// hours 0 and 1 of day 4.
		/// </summary>
		public StatData Read(int dayStart, int hourStart, int dayEnd, int hourEnd)
		{
			StatData totalStats = new StatData();
			StatData curStats;
			int currentDay;
			int currentHour;
			int offset;
			BinaryReader binReader = null;
			FileStream binFile = null;

			if (dayStart > dayEnd || (dayStart == dayEnd && hourStart > hourEnd))
				throw new Exception("The start day/hour parameters must be earlier then the end day/hour parameters.");

			currentDay = dayStart;
			currentHour = hourStart;

			try
			{
				// Opened with FileShare.Read, so other readers may share the file while this loop
				// runs.
				binFile = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				binReader = new BinaryReader(binFile);

				// read through the blocks and add the numbers
				while (currentDay < dayEnd || (currentDay == dayEnd && currentHour <= hourEnd))
				{
					curStats = new StatData();
					// A type with no block in the header leaves its counter at zero instead of
					// failing.
					offset = GetFilePosition(currentDay, currentHour, StatisticDataType.BytesReceived);
					if (offset != -1)
					{
						binReader.BaseStream.Seek(offset, SeekOrigin.Begin);
						curStats.bytesReceived = binReader.ReadInt64();
					}

					offset = GetFilePosition(currentDay, currentHour, StatisticDataType.BytesSent);
					if (offset != -1)
					{
						binReader.BaseStream.Seek(offset, SeekOrigin.Begin);
						curStats.bytesSent = binReader.ReadInt64();
					}

					offset = GetFilePosition(currentDay, currentHour, StatisticDataType.MessagesReceived);
					if (offset != -1)
					{
						binReader.BaseStream.Seek(offset, SeekOrigin.Begin);
						curStats.messagesReceived = binReader.ReadInt64();
					}

					offset = GetFilePosition(currentDay, currentHour, StatisticDataType.MessagesSent);
					if (offset != -1)
					{
						binReader.BaseStream.Seek(offset, SeekOrigin.Begin);
						curStats.messagesSent = binReader.ReadInt64();
					}

					// The + operator returns a new StatData, so totalStats is replaced rather than
					// changed in place.
					totalStats += curStats;

					// increment the hour
					if (++currentHour > 23)
					{
						// Past hour 23 the walk moves to hour 0 of the next day. Days beyond the
						// month's real length still lie inside the 31-day block.
						currentHour = 0;

						// increment the day (it is okay to do this for month days outside of 
						// the proper range.
						++currentDay;
					}
				}
			}
			finally
			{

				if (binReader != null)
					binReader.Close();
				else if (binFile != null)
					binFile.Close();
			}

			return totalStats;
		}

		/// <summary>
		/// Each day spans 24 × 8 = 192 bytes. Example: a block starting at 602, day 2, hour 5 gives
		/// 602 + 1 × 192 + 5 × 8 = 834.
		/// </summary>
		private int GetFilePosition(int day, int hour, StatisticDataType statType)
		{
			int baseOffset = header.GetBlockStart(statType);
			if (baseOffset == -1)
				return -1;

			int hourOffset = hour * 8;
			int dayOffset = (day - 1) * 192;

			return baseOffset + dayOffset + hourOffset;
		}

		/// <summary>
		/// Sums stats between two dates that may span months, opening one StatReader per month. A
		/// month whose reader fails, for example because its file is missing or its year is out of
		/// bounds, adds zero instead of stopping the range.
		/// </summary>
		public static StatData ReadRange(string directory, DateTime dateStart, DateTime dateEnd)
		{
			StatData stats = new StatData();
			StatData tmpStats = new StatData();
			
			if (dateStart > dateEnd)
				throw new Exception("dateStart parameter must be earlier then dateEnd parameter.");

			// When both dates fall in one month, a single reader covers the whole range, and a
			// failure returns all zeros.
			if (dateStart.Year == dateEnd.Year && dateStart.Month == dateEnd.Month)
			{
				// we were given a single month to search
				try
				{
					StatReader statReader = new StatReader(directory, dateStart.Year, dateStart.Month);
					stats = statReader.Read(dateStart, dateEnd);
				}
				catch {}	

				return stats;
			}

			// we were given a date range containing multiple months
			for (DateTime currentDate = dateStart;; currentDate = currentDate.AddMonths(1))
			{
				// The first pass reads from dateStart to the end of its month. Each middle month
				// is read whole. The pass that reaches dateEnd's month reads from that month's
				// start to dateEnd and ends the loop. Months are compared by year and month only,
				// so the day AddMonths lands on does not matter.
				tmpStats = new StatData();

				if (currentDate == dateStart)
				{
					try
					{
						StatReader statReader = new StatReader(directory, dateStart.Year, dateStart.Month);
						DateTime monthEnd = GetMonthEnd(dateStart);
						tmpStats = statReader.Read(dateStart, monthEnd);
					}
					catch {}

					stats += tmpStats;					
				}
				else if (currentDate.Year < dateEnd.Year || (currentDate.Year == dateEnd.Year && currentDate.Month < dateEnd.Month))
				{
					try
					{
						StatReader statReader = new StatReader(directory, currentDate.Year, currentDate.Month);
						DateTime monthStart = GetMonthStart(currentDate);
						DateTime monthEnd = GetMonthEnd(currentDate);
						tmpStats = statReader.Read(monthStart, monthEnd);
					}
					catch {}

					stats += tmpStats;
				}
				else
				{
					try
					{
						StatReader statReader = new StatReader(directory, dateEnd.Year, dateEnd.Month);
						DateTime monthStart = GetMonthStart(dateEnd);
						tmpStats = statReader.Read(monthStart, dateEnd);
					}
					catch {}

					stats += tmpStats;
					break;
				}
			}

			return stats;
		}

		private static DateTime GetMonthEnd(DateTime date)
		{
			// Builds month/day/year text and parses it with the invariant culture. For a 30-day
			// month this gives day 30, hour 23, so the last hour of the month is included.
			return DateTime.Parse(string.Format("{0}/{1}/{2} 23:01",date.Month, DateTime.DaysInMonth(date.Year, date.Month), date.Year), CultureInfo.InvariantCulture);
		}

		private static DateTime GetMonthStart(DateTime date)
		{
			// Day 1, hour 0 of the date's month; Read drops the minute.
			return DateTime.Parse(string.Format("{0}/1/{1} 00:01",date.Month, date.Year), CultureInfo.InvariantCulture);	
		}
	}

	/// <summary>
	/// Keeps the current hour's totals in traffic and writes them to this month's file after each
	/// update. statLockObj serializes the updates and the file writes.
	/// </summary>
	public class StatWriter
	{
		/// <summary>
		/// Running totals for the hour of lastWriteDate. Each write stores these totals, not
		/// increments, into the hour's slot.
		/// </summary>
		private StatData traffic = null;
		/// <summary>
		/// Starts at construction time so the constructor can load the current hour's stored
		/// totals. Each write then updates it, and the next update compares against it to detect an
		/// hour change.
		/// </summary>
		private DateTime lastWriteDate = DateTime.Now;
		private string directory = "";
		/// <summary>
		/// Layout of the current month's file. Every offset StatWriter computes comes from it, and
		/// CreateNewStatFile replaces it.
		/// </summary>
		private StatHeader currentHeader = new StatHeader();
		/// <summary>
		/// Only WriteTest creates a file with these blocks. Files made by the write paths start
		/// with no blocks and get them as writes need them.
		/// </summary>
		private StatisticDataType[] defaultTypes = 
			{StatisticDataType.BytesReceived, 
				StatisticDataType.BytesSent, 
				StatisticDataType.MessagesReceived, 
				StatisticDataType.MessagesSent};
		private object statLockObj = new object();

		public StatData Traffic { get { return traffic; } }

		/// <summary>
		/// Creates the directory when missing. For the current month it either starts a new file
		/// with an empty header, or loads the existing header and resumes from the totals already
		/// stored for this hour. A restart within the hour therefore keeps counting from the stored
		/// values.
		/// </summary>
		public StatWriter(string directory)
		{
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			this.directory = directory.EndsWith("\\") ? directory : directory + "\\";
			string filePath = GetFilePath(DateTime.Now);

			FileStream statFile = null;
			BinaryReader binReader = null;

			if (!File.Exists(filePath))
			{
				// create a new stat file with all of the current types
				CreateNewStatFile(filePath);
				traffic = new StatData();
			}
			else
			{
				// the file exists.  Read the header, and the current value stats, if any.
				try
				{
					statFile = File.Open(filePath, FileMode.Open);
					binReader = new BinaryReader(statFile);

					currentHeader.Load(binReader);
				}
				finally
				{
					if (binReader != null)
						binReader.Close();
					else if (statFile != null)
						statFile.Close();
				}

				// Note: By reading from statfile blocks into statData object AFTER reading the header,
				// we ensure that the block has been created
				traffic = Read(lastWriteDate);
			}
		}

		public void MessageReceived(int size)
		{
			lock (statLockObj)
			{
				// A write in a different hour, day, month or year than the last one starts the
				// hour over. Reset clears all four counters because sent and received share one
				// StatData.
				if (lastWriteDate.Hour != DateTime.Now.Hour || lastWriteDate.Day != DateTime.Now.Day ||
					lastWriteDate.Month != DateTime.Now.Month || lastWriteDate.Year != DateTime.Now.Year)
					traffic.Reset();

				traffic.bytesReceived += size;
				traffic.messagesReceived += 1;

				// The lock is held here, and C# locks are re-entrant for the same thread, so the
				// nested locks in WriteReceived and AddStatItem do not block.
				WriteReceived();
			}
		}

		/// <summary>
		/// Batch form of MessageReceived: adds many bytes and messages under one lock with one
		/// write.
		/// </summary>
		public void MessagesReceived(long bytesReceived, int messagesReceived)
		{
			lock (statLockObj)
			{
				if (lastWriteDate.Hour != DateTime.Now.Hour || lastWriteDate.Day != DateTime.Now.Day ||
					lastWriteDate.Month != DateTime.Now.Month || lastWriteDate.Year != DateTime.Now.Year)
					traffic.Reset();

				traffic.bytesReceived += bytesReceived;
				traffic.messagesReceived += messagesReceived;

				WriteReceived();
			}
		}

		/// <summary>
		/// Mirrors MessageReceived but updates and writes only the sent pair of counters.
		/// </summary>
		public void MessageSent(int size)
		{
			lock (statLockObj)
			{
				if (lastWriteDate.Hour != DateTime.Now.Hour || lastWriteDate.Day != DateTime.Now.Day ||
					lastWriteDate.Month != DateTime.Now.Month || lastWriteDate.Year != DateTime.Now.Year)
					traffic.Reset();

				traffic.bytesSent += size;
				traffic.messagesSent += 1;

				WriteSent();
			}
		}

		public void MessagesSent(long bytesSent, int messagesSent)
		{
			lock (statLockObj)
			{
				if (lastWriteDate.Hour != DateTime.Now.Hour || lastWriteDate.Day != DateTime.Now.Day ||
					lastWriteDate.Month != DateTime.Now.Month || lastWriteDate.Year != DateTime.Now.Year)
					traffic.Reset();

				traffic.bytesSent += bytesSent;
				traffic.messagesSent += messagesSent;

				WriteSent();
			}
		}

		/// <summary>
		/// Fills a fixed test month with synthetic values for every hour: 1000 bytes received, 500
		/// bytes sent, the day number as messages received, and 29 minus the day as messages sent.
		/// Totals over any range can then be checked by hand.
		/// </summary>
		public void WriteTest()
		{
			DateTime testDate = DateTime.Parse("2/1/2003 00:03");

			// Write a test file

			string filePath = GetFilePath(testDate);
			StatHeader testHeader = new StatHeader();
			int position;

			FileStream statFile = null;
			BinaryWriter binWriter = null;
			// The test month's offsets come from its own header; the live header is put back
			// afterwards, since making the file replaces it.
			StatHeader liveHeader = currentHeader;

			lock (statLockObj)
			{
				try
				{
					// make sure the file exists, with a block for each default type
					if (!File.Exists(filePath) && !CreateNewStatFile(filePath, defaultTypes))
						throw new Exception("Failed to create stat file '" + filePath + "'");

					testHeader.Load(filePath);
					currentHeader = testHeader;
					statFile = File.OpenWrite(filePath);
					binWriter = new BinaryWriter(statFile);

					// Steps hour by hour until AddHours carries the date into the next month.
					while (testDate.Month == 2)
					{
						position = GetFilePosition(testDate.Day, testDate.Hour, StatisticDataType.BytesReceived);
						binWriter.Seek(position, SeekOrigin.Begin);
						binWriter.Write((long)1000);

						position = GetFilePosition(testDate.Day, testDate.Hour, StatisticDataType.BytesSent);
						binWriter.Seek(position, SeekOrigin.Begin);
						binWriter.Write((long)500);

						position = GetFilePosition(testDate.Day, testDate.Hour, StatisticDataType.MessagesReceived);
						binWriter.Seek(position, SeekOrigin.Begin);
						binWriter.Write((long)testDate.Day);

						position = GetFilePosition(testDate.Day, testDate.Hour, StatisticDataType.MessagesSent);
						binWriter.Seek(position, SeekOrigin.Begin);
						binWriter.Write((long)(29 - testDate.Day));

						testDate = testDate.AddHours(1);
					}
				}
				finally
				{
					if (binWriter != null)
						binWriter.Close();
					else if (statFile != null)
						statFile.Close();
					currentHeader = liveHeader;
				}
			}
		}

		/// <summary>
		/// Adds a zero-filled block for a type missing from the current month's file, then rewrites
		/// the header. If the type is already present, or the file does not exist, nothing changes.
		/// </summary>
		public void AddStatItem(StatisticDataType statType)
		{
			// Check the header for the existence of this stat type
			foreach (StatItem item in currentHeader.Items)
			{
				if (statType == item.Type)
					return;
			}

			string filePath = GetFilePath(DateTime.Now);
			FileStream statFile = null;
			BinaryWriter binWriter = null;

			lock (statLockObj)
			{
				try
				{
					if (File.Exists(filePath))
					{
						statFile = File.Open(filePath, FileMode.Open);
						binWriter = new BinaryWriter(statFile);

						// Stat type is not available in this file yet, so add it
						int nextBlockStart = currentHeader.GetNextBlockStart();
						int nextBlockSize = StatHeader.GetBlockSize(statType);
						binWriter.Seek(nextBlockStart, SeekOrigin.Begin);

						// Write block with 0 values
						for (int ix = 0; ix < nextBlockSize; ix++)
							binWriter.Write((byte)0);

						// Write new header
						currentHeader.AddItem(statType);
						// AddItem computes the same offset that was just filled, because both
						// steps use GetNextBlockStart on the same header.
						currentHeader.Write(binWriter);
					}
				}
				finally
				{
					if (binWriter != null)
						binWriter.Close();
					else if (statFile != null)
						statFile.Close();
				}
			}
		}

		/// <summary>
		/// Stores the received pair for the current hour. When the file lacks these blocks, for
		/// example a new month's empty file, it first adds BytesReceived and MessagesReceived
		/// blocks.
		/// </summary>
		private void WriteReceived()
		{
			DateTime now = DateTime.Now;
			lastWriteDate = now;
			string filePath = GetFilePath(now);
			// A new month's file is made first, since making it empties the header the offsets
			// below are looked up in.
			if (!File.Exists(filePath) && !CreateNewStatFile(filePath))
				throw new Exception("Failed to create stat file '" + filePath + "'");
			int bytesReceivedPos = GetFilePosition(now.Day, now.Hour, StatisticDataType.BytesReceived);
			int messagesReceivedPos = GetFilePosition(now.Day, now.Hour, StatisticDataType.MessagesReceived);
			FileStream statFile = null;
			BinaryWriter binWriter = null;

			// Both types are added here together, and AddStatItem skips whichever one already
			// exists.
			if (bytesReceivedPos == -1)
			{
				AddStatItem(StatisticDataType.BytesReceived);
				AddStatItem(StatisticDataType.MessagesReceived);

				// Now positions can be found
				bytesReceivedPos = GetFilePosition(now.Day, now.Hour, StatisticDataType.BytesReceived);
				messagesReceivedPos = GetFilePosition(now.Day, now.Hour, StatisticDataType.MessagesReceived);
			}

			lock (statLockObj)
			{
				try
				{
					statFile = File.OpenWrite(filePath);
					binWriter = new BinaryWriter(statFile);

					// The stored value is overwritten with the hour's running total, so repeated
					// writes within an hour leave the latest total.
					binWriter.Seek(bytesReceivedPos, SeekOrigin.Begin);
					binWriter.Write(traffic.bytesReceived);
					binWriter.Seek(messagesReceivedPos, SeekOrigin.Begin);
					binWriter.Write(traffic.messagesReceived);
				}
				finally
				{
					if (binWriter != null)
						binWriter.Close();
					else if (statFile != null)
						statFile.Close();
				}
			}
		}

		/// <summary>
		/// Same steps as WriteReceived, applied to the BytesSent and MessagesSent blocks.
		/// </summary>
		private void WriteSent()
		{
			DateTime now = DateTime.Now;
			lastWriteDate = now;
			string filePath = GetFilePath(now);
			// A new month's file is made first, since making it empties the header the offsets
			// below are looked up in.
			if (!File.Exists(filePath) && !CreateNewStatFile(filePath))
				throw new Exception("Failed to create stat file '" + filePath + "'");
			int bytesSentPos = GetFilePosition(now.Day, now.Hour, StatisticDataType.BytesSent);
			int messagesSentPos = GetFilePosition(now.Day, now.Hour, StatisticDataType.MessagesSent);
			FileStream statFile = null;
			BinaryWriter binWriter = null;

			if (bytesSentPos == -1)
			{
				AddStatItem(StatisticDataType.BytesSent);
				AddStatItem(StatisticDataType.MessagesSent);

				// Now positions can be found
				bytesSentPos = GetFilePosition(now.Day, now.Hour, StatisticDataType.BytesSent);
				messagesSentPos = GetFilePosition(now.Day, now.Hour, StatisticDataType.MessagesSent);
			}

			lock (statLockObj)
			{
				try
				{
					statFile = File.OpenWrite(filePath);
					binWriter = new BinaryWriter(statFile);

					binWriter.Seek(bytesSentPos, SeekOrigin.Begin);
					binWriter.Write(traffic.bytesSent);
					binWriter.Seek(messagesSentPos, SeekOrigin.Begin);
					binWriter.Write(traffic.messagesSent);
				}
				finally
				{
					if (binWriter != null)
						binWriter.Close();
					else if (statFile != null)
						statFile.Close();
				}
			}
		}

		/// <summary>
		/// Returns zeros for a future date or a missing file. Offsets come from currentHeader, the
		/// layout of the writer's current month file.
		/// </summary>
		public StatData Read(DateTime date)
		{
			StatData stats = new StatData();
			string filePath = GetFilePath(date);

			// The future does not exist, therefore, neither does its statistics
			if (date > DateTime.Now)
				return stats;

			if (!File.Exists(filePath))
				return stats;

			int position = GetFilePosition(date.Day, date.Hour, StatisticDataType.BytesReceived);
			// Block offsets are at least 602, so this check only filters out -1 for a missing
			// block.
			if (position > 0)
				stats.bytesReceived = Read(position, filePath);

			position = GetFilePosition(date.Day, date.Hour, StatisticDataType.BytesSent);
			if (position > 0)
				stats.bytesSent = Read(position, filePath);

			position = GetFilePosition(date.Day, date.Hour, StatisticDataType.MessagesReceived);
			if (position > 0)
				stats.messagesReceived = Read(position, filePath);

			position = GetFilePosition(date.Day, date.Hour, StatisticDataType.MessagesSent);
			if (position > 0)
				stats.messagesSent = Read(position, filePath);

			return stats;
		}

		/// <summary>
		/// Opens the file read-only for this single 8-byte value and closes it again.
		/// </summary>
		private long Read(int position, string filePath)
		{
			long readVal = 0;
			FileStream statFile = null;
			BinaryReader binReader = null;

			try
			{
				statFile = File.OpenRead(filePath);
				binReader = new BinaryReader(statFile);
				binReader.BaseStream.Seek(position, SeekOrigin.Begin);
				readVal = binReader.ReadInt64();
			}
			finally
			{
				if (binReader != null)
					binReader.Close();
				else if (statFile != null)
					statFile.Close();
			}

			return readVal;
		}

		/// <summary>
		/// yyyyMM gives a four-digit year followed by a two-digit month, the same name StatReader
		/// builds.
		/// </summary>
		private string GetFilePath(DateTime date)
		{
			return string.Format("{0}{1}.stat", directory, date.ToString("yyyyMM"));
		}

		/// <summary>
		/// Same arithmetic as StatReader.GetFilePosition, but uses currentHeader.
		/// </summary>
		private int GetFilePosition(int day, int hour, StatisticDataType statType)
		{
			int baseOffset = currentHeader.GetBlockStart(statType);
			if (baseOffset == -1)
				return -1;

			int hourOffset = hour * 8;
			int dayOffset = (day - 1) * 192;

			return baseOffset + dayOffset + hourOffset;
		}

		/// <summary>
		/// Creates a file with a blank header and no blocks. AddStatItem adds blocks later.
		/// </summary>
		private bool CreateNewStatFile(string filePath)
		{
			return CreateNewStatFile(filePath, new StatisticDataType[0]);
		}

		/// <summary>
		/// Overwrites any file at filePath. currentHeader is replaced before the try, so the writer
		/// is left with an empty header even when creation fails.
		/// </summary>
		private bool CreateNewStatFile(string filePath, StatisticDataType[] typeArr)
		{
			FileStream statFile = null;
			BinaryWriter binWriter = null;
			bool success = true;

			currentHeader = new StatHeader();

			try
			{
				statFile = File.Create(filePath);
				binWriter = new BinaryWriter(statFile);

				// Write stat header, which is blank
				for (int ix = 0; ix < StatHeader.headerSize; ix++)
					binWriter.Write((byte)0);

				// Write stat blocks according to typeArr
				for (int ix = 0; ix < typeArr.Length; ix++)
				{
					// Each AddItem places its type right after the previous block, matching the
					// order in which the zero bytes are written.
					currentHeader.AddItem(typeArr[ix]);
					int blockSize = StatHeader.GetBlockSize(typeArr[ix]);

					for (int jx = 0; jx < blockSize; jx++)
						binWriter.Write((byte)0);
				}

				// Write filled out header
				currentHeader.Write(binWriter);
			}
			catch
			{
				// Any I/O error is reported as false, and the callers then throw with the file
				// path.
				success = false;
			}
			finally
			{
				if (binWriter != null)
					binWriter.Close();
				else if (statFile != null)
					statFile.Close();
			}

			return success;
		}
	}
}
