/*
 * Appends error reports to conversionLog.txt in the working directory; the first write in each
 * instance truncates the file, and the lock keeps concurrent writes from interleaving.
 */
using System.IO;

namespace EvbeDex.SMConverterLib.MailMax4_8SE
{
	public class ConversionLogger
	{
		private bool firstWrite = true;
		private object writeLockObj = new object();

		public void Write(string name, string message, string details)
		{
			StreamWriter w = null;
			lock(writeLockObj)
			{
				try
				{
					if (firstWrite)
					{
						w = new StreamWriter("conversionLog.txt", false);
						firstWrite = false;
					}
					else
					{
						w = new StreamWriter("conversionLog.txt", true);
						// A blank line separates each report from the one before it; any write
						// failure is swallowed.
						w.WriteLine("");
					}
					w.WriteLine(name);
					w.WriteLine(message);
					w.WriteLine(details);
				}
				catch
				{
				}
				finally
				{
					if (w != null)
					{
						w.Close();
					}
				}
			}
		}
	}
}
