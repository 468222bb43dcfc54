/*
 * Decodes a received SMS PDU (SMS-DELIVER with a service-centre prefix) into sender, text,
 * timestamp, coding and user data header, and encodes outgoing text as an SMS-SUBMIT PDU in hex.
 * Both DecodingMsg overloads run the private Decode, which walks the byte array from Gsm.FromHex
 * with one moving offset p, and turn any exception into a false result. PDU_DeCoding builds the
 * service-centre part and the TPDU separately and keeps the TPDU octet count in nLength. Gsm
 * supplies the alphabet tables, 7-bit packing, swapped-nibble numbers and hex conversion used in
 * both directions.
 */
using System;
using System.Globalization;
using System.Text;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 短信收发的状态
    /// </summary>
    public enum StateCode
    {
        ReadEnd,        //读取短信完毕
        SendReading     //可读
    }

    /// <summary>
    /// PDU 解码：SMS-DELIVER（含短信中心号码），7 位、8 位与 UCS2 编码，长短信的用户数据头
    /// </summary>
    public class PDUCoding
    {
        public enum GSMCode
        {
            Bit7,
            Bit8,
            UCS2
        }

        /// <summary>
        /// 解出发送号码、内容、时间、编码方式；长短信时 sIndex 为第几条，udh 为用户数据头（十六进制）
        /// </summary>
        public bool DecodingMsg(string pdu, ref string phone, ref string text, ref DateTime time, ref GSMCode code, ref string sIndex, ref string udh)
        {
            try
            {
                Deliver d = Decode(pdu);
                phone = d.Phone;
                text = d.Text;
                time = d.Time;
                code = d.Code;
                udh = d.Udh;
                // sIndex is the last header octet in decimal. For a 12-hex-char concatenation
                // header such as "050003A80302" it is "2". A shorter header or no header gives "".
                sIndex = d.Udh.Length >= 12 ? int.Parse(d.Udh.Substring(d.Udh.Length - 2), NumberStyles.HexNumber).ToString() : "";
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 号码已从 AT+CMGR 的回复取得时：解出内容与用户数据头，时间取 timeText（yy/MM/dd hh:mm:ss），
        /// 不能解析时用短信中的时间
        /// </summary>
        public bool DecodingMsg(string pdu, string timeText, ref string text, ref DateTime time, ref string udh)
        {
            try
            {
                Deliver d = Decode(pdu);
                text = d.Text;
                udh = d.Udh;
                DateTime t;
                // Text from the first '+' onward is dropped before parsing. A space or a comma may
                // separate the date from the time.
                time = DateTime.TryParseExact((timeText ?? "").Split('+')[0].Trim(), new[] { "yy/MM/dd HH:mm:ss", "yy/MM/dd,HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : d.Time;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Udh starts as "" so that callers can test Udh.Length when the message has no header.
        /// </summary>
        private class Deliver
        {
            public string Phone, Text, Udh = "";
            public DateTime Time;
            public GSMCode Code;
        }

        private static Deliver Decode(string pdu)
        {
            byte[] b = Gsm.FromHex(pdu.Trim());
            // b[0] is the service-centre field length in octets, so b[0] + 1 is the first TPDU
            // octet. Bit 0x40 of that octet flags a user data header.
            int p = b[0] + 1;                  // 跳过短信中心
            bool udhi = (b[p] & 0x40) != 0;
            p++;
            // The address length counts digits, not octets. For example, 11 digits take (11 + 1) /
            // 2 = 6 octets, and the last high nibble is filler.
            int digits = b[p++];
            int toa = b[p++];
            int addrOctets = (digits + 1) / 2;
            Deliver d = new Deliver();
            if ((toa & 0x70) == 0x50)           // 字母数字地址
            {
                // For an alphanumeric address the length counts semi-octets. Fourteen semi-octets
                // are 56 bits, so 14 * 4 / 7 = 8 septets.
                d.Phone = Gsm.Unpack7(b, p, digits * 4 / 7, 0);
            }
            else
            {
                // Type 0x10 (international) gets a leading "+". Substring keeps exactly the digit
                // count.
                d.Phone = ((toa & 0x70) == 0x10 ? "+" : "") + Gsm.SemiOctets(b, p, addrOctets).Substring(0, digits);
            }
            p += addrOctets;
            p++;                               // PID
            int dcs = b[p++];
            // Bits 2–3 of the DCS choose the coding: 10 is UCS2, 01 is 8-bit, and anything else is
            // read as 7-bit.
            d.Code = (dcs & 0x0C) == 0x08 ? GSMCode.UCS2 : (dcs & 0x0C) == 0x04 ? GSMCode.Bit8 : GSMCode.Bit7;
            // The timestamp has seven octets. Six are read as yyMMddHHmmss, and the time-zone
            // octet is skipped by p += 7. An invalid value throws.
            string ts = Gsm.SemiOctets(b, p, 6);
            d.Time = DateTime.ParseExact(ts, "yyMMddHHmmss", CultureInfo.InvariantCulture);
            p += 7;
            int udl = b[p++];
            int udhOctets = 0;
            if (udhi)
            {
                // b[p] is the header length, and + 1 counts that length octet itself. p is left at
                // the start of the user data because the text offsets are measured from there.
                udhOctets = b[p] + 1;
                d.Udh = Gsm.ToHex(b, p, udhOctets);
            }
            if (d.Code == GSMCode.Bit7)
            {
                // In 7-bit data udl counts septets, header included. The header bits round up to a
                // whole septet, so a 6-octet header (48 bits) skips 7 septets.
                int skip = (udhOctets * 8 + 6) / 7;
                d.Text = Gsm.Unpack7(b, p, udl, skip);
            }
            else
            {
                // In 8-bit and UCS2 data udl counts octets, so the header octets are subtracted.
                int n = udl - udhOctets;
                d.Text = d.Code == GSMCode.UCS2 ? Encoding.BigEndianUnicode.GetString(b, p + udhOctets, n) : Encoding.GetEncoding(28591).GetString(b, p + udhOctets, n);
            }
            return d;
        }
    }

    /// <summary>
    /// PDU 编码：SMS-SUBMIT，内容都在 GSM 默认字母表中时用 7 位，否则用 UCS2
    /// </summary>
    public class PDU_DeCoding
    {
        //TPDU 的长度（不含短信中心部分），AT+CMGS 要用
        public int nLength;

        public string smsDecodedsms(string smsc, string number, string text)
        {
            StringBuilder sca = new StringBuilder();
            string center = (smsc ?? "").Trim();
            if (center == "")
            {
                // "00" gives a service-centre length of zero.
                sca.Append("00");
            }
            else
            {
                string digits = center.TrimStart('+');
                // The length octet counts the type octet plus the digit octets. For example, 13
                // digits give 7 + 1 = 8, or "08". Type 91 is used for "+" or a leading 86, and 81
                // otherwise.
                sca.Append(((digits.Length + 1) / 2 + 1).ToString("X2") + (center.StartsWith("+") || digits.StartsWith("86") ? "91" : "81") + Gsm.ToSemiOctets(digits));
            }
            string to = number.Trim();
            string toDigits = to.TrimStart('+');
            // First octet 0x11 is SMS-SUBMIT with a relative validity period, followed by message
            // reference 00.
            StringBuilder tpdu = new StringBuilder("1100");
            // The destination length counts digits, not octets.
            tpdu.Append(toDigits.Length.ToString("X2") + (to.StartsWith("+") ? "91" : "81") + Gsm.ToSemiOctets(toDigits));
            tpdu.Append("00");
            if (Gsm.IsGsm7(text))
            {
                int septets;
                string ud = Gsm.Pack7(text, out septets);
                // DCS is 00 and validity is AA. The length counts septets, so an extension
                // character counts twice.
                tpdu.Append("00AA" + septets.ToString("X2") + ud);
            }
            else
            {
                byte[] u = Encoding.BigEndianUnicode.GetBytes(text);
                // For UCS2 the length is the UTF-16 big-endian byte count.
                tpdu.Append("08AA" + u.Length.ToString("X2") + Gsm.ToHex(u, 0, u.Length));
            }
            // Two hex chars make one octet. The service-centre part is not counted.
            nLength = tpdu.Length / 2;
            return sca.ToString() + tpdu;
        }
    }

    /// <summary>
    /// GSM 03.38 默认字母表、7 位压缩与半字节交换的号码
    /// </summary>
    internal static class Gsm
    {
        private const string Alphabet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        private const string Extension = "\f^{}\\[~]|€";
        /// <summary>
        /// ExtensionCodes matches Extension by index: each char is sent as escape 0x1B followed by
        /// the code at the same index.
        /// </summary>
        private const string ExtensionCodes = "\n\u0014\u0028\u0029\u002F\u003C\u003D\u003E\u0040\u0065";

        public static bool IsGsm7(string text)
        {
            foreach (char c in text)
            {
                if (c != '\u001B' && Alphabet.IndexOf(c) < 0 && Extension.IndexOf(c) < 0) return false;
            }
            return true;
        }

        public static string Pack7(string text, out int septets)
        {
            StringBuilder codes = new StringBuilder();
            foreach (char c in text)
            {
                int e = Extension.IndexOf(c);
                if (e >= 0)
                {
                    codes.Append('\u001B').Append(ExtensionCodes[e]);
                }
                else
                {
                    // A char's index in Alphabet is its septet code, e.g. 'A' is 65.
                    codes.Append((char)Alphabet.IndexOf(c));
                }
            }
            septets = codes.Length;
            // (septets * 7 + 7) / 8 rounds up to whole octets: 8 septets (56 bits) fit in 7
            // octets.
            byte[] packed = new byte[(septets * 7 + 7) / 8];
            for (int i = 0; i < septets; i++)
            {
                int bit = i * 7;
                int v = codes[i] & 0x7F;
                packed[bit / 8] |= (byte)(v << (bit % 8));
                // A septet starting at bit offset 0 or 1 fits in one octet. A later offset spills
                // its high bits into the next octet. For example, septet 1 puts 1 bit in octet 0
                // and 6 bits in octet 1.
                if (bit % 8 > 1 && bit / 8 + 1 < packed.Length)
                {
                    packed[bit / 8 + 1] |= (byte)(v >> (8 - bit % 8));
                }
            }
            return ToHex(packed, 0, packed.Length);
        }

        //从 start 开始的 septets 个 7 位字符，跳过前 skip 个（用户数据头所占）
        public static string Unpack7(byte[] b, int start, int septets, int skip)
        {
            StringBuilder sb = new StringBuilder();
            bool escape = false;
            // Septet positions count from start. The first skip positions are the header and are
            // not output.
            for (int i = skip; i < septets; i++)
            {
                int bit = i * 7;
                int idx = start + bit / 8;
                int v = b[idx] >> (bit % 8);
                if (bit % 8 > 1 && idx + 1 < b.Length)
                {
                    v |= b[idx + 1] << (8 - bit % 8);
                }
                v &= 0x7F;
                if (escape)
                {
                    int e = ExtensionCodes.IndexOf((char)v);
                    // An escape followed by an unknown code gives a space.
                    sb.Append(e >= 0 ? Extension[e] : ' ');
                    escape = false;
                }
                else if (v == 0x1B)
                {
                    escape = true;
                }
                else
                {
                    sb.Append(Alphabet[v]);
                }
            }
            return sb.ToString();
        }

        public static string SemiOctets(byte[] b, int start, int octets)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = start; i < start + octets; i++)
            {
                // The low nibble is the first digit, so 0x21 reads "12". An F nibble is filler and
                // is dropped.
                sb.Append((char)('0' + (b[i] & 0x0F)));
                if ((b[i] >> 4) != 0x0F) sb.Append((char)('0' + (b[i] >> 4)));
            }
            return sb.ToString();
        }

        public static string ToSemiOctets(string digits)
        {
            // An odd-length number gets an F pad, then each pair is swapped: "123" becomes "21F3".
            string d = digits.Length % 2 == 1 ? digits + "F" : digits;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < d.Length; i += 2)
            {
                sb.Append(d[i + 1]).Append(d[i]);
            }
            return sb.ToString();
        }

        public static byte[] FromHex(string hex)
        {
            // A trailing odd hex char is ignored.
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
            {
                b[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            return b;
        }

        public static string ToHex(byte[] b, int start, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = start; i < start + count; i++) sb.Append(b[i].ToString("X2"));
            return sb.ToString();
        }
    }
}
