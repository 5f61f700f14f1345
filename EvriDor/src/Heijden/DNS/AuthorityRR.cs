namespace Heijden.DNS
{
    /// <summary>
    /// Authority Resource Record
    /// </summary>
    public class AuthorityRR : RR
    {
        /// <summary>
        /// Constructor for AuthorityRR
        /// </summary>
        /// <param name="br">RecordReader</param>
        public AuthorityRR(RecordReader br)
            : base(br)
        {
        }
    }
}
