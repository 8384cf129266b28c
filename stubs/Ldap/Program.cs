/*
 * Stand-in for an Active Directory domain controller, for runs off Windows: a plain LDAP v3 server
 * on 127.0.0.1 answering what System.DirectoryServices (under Mono, over LDAP) sends for a sign-in
 * check. Simple bind: success for a listed account name with its password, invalidCredentials
 * (49) otherwise. Search (subtree from base ""): every account entry the filter (equality and AND,
 * attribute names and values compared without case as AD does) holds for, with the attributes
 * asked for, then SearchResultDone. Unbind, or any other request, closes the connection.
 * Accounts: a text file, one account a line, fields separated by | :
 *   name|password|userAccountControl|memberOf|memberOf...
 * Blank lines and lines starting with # are skipped; the file is read again for each request.
 * Each account is the entry CN=<name>,CN=Users with sAMAccountName, cn, objectClass (top, person,
 * organizationalPerson, user), objectCategory person, userAccountControl and memberOf.
 * Start: mono LdapStandIn.exe [--port N] [--accounts FILE]   (defaults 3890, accounts.txt beside it)
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LdapStandIn
{
    internal static class Program
    {
        public static string Accounts;

        private static void Main(string[] args)
        {
            string Arg(string option, string def)
            {
                int i = Array.IndexOf(args, "--" + option);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : def;
            }

            int port = int.Parse(Arg("port", "3890"));
            Accounts = Path.GetFullPath(Arg("accounts", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt")));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("LDAP stand-in listening on 127.0.0.1:" + port + ", accounts " + Accounts);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(new Session(client).Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The directory's entries: attribute name to values, with "dn" and "password" kept aside.
        /// </summary>
        public static List<Entry> Load()
        {
            List<Entry> entries = new List<Entry>();
            foreach (string line in File.ReadAllLines(Accounts))
            {
                if (line.Trim() == "" || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
                Entry e = new Entry { Dn = "CN=" + f[0] + ",CN=Users", Password = f.Length > 1 ? f[1] : "" };
                e.Add("objectClass", "top", "person", "organizationalPerson", "user");
                e.Add("objectCategory", "person");
                e.Add("cn", f[0]);
                e.Add("sAMAccountName", f[0]);
                e.Add("userAccountControl", f.Length > 2 && f[2] != "" ? f[2] : "512");
                if (f.Length > 3)
                {
                    e.Add("memberOf", f.Skip(3).Where(s => s != "").ToArray());
                }
                entries.Add(e);
            }
            return entries;
        }
    }

    internal sealed class Entry
    {
        public string Dn;
        public string Password;
        public readonly Dictionary<string, string[]> Attributes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public void Add(string name, params string[] values)
        {
            if (values.Length > 0)
            {
                Attributes[name] = values;
            }
        }

        public string Name
        {
            get { return Attributes["sAMAccountName"][0]; }
        }
    }

    /// <summary>
    /// One BER element (tag, content); a constructed one (tag bit 0x20) has its elements in Items.
    /// </summary>
    internal sealed class Ber
    {
        public int Tag;
        public byte[] Content;

        public Ber(int tag, byte[] content)
        {
            Tag = tag;
            Content = content;
        }

        public List<Ber> Items
        {
            get
            {
                List<Ber> items = new List<Ber>();
                MemoryStream ms = new MemoryStream(Content);
                for (Ber b; (b = Read(ms)) != null;)
                {
                    items.Add(b);
                }
                return items;
            }
        }

        public string Text
        {
            get { return Encoding.UTF8.GetString(Content); }
        }

        public long Int
        {
            get
            {
                long v = Content.Length > 0 && Content[0] >= 0x80 ? -1 : 0;
                foreach (byte b in Content)
                {
                    v = (v << 8) | b;
                }
                return v;
            }
        }

        /// <summary>
        /// Reads one element; null at the end of the stream.
        /// </summary>
        public static Ber Read(Stream s)
        {
            int tag = s.ReadByte();
            if (tag < 0)
            {
                return null;
            }
            int len = Byte(s);
            if (len >= 0x80)
            {
                int n = len & 0x7F;
                len = 0;
                for (int i = 0; i < n; i++)
                {
                    len = (len << 8) | Byte(s);
                }
            }
            byte[] c = new byte[len];
            for (int got = 0; got < len;)
            {
                int r = s.Read(c, got, len - got);
                if (r <= 0)
                {
                    throw new EndOfStreamException();
                }
                got += r;
            }
            return new Ber(tag, c);
        }

        private static int Byte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0)
            {
                throw new EndOfStreamException();
            }
            return b;
        }

        /// <summary>
        /// The element's bytes: tag, length (short or long form), content.
        /// </summary>
        public byte[] Bytes()
        {
            List<byte> b = new List<byte> { (byte)Tag };
            if (Content.Length < 0x80)
            {
                b.Add((byte)Content.Length);
            }
            else
            {
                byte[] n = BitConverter.GetBytes(Content.Length).Reverse().SkipWhile(x => x == 0).ToArray();
                b.Add((byte)(0x80 | n.Length));
                b.AddRange(n);
            }
            b.AddRange(Content);
            return b.ToArray();
        }

        public static Ber Of(int tag, params Ber[] items)
        {
            return new Ber(tag, items.SelectMany(i => i.Bytes()).ToArray());
        }

        public static Ber Str(string s, int tag = 0x04)
        {
            return new Ber(tag, Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// INTEGER (0x02) or ENUMERATED (0x0A): two's complement, fewest bytes.
        /// </summary>
        public static Ber Number(long v, int tag = 0x02)
        {
            List<byte> b = BitConverter.GetBytes(v).Reverse().ToList();
            while (b.Count > 1 && ((b[0] == 0 && b[1] < 0x80) || (b[0] == 0xFF && b[1] >= 0x80)))
            {
                b.RemoveAt(0);
            }
            return new Ber(tag, b.ToArray());
        }
    }

    /// <summary>
    /// One client connection: LDAPMessage ::= SEQUENCE { messageID, protocolOp, controls [0] OPTIONAL }.
    /// </summary>
    internal sealed class Session
    {
        private readonly TcpClient client;
        private readonly Stream stream;

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                for (Ber m; (m = Ber.Read(stream)) != null;)
                {
                    List<Ber> parts = m.Items;
                    long id = parts[0].Int;
                    Ber op = parts[1];
                    if (op.Tag == 0x60)
                    {
                        Bind(id, op.Items);
                    }
                    else if (op.Tag == 0x63)
                    {
                        Search(id, op.Items);
                    }
                    else
                    {
                        // UnbindRequest (0x42) and anything these clients do not send end the connection.
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                client.Close();
            }
        }

        private void Send(long id, Ber op)
        {
            byte[] b = Ber.Of(0x30, Ber.Number(id), op).Bytes();
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// LDAPResult: resultCode ENUMERATED, matchedDN, diagnosticMessage.
        /// </summary>
        private static Ber Result(int tag, int code, string message)
        {
            return Ber.Of(tag, Ber.Number(code, 0x0A), Ber.Str(""), Ber.Str(message));
        }

        /// <summary>
        /// BindRequest [APPLICATION 0]: version, name, authentication (simple [0]).
        /// </summary>
        private void Bind(long id, List<Ber> req)
        {
            string name = req[1].Text;
            string password = req[2].Tag == 0x80 ? req[2].Text : null;
            bool bound = Program.Load().Any(e => Same(e.Name, name) && e.Password == password);
            Send(id, bound ? Result(0x61, 0, "") : Result(0x61, 49, "invalid credentials"));
        }

        /// <summary>
        /// SearchRequest [APPLICATION 3]: baseObject, scope, derefAliases, sizeLimit, timeLimit,
        /// typesOnly, filter, attributes. Answered with SearchResultEntry [APPLICATION 4] for each
        /// entry kept, then SearchResultDone [APPLICATION 5].
        /// </summary>
        private void Search(long id, List<Ber> req)
        {
            List<string> wanted = req[7].Items.Select(a => a.Text).ToList();
            foreach (Entry e in Program.Load().Where(e => Holds(req[6], e)))
            {
                Ber[] attrs = e.Attributes.Where(a => wanted.Any(w => Same(w, a.Key)))
                    .Select(a => Ber.Of(0x30, Ber.Str(a.Key), Ber.Of(0x31, a.Value.Select(v => Ber.Str(v)).ToArray()))).ToArray();
                Send(id, Ber.Of(0x64, Ber.Str(e.Dn), Ber.Of(0x30, attrs)));
            }
            Send(id, Result(0x65, 0, ""));
        }

        /// <summary>
        /// Filter: and [0] SET OF Filter, equalityMatch [3] { attributeDesc, assertionValue }.
        /// </summary>
        private static bool Holds(Ber f, Entry e)
        {
            switch (f.Tag)
            {
                case 0xA0:
                    return f.Items.All(i => Holds(i, e));
                case 0xA3:
                    List<Ber> ava = f.Items;
                    string[] values;
                    return e.Attributes.TryGetValue(ava[0].Text, out values) && values.Any(v => Same(v, ava[1].Text));
                default:
                    throw new NotSupportedException("the stand-in does not evaluate filter 0x" + f.Tag.ToString("X2"));
            }
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
