/*
 * Checks CEvvoFenFunctions' helper methods, one group per test: random strings, MD5, base64 text,
 * substring search, host name conversion, network lookups, and the date, time and error text. Most
 * calls are static; GetInnerstring, FirstIndexOf and GetSiteLiveIP run on the instance made for
 * each test.
 */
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
            // The upper bound is left out: 65 to 91 yields only A to Z, while 65 to 65 still gives
            // A.
            string text = CEvvoFenFunctions.GenerateRandomString(65, 91, 40);
            Assert.Equal(40, text.Length);
            Assert.All(text.ToCharArray(), c => Assert.InRange(c, 'A', 'Z'));
            Assert.Equal(new string('A', 5), CEvvoFenFunctions.GenerateRandomString(65, 65, 5));
            string wide = CEvvoFenFunctions.GenerateRandomString(48, 123, 2000);
            Assert.All(wide.ToCharArray(), c => Assert.InRange(c, '0', 'z'));
            // Over 2000 characters drawn from 48 to 122, at least one lies above _, so the draw
            // reaches the top part of the range.
            Assert.Contains(wide.ToCharArray(), c => c > '_');
        }

        [Fact]
        public void GetMD5IsUppercaseHexWithTheSaltInFront()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", CEvvoFenFunctions.GetMD5("abc", ""));
            // GetMD5 puts the salt in front of the text: abc with salt hashes the same as saltabc
            // with none.
            Assert.Equal(CEvvoFenFunctions.GetMD5("saltabc", ""), CEvvoFenFunctions.GetMD5("abc", "salt"));
        }

        [Fact]
        public void EncodeAndDecodeAreBase64OfUtf8()
        {
            Assert.Equal("w6ljb2xl", CEvvoFenFunctions.Encode("école"));
            Assert.Equal("école", CEvvoFenFunctions.Decode("w6ljb2xl"));
            Exception error = Assert.Throws<Exception>(() => CEvvoFenFunctions.Decode("not base64!"));
            Assert.StartsWith("Error in Decoding: ", error.Message);
        }

        [Fact]
        public void GetInnerstringAndFirstIndexOf()
        {
            Assert.Equal("inner", m_Functions.GetInnerstring("<b>inner</b>", "<b>", "</b>"));
            // When the end marker comes before the start marker, the result is empty rather than
            // an error.
            Assert.Equal("", m_Functions.GetInnerstring("</b>x<b>", "<b>", "</b>"));
            Assert.Equal("512", m_Functions.GetInnerstring("user=ann;quota=512;", "quota=", ";"));
            // The padded entry at index 1 already counts as a match for DBQ, so 1 is returned
            // before the exact entry at 2.
            Assert.Equal(1, m_Functions.FirstIndexOf(new[] { "a", " DBQ ", "DBQ" }, "DBQ"));
            Assert.Equal(-1, m_Functions.FirstIndexOf(new[] { "a", null, "DBQ" }, "DBQ"));
        }

        [Fact]
        public void IDNToPunyCodeKeepsAnHttpPrefixOnlyWhenGiven()
        {
            Assert.Equal("mail.example.com", CEvvoFenFunctions.IDNToPunyCode("Mail.Example.COM"));
            Assert.Equal("xn--bcher-kva.example", CEvvoFenFunctions.IDNToPunyCode("bücher.example"));
            Assert.Equal("http://mail.example.com", CEvvoFenFunctions.IDNToPunyCode("http://Mail.Example.COM/path"));
            Assert.Equal("bad host name", CEvvoFenFunctions.IDNToPunyCode("bad host name"));
        }

        [Fact]
        public void NetworkLookups()
        {
            Assert.Equal("127.0.0.1", m_Functions.GetSiteLiveIP("localhost"));
            // A host name that does not resolve gives an empty string.
            Assert.Equal("", m_Functions.GetSiteLiveIP("no-such-host.invalid"));
            Assert.StartsWith(Environment.MachineName, CEvvoFenFunctions.GetFQDN());

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(CEvvoFenFunctions.IsServerListening("127.0.0.1", port));
            // Stopping the listener frees the port, so the same port then reports not listening.
            listener.Stop();
            Assert.False(CEvvoFenFunctions.IsServerListening("127.0.0.1", port));
        }

        [Fact]
        public void DateTimeAndErrorText()
        {
            // The date is three two-digit parts with any separators; the time's first part is an
            // hour from 01 to 12.
            Assert.Matches(@"^\d\d\D\d\d\D\d\d$", CEvvoFenFunctions.GetFormattedCurrentDate());
            Assert.Matches(@"^(0[1-9]|1[0-2])-\d\d-\d\d$", CEvvoFenFunctions.GetFormattedCurrentTime());
            Assert.NotEqual("", CEvvoFenFunctions.GetErrorDescription(2));
            Assert.NotEqual("", CEvvoFenFunctions.GetOSVersion());
        }
    }
}
