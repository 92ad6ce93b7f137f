/*
 * Provides small game-side helpers: CPos1Move and CPos2Move tween a float or a Vector2 by blending
 * a start and a target with the lerp value of a CCounter, which counts either frames (scaled by
 * CSystem.GetFrameSpeed) or float time. A Move, MoveTime, MoveAdd or MoveAddF call sets the
 * endpoints and arms the counter, and each later Update call advances the counter and recomputes
 * the position until the counter ends. CPrmBit, CPrmValS32, CPrmValS64, CPrmValF32 and CPrmStr are
 * fixed-size containers that ignore writes at or past their size and return a default for such
 * reads. CRandom is a Mersenne Twister generator with a 624-word state, seeded from
 * CTime.GetTimeMillis when constructed.
 */
using System;

namespace SelbeDex{
///----------------------------------------------------------------------
/// <summary> ポジション1軸用 </summary>
///----------------------------------------------------------------------
public class CPos1Move
{
	
  /// <summary>
  /// Every move method shares this counter. Update and IsMove test whether it has ended, and its
  /// lerp value is the blend weight between m_Start and m_Target.
  /// </summary>
  private CCounter  m_Timer            = new CCounter();    //!< 時間カウンタ
  /// <summary>
  /// Move and MoveAdd copy the current m_Pos here, so a new move continues from wherever an
  /// unfinished one had reached.
  /// </summary>
  private float     m_Start;                                //!< スタート
  private float     m_Target;                               //!< ターゲット
  private float     m_Pos;                                  //!< ポジション
  
  /// <summary> 時間をfpsにあわせる </summary>
  public int TimeMatchFps( int i_Time ){ return (int)(i_Time/CSystem.GetFrameSpeed()); }
  
  /// <summary> 初期化 </summary>
  public void Init( float i_X )
  {
    // All three values are made equal, so the Update below leaves the position at i_X whatever
    // lerp the counter reports.
    m_Start  = m_Pos  = m_Target = i_X;
    
    // A one-frame counter is armed and then advanced once by Update. Move uses the same one-frame
    // length when it snaps.
    m_Timer.Set( 1.0f );
    m_Timer.SetTimerType( CCounter.ETimerType.Frame );
    Update();
  }
  
  /// <summary> 無条件に設定 </summary>
  public void Set( float i_X ){ m_Start  = m_Pos  = m_Target = i_X; }
  
  
  /// <summary> 移動 </summary>
  public void Move( float i_X, int i_Frame = 0, CCounter.EType i_Type = CCounter.EType.Linear )
  {
    // A move to the current position is turned into an instant snap. The comparison is exact float
    // equality.
    if( i_X == m_Pos ){ i_Frame = 0; }
    
    // The count is divided by the frame speed and truncated. With a frame speed of 2, a count of
    // 60 becomes 30 and a count of 1 becomes 0, which then takes the snap branch below.
    i_Frame = TimeMatchFps( i_Frame );
    
    if( i_Frame == 0 )
    {
      // Snap: the position and both endpoints become i_X. The counter still gets one frame rather
      // than zero, and Update over that frame keeps the position at i_X.
      Set( i_X );  //設定
      i_Frame = 1;
    }
    else
    {
      // Starting from m_Pos rather than the old target keeps the motion continuous when a move
      // replaces one still running.
      m_Start  = m_Pos;
      m_Target = i_X;
    }
    
    m_Timer.Set( i_Frame );
    m_Timer.SetTimerType( CCounter.ETimerType.Frame );
    m_Timer.SetType( i_Type );
  }
  
  /// <summary> 移動 : 時間(秒) </summary>
  public void MoveTime( float i_X, float i_Time = 0.0f, CCounter.EType i_Type = CCounter.EType.Linear )
  {
    // Same snap rule as Move, but the duration is in seconds and is not scaled by the frame speed.
    if( i_X == m_Pos ){ i_Time = 0.0f; }
    
    if( i_Time == 0.0f )
    {
      Set( i_X );  //設定
      // A 0.0001-second duration keeps the counter length above zero after the position has
      // already been set to i_X.
      i_Time = 0.0001f;
    }
    else
    {
      m_Start  = m_Pos;
      m_Target = i_X;
    }
    
    // Float mode measures elapsed time instead of frames. SetOldTime is called right after the
    // mode switch, as in MoveAddF; the frame-based methods never call it.
    m_Timer.Set   ( i_Time );
    m_Timer.SetTimerType( CCounter.ETimerType.Float );
    m_Timer.SetOldTime();
    m_Timer.SetType( i_Type );
  }
  
