/*
 * Integer sound IDs kept as compile-time constants: background music values below 10000 and sound
 * effect values from 10000 up. Every value that has a descriptive name also has a numbered name
 * that spells it with six digits. Some values carry several names, so those names are
 * interchangeable in comparisons but cannot appear together as case labels in one switch. Being
 * const, the values are copied into calling code at compile time, so changing one means rebuilding
 * every caller.
 */
namespace Galvarex.Game;

/// <summary>
/// Holds no state; only its constants are used.
/// </summary>
public class CSnddef
{
    /// <summary>
    /// 60 is the largest music value here, the same as BGM_000060.
    /// </summary>
    public const int BGM_TITLE = 60;
    /// <summary>
    /// Shares 3 with BGM_000003, so either name selects the same track.
    /// </summary>
    public const int BGM_HOME = 3;
    /// <summary>
    /// Shares 16 with BGM_000016.
    /// </summary>
    public const int BGM_BATTLE1 = 16;
    /// <summary>
    /// The story-scene names run consecutively from 28 through 41, fourteen values, matching
    /// BGM_000028 through BGM_000041 in the same order.
    /// </summary>
    public const int BGM_ADV_EVERYDAY = 28;
    public const int BGM_ADV_PEACE = 29;
    public const int BGM_ADV_SERIOUS = 30;
    public const int BGM_ADV_FEAR = 31;
    public const int BGM_ADV_PLEASANT = 32;
    public const int BGM_ADV_SAD = 33;
    public const int BGM_ADV_CRISIS = 34;
    public const int BGM_ADV_BRAVE = 35;
    public const int BGM_ADV_ACHIEVEMENT = 36;
    public const int BGM_ADV_BOUNDS = 37;
    public const int BGM_ADV_GAG = 38;
    public const int BGM_ADV_MISSION = 39;
    public const int BGM_ADV_MYSTERIOUS = 40;
    public const int BGM_ADV_SORROW = 41;
    /// <summary>
    /// Shares 46 with BGM_000046.
    /// </summary>
    public const int BGM_GACHA = 46;
    /// <summary>
    /// Each numbered music name is its value padded to six digits; for example, 16 becomes
    /// BGM_000016. 2 is the only value here without a descriptive name.
    /// </summary>
    public const int BGM_000002 = 2;
    /// <summary>
    /// Same value as BGM_HOME.
    /// </summary>
    public const int BGM_000003 = 3;
    public const int BGM_000016 = 16;
    public const int BGM_000028 = 28;
    public const int BGM_000029 = 29;
    public const int BGM_000030 = 30;
    public const int BGM_000031 = 31;
    public const int BGM_000032 = 32;
    public const int BGM_000033 = 33;
    public const int BGM_000034 = 34;
    public const int BGM_000035 = 35;
    public const int BGM_000036 = 36;
    public const int BGM_000037 = 37;
    public const int BGM_000038 = 38;
    public const int BGM_000039 = 39;
    public const int BGM_000040 = 40;
    public const int BGM_000041 = 41;
    public const int BGM_000046 = 46;
    /// <summary>
    /// Same value as BGM_TITLE, the last music constant.
    /// </summary>
    public const int BGM_000060 = 60;
    /// <summary>
    /// 10000 starts the effect range, above every music value, so music and effect IDs never
    /// collide. It equals SE_010000.
    /// </summary>
    public const int SE_OK = 10000;

    //キャンセル
    public const int SE_CANCEL = 10001;
    /// <summary>
    /// Shares 10001 with SE_CANCEL, so a check against either name matches both sounds.
    /// </summary>
    public const int SE_BACK = 10001;

    //種類選択
    public const int SE_SELECT = 10002;

    //エラー・ブロック・警告
    public const int SE_ERROR = 10003;

    //開く
    public const int SE_OPEN = 10004;

