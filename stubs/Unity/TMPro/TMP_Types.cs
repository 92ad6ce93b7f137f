// Stand-in for TextMesh Pro (its enums, font and sprite assets, TMP_TextInfo): not available here, so the game's scripts run on this plain version. Assets hold their values; no glyphs are drawn.
using UnityEngine;

namespace TMPro {
	public enum TextAlignmentOptions {
		TopLeft = 0x101, Top = 0x102, TopRight = 0x104, TopJustified = 0x108, TopFlush = 0x110, TopGeoAligned = 0x120,
		Left = 0x201, Center = 0x202, Right = 0x204, Justified = 0x208, Flush = 0x210, CenterGeoAligned = 0x220,
		BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404, BottomJustified = 0x408, BottomFlush = 0x410, BottomGeoAligned = 0x420,
		BaselineLeft = 0x801, Baseline = 0x802, BaselineRight = 0x804, BaselineJustified = 0x808, BaselineFlush = 0x810, BaselineGeoAligned = 0x820,
		MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004, MidlineJustified = 0x1008, MidlineFlush = 0x1010, MidlineGeoAligned = 0x1020,
		CaplineLeft = 0x2001, Capline = 0x2002, CaplineRight = 0x2004, CaplineJustified = 0x2008, CaplineFlush = 0x2010, CaplineGeoAligned = 0x2020,
		Converted = 0xFFFF
	}
	public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

	public abstract class TMP_Asset : ScriptableObject {
		public Material material;
	}

	public class TMP_FontAsset : TMP_Asset { }

	public class TMP_SpriteAsset : TMP_Asset { }

	// Only what is worked out here: the character count (tags left out) and the line count (see TMP_Text).
	public class TMP_TextInfo {
		public TMP_Text textComponent;
		public int characterCount;
		public int lineCount;
		public TMP_TextInfo() { }
		public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
	}
}
