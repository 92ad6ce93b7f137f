using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galvarex.Tests.Home
{
	/// <summary>
	/// Writes a small story script in the script engine's own binary form (plain header, no
	/// compression or key) and wraps it in a pack file, as the game's tools would.
	/// Commands: Mes / MesAdd / MesWait / Choice / ChoiceStart / JumpIf / VWait / TalkVoice / StillOpen / Exit,
	/// and any command by its number with int parameters.
	/// </summary>
	internal class AdvScript
	{
		private const byte CMD_EXIT = 1, CMD_VWAIT = 4, CMD_JUMPIF = 20, CMD_MES = 48, CMD_MESWAIT = 49, CMD_CHOICE = 51, CMD_CHOICESTART = 52, CMD_MESADD = 61;
		private const short INFO_LOCAL_INT = (1 << 13) | 1;	// parameter, int, local variable
		private const short INFO_LOCAL_STR = (1 << 13) | (3 << 8) | 1;	// parameter, string, local variable
		private const byte CMD_PLAYVOICECHARA = 128, CMD_GETVOICEID = 130, CMD_CHARAVOICEPLAYENDWAIT = 131;
		private const byte CMD_STILLOPEN = 66;
		private const short INFO_STRING_ADDR = (2 << 13) | (3 << 8);	// string, at an address

		private readonly List<byte> m_Code = new List<byte>();
		private readonly List<byte> m_Data = new List<byte>();
		// code positions holding a data offset (patched once the code size is known)
		private readonly List<(int pos, int dataOfs)> m_DataRefs = new List<(int, int)>();
		private readonly Dictionary<string, int> m_Labels = new Dictionary<string, int>();
		private readonly List<(int pos, string label)> m_LabelRefs = new List<(int, string)>();
		// data positions holding a data offset (a string's address in a tree's leaf)
		private readonly List<(int pos, int dataOfs)> m_DataAddrs = new List<(int, int)>();

		public AdvScript Mes(string name, string message)
		{
			m_Code.Add(CMD_MES);
			RefData(Tree(IntLeaf(0)));
			RefData(Strings("", name, message));
			m_Code.Add(CMD_MESWAIT);
			return this;
		}

		/// <summary>Adds the message to the text shown (MesAdd); waits until it is drawn, not for a tap.</summary>
		public AdvScript MesAdd(string name, string message)
		{
			m_Code.Add(CMD_MESADD);
			RefData(Tree(IntLeaf(0)));
			RefData(Strings("", name, message));
			return this;
		}

		public AdvScript Choice(int value, string message)
		{
			m_Code.Add(CMD_CHOICE);
			RefData(Tree(IntLeaf(value)));
			RefData(Strings("", "", message));
			return this;
		}

		/// <summary>Opens the choices; the chosen value goes to variable i_Var.</summary>
		public AdvScript ChoiceStart(int var)
		{
			m_Code.Add(CMD_CHOICESTART);
			m_Code.AddRange(System.BitConverter.GetBytes((long)var));
			m_Code.AddRange(System.BitConverter.GetBytes(INFO_LOCAL_INT));
			return this;
		}

		/// <summary>Goes on when variable i_Var equals value, else jumps to the label.</summary>
		public AdvScript JumpUnless(int var, int value, string label)
		{
			m_Code.Add(CMD_JUMPIF);
			m_LabelRefs.Add((m_Code.Count, label));
			m_Code.AddRange(new byte[4]);
			// root "==" (operator 0), left = variable, right = constant
			var root = Node(0x00, 0, 0, 2, 3);
			var left = Node(0x80, var, INFO_LOCAL_INT, 0, 0);
			var right = IntLeaf(value);
			RefData(Tree(root, left, right));
			return this;
		}

		public AdvScript Label(string label)
		{
			m_Labels[label] = m_Code.Count;
			return this;
		}

		/// <summary>A character talk's line: the voice the talk's category picks (into string variable s_Var),
		/// played, and waited for (commands 130, 128, 131).</summary>
		public AdvScript TalkVoice(int strVar)
		{
			m_Code.Add(CMD_GETVOICEID);
			m_Code.AddRange(System.BitConverter.GetBytes((long)strVar));
			m_Code.AddRange(System.BitConverter.GetBytes(INFO_LOCAL_STR));
			m_Code.Add(CMD_PLAYVOICECHARA);
			RefData(Tree(Node(0x80, strVar, INFO_LOCAL_STR, 0, 0)));
			m_Code.Add(CMD_CHARAVOICEPLAYENDWAIT);
			return this;
		}

		/// <summary>A command with int parameters, or none (e.g. 123, ScriptTester).</summary>
		public AdvScript Command(byte cmd, params int[] args)
		{
			m_Code.Add(cmd);
			foreach (int a in args) RefData(Tree(IntLeaf(a)));
			return this;
		}

		/// <summary>Opens the still picture of the name (StillOpen).</summary>
		public AdvScript StillOpen(string name)
		{
			int str = m_Data.Count;
			m_Data.AddRange(Strings(name));
			m_Code.Add(CMD_STILLOPEN);
			// the leaf's value, after the tree's node count and the leaf's lead byte, is the string's address
			m_DataAddrs.Add((m_Data.Count + 2 + 1, str));
			RefData(Tree(Node(0x80, 0, INFO_STRING_ADDR, 0, 0)));
			return this;
		}

		/// <summary>Waits the frames given.</summary>
		public AdvScript VWait(int frames)
		{
			m_Code.Add(CMD_VWAIT);
			RefData(Tree(IntLeaf(frames)));
			return this;
		}

		public AdvScript Exit()
		{
			m_Code.Add(CMD_EXIT);
			return this;
		}

		/// <summary>The script file: a 24-byte header then the code and its data.</summary>
		public byte[] Build()
		{
			var body = new List<byte>(m_Code);
			foreach (var r in m_DataRefs) Put(body, r.pos, m_Code.Count + r.dataOfs);
			foreach (var r in m_LabelRefs) Put(body, r.pos, m_Labels[r.label]);
			body.AddRange(m_Data);
			foreach (var r in m_DataAddrs) Put(body, m_Code.Count + r.pos, m_Code.Count + r.dataOfs);

			var file = new List<byte>();
			file.AddRange(new byte[4]);						// chunk
			file.AddRange(new byte[12]);					// tool version
			file.AddRange(System.BitConverter.GetBytes(24u));	// header size
			file.AddRange(new byte[4]);						// flags: none
			file.AddRange(body);
			return file.ToArray();
		}

		/// <summary>A pack holding the one file, in CPack's layout.</summary>
		public static byte[] Pack(string fileName, byte[] file) { return Pack((fileName, file)); }

		/// <summary>A pack holding the files, in CPack's layout: the count, then a header a file, then the files.</summary>
		public static byte[] Pack(params (string name, byte[] file)[] files)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write((uint)files.Length); w.Write(new byte[28]);
			int at = 32 + files.Length * (48 + 48 + 4 + 4 + 1 + 3 + 28);
			foreach (var (name, file) in files) {
				w.Write(Fixed(name, 48));
				w.Write(Fixed(Path.GetFileNameWithoutExtension(name), 48));
				w.Write((uint)file.Length);
				w.Write((uint)at);
				w.Write((byte)0); w.Write(new byte[3]); w.Write(new byte[28]);
				at += file.Length;
			}
			foreach (var (name, file) in files) w.Write(file);
			return ms.ToArray();
		}

		private static byte[] Fixed(string s, int size)
		{
			var b = new byte[size];
			var src = Encoding.UTF8.GetBytes(s);
			System.Array.Copy(src, b, src.Length);
			return b;
		}

		private static void Put(List<byte> list, int pos, int value)
		{
			var b = System.BitConverter.GetBytes(value);
			for (int i = 0; i < 4; i++) list[pos + i] = b[i];
		}

		private void RefData(byte[] data)
		{
			m_DataRefs.Add((m_Code.Count, m_Data.Count));
			m_Code.AddRange(new byte[4]);
			m_Data.AddRange(data);
		}

		private static byte[] IntLeaf(long value) => Node(0x80, value, 0, 0, 0);

		private static byte[] Node(byte lead, long data, short info, short left, short right)
		{
			var b = new List<byte> { lead };
			b.AddRange(System.BitConverter.GetBytes(data));
			b.AddRange(System.BitConverter.GetBytes(info));
			b.AddRange(System.BitConverter.GetBytes(left));
			b.AddRange(System.BitConverter.GetBytes(right));
			return b.ToArray();
		}

		private static byte[] Tree(params byte[][] nodes)
		{
			var b = new List<byte>(System.BitConverter.GetBytes((short)nodes.Length));
			foreach (var n in nodes) b.AddRange(n);
			return b.ToArray();
		}

		private static byte[] Strings(params string[] s)
		{
			var b = new List<byte>();
			foreach (var x in s) { b.AddRange(Encoding.UTF8.GetBytes(x)); b.Add(0); }
			return b.ToArray();
		}
	}
}