  /// <summary> 加算移動 </summary>
  public void MoveAdd( float i_X, int i_Time = 0, CCounter.EType i_Type = CCounter.EType.Linear )
  {
    // There is no snap branch here: the scaled count goes to the counter as it is. The target is
    // an offset from the current position, so m_Pos 5 with i_X 3 moves from 5 to 8.
    i_Time = TimeMatchFps( i_Time );
    m_Start  = m_Pos;
    m_Target = m_Pos + i_X;
    
    m_Timer.Set( i_Time );
    m_Timer.SetTimerType( CCounter.ETimerType.Frame );
    m_Timer.SetType( i_Type );
  }

  /// <summary> 加算移動 : 時間(秒) </summary>
  public void MoveAddF( float i_X, float i_Time = 0.0f, CCounter.EType i_Type = CCounter.EType.Linear )
  {
    // Seconds-based counterpart of MoveAdd, with no frame-speed scaling and no snap branch.
    m_Start  = m_Pos;
    m_Target = m_Pos + i_X;
    
    m_Timer.Set   ( i_Time );
    m_Timer.SetTimerType( CCounter.ETimerType.Float );
    m_Timer.SetOldTime();
    m_Timer.SetType( i_Type );
  }
  
  
  /// <summary> 更新 </summary>
  public bool Update()
  {
    // Once the counter has ended, nothing changes and false is returned, so a caller can keep
    // calling Update for as long as it returns true.
    if( m_Timer.CheckEnd() ) return false;
    
    m_Timer.Update();
    float l_Lerp  = m_Timer.GetLerp();
    // Linear blend by the counter's lerp value: start 10, target 20 and lerp 0.25 give 0.75*10 +
    // 0.25*20 = 12.5. Any easing set with SetType reaches the position only through the value
    // GetLerp returns.
    m_Pos = ( 1.0f-l_Lerp ) * m_Start + ( l_Lerp ) * m_Target;
    return true;    
  }
  
  /// <summary> 移動速度調節 </summary>
  public void SetSpeed( float i_Speed ){ m_Timer.SetSpeed( i_Speed ); }
  
  /// <summary> 位置取得 </summary>
  public float GetPos(){ return m_Pos; }
  /// <summary> 目標位置取得 </summary>
  public float GetTarget(){ return m_Target; }
  
  /// <summary> ポジーション用時間設定 残り取得 </summary>
  public float GetRemainTime() { return m_Timer.GetRemain(); }
  
  /// <summary>
  /// These return raw counter readings, whose meaning follows the counter mode chosen by the last
  /// move call.
  /// </summary>
  public float GetNowTime(){ return m_Timer.GetNow(); }
  public float GetEndTime(){ return m_Timer.GetEnd(); }
  
  /// <summary> 移動中判定 </summary>
  public bool IsMove(){ return !m_Timer.CheckEnd(); }
  
  /// <summary> 補間値取得 </summary>
  public float GetLerp(){ return m_Timer.GetLerp(); }
}

///----------------------------------------------------------------------
/// <summary> ポジション2次元用 </summary>
///----------------------------------------------------------------------
public class CPos2Move
{
  /// <summary>
  /// A single counter and lerp value drive both components, so x and y start and finish together.
  /// Unlike CPos1Move, this class has no SetSpeed.
  /// </summary>
  private CCounter   m_Timer  = new CCounter();    //!< 時間カウンタ
	
  private UnityEngine.Vector2 m_Start;                //!< スタート
  private UnityEngine.Vector2 m_Target;               //!< ターゲット
  private UnityEngine.Vector2 m_Pos;                  //!< 位置
  
  /// <summary> 時間をfpsにあわせる </summary>
  public int TimeMatchFps( int i_Time ){ return (int)(i_Time/CSystem.GetFrameSpeed()); }
  
