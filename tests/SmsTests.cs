/*
 * Checks SMS handling at two levels: PDUCoding and PDU_DeCoding turn hex PDU strings into sender,
 * text, time, coding and concatenation header and back, and SMS is driven end to end against a
 * Python script that plays a GSM modem. Each modem test gets its own temporary folder, which holds
 * the port, the file the script writes sent PDUs to, and an inbox folder it watches. Inbox files
 * are written under a .tmp name and then moved to a .pdu name, so each appears in the inbox
 * complete in one step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Alritia.Sylenex;
using Xunit;

namespace Sylenex.Tests
{
    public class SmsCodecTests
    {
        [Fact]
        public void DecodesSevenBitAndUcs2DeliverPdus()
        {
            PDUCoding codec = new PDUCoding();
            // The decoder returns its results through ref parameters, so these variables are
            // reused and overwritten by every call below; their first values only make them
            // definitely assigned.
            string phone = "", text = "", sIndex = "", udh = "";
            DateTime time = DateTime.MinValue;
            // Starting from UCS2 gives the Bit7 assertion meaning: it passes only if the decoder
            // overwrote the value.
            PDUCoding.GSMCode code = PDUCoding.GSMCode.UCS2;

            // The asserts give the sender without a plus, the 7-bit text, its timestamp, and an
            // empty udh when the PDU has no concatenation header.
            Assert.True(codec.DecodingMsg("07917283010010F5040BC87238880900F10000993092516195800AE8329BFD4697D9EC37", ref phone, ref text, ref time, ref code, ref sIndex, ref udh));
            Assert.Equal("27838890001", phone);
            Assert.Equal("hellohello", text);
            Assert.Equal(new DateTime(1999, 3, 29, 15, 16, 59), time);
            Assert.Equal(PDUCoding.GSMCode.Bit7, code);
            Assert.Equal("", udh);

            // This call reuses the ref variables; here the sender comes back with a leading plus
            // and the text is in UCS2.
            Assert.True(codec.DecodingMsg("0891683108200505F0040D91683119325476F8000862108151421523044F60597D", ref phone, ref text, ref time, ref code, ref sIndex, ref udh));
            Assert.Equal("+8613912345678", phone);
            Assert.Equal("你好", text);
            Assert.Equal(PDUCoding.GSMCode.UCS2, code);

            // Input that is not hex must make DecodingMsg return false rather than throw.
            Assert.False(codec.DecodingMsg("0891ZZ", ref phone, ref text, ref time, ref code, ref sIndex, ref udh));
        }

        [Fact]
        public void ReadsTheConcatenationHeaderOfAPart()
        {
            string phone = "", text = "", sIndex = "", udh = "";
            DateTime time = DateTime.MinValue;
            PDUCoding.GSMCode code = PDUCoding.GSMCode.UCS2;
            // The header comes back as hex in udh, and the part number comes back as the string in
            // sIndex.
            Assert.True(new PDUCoding().DecodingMsg("00440D91683119325476F80000621081514215230C050003A40202EE6F399B0C", ref phone, ref text, ref time, ref code, ref sIndex, ref udh));
            Assert.Equal("world", text);
            Assert.Equal("050003A40202", udh);
            Assert.Equal("2", sIndex);
        }

        [Fact]
        public void EncodesSubmitPdusInSevenBitOrUcs2()
        {
            PDU_DeCoding encoder = new PDU_DeCoding();
            // nLength is read after each call, so it holds the length for the latest PDU only; the
            // first case passes an empty SMSC number, the second a SMSC number and a recipient
            // without a plus.
            Assert.Equal("0011000D91683119325476F80000AA05E8329BFD06", encoder.smsDecodedsms("", "+8613912345678", "hello"));
            Assert.Equal(20, encoder.nLength);
            Assert.Equal("0891683108200505F011000B813119325476F80008AA044F60597D", encoder.smsDecodedsms("+8613800250500", "13912345678", "你好"));
            Assert.Equal(18, encoder.nLength);
        }
    }

    /// <summary>
    /// SMS on the GSM modem stand-in (stubs/gsm_modem.py on a pseudo-terminal).
    /// </summary>
    public class SmsModemTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test its own port,
        /// sent file and inbox.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sylenex-modem-" + Guid.NewGuid().ToString("n"));
        private readonly Process modem;

        public SmsModemTests()
        {
            Directory.CreateDirectory(dir);
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/gsm_modem.py"));
            modem = Process.Start(new ProcessStartInfo("python3", script + " " + Port + " " + Sent + " " + Inbox) { UseShellExecute = false, RedirectStandardError = true });
            // Polls for up to five seconds (50 × 100 ms) for the script to create the port; if it
            // never appears, the constructor still returns normally.
            for (int i = 0; i < 50 && !File.Exists(Port); i++) Thread.Sleep(100);
        }

        /// <summary>
        /// These paths are derived from dir, so the script and SMS are given the same locations.
        /// </summary>
        private string Port { get { return Path.Combine(dir, "port"); } }
        private string Sent { get { return Path.Combine(dir, "sent.txt"); } }
        private string Inbox { get { return Path.Combine(dir, "inbox"); } }

        public void Dispose()
        {
            // The script is stopped before its folder, port included, is deleted.
            modem.Kill();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SendsAPduAndJoinsATwoPartMessage()
        {
            SMS sms = new SMS(Port, 9600, "", 20);
            string received = null, from = null;
            // The handler keeps only the last message raised, so the asserts below expect one
            // joined message, not two parts.
            sms.ReceiveMessageEvent += (phone, time, content, isauto) => { received = content; from = phone; };
            sms.Open();

            Assert.True(sms.IsSendMessage("13912345678", "你好"));
            // Same recipient and text as the second codec case, sent here with an empty SMSC
            // number.
            Assert.Equal("0011000B813119325476F80008AA044F60597D", File.ReadAllText(Sent).Trim());

            // One inbox file holds both parts of a concatenated message, one PDU per line; the
            // second line is the PDU that ReadsTheConcatenationHeaderOfAPart decodes alone.
            File.WriteAllText(Path.Combine(Inbox, "long.tmp"),
                "00440D91683119325476F80000621081514215230D050003A40201D06536FB0D02\n00440D91683119325476F80000621081514215230C050003A40202EE6F399B0C\n");
            File.Move(Path.Combine(Inbox, "long.tmp"), Path.Combine(Inbox, "long.pdu"));
            // Gives the script half a second to take in the renamed file before the messages are
            // read.
            Thread.Sleep(500);
            // getNewMessages reads the stored messages on demand, while the next test relies on
            // ListenPortStart instead.
            Assert.True(sms.getNewMessages());
            sms.Close();

            Assert.Equal("helloworld", received); // SMS trims each part before joining
            Assert.Equal("+8613912345678", from);
        }

        [Fact]
        public void AnnouncedMessageIsReadWhileListening()
        {
            SMS sms = new SMS(Port, 9600, "", 20);
            string received = null;
            sms.ReceiveMessageEvent += (phone, time, content, isauto) => received = content;
            sms.Open();
            // Once listening starts, the test makes no read call and waits for the event alone.
            sms.ListenPortStart();
            File.WriteAllText(Path.Combine(Inbox, "in.tmp"), "0891683108200505F0040D91683119325476F8000862108151421523044F60597D\n");
            File.Move(Path.Combine(Inbox, "in.tmp"), Path.Combine(Inbox, "in.pdu"));
            // Polls for the event for up to ten seconds in 100 ms steps.
            for (int i = 0; i < 100 && received == null; i++) Thread.Sleep(100);
            sms.Close();
            Assert.Equal("你好", received);
        }
    }
}
