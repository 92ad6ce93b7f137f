using Xunit;

namespace Galvarex.Tests.Battle
{
	public class BattleRulesTest
	{
		[Fact]
		public void Placeholder()
		{
			Assert.NotNull(typeof(Galvarex.Battle.CBattle));
		}
	}
}
