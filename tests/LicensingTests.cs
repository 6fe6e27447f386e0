/*
 * Tests the licensing primitives in memory: fingerprint comparison, salted string encryption, and
 * the XML round trip of a transfer ticket built from a DataRow. Print computes a fingerprint from
 * three identifiers, so tests can vary one or two of them.
 */
using System.Data;
using DALVALIA.Licensing;
using Xunit;

namespace telriNo.Tests
{
    public class LicensingTests
    {
        static DALVALIALicenseFingerprint Print(string board, string bios, string cpu)
        {
            var p = new DALVALIALicenseFingerprint { BoardIdent = board, BiosIdent = bios, ProcessorIdent = cpu };
            p.ComputeFingerprint();
            return p;
        }

        [Fact]
        public void Fingerprint_EqualsNeedsTwoOfThree_IdenticNeedsAll()
        {
            var a = Print("board", "bios", "cpu");
            var newCpu = Print("board", "bios", "other cpu");
            var newCpuAndBios = Print("board", "other bios", "other cpu");
            // One changed identifier out of three still counts as Equals, but not as Identic.
            Assert.True(a.Equals(newCpu));
            Assert.False(a.Identic(newCpu));
            // Two changed identifiers break Equals.
            Assert.False(a.Equals(newCpuAndBios));
        }

        [Fact]
        public void Crypt_RoundTripWithSalt()
        {
            // Non-ASCII letters check that the round trip keeps characters outside ASCII.
            var text = "Pipename-äöü 42";
            new Crypt("a-long-salt").EnCrypt(ref text);
            Assert.NotEqual("Pipename-äöü 42", text);
            // Encrypting uses the instance's salt, decrypting a static call with the same salt.
            // Both replace the string through ref.
            Crypt.DeCrypt(ref text, "a-long-salt");
            Assert.Equal("Pipename-äöü 42", text);
        }

        [Fact]
        public void TransferTicket_FromDataRow_SerializesAndReadsBack()
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(long));
            table.Columns.Add("Name", typeof(string));
            var row = table.Rows.Add(7L, "Kunde");

            var xml = Xml.SerializeObject(new DALVALIALicenseTransferTicket(row));
            var back = Xml.SerializeFromString<DALVALIALicenseTransferTicket>(xml);

            // ID is expected to come from the row's "ID" column, and other columns to be reachable
            // by name.
            Assert.Equal(7, back.ID);
            Assert.Equal("Kunde", back.GetValue("Name"));
        }
    }
}
