// Stand-in for the maker's HCAdminLib COM component (password coding). There is no COM here and,
// by the owner's rule, no working coder: this is the type only, and both calls refuse.
using System;

namespace HCAdminLib
{
	internal class AuthenticationClass
	{
		public string Encrypt(string szText, string szSNum, short sType)
		{
			throw new NotSupportedException("The HCAdminLib COM component is not available");
		}

		public string Decrypt(string szText, string szSNum, short sType)
		{
			throw new NotSupportedException("The HCAdminLib COM component is not available");
		}
	}
}
