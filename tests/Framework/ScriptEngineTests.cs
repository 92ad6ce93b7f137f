/*
 * Builds script files byte by byte and runs them through CScriptSeq: a header, followed by opcodes
 * for setting a flag, doing nothing, jumping and exiting. The tests check which flags a single
 * Tick sets, that Trig restarts the script and records its ID, and that running past the last
 * command stops it. They also check that a zlib-packed body is unpacked using the sizes in the
 * header's extra block.
 */
using System;
using System.Collections.Generic;
using Obdanor.Script.Engine;
using Xunit;

namespace Galvarex.Tests.Framework
{
	public class ScriptEngineTests
	{
		const byte FlgSw = 16, Goto = 5, Exit = 1, Nop = 0;
		// Local flag reference: format Local (1), mold Bool (2), discrimination Param (1)
		const short LocalFlag = ( 1 << 13 ) | ( 2 << 8 ) | 1;

		static void U32( List<byte> b, uint v ) { b.AddRange( BitConverter.GetBytes( v ) ); }

		/// <summary>
		/// Each FlagOn takes twelve bytes: the opcode, an 8-byte flag number, the 2-byte reference
		/// and a 1-byte value. This is why the offsets in Program step by 12.
		/// </summary>
		static void FlagOn( List<byte> b, long no )
		{
			b.Add( FlgSw );
			b.AddRange( BitConverter.GetBytes( no ) );
			b.AddRange( BitConverter.GetBytes( LocalFlag ) );
			b.Add( 1 );
		}

		/// <summary>header without optional blocks (24 bytes), then the commands</summary>
		static byte[] File( List<byte> code )
		{
			// Header as written here: 4-byte magic, 12 zero bytes, the 4-byte offset 24 where the
			// commands start, and a 4-byte flag word of 0, so no extra block follows.
			var b = new List<byte>();
			U32( b, 0x5243534f );
			b.AddRange( new byte[12] );
			U32( b, 24 );
			U32( b, 0 );
			b.AddRange( code );
			return b.ToArray();
		}

		static List<byte> Program()
		{
			var code = new List<byte>();
			FlagOn( code, 3 );              // 0..12
			code.Add( Nop );                // 12
			// Goto is five bytes, the opcode plus a 4-byte target. Its target 30 counts from the
			// start of the commands, not the file: in the file, Exit sits at 24 + 30 = 54.
			code.Add( Goto );               // 13..18 -> 30
			code.AddRange( BitConverter.GetBytes( 30 ) );
			FlagOn( code, 4 );              // 18..30 (skipped)
			code.Add( Exit );               // 30
			FlagOn( code, 5 );              // never reached
			return code;
		}

		[Fact]
		public void ScriptRunsSetsFlagsJumpsAndExits()
		{
			var seq = new CScriptSeq( null, File( Program() ) );

			Assert.True( seq.IsSeq() );
			// One Tick runs until Exit: flag 3 is set, the jump skips flag 4, and flag 5 after
			// Exit is never reached.
			seq.Tick();

			Assert.True( seq.m_Flg.IsOn( 3 ) );
			Assert.False( seq.m_Flg.IsOn( 4 ) );
			Assert.False( seq.m_Flg.IsOn( 5 ) );
			Assert.False( seq.IsSeq() );
		}

		[Fact]
		public void TrigRestartsTheScriptAndRecordsItsId()
		{
			var seq = new CScriptSeq( null, File( Program() ) );
			seq.Tick();

			// Restarting clears the flags the previous run set, so flag 3 is off until the next
			// Tick sets it again.
			seq.Trig( 7, true );

			Assert.False( seq.m_Flg.IsOn( 3 ) );
			Assert.True( seq.IsScript( 7 ) );
			Assert.True( seq.IsSeq() );
			seq.Tick();
			Assert.True( seq.m_Flg.IsOn( 3 ) );
		}

		[Fact]
		public void RunningOffTheEndStopsTheScript()
		{
			var code = new List<byte>();
			FlagOn( code, 2 );
			var seq = new CScriptSeq( null, File( code ) );

			seq.Tick();

			Assert.True( seq.m_Flg.IsOn( 2 ) );
			Assert.False( seq.IsSeq() );
		}

		[Fact]
		public void ZlibCompressedScriptIsUnpacked()
		{
			byte[] packed = SelbeDex.CZlib.Encode( Program().ToArray() );
			var b = new List<byte>();
			U32( b, 0x5243534f );
			b.AddRange( new byte[12] );
			// With the compress bit set, the commands begin after a 64-byte block: compression
			// kind, unpacked size and packed size, then 52 zero bytes to fill the block (3 × 4 +
			// 52 = 64).
			U32( b, 24 + 64 );
			U32( b, 1u << (int)CScriptCmdDef.E_FLAG.COMPRESS );
			U32( b, (uint)EScriptCompress.Zlib );
			U32( b, (uint)Program().Count );
			U32( b, (uint)packed.Length );
			b.AddRange( new byte[52] );
			b.AddRange( packed );

			var seq = new CScriptSeq( null, b.ToArray() );
			seq.Tick();

			Assert.True( seq.m_Flg.IsOn( 3 ) );
			Assert.False( seq.m_Flg.IsOn( 4 ) );
		}
	}
}
