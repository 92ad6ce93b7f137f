/*
 * Collects game-wide constants, builds the per-account save directory name, and maps 3D expression
 * names to 2D bust-up file suffixes. Every member is static or constant, so callers need no
 * instance.
 */
using System.Collections.Generic;
using SelbeDex;
using Galvarex.Network;
using Galvarex.MD;
using DeviceKit;

namespace Galvarex.Game
{
	public class CGameDefine
	{
		//--- フリーストーン 最大数.
		public const int STONE_DRAW_MAX = 999999 ;



		//--- パーティの構成数.
		public const int PARTY_MAX =  10 ;
		
		//---編成 最大キャラ数.
		public const int PARTY_CHARA_MAX	= 7;

		//--- パーティの名称.
		public const string PARTY_CONST_NAME = "パーティ";



		//--- ローディング用の１フレームにかける時間(ミリ秒).
		public const int LOADING_FRAME_MILLIS_TIME = 10;


		//--- チュートリアルのパーティ所持書庫片のID.
		public const string TUTORIAL_PARTY_FRAGMENT_ID = "fra030007";


		//--- スキン着せ替え画面のShopおよび通常ロードボタンのリスト内の最初の要素のインデックス.
		public const int SKIN_TOP_INDEX = 5;


		//--- セーブデータのディレクトリ名.
		// 認証キー + _ + ビューワID
		public static string SAVE_DATA_DIRECTORY
		{
			// A non-empty one-time token first runs WebRequest's environment setup. The name is
			// SaveData_, then the server auth key suffix, an underscore and the viewer ID: suffix
			// abc and viewer 42 give SaveData_abc_42.
			get {
				// DMMアプリ向け特別対応処理　GetServerTimeより前にDMMの参照キーの情報が得られるので呼ぶ
				// for TORVATRAGamePlayer
				if(false == string.IsNullOrEmpty(WebRequest.mOnetimeToken))
				{
					WebRequest.InitTORVATRAEnvironment();
				}

				return string.Format("SaveData_{0}_{1}", CNetworkRequest.nowServerAuthKeySuffix, WebRequest.mViewerID);
			}
		}



		//--- セーブデータの拡張子.
		public const string SAVE_DATA_EXT = ".savedata" ;



		//--- 3Dの立ち絵向けのアニメーション表情名称から 2Dの立ち絵のペース文字（下４文字）に変換する.
		//		キャラクターの情報は通信で常に受け取ってきて	データの入っているLabelのemotionを取得して、
		// 	絵幅のキャラクターを EmotionToBustup を呼んで変換してそれを
		// 	キャライラストの格納パス特定の引数に渡す.
		private static Dictionary<string, string> m_Emotions;
		/// <summary>
		/// Built lazily on the first call and reused afterwards. The first seven expression groups
		/// also have a, b and c variants, which map to the base number plus _a, _b or _c. The later
		/// special expressions have only a base number.
		/// </summary>
		public static string EmotionToBustup( string emotion )
		{
			if(m_Emotions==null)
			{
				m_Emotions = new Dictionary<string, string>();

				m_Emotions["F普通"]				= "01";
				m_Emotions["F普通a"]			= "01_a";
				m_Emotions["F普通b"]			= "01_b";
				m_Emotions["F普通c"]			= "01_c";

				m_Emotions["F喜び"]				= "02";
				m_Emotions["F喜びa"]			= "02_a";
				m_Emotions["F喜びb"]			= "02_b";
				m_Emotions["F喜びc"]			= "02_c";

				m_Emotions["F怒り"]				= "03";
				m_Emotions["F怒りa"]			= "03_a";
				m_Emotions["F怒りb"]			= "03_b";
				m_Emotions["F怒りc"]			= "03_c";

				m_Emotions["F悲しい"]			= "04";
				m_Emotions["F悲しいa"]			= "04_a";
				m_Emotions["F悲しいb"]			= "04_b";
				m_Emotions["F悲しいc"]			= "04_c";

				m_Emotions["F照れ"]				= "05";
				m_Emotions["F照れa"]			= "05_a";
				m_Emotions["F照れb"]			= "05_b";
				m_Emotions["F照れc"]			= "05_c";

				m_Emotions["F驚き"]				= "06";
				m_Emotions["F驚きa"]			= "06_a";
				m_Emotions["F驚きb"]			= "06_b";
				m_Emotions["F驚きc"]			= "06_c";

				m_Emotions["F特殊１"]			= "07";
				m_Emotions["F特殊１a"]			= "07_a";
				m_Emotions["F特殊１b"]			= "07_b";
				m_Emotions["F特殊１c"]			= "07_c";

				m_Emotions["F特殊２"]			= "08";
				m_Emotions["F特殊３"]			= "09";
				m_Emotions["F特殊４"]			= "10";
				m_Emotions["F特殊５"]			= "11";
				m_Emotions["F特殊６"]			= "12";
				m_Emotions["F特殊７"]			= "13";
				m_Emotions["F特殊８"]			= "14";
				m_Emotions["F特殊９"]			= "15";
				m_Emotions["F特殊１０"]			= "16";
				m_Emotions["F特殊１１"]			= "17";

				m_Emotions["F特殊１２"]			= "18";
				m_Emotions["F特殊１３"]			= "19";
				m_Emotions["F特殊１４"]			= "20";
				m_Emotions["F特殊１５"]			= "21";
				m_Emotions["F特殊１６"]			= "22";
				m_Emotions["F特殊１７"]			= "23";
				m_Emotions["F特殊１８"]			= "24";
				m_Emotions["F特殊１９"]			= "25";
				m_Emotions["F特殊２０"]			= "26";
				m_Emotions["F特殊２１"]			= "27";

				m_Emotions["F特殊２２"]			= "28";
				m_Emotions["F特殊２３"]			= "29";
				m_Emotions["F特殊２４"]			= "30";
				m_Emotions["F特殊２５"]			= "31";

				//新設.
				m_Emotions["F特殊２６"]			= "32";
				m_Emotions["F特殊２７"]			= "33";
				m_Emotions["F特殊２８"]			= "34";
				m_Emotions["F特殊２９"]			= "35";
				m_Emotions["F特殊３０"]			= "36";
			}




			// Unknown names fall back to 01, the plain expression's value. For example, F喜びb gives
			// 02_b, F特殊３ gives 09, and an unlisted name gives 01.
			string ret = "01";
			if(!m_Emotions.TryGetValue(emotion, out ret))
			{
				ret = "01";
			}

			return ret;
		}



		//性別.
		public   enum EPlayerSex
        {
			Man,
			Woman,
		}
		//--- キャラクター系アセットバンドル種類.
		public enum ECharaAssetBundle
		{
			/// <summary>
			/// Battle is pinned to 0, so Panel is 1 and Illust is 2.
			/// </summary>
			Battle=0,	// バトル.
			Panel,		// 選択パネル.
			Illust,		// キャラ立ち絵.
		}
		public   enum  EIllust
		{
			Icon,
			Result,
			Rotaition,
			Combination,
			Bustup,
			Details,
			All,
			SceneIllust,
			Bust_Thumbnail,
			FIELD,		// 探索演出のキャラ絵.
		}

	}
}
