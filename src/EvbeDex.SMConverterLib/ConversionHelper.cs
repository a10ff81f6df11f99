/*
 * Reads the license agreement text embedded in this assembly once and caches it in a static field,
 * so later calls skip the resource read.
 */
using System;
using System.IO;
using EvbeDex.ZallaLio.MailStore;


namespace EvbeDex.SMConverterLib
{
	/// <summary>
	/// A helper class for the import conversion tool.
	/// </summary>
	public class ConversionHelper
	{
		private static string licenseAgreementText = null;

		public static string GetLicenseAgreementText()
		{
			if ( licenseAgreementText == null )
			{
				try
				{
					System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EvbeDex.SMConverterLib.licenseAgreement.txt");
					using ( StreamReader sr = new StreamReader(stream) )
					{
						licenseAgreementText = sr.ReadToEnd().Trim();
					}
				}
				catch
				{
					// Any failure, including a missing resource whose null stream makes the
					// StreamReader throw, caches an empty string, so the read is never retried.
					licenseAgreementText = "";
				}
			}
			return licenseAgreementText;
		}
	}
}