  /// <summary> 初期化 </summary>
  public void Init( UnityEngine.Vector2 i_Pos )
  {
    m_Start  = m_Pos  = m_Target = i_Pos;
    
    m_Timer.Set( 1.0f );
    m_Timer.SetTimerType( CCounter.ETimerType.Frame );
    Update();
  }
  
  /// <summary> 無条件に設定 </summary>
  public void Set( UnityEngine.Vector2 i_Pos ){ m_Start  = m_Pos  = m_Target = i_Pos; }
  
  
  /// <summary> 移動 </summary>
  public void Move( UnityEngine.Vector2 i_Pos, int i_Frame = 0, CCounter.EType i_Type = CCounter.EType.Linear )
  {
    // Both components are compared exactly; the move becomes a snap only when both match.
    if( i_Pos.x == m_Pos.x && i_Pos.y == m_Pos.y ){ i_Frame = 0; }
    
    // Same frame-speed scaling and truncation as in CPos1Move.Move, so a small nonzero count can
    // also end up in the snap branch.
    i_Frame = TimeMatchFps( i_Frame );
    
    if( i_Frame == 0 )
    {
      Set( i_Pos );  //位置設定
      i_Frame = 1;
    }
    else
    {
      m_Start  = m_Pos;
      m_Target = i_Pos;
    }
    
    m_Timer.Set   ( i_Frame );
    m_Timer.SetTimerType( CCounter.ETimerType.Frame );
    m_Timer.SetType( i_Type );
  }
  
  /// <summary> 移動 : 時間(秒) </summary>
  public void MoveTime( UnityEngine.Vector2 i_Pos, float i_Time = 0.0f, CCounter.EType i_Type = CCounter.EType.Linear )
  {
    if( i_Pos.x == m_Pos.x && i_Pos.y == m_Pos.y ){ i_Time = 0.0f; }
    
    if( i_Time == 0.0f )
    {
      Set( i_Pos );  //設定
      i_Time = 0.0001f;
    }
    else
    {
      m_Start  = m_Pos;
      m_Target = i_Pos;
    }
    
    m_Timer.Set   ( i_Time );
    m_Timer.SetTimerType( CCounter.ETimerType.Float );
    m_Timer.SetOldTime();
    m_Timer.SetType( i_Type );
  }
  
  /// <summary> 加算移動 </summary>
  public void MoveAdd( UnityEngine.Vector2 i_Pos, int i_Time = 0, CCounter.EType i_Type = CCounter.EType.Linear )
  {
    i_Time = TimeMatchFps( i_Time );
    m_Start  = m_Pos;
    // The offset is added with Vector2 addition, so each axis moves by its own component.
    m_Target = m_Pos + i_Pos;
    
    m_Timer.Set( i_Time );
    m_Timer.SetTimerType( CCounter.ETimerType.Frame );
    m_Timer.SetType( i_Type );
  }

  /// <summary> 加算移動 : 時間(秒) </summary>
  public void MoveAddF( UnityEngine.Vector2 i_Pos, float i_Time = 0.0f, CCounter.EType i_Type = CCounter.EType.Linear )
  {
    m_Start  = m_Pos;
    m_Target = m_Pos + i_Pos;

    m_Timer.Set   ( i_Time );
    m_Timer.SetTimerType( CCounter.ETimerType.Float );
    m_Timer.SetOldTime();
    m_Timer.SetType( i_Type );
  }
  
  
  /// <summary> 更新 </summary>
  public bool Update()
  {
    if( m_Timer.CheckEnd() ) return false;
    
    m_Timer.Update();
    float l_Lerp  = m_Timer.GetLerp();
    // Each axis is blended with the same lerp, so every position lies on the straight line from
    // m_Start to m_Target.
    m_Pos.x = ( 1.0f-l_Lerp ) * m_Start.x + ( l_Lerp ) * m_Target.x;
    m_Pos.y = ( 1.0f-l_Lerp ) * m_Start.y + ( l_Lerp ) * m_Target.y;
    
    return true; 
  }
  
  /// <summary> 位置取得 </summary>
  public UnityEngine.Vector2 GetPos(){ return m_Pos; }
  /// <summary> 目標位置取得 </summary>
  public UnityEngine.Vector2 GetTarget(){ return m_Target; }
  
