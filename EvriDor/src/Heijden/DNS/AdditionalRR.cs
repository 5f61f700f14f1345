namespace Heijden.DNS
{
    /// <summary>
    /// Additional Resource Record
    /// </summary>
    public class AdditionalRR:RR
    {
        /// <summary>
        /// Constructor for AdditionalRR
        /// </summary>
        /// <param name="br">RecordReader</param>
        public AdditionalRR(RecordReader br)
            : base(br)
        {
        }
    }
}
