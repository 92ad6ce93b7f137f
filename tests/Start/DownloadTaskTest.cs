using System;
using System.Threading.Tasks;
using Galvarex.DL;
using Xunit;

namespace Galvarex.Tests.Start
{
	public class DownloadTaskTest
	{
		/// <summary>A finished download task that threw (a JSON list that fails to parse) is an error,
		/// so DOWNLOAD goes to ERROR_JSON instead of reading the task's result.</summary>
		[Fact]
		public void FinishedTaskThatThrewIsReportedAsFailed()
		{
			Task<string> failed = Task.FromException<string>(new FormatException("bad json"));

			Assert.False(CAssetDownloader.CheckTask(failed, "Json.Parse(list)"));
			Assert.True(CAssetDownloader.CheckTask(Task.FromResult("{}"), "Json.Parse(list)"));
		}
	}
}