  /// <summary> ポジーション用時間設定 残り取得 </summary>
  public float GetRemainTime() { return m_Timer.GetRemain(); }
  
  public float GetNowTime(){ return m_Timer.GetNow(); }
  public float GetEndTime(){ return m_Timer.GetEnd(); }
  
  /// <summary> 移動中判定 </summary>
  public bool IsMove(){ return !m_Timer.CheckEnd(); }
  
  /// <summary> 補間値取得 </summary>
  public float GetLerp(){ return m_Timer.GetLerp(); }
}

///----------------------------------------------------------------------
/// <summary> 整数nビットです </summary>
///----------------------------------------------------------------------
class CPrmBit
{
  //-----------------------------
  #region### メンバー変数
  
  private int    m_BitSize;     //!< バイトサイズ
  /// <summary>
  /// Number of addressable bits. Indexes at or above it are ignored, even when the last byte still
  /// has unused bits.
  /// </summary>
  private int    m_BitNumMax;   //!< ビット最大数
  private byte[] m_Buffer    ;
	
  #endregion
  
  //-----------------------------
  #region### パブリックメソッド
  
  /// <summary> コンストラクタ </summary>
  public CPrmBit( int i_BitSum )
  {
    // Rounds up to whole bytes: 10 bits give 10/8+1 = 2 bytes, and 16 bits give exactly 2.
    m_BitSize   = ( i_BitSum % 8 == 0) ? i_BitSum/8 : i_BitSum/8+1;
    m_BitNumMax = i_BitSum;
    m_Buffer    = new byte[ m_BitSize ];
  }

  /// <summary> クリアします </summary>
  public void Clear()
  {
    Array.Clear( m_Buffer, 0, m_Buffer.Length );
  }
  
  /// <summary> オンします </summary>
  public void On( int i_BitIdx )
  {
    if( i_BitIdx >= m_BitNumMax ){ return; }
    // The byte index is i_BitIdx/8 and the bit within it is i_BitIdx%8, with bit 0 in the lowest
    // bit of byte 0. For example, bit 10 sets mask 0x04 in byte 1.
    m_Buffer[ i_BitIdx>>3 ] |= (byte)(1<<(i_BitIdx&7));
  }

  /// <summary> オフします </summary>
  public void Off( int i_BitIdx )
  {
    if( i_BitIdx >= m_BitNumMax ){ return; }
    // Clears the same byte and bit that On sets, and leaves the other seven bits of that byte
    // unchanged.
    m_Buffer[ i_BitIdx>>3 ] &=  (byte)~(1 << (i_BitIdx&7));
  }

  /// <summary> オン判定します </summary>
  public bool IsOn( int i_BitIdx )
  {
    if( i_BitIdx >= m_BitNumMax ){ return false; }
    // Uses the same byte and bit mapping as On; an index at or past the size reads as off.
    if( (byte)( m_Buffer[ i_BitIdx>>3 ] & (1 << (i_BitIdx&7)) ) != 0 ){ return true; }
    return false;    
  }
  
  /// <summary> ビットを反転させます </summary>
  public void Change( int i_BitIdx )
  {
    // An out-of-range index reads as off, and On then ignores it too, so Change does nothing for
    // such indexes.
    if( IsOn( i_BitIdx ) ){ Off(i_BitIdx);return; }
    On(i_BitIdx);
  }
    
  /// <summary> バッファの先頭アドレスを返す </summary>
  public byte[] GetBuffer(){ return m_Buffer; }
  
  /// <summary> バッファの大きさを返す </summary>
  public int GetSize(){ return m_BitSize; }
	
  #endregion
}

///----------------------------------------------------------------------
/// <summary> 符号付き整数32ビットの値を複数もつ </summary>
///----------------------------------------------------------------------
class CPrmValS32
{
  //-----------------------------
  #region### メンバー変数
  
  private int   m_ValNumMax;   //!< 値の最大数
  /// <summary>
  /// The array length equals the constructor count, so GetSize returns a number of values here,
  /// while CPrmBit.GetSize returns bytes. GetBuffer returns this same array, so changes made
  /// through it are seen by Get.
  /// </summary>
  private int[] m_Buffer;
	
  #endregion
  
  //-----------------------------
  #region### パブリックメソッド
  
