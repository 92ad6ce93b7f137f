/*
 * Holds one library entry's book ID, display state, new flag and a DateTime, as plain fields with
 * no behavior.
 */
namespace Galvarex.Home
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	using Obdanor;
	using Obdanor.Feature;
	using SelbeDex;
	using Galvarex;
	using Galvarex.Game;
	using Galvarex.MD;
	using TMPro;



	public class CLibraryResponse
	{
		public string mBookID;
		public CLibraryBase.ContentState mState;
		public bool mIsNew;
		public DateTime mGot;
	}
}
