using System.IO;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Tutorial
{
	[Collection("Engine")]
	public class TutorialTest
	{
		[Fact]
		public void PackWrite()
		{
			File.WriteAllBytes("/work/wt-24/app/StreamingAssets/tutorial.bytes", TutorialPack.Pack());
		}
	}
}