  /// <summary> コンストラクタ </summary>
  public CPrmValS32( int i_ValSum )
  {
    m_ValNumMax = i_ValSum;
    m_Buffer    = new int[ i_ValSum ];
  }

  /// <summary> クリアします </summary>
  public void Clear()
  {
    Array.Clear( m_Buffer, 0, m_Buffer.Length );
  }
    
  /// <summary> 取得 </summary>
  public int Get( int i_ValIdx )
  {
    // A read at or past the size gives 0 instead of throwing; Set and Add likewise ignore such
    // indexes.
    if( i_ValIdx >= m_ValNumMax ){ return 0; }
    return m_Buffer[ i_ValIdx ];
  }

  /// <summary> 設定 </summary>
  public void Set( int i_ValIdx, int i_Num )
  {
    if( i_ValIdx >= m_ValNumMax ){ return; }
    m_Buffer[ i_ValIdx ] = i_Num;
  }

  /// <summary> 加算 </summary>
  public void Add( int i_ValIdx, int i_Num )
  {
    if( i_ValIdx >= m_ValNumMax ){ return; }
    m_Buffer[ i_ValIdx ] += i_Num;
  }

  /// <summary> バッファの先頭アドレスを返す </summary>
  public int[] GetBuffer(){ return m_Buffer; }
  
  /// <summary> バッファの大きさを返す </summary>
  public int GetSize(){ return m_ValNumMax; }
	
  #endregion
}

///----------------------------------------------------------------------
/// <summary> 符号付き整数64ビットの値を複数もつ </summary>
///----------------------------------------------------------------------
class CPrmValS64
{
  //-----------------------------
  #region### メンバー変数
  
  private int   m_ValNumMax;   //!< 値の最大数
  /// <summary>
  /// Same layout and index rules as CPrmValS32, holding 64-bit values.
  /// </summary>
  private long[] m_Buffer;
	
  #endregion
  
  //-----------------------------
  #region### パブリックメソッド
  
  /// <summary> コンストラクタ </summary>
  public CPrmValS64( int i_ValSum )
  {
    m_ValNumMax = i_ValSum;
    m_Buffer    = new long[ i_ValSum ];
  }

  /// <summary> クリアします </summary>
  public void Clear()
  {
    Array.Clear( m_Buffer, 0, m_Buffer.Length );
  }
    
  /// <summary> 取得 </summary>
  public long Get( int i_ValIdx )
  {
    if( i_ValIdx >= m_ValNumMax ){ return 0; }
    return m_Buffer[ i_ValIdx ];
  }

  /// <summary> 設定 </summary>
  public void Set( int i_ValIdx, long i_Num )
  {
    if( i_ValIdx >= m_ValNumMax ){ return; }
    m_Buffer[ i_ValIdx ] = i_Num;
  }

  /// <summary> 加算 </summary>
  public void Add( int i_ValIdx, long i_Num )
  {
    if( i_ValIdx >= m_ValNumMax ){ return; }
    m_Buffer[ i_ValIdx ] += i_Num;
  }

  /// <summary> バッファの先頭アドレスを返す </summary>
  public long[] GetBuffer(){ return m_Buffer; }
  
  /// <summary> バッファの大きさを返す </summary>
  public int GetSize(){ return m_ValNumMax; }
	
  #endregion
}

///----------------------------------------------------------------------
/// <summary> 浮動少数32ビットの値を複数もつ </summary>
///----------------------------------------------------------------------
class CPrmValF32
{
  //-----------------------------
  #region### メンバー変数
  
  private int     m_ValNumMax;   //!< 値の最大数
  /// <summary>
  /// Same layout and index rules as CPrmValS32, holding floats; an out-of-range Get returns 0.0f.
  /// </summary>
  private float[] m_Buffer;
	
  #endregion
  
  //-----------------------------
  #region### パブリックメソッド
  
  /// <summary> コンストラクタ </summary>
  public CPrmValF32( int i_ValSum )
  {
    m_ValNumMax = i_ValSum;
    m_Buffer    = new float[ i_ValSum ];
  }

  /// <summary> クリアします </summary>
  public void Clear()
  {
    Array.Clear( m_Buffer, 0, m_Buffer.Length );
  }
    
