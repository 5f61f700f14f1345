using System;
using System.Net;
using System.Net.Sockets;
using EvriDor;
using Xunit;

namespace Backend.Tests
{
    // Job 11: CEvvoFenFunctions utilities.
    public class UtilityTests
    {
        private readonly CEvvoFenFunctions m_Functions = new CEvvoFenFunctions();

        [Fact]
        public void GenerateRandomStringDrawsFromTheRange()
        {
            string text = CEvvoFenFunctions.GenerateRandomString(65, 91, 40);
            Assert.Equal(40, text.Length);
            Assert.All(text.ToCharArray(), c => Assert.InRange(c, 'A', 'Z'));
            Assert.Equal(new string('A', 5), CEvvoFenFunctions.GenerateRandomString(65, 65, 5));
        }
    }
}