    //閉じる
    public const int SE_CLOSE = 10004;
    /// <summary>
    /// Follows 10004, which SE_OPEN, SE_CLOSE and SE_DETAIL all share, so those three cannot be
    /// told apart by value.
    /// </summary>
    public const int SE_SWIPE = 10005;
    /// <summary>
    /// After this, the descriptive names continue at 10007 through 10010, then jump to 10017,
    /// 10024, 10028 and 30009. The numbered names below cover the gaps.
    /// </summary>
    public const int SE_NOTIFICATION = 10006;

    //詳細
    public const int SE_DETAIL = 10004;

    //報酬達成
    public const int SE_REWARD = 10007;

    //アイテム取得
    public const int SE_ITEM = 10008;

    //プログレスバー
    public const int SE_PROGRESSBAR = 10009;

    //ゲーム開始
    public const int SE_GAMESTART = 10010;

    //ロック確定
    public const int SE_LOCK = 10017;

    //レベルアップ
    public const int SE_LEVELUP = 10024;

    //ステージが出現した時
    public const int SE_STAGE_APPEAR = 10028;

    //スキル発動
    public const int SE_SKILL_ACTIVATION = 30009;
    /// <summary>
    /// The numbered effect names pad the value to six digits; for example, 10024 becomes SE_010024.
    /// Each block has consecutive values with no gaps, so its size is last minus first plus one.
    /// This block runs 10000 through 10029, thirty names.
    /// </summary>
    public const int SE_010000 = 10000;
    /// <summary>
    /// Same value as both SE_CANCEL and SE_BACK.
    /// </summary>
    public const int SE_010001 = 10001;
    public const int SE_010002 = 10002;
    public const int SE_010003 = 10003;
    /// <summary>
    /// Same value as SE_OPEN, SE_CLOSE and SE_DETAIL.
    /// </summary>
    public const int SE_010004 = 10004;
    public const int SE_010005 = 10005;
    public const int SE_010006 = 10006;
    public const int SE_010007 = 10007;
    public const int SE_010008 = 10008;
    public const int SE_010009 = 10009;
    public const int SE_010010 = 10010;
    public const int SE_010011 = 10011;
    public const int SE_010012 = 10012;
    public const int SE_010013 = 10013;
    public const int SE_010014 = 10014;
    public const int SE_010015 = 10015;
    public const int SE_010016 = 10016;
    /// <summary>
    /// Same value as SE_LOCK.
    /// </summary>
    public const int SE_010017 = 10017;
    public const int SE_010018 = 10018;
    public const int SE_010019 = 10019;
    public const int SE_010020 = 10020;
    public const int SE_010021 = 10021;
    public const int SE_010022 = 10022;
    public const int SE_010023 = 10023;
    /// <summary>
    /// Same value as SE_LEVELUP.
    /// </summary>
    public const int SE_010024 = 10024;
    public const int SE_010025 = 10025;
    public const int SE_010026 = 10026;
    public const int SE_010027 = 10027;
    /// <summary>
    /// Same value as SE_STAGE_APPEAR.
    /// </summary>
    public const int SE_010028 = 10028;
    /// <summary>
    /// Ends the 10000 block; no descriptive name uses 10029.
    /// </summary>
    public const int SE_010029 = 10029;
    /// <summary>
    /// 20000 through 20019 gives 20019 − 20000 + 1 = 20 names, none with a descriptive name.
    /// </summary>
    public const int SE_020000 = 20000;
    public const int SE_020001 = 20001;
    public const int SE_020002 = 20002;
    public const int SE_020003 = 20003;
    public const int SE_020004 = 20004;
    public const int SE_020005 = 20005;
    public const int SE_020006 = 20006;
    public const int SE_020007 = 20007;
    public const int SE_020008 = 20008;
    public const int SE_020009 = 20009;
    public const int SE_020010 = 20010;
    public const int SE_020011 = 20011;
    public const int SE_020012 = 20012;
    public const int SE_020013 = 20013;
    public const int SE_020014 = 20014;
    public const int SE_020015 = 20015;
    public const int SE_020016 = 20016;
    public const int SE_020017 = 20017;
    public const int SE_020018 = 20018;
    public const int SE_020019 = 20019;
    /// <summary>
    /// 30000 through 30011 gives twelve names.
    /// </summary>
    public const int SE_030000 = 30000;
    public const int SE_030001 = 30001;
    public const int SE_030002 = 30002;
    public const int SE_030003 = 30003;
    public const int SE_030004 = 30004;
    public const int SE_030005 = 30005;
    public const int SE_030006 = 30006;
    public const int SE_030007 = 30007;
    public const int SE_030008 = 30008;
    /// <summary>
    /// Same value as SE_SKILL_ACTIVATION, the only descriptive name outside the 10000 block.
    /// </summary>
    public const int SE_030009 = 30009;
    public const int SE_030010 = 30010;
    public const int SE_030011 = 30011;
    /// <summary>
    /// 40000 through 40047 gives 40047 − 40000 + 1 = 48 names, none with a descriptive name.
    /// </summary>
    public const int SE_040000 = 40000;
    public const int SE_040001 = 40001;
    public const int SE_040002 = 40002;
    public const int SE_040003 = 40003;
    public const int SE_040004 = 40004;
    public const int SE_040005 = 40005;
    public const int SE_040006 = 40006;
    public const int SE_040007 = 40007;
    public const int SE_040008 = 40008;
    public const int SE_040009 = 40009;
    public const int SE_040010 = 40010;
    public const int SE_040011 = 40011;
    public const int SE_040012 = 40012;
    public const int SE_040013 = 40013;
    public const int SE_040014 = 40014;
    public const int SE_040015 = 40015;
    public const int SE_040016 = 40016;
    public const int SE_040017 = 40017;
    public const int SE_040018 = 40018;
    public const int SE_040019 = 40019;
    public const int SE_040020 = 40020;
    public const int SE_040021 = 40021;
    public const int SE_040022 = 40022;
    public const int SE_040023 = 40023;
    public const int SE_040024 = 40024;
    public const int SE_040025 = 40025;
    public const int SE_040026 = 40026;
    public const int SE_040027 = 40027;
    public const int SE_040028 = 40028;
    public const int SE_040029 = 40029;
    public const int SE_040030 = 40030;
    public const int SE_040031 = 40031;
    public const int SE_040032 = 40032;
    public const int SE_040033 = 40033;
    public const int SE_040034 = 40034;
    public const int SE_040035 = 40035;
    public const int SE_040036 = 40036;
    public const int SE_040037 = 40037;
    public const int SE_040038 = 40038;
    public const int SE_040039 = 40039;
    public const int SE_040040 = 40040;
    public const int SE_040041 = 40041;
    public const int SE_040042 = 40042;
    public const int SE_040043 = 40043;
    public const int SE_040044 = 40044;
    public const int SE_040045 = 40045;
    public const int SE_040046 = 40046;
    public const int SE_040047 = 40047;
    /// <summary>
    /// 50000 through 50013 gives fourteen names.
    /// </summary>
    public const int SE_050000 = 50000;
    public const int SE_050001 = 50001;
    public const int SE_050002 = 50002;
    public const int SE_050003 = 50003;
    public const int SE_050004 = 50004;
    public const int SE_050005 = 50005;
    public const int SE_050006 = 50006;
    public const int SE_050007 = 50007;
    public const int SE_050008 = 50008;
    public const int SE_050009 = 50009;
    public const int SE_050010 = 50010;
    public const int SE_050011 = 50011;
    public const int SE_050012 = 50012;
    public const int SE_050013 = 50013;
    /// <summary>
    /// 60000 through 60047 gives 48 names, the same count as the 40000 block.
    /// </summary>
    public const int SE_060000 = 60000;
    public const int SE_060001 = 60001;
    public const int SE_060002 = 60002;
    public const int SE_060003 = 60003;
    public const int SE_060004 = 60004;
    public const int SE_060005 = 60005;
    public const int SE_060006 = 60006;
    public const int SE_060007 = 60007;
    public const int SE_060008 = 60008;
    public const int SE_060009 = 60009;
    public const int SE_060010 = 60010;
    public const int SE_060011 = 60011;
    public const int SE_060012 = 60012;
    public const int SE_060013 = 60013;
    public const int SE_060014 = 60014;
    public const int SE_060015 = 60015;
    public const int SE_060016 = 60016;
    public const int SE_060017 = 60017;
    public const int SE_060018 = 60018;
    public const int SE_060019 = 60019;
    public const int SE_060020 = 60020;
    public const int SE_060021 = 60021;
    public const int SE_060022 = 60022;
    public const int SE_060023 = 60023;
    public const int SE_060024 = 60024;
    public const int SE_060025 = 60025;
    public const int SE_060026 = 60026;
    public const int SE_060027 = 60027;
    public const int SE_060028 = 60028;
    public const int SE_060029 = 60029;
    public const int SE_060030 = 60030;
    public const int SE_060031 = 60031;
    public const int SE_060032 = 60032;
    public const int SE_060033 = 60033;
    public const int SE_060034 = 60034;
    public const int SE_060035 = 60035;
    public const int SE_060036 = 60036;
    public const int SE_060037 = 60037;
    public const int SE_060038 = 60038;
    public const int SE_060039 = 60039;
    public const int SE_060040 = 60040;
    public const int SE_060041 = 60041;
    public const int SE_060042 = 60042;
    public const int SE_060043 = 60043;
    public const int SE_060044 = 60044;
    public const int SE_060045 = 60045;
    public const int SE_060046 = 60046;
    public const int SE_060047 = 60047;
    /// <summary>
    /// 70000 through 70061 gives 62 names, the largest block.
    /// </summary>
    public const int SE_070000 = 70000;
    public const int SE_070001 = 70001;
    public const int SE_070002 = 70002;
    public const int SE_070003 = 70003;
    public const int SE_070004 = 70004;
    public const int SE_070005 = 70005;
    public const int SE_070006 = 70006;
    public const int SE_070007 = 70007;
    public const int SE_070008 = 70008;
    public const int SE_070009 = 70009;
    public const int SE_070010 = 70010;
    public const int SE_070011 = 70011;
    public const int SE_070012 = 70012;
    public const int SE_070013 = 70013;
    public const int SE_070014 = 70014;
    public const int SE_070015 = 70015;
    public const int SE_070016 = 70016;
    public const int SE_070017 = 70017;
    public const int SE_070018 = 70018;
    public const int SE_070019 = 70019;
    public const int SE_070020 = 70020;
    public const int SE_070021 = 70021;
    public const int SE_070022 = 70022;
    public const int SE_070023 = 70023;
    public const int SE_070024 = 70024;
    public const int SE_070025 = 70025;
    public const int SE_070026 = 70026;
    public const int SE_070027 = 70027;
    public const int SE_070028 = 70028;
    public const int SE_070029 = 70029;
    public const int SE_070030 = 70030;
    public const int SE_070031 = 70031;
    public const int SE_070032 = 70032;
    public const int SE_070033 = 70033;
    public const int SE_070034 = 70034;
    public const int SE_070035 = 70035;
    public const int SE_070036 = 70036;
    public const int SE_070037 = 70037;
    public const int SE_070038 = 70038;
    public const int SE_070039 = 70039;
    public const int SE_070040 = 70040;
    public const int SE_070041 = 70041;
    public const int SE_070042 = 70042;
    public const int SE_070043 = 70043;
    public const int SE_070044 = 70044;
    public const int SE_070045 = 70045;
    public const int SE_070046 = 70046;
    public const int SE_070047 = 70047;
    public const int SE_070048 = 70048;
    public const int SE_070049 = 70049;
    public const int SE_070050 = 70050;
    public const int SE_070051 = 70051;
    public const int SE_070052 = 70052;
    public const int SE_070053 = 70053;
    public const int SE_070054 = 70054;
    public const int SE_070055 = 70055;
    public const int SE_070056 = 70056;
    public const int SE_070057 = 70057;
    public const int SE_070058 = 70058;
    public const int SE_070059 = 70059;
    public const int SE_070060 = 70060;
    /// <summary>
    /// 70061 is the largest value in the class.
    /// </summary>
    public const int SE_070061 = 70061;
}
