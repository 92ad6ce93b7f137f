/*
 * Tests the SelbeDex JSON layer: JsonNode parsing and building, the typed getters of CJsonNodeCtr
 * with their defaults for absent keys, and the CJsonNodeCtr.CreateNodeToJsonFileString writer.
 * Each writer test parses the written text back, so it checks a round trip rather than the exact
 * layout. No test shares state with another; each builds its own node.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;
using Xunit;

namespace Galvarex.Tests.Framework
{
	public class JsonTests
	{
		const string Table = "{\"id\":\"A01\",\"lv\":12,\"rate\":2500,\"speed\":1.5,\"open\":true,"
			+ "\"tags\":[\"x\",\"y\"],\"ids\":[3,4,5],\"color\":\"#FF8000\",\"num_as_str\":7,"
			+ "\"child\":{\"name\":\"\\u3042\\\"q\\\"\",\"list\":[{\"v\":1},{\"v\":2}]}}";

		[Fact]
		public void MasterRowIsReadThroughCJsonNodeCtr()
		{
			JsonNode node = JsonNode.Parse( Table );

			Assert.Equal( "A01", CJsonNodeCtr.GetString( node, "id" ) );
			Assert.Equal( 12, CJsonNodeCtr.GetInt( node, "lv" ) );
			Assert.Equal( 0.25f, CJsonNodeCtr.GetPercent( node, "rate" ) );
			Assert.Equal( 1.5f, CJsonNodeCtr.GetFloat( node, "speed" ) );
			Assert.True( CJsonNodeCtr.GetBool( node, "open" ) );
			Assert.Equal( new[] { "x", "y" }, CJsonNodeCtr.GetStringList( node, "tags" ) );
			Assert.Equal( new[] { 3L, 4L, 5L }, CJsonNodeCtr.GetLongList( node, "ids" ) );
			Assert.Equal( "7", CJsonNodeCtr.GetStringMultiType( node, "num_as_str" ) );
			Assert.Equal( 3, CJsonNodeCtr.GetListCount( node, "ids" ) );
			Assert.Equal( "\u3042\"q\"", node["child"]["name"].GetString() );
			Assert.Equal( 2, node["child"]["list"][1]["v"].GetInt() );

			// #FF8000 gives r = 255/255 = 1, g = 128/255 and b = 0; g is compared to 4 decimal
			// places because it is a float quotient.
			var color = CJsonNodeCtr.GetColor( node, "color" );
			Assert.Equal( 1f, color.r );
			Assert.Equal( 128f / 255f, color.g, 4 );
			Assert.Equal( 0f, color.b );
		}

		[Fact]
		public void AbsentKeysGiveDefaults()
		{
			JsonNode node = JsonNode.Parse( "{\"a\":1}" );

			// A missing key gives a neutral value: "" for strings, 0 for numbers, an empty list,
			// white for colours, and null from the indexer.
			Assert.False( node.KeyIsValid( "b" ) );
			Assert.Equal( "", CJsonNodeCtr.GetString( node, "b" ) );
			Assert.Equal( 0, CJsonNodeCtr.GetInt( node, "b" ) );
			Assert.Empty( CJsonNodeCtr.GetIntList( node, "b" ) );
			Assert.Equal( 0, CJsonNodeCtr.GetListCount( node, "b" ) );
			Assert.Equal( UnityEngine.Color.white, CJsonNodeCtr.GetColor( node, "b" ) );
			Assert.Null( node["b"] );
		}

		[Fact]
		public void BadTextThrowsAndEmptyTextIsNull()
		{
			// Malformed text throws, while empty text gives null instead of a node.
			Assert.ThrowsAny<System.Exception>( () => JsonNode.Parse( "{\"a\":", false ) );
			Assert.Null( JsonNode.Parse( "", false ) );
		}

		[Fact]
		public void BuiltNodesSerializeAndShareChildren()
		{
			var root = new JsonNode( new Dictionary<string, object>() );
			var bundle = new JsonNode( new Dictionary<string, object>() );
			// bundle is attached before its own child is added, yet the serialized root still
			// holds that child, so Set keeps the node itself.
			root.Set( "assetbundle", bundle );
			bundle.Set( "a.arc", new JsonNode( new Dictionary<string, object> { { "md5", "x" }, { "size", 10 } } ) );

			Assert.Equal( "{\"assetbundle\":{\"a.arc\":{\"md5\":\"x\",\"size\":10}}}", root.Serialize() );
			JsonNode back = JsonNode.Parse( root.Serialize() );
			// The 10 stored as an int reads back as 10L through Get<long>.
			Assert.Equal( 10L, back["assetbundle"]["a.arc"]["size"].Get<long>() );
			Assert.Equal( new List<string> { "assetbundle" }, back.GetKeys() );
		}

		[Fact]
		public void WriterRendersIndentedJsonThatParsesBack()
		{
			JsonNode node = JsonNode.Parse( "{\"a\":[1,2],\"b\":{\"c\":\"d\",\"e\":false}}" );

			string text = CJsonNodeCtr.CreateNodeToJsonFileString( node );

			// The writer indents members by four spaces.
			Assert.Contains( "    \"a\":[", text );
			JsonNode back = JsonNode.Parse( text );
			Assert.Equal( 2, back["a"][1].GetInt() );
			Assert.Equal( "d", back["b"]["c"].GetString() );
			Assert.False( back["b"]["e"].GetBool() );
		}

		[Fact]
		public void WriterSeparatesListsInAList()
		{
			// Nested lists need separators between the inner lists; [[1,2],[3]] only parses back
			// with 3 at grid[1][0] if they are written.
			JsonNode node = JsonNode.Parse( "{\"grid\":[[1,2],[3]]}" );

			JsonNode back = JsonNode.Parse( CJsonNodeCtr.CreateNodeToJsonFileString( node ), false );

			Assert.Equal( 3, back["grid"][1][0].GetInt() );
		}

		[Fact]
		public void WriterEscapesQuotesBackslashesAndLineBreaks()
		{
			var node = new JsonNode( new Dictionary<string, object> { { "say \"hi\"", "a\"b\\c\nd" } } );

			JsonNode back = JsonNode.Parse( CJsonNodeCtr.CreateNodeToJsonFileString( node ), false );

			Assert.Equal( "a\"b\\c\nd", back["say \"hi\""].GetString() );
		}

		[Fact]
		public void WriterWritesNumbersTheSameUnderACommaLocale()
		{
			JsonNode node = JsonNode.Parse( "{\"speed\":1.5,\"lv\":-5}" );
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			// sv-SE writes decimals with a comma; the finally restores the culture so later tests
			// run under the original one.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo( "sv-SE" );
			string text;
			try
			{
				text = CJsonNodeCtr.CreateNodeToJsonFileString( node );
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}

			JsonNode back = JsonNode.Parse( text, false );
			Assert.Equal( 1.5, back["speed"].GetDouble() );
			Assert.Equal( -5, back["lv"].GetInt() );
		}
	}
}