  /// <summary> 取得 </summary>
  public float Get( int i_ValIdx )
  {
    if( i_ValIdx >= m_ValNumMax ){ return 0.0f; }
    return m_Buffer[ i_ValIdx ];
  }

  /// <summary> 設定 </summary>
  public void Set( int i_ValIdx, float num )
  {
    if( i_ValIdx >= m_ValNumMax ){ return; }
    m_Buffer[ i_ValIdx ] = num;
  }

  /// <summary> 加算 </summary>
  public void Add( int i_ValIdx, float i_Num )
  {
    if( i_ValIdx >= m_ValNumMax ){ return; }
    m_Buffer[ i_ValIdx ] += i_Num;
  }

  /// <summary> バッファの先頭アドレスを返す </summary>
  public float[] GetBuffer(){ return m_Buffer; }
  
  /// <summary> バッファの大きさを返す </summary>
  public int GetSize(){ return m_ValNumMax; }
	
  #endregion
}
    
///----------------------------------------------------------------------
/// <summary> 文字列を複数もつ </summary>
///----------------------------------------------------------------------
class CPrmStr
{
  //-----------------------------
  #region### メンバー変数
  
  private int     m_StringNumMax;   //!< 値の最大数
  /// <summary>
  /// Entries are null after construction and become "" only once Clear has run.
  /// </summary>
  private string[] m_Buffer;
	
  #endregion
  
  //-----------------------------
  #region### パブリックメソッド
  
  /// <summary> コンストラクタ </summary>
  public CPrmStr( int i_StrSum )
  {
    m_StringNumMax = i_StrSum;
    m_Buffer       = new string[ m_StringNumMax ];
  }

  /// <summary> クリアします </summary>
  public void Clear()
  {
    for( int cc=0; cc<m_StringNumMax; cc++ )
    {
      m_Buffer[cc] = "";
    }
  }
    
  /// <summary> 取得 </summary>
  public string Get( int i_StrIdx )
  {
    // An out-of-range read returns "" rather than throwing.
    if( i_StrIdx >= m_StringNumMax ){ return ""; }
    return m_Buffer[ i_StrIdx ];
  }

  /// <summary> 設定 </summary>
  public void Set( int i_StrIdx, string i_Str )
  {
    if( i_StrIdx >= m_StringNumMax ){ return; }
    m_Buffer[ i_StrIdx ] = i_Str;
  }
  
    
  #endregion
}


///----------------------------------------------------------------------
/// <summary> ランダム </summary>
///----------------------------------------------------------------------
public class CRandom
{
  //-----------------------------
  #region### メンバー変数
  
  private uint m_Seed;
  
  /// <summary>
  /// Index of the next state word Rand will hand out. When it reaches RAND_N, Rand regenerates the
  /// whole state first.
  /// </summary>
  private int  m_Mti;
  private uint[] m_Mt = new uint[RAND_N];
  
  /// <summary>
  /// Indexed by the low bit of y: 0 adds nothing and 1 XORs in MATRIX_A, so no branch is needed.
  /// </summary>
  private uint[] m_Mag01=new uint[]{ 0x0U, MATRIX_A };
  
  #endregion
  
  //-----------------------------
  #region### 定数
  
  private const int     RAND_N     = 624;
  private const int     RAND_M     = 397;
  private const UInt32  MATRIX_A   = 0x9908b0dfU;  //!< ビット演算用定数
  private const UInt32  UPPER_MASK = 0x80000000U;
  private const UInt32  LOWER_MASK = 0x7fffffffU;

  #endregion
  
  //-----------------------------
  #region### パブリックメソッド

  /// <summary> コンストラクタ </summary>
  public CRandom()
  {
    // RAND_N+1 marks the generator as never seeded, which Rand checks. SetSeed just below replaces
    // this value.
    m_Mti = RAND_N+1;
    
    // Two instances whose clock reads give the same value produce the same sequence.
    uint time = CTime.GetTimeMillis();
    SetSeed( time );
  }

