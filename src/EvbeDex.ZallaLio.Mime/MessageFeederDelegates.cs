namespace EvbeDex.ZallaLio.Mime
{
	/// <summary>
	/// receives a message as buffers of bytes
	/// </summary>
	public delegate void MessageByteFeederDelegate ( byte[] buffer );

	/// <summary>
	/// receives a message line by line, without the line ends
	/// </summary>
	public delegate void MessageLineFeederDelegate ( ref string line );
}
