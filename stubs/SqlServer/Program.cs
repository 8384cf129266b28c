/*
 * Stand-in for SQL Server (the Management Server's database server), for runs off Windows.
 * It listens on 127.0.0.1 only and speaks the part of TDS 7.x that System.Data.SqlClient needs:
 * PRELOGIN (answered with no encryption), LOGIN7 (any user and password; the login's database
 * becomes the current one), SQL batches, RPC calls, ATTENTION; answers are result sets, DONE row
 * counts, RETURNSTATUS and ERROR tokens. The statements and procedures it knows are in Engine.cs.
 * Start: mono SqlServerStandIn.exe [--port N] [--data DIR] [--db NAME] [--backup DIR]
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts connections on the loopback address and gives each its own background Session
    /// thread, numbered with a server process id that starts at 51 and rises by one per connection.
    /// A Session puts each TDS message back together from its packets and handles it according to
    /// its type. Out collects the reply tokens, which are sent back split to the agreed packet
    /// size. Reader decodes RPC parameters, and batches and RPC calls go to Engine.Ctx under
    /// Engine.Lock. Each setting comes from the command line first, then from App.config, then from
    /// a built-in default.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // A command-line option wins over App.config; a folder from App.config is taken
            // relative to this program's folder, one from the command line relative to the
            // current folder.
            string Setting(string option, string key, string def, bool folder = false)
            {
                int i = Array.IndexOf(args, "--" + option);
                if (i >= 0 && i + 1 < args.Length)
                {
                    return args[i + 1];
                }
                string v = ConfigurationManager.AppSettings[key];
                v = string.IsNullOrEmpty(v) ? def : v;
                return folder && v != "" ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, v) : v;
            }

            int port = int.Parse(Setting("port", "Port", "14330"));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            string data = Setting("data", "DataFolder", "Data", true);
            string backup = Setting("backup", "BackupFolder", "", true);
            Engine.Open(data, Setting("db", "Database", "LORVEBEX"), backup == "" ? Path.Combine(data, "Backup") : backup);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data " + Engine.Folder);
            int spid = 51;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Session s = new Session(client, spid++);
                new Thread(s.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// An error the client sees as a SqlException (ERROR token).
    /// </summary>
    internal sealed class SqlFail : Exception
    {
        public readonly int Number;
        public readonly int Class;

        public SqlFail(int number, string message, int cls = 16) : base(message)
        {
            Number = number;
            Class = cls;
        }
    }

    /// <summary>
    /// One client connection: reads TDS messages and answers them.
    /// </summary>
    internal sealed class Session
    {
        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly int spid;
        private int packetSize = 4096;
        private byte packetId;
        public string Db = "master";
        private string loginDb = "master";

        public Session(TcpClient client, int spid)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.spid = spid;
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] data;
                while ((data = Read(out type, out status)) != null)
                {
                    // Status bits 0x08 and 0x10 are RESETCONNECTION and RESETCONNECTIONSKIPTRAN.
                    // This stub resets only the current database, while SQL Server also clears the
                    // rest of the session state, such as SET options, temporary tables and open
                    // transactions.
                    if ((status & 0x18) != 0)
                    {
                        // RESETCONNECTION: a pooled connection is reused.
                        Db = loginDb;
                    }
                    Out o = new Out();
                    switch (type)
                    {
                        case 0x12:
                            PreLogin(o);
                            break;
                        case 0x10:
                            Login(data, o);
                            break;
                        case 0x06:
                            o.Done(0xFD, 0x20, 0, 0);
                            break;
                        case 0x01:
                        case 0x03:
                            Request(type, data, o);
                            break;
                        default:
                            o.Error(50000, "stand-in does not support TDS message type " + type, 16);
                            o.Done(0xFD, 2, 0, 0);
                            break;
                    }
                    Send(o.Final());
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        private byte[] Read(out byte type, out byte status)
        {
            type = 0;
            status = 0;
            MemoryStream ms = new MemoryStream();
            for (bool first = true; ; first = false)
            {
                byte[] h = ReadExact(8);
                if (h == null)
                {
                    return null;
                }
                if (first)
                {
                    type = h[0];
                    status = h[1];
                }
                byte[] body = ReadExact(((h[2] << 8) | h[3]) - 8);
                if (body == null)
                {
                    return null;
                }
                ms.Write(body, 0, body.Length);
                if ((h[1] & 1) != 0)
                {
                    return ms.ToArray();
                }
            }
        }

        private byte[] ReadExact(int n)
        {
            byte[] b = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = stream.Read(b, got, n - got);
                if (r <= 0)
                {
                    return null;
                }
                got += r;
            }
            return b;
        }

        private void Send(byte[] data)
        {
            int chunk = packetSize - 8;
            int pos = 0;
            do
            {
                int n = Math.Min(chunk, data.Length - pos);
                bool last = pos + n >= data.Length;
                byte[] p = new byte[n + 8];
                p[0] = 4;
                p[1] = (byte)(last ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8);
                p[3] = (byte)(n + 8);
                p[4] = (byte)(spid >> 8);
                p[5] = (byte)spid;
                p[6] = ++packetId;
                Buffer.BlockCopy(data, pos, p, 8, n);
                stream.Write(p, 0, p.Length);
                pos += n;
            }
            while (pos < data.Length);
            stream.Flush();
        }

        /// <summary>
        /// PRELOGIN answer: version, ENCRYPTION = ENCRYPT_NOT_SUP (2), instance OK, no MARS.
        /// </summary>
        private static void PreLogin(Out o)
        {
            byte[][] values = { new byte[] { 13, 0, 0x10, 0x04, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                o.B(i);
                o.B(offset >> 8);
                o.B(offset);
                o.B(values[i].Length >> 8);
                o.B(values[i].Length);
                offset += values[i].Length;
            }
            o.B(0xFF);
            foreach (byte[] v in values)
            {
                o.Bytes(v);
            }
            o.Raw = true;
        }

        private void Login(byte[] d, Out o)
        {
            uint tdsVersion = BitConverter.ToUInt32(d, 4);
            int requested = BitConverter.ToInt32(d, 8);
            int dbOffset = BitConverter.ToUInt16(d, 68), dbLength = BitConverter.ToUInt16(d, 70);
            string db = Encoding.Unicode.GetString(d, dbOffset, dbLength * 2);
            if (db == "")
            {
                db = "master";
            }
            lock (Engine.Lock)
            {
                Engine.Refresh();
                DataRow row = Engine.FindDb(db);
                if (row == null)
                {
                    o.Error(4060, "Cannot open database \"" + db + "\" requested by the login. The login failed.", 11);
                    o.Done(0xFD, 2, 0, 0);
                    return;
                }
                db = (string)row["Name"];
            }
            Db = loginDb = db;
            o.EnvChange(1, db, "master");
            o.B(0xE3);
            o.U16(8);
            o.B(7);
            o.B(5);
            o.Bytes(Out.Collation);
            o.B(0);
            o.EnvChange(2, "us_english", "");
            const string name = "SQL Server stand-in";
            o.B(0xAD);
            o.U16(1 + 4 + 1 + name.Length * 2 + 4);
            o.B(1);
            o.B((int)(tdsVersion >> 24));
            o.B((int)(tdsVersion >> 16));
            o.B((int)(tdsVersion >> 8));
            o.B((int)tdsVersion);
            o.BStr(name);
            o.Bytes(new byte[] { 13, 0, 0x10, 0x04 });
            int size = requested >= 512 && requested <= 32767 ? requested : 4096;
            o.EnvChange(4, size.ToString(), packetSize.ToString());
            o.Done(0xFD, 0, 0, 0);
            packetSize = size;
        }

        /// <summary>
        /// A SQL batch (type 1) or an RPC call (type 3); both start with ALL_HEADERS.
        /// </summary>
        private void Request(byte type, byte[] d, Out o)
        {
            Engine.Ctx ctx = new Engine.Ctx(this, o);
            // Every request from every session runs under the single Engine.Lock, so sessions take
            // turns, unlike SQL Server, which runs sessions side by side.
            lock (Engine.Lock)
            {
                try
                {
                    Engine.Refresh();
                    Reader r = new Reader(d);
                    r.Pos = BitConverter.ToInt32(d, 0);
                    if (type == 1)
                    {
                        ctx.Batch(Encoding.Unicode.GetString(d, r.Pos, d.Length - r.Pos));
                    }
                    else
                    {
                        int n = r.U16();
                        // Of the well-known procedure ids a client may send in place of a name,
                        // only 10 (sp_executesql) is recognised here, and any other id becomes a
                        // placeholder name. SQL Server runs the others as well, such as sp_prepare
                        // and sp_execute.
                        string proc = n == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "(procedure id)") : r.Str(n);
                        r.U16();
                        List<Engine.Arg> args = new List<Engine.Arg>();
                        while (r.Pos < d.Length && d[r.Pos] != 0x80 && d[r.Pos] != 0xFF)
                        {
                            string pname = r.Str(r.B());
                            r.B();
                            args.Add(new Engine.Arg { Name = pname, Value = r.Value() });
                        }
                        ctx.Rpc(proc, args);
                    }
                }
                catch (SqlFail f)
                {
                    o.Error(f.Number, f.Message, f.Class);
                    o.Done(type == 1 ? 0xFD : 0xFE, 2, 0, 0);
                }
                catch (Exception ex)
                {
                    o.Error(50000, "stand-in failed: " + ex.Message, 16);
                    o.Done(type == 1 ? 0xFD : 0xFE, 2, 0, 0);
                }
                finally
                {
                    Engine.Save();
                }
            }
        }
    }

    /// <summary>
    /// Reads parameter values of an RPC request (TYPE_INFO followed by the value).
    /// </summary>
    internal sealed class Reader
    {
        private readonly byte[] d;
        public int Pos;

        public Reader(byte[] d)
        {
            this.d = d;
        }

        public int B()
        {
            return d[Pos++];
        }

        public int U16()
        {
            Pos += 2;
            return BitConverter.ToUInt16(d, Pos - 2);
        }

        public int I32()
        {
            Pos += 4;
            return BitConverter.ToInt32(d, Pos - 4);
        }

        public byte[] Take(int n)
        {
            byte[] b = new byte[n];
            Buffer.BlockCopy(d, Pos, b, 0, n);
            Pos += n;
            return b;
        }

        public string Str(int chars)
        {
            return Encoding.Unicode.GetString(Take(chars * 2));
        }

        private object Fixed(int type, int len)
        {
            byte[] b = Take(len);
            switch (type)
            {
                case 0x26:
                    return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                case 0x68:
                    return b[0] != 0;
                case 0x6D:
                    return len == 4 ? BitConverter.ToSingle(b, 0) : (object)BitConverter.ToDouble(b, 0);
                default:
                    return len == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddTicks(BitConverter.ToUInt32(b, 4) * 100000L / 3);
            }
        }

        public object Value()
        {
            int t = B();
            switch (t)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                    B();
                    int len = B();
                    return len == 0 ? null : Fixed(t, len);
                case 0x6A:
                case 0x6C:
                    B();
                    B();
                    int scale = B(), dl = B();
                    if (dl == 0)
                    {
                        return null;
                    }
                    bool positive = B() == 1;
                    byte[] m = new byte[16];
                    Buffer.BlockCopy(Take(dl - 1), 0, m, 0, dl - 1);
                    return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, (byte)scale);
                case 0xE7:
                case 0xA7:
                case 0xA5:
                    int max = U16();
                    if (t != 0xA5)
                    {
                        Pos += 5;
                    }
                    byte[] v = max == 0xFFFF ? Plp() : Short();
                    return Text(t, v);
                default:
                    // SQL Server accepts parameter types that are not handled here, such as
                    // uniqueidentifier and datetime2. Here they end the request with error 50000.
                    throw new SqlFail(50000, "stand-in does not support parameter type 0x" + t.ToString("X2"));
            }
        }

        private static object Text(int t, byte[] v)
        {
            if (v == null || t == 0xA5)
            {
                return v;
            }
            return (t == 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(28591)).GetString(v);
        }

        private byte[] Short()
        {
            int n = U16();
            return n == 0xFFFF ? null : Take(n);
        }

        private byte[] Plp()
        {
            long total = BitConverter.ToInt64(d, Pos);
            Pos += 8;
            if (total == -1)
            {
                return null;
            }
            MemoryStream ms = new MemoryStream();
            for (int n; (n = I32()) != 0;)
            {
                ms.Write(d, Pos, n);
                Pos += n;
            }
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Builds the token stream of one response.
    /// </summary>
    internal sealed class Out
    {
        /// <summary>
        /// SQL_Latin1_General_CP1_CI_AS: LCID 0x0409 with its flags, sort id 52.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream m = new MemoryStream();
        private int lastDone = -1;
        public bool Raw;

        public void B(int v)
        {
            m.WriteByte((byte)v);
        }

        public void Bytes(byte[] b)
        {
            m.Write(b, 0, b.Length);
        }

        public void U16(int v)
        {
            Bytes(BitConverter.GetBytes((ushort)v));
        }

        public void I32(int v)
        {
            Bytes(BitConverter.GetBytes(v));
        }

        public void I64(long v)
        {
            Bytes(BitConverter.GetBytes(v));
        }

        public void BStr(string s)
        {
            B(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void UStr(string s)
        {
            U16(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>
        /// DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF); status 1 MORE, 2 ERROR, 0x10 COUNT, 0x20 ATTN.
        /// </summary>
        public void Done(int token, int status, int curCmd, long count)
        {
            B(token);
            lastDone = (int)m.Position;
            U16(status);
            U16(curCmd);
            I64(count);
        }

        public void Error(int number, string message, int cls, string proc = "")
        {
            const string server = "127.0.0.1";
            B(cls > 10 ? 0xAA : 0xAB);
            U16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + proc.Length * 2 + 4);
            I32(number);
            B(1);
            B(cls);
            UStr(message);
            BStr(server);
            BStr(proc);
            I32(1);
        }

        public void EnvChange(int type, string value, string old)
        {
            B(0xE3);
            U16(1 + 1 + value.Length * 2 + 1 + old.Length * 2);
            B(type);
            BStr(value);
            BStr(old);
        }

        public void ReturnStatus(int value)
        {
            B(0x79);
            I32(value);
        }

        /// <summary>
        /// COLMETADATA and ROW tokens for a table: string as nvarchar, int, long as bigint,
        /// short as smallint, byte as tinyint, bool as bit, DateTime as datetime; other types as
        /// their text.
        /// </summary>
        public void Table(DataTable t)
        {
            B(0x81);
            U16(t.Columns.Count);
            bool[] max = new bool[t.Columns.Count];
            foreach (DataColumn c in t.Columns)
            {
                I32(0);
                U16(1);
                Type ty = c.DataType;
                if (ty == typeof(int) || ty == typeof(long) || ty == typeof(short) || ty == typeof(byte))
                {
                    B(0x26);
                    B(ty == typeof(int) ? 4 : ty == typeof(long) ? 8 : ty == typeof(short) ? 2 : 1);
                }
                else if (ty == typeof(bool))
                {
                    B(0x68);
                    B(1);
                }
                else if (ty == typeof(DateTime))
                {
                    B(0x6F);
                    B(8);
                }
                else
                {
                    foreach (DataRow r in t.Rows)
                    {
                        max[c.Ordinal] |= Convert.ToString(r[c]).Length > 4000;
                    }
                    B(0xE7);
                    U16(max[c.Ordinal] ? 0xFFFF : 8000);
                    Bytes(Collation);
                }
                BStr(c.ColumnName);
            }
            foreach (DataRow r in t.Rows)
            {
                B(0xD1);
                foreach (DataColumn c in t.Columns)
                {
                    object v = r[c];
                    Type ty = c.DataType;
                    if (v == DBNull.Value)
                    {
                        if (max[c.Ordinal])
                        {
                            I64(-1);
                        }
                        else if (ty == typeof(string) || !(ty.IsPrimitive || ty == typeof(DateTime)))
                        {
                            U16(0xFFFF);
                        }
                        else
                        {
                            B(0);
                        }
                    }
                    else if (ty == typeof(int) || ty == typeof(long) || ty == typeof(short) || ty == typeof(byte) || ty == typeof(bool))
                    {
                        byte[] b = ty == typeof(int) ? BitConverter.GetBytes((int)v) : ty == typeof(long) ? BitConverter.GetBytes((long)v)
                            : ty == typeof(short) ? BitConverter.GetBytes((short)v) : ty == typeof(byte) ? new[] { (byte)v }
                            : new[] { (byte)((bool)v ? 1 : 0) };
                        B(b.Length);
                        Bytes(b);
                    }
                    else if (ty == typeof(DateTime))
                    {
                        DateTime dt = (DateTime)v;
                        B(8);
                        I32((dt.Date - new DateTime(1900, 1, 1)).Days);
                        I32((int)Math.Min(dt.TimeOfDay.Ticks * 3 / 100000, 25919999));
                    }
                    else
                    {
                        byte[] b = Encoding.Unicode.GetBytes(Convert.ToString(v));
                        if (max[c.Ordinal])
                        {
                            I64(b.Length);
                            if (b.Length > 0)
                            {
                                I32(b.Length);
                                Bytes(b);
                            }
                            I32(0);
                        }
                        else
                        {
                            U16(b.Length);
                            Bytes(b);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The bytes to send; the last DONE token loses its MORE bit so the client knows the
        /// response has ended.
        /// </summary>
        public byte[] Final()
        {
            if (!Raw && lastDone < 0)
            {
                Done(0xFD, 0, 0, 0);
            }
            byte[] b = m.ToArray();
            if (lastDone >= 0)
            {
                b[lastDone] &= 0xFE;
            }
            return b;
        }
    }
}