  /// <summary> 初期化します </summary>
  public void SetSeed( uint i_Seed )
  {
    //初期化
    m_Mt[0]= i_Seed & 0xffffffffU;
    // Each word is built from the previous one with a multiply-and-xor recurrence, and the (uint)
    // cast truncates the result to 32 bits. The loop exits with m_Mti equal to RAND_N, so the next
    // Rand regenerates the state before any output.
    for( m_Mti=1; m_Mti<RAND_N; m_Mti++ )
    {
      m_Mt[ m_Mti ] = (uint)(1812433253U * (m_Mt[m_Mti-1] ^ (m_Mt[m_Mti-1] >> 30)) + m_Mti );
      // 前回と同様に，MSBから30ビット分がm_Mt[]のビットに反映される
      m_Mt[ m_Mti ] &= 0xffffffffU;  //!< 32ビットで処理するために必要
    }
    
    // Stored only for GetSeed; generation reads m_Mt alone.
    m_Seed = i_Seed;
  }
    
  /// <summary> シード値返却 </summary>
  public uint GetSeed(){ return m_Seed; }
  

  /// <summary> ランダムを作成 </summary>
  public uint Rand()
  {
    uint y=0;
    // Every word has been handed out, or seeding has just finished, so all 624 words are
    // regenerated in place before output resumes.
    if( m_Mti >= RAND_N )
    {
      int kk=0;
      //!< 初期化前ならデフォルトの初期化値を利用する
      if( m_Mti == (RAND_N+1) )
      {
        // Seeds with a fixed value when the never-seeded marker from the constructor is still
        // present.
        SetSeed( 85736 );
      }
      
      // The first RAND_N-RAND_M = 227 words are mixed with the word 397 places ahead, which still
      // holds its old value.
      for( kk=0; kk<RAND_N-RAND_M; kk++ )
      {
        // y takes the top bit of word kk and the low 31 bits of word kk+1.
        y = (m_Mt[kk] & UPPER_MASK) | (m_Mt[kk+1] & LOWER_MASK);
        m_Mt[kk] = (uint)(m_Mt[kk + RAND_M] ^ (y >> 1) ^ m_Mag01[y & 0x1U]);
      }
      
      // For words 227 to 622, kk+(RAND_M-RAND_N) equals kk-227, which reaches back to words
      // already regenerated by the first loop.
      for( ; kk<RAND_N-1; kk++ )
      {
        y = (m_Mt[kk] & UPPER_MASK) | (m_Mt[kk+1] & LOWER_MASK);
        m_Mt[kk] = (uint)(m_Mt[kk+(RAND_M-RAND_N)] ^ (y >> 1) ^ m_Mag01[y & 0x1U]);
      }
      
      // The last word wraps around: it pairs with m_Mt[0] and mixes in m_Mt[RAND_M-1].
      y = (m_Mt[RAND_N-1] & UPPER_MASK) | (m_Mt[0] & LOWER_MASK);
      m_Mt[RAND_N-1] = (uint)(m_Mt[RAND_M-1] ^ (y >> 1) ^ m_Mag01[y & 0x1U]);
      
      // Output restarts from word 0, and the next 624 calls each consume one word.
      m_Mti = 0;
    }
    
    // The stored word is read and m_Mti advances. The shifts and masked XORs that follow scramble
    // only the local copy y, leaving the state unchanged.
    y = m_Mt[m_Mti++];
    y ^= (y >> 11);
    y ^= (y <<  7) & 0x9d2c5680U;
    y ^= (y << 15) & 0xefc60000U;
    y ^= (y >> 18);
    return y;
  }

  /// <summary> ランダム値を作成 </summary>
  public uint Rand( uint i_Range )
  {
    // The upper bound is inclusive: i_Range 5 takes the result modulo 6, giving 0 to 5.
    return Rand() % (i_Range+1);
  }
  
  /// <summary> 指定レンジでランダム値をつくることができる。 </summary>
  public uint Rand( uint i_Min, uint i_Max )
  {
    // Reversed bounds are swapped, so Rand(7, 3) behaves like Rand(3, 7).
    if( i_Min > i_Max )
    {
      uint backup = i_Min;
      i_Min = i_Max;
      i_Max = backup;
    }
    
    // Both ends are included: bounds 3 and 7 give a range of 5 and results from 3 to 7.
    uint range = i_Max-i_Min+1;
    return (i_Min + Rand() % range);
  }
  
  #endregion
}

} //namespace SelbeDex
