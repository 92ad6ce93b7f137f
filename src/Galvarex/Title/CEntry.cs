/*
 * Waits for any pending request to finish, sends the entry API request, waits for its reply, and
 * then switches to Title mode.
 */
using Galvarex.Network;
using SelbeDex;
using System.Collections;
using UnityEngine;

namespace Galvarex.Title
{
	public class CEntry : MonoBehaviour
	{
		IEnumerator Start()
		{
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			CNetworkRequest.ReqApiEntry();
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			yield return CheckTargetPlatform();
			CScene.SetMode("Title");
		}

		IEnumerator CheckTargetPlatform()
		{
			yield break;
		}
	}
}
