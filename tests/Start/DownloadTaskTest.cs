using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Galvarex.DL;
using Galvarex.Tests.Data;
using SelbeDex.Json;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Start
{
	[Collection("Engine")]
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

		/// <summary>A partial file left by an earlier run is finished by a ranged request for the
		/// rest, once the server answers the range probe with 206.</summary>
		[Fact]
		public void PartialFileIsResumedFromItsLength()
		{
			Engine.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "galvarex-dl-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string oldServer = Environment.GetEnvironmentVariable("GALVAREX_SERVER");
			using (var server = new LocalServer())
			{
				try
				{
					Environment.SetEnvironmentVariable("GALVAREX_SERVER", server.Url);
					server.Answer("/a.bin", 206, "456789");
					var info = new JsonNode(new Dictionary<string, object>());
					info.Set("size", 10L);
					info.Set("md5", Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes("0123456789"))).ToLowerInvariant());
					var dl = new CAssetDownloader.DOWNLOAD(server.Url + "/a.bin", info, false);
					dl.m_SavePath = Path.Combine(dir, "a.bin").Replace('\\', '/');
					dl.SetTempName(true);
					File.WriteAllText(dl.m_TmpPath, "0123");
					// Named again now that the partial file is there, as the next run does.
					dl.SetTempName(true);

					dl.Start();
					for (int i = 0; i < 10 && !dl.IsDone(); i++)
					{
						Engine.Frame();
						// Polled twice a frame: the second poll meets the request still on its way,
						// as a frame does while the bytes are coming.
						dl.Update();
						dl.Update();
					}

					Assert.True(dl.IsSuccess(), dl.m_Error);
					Assert.Equal("bytes=4-", server.Last("/a.bin").Headers["Range"]);
					Assert.Equal("0123456789", File.ReadAllText(dl.m_SavePath));
				}
				finally
				{
					Environment.SetEnvironmentVariable("GALVAREX_SERVER", oldServer);
					Directory.Delete(dir, true);
				}
			}
		}
	}
}
