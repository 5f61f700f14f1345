namespace Heijden.DNS
{
	/// <summary>
	/// Answer Resource Record
	/// </summary>
	public class AnswerRR:RR
	{
		/// <summary>
		/// Constructor for AnswerRR
		/// </summary>
		/// <param name="br">RecordReader</param>
		public AnswerRR(RecordReader br) : base(br)
		{
		}
	}
}
