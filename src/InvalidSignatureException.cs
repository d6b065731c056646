using System;

namespace SelreDex.Crypto
{
    /// <summary>
    /// Throw a exeception when you verify a signature not match to the signing algorithm
    /// </summary>
    public class InvalidSignatureException: ApplicationException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InvalidSignatureException()
        : base("Invalid signature!!!")
        {}

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="error"></param>
        public InvalidSignatureException(string error)
        : base(error)
        {}
    }
}
