/*
 * Buys an unknown product through the CDMMManager singleton, creating it on a new game object when
 * none exists yet. The purchase must finish unpaid with InvalidProdcutId and leave no completion
 * data.
 */
using Purchase;
using PurchaseModule.Enum;
using UnityEngine;
using Xunit;

namespace Galvarex.Tests.Framework
{
	[Collection( "Engine" )]
	public class PurchaseTests
	{
		[Fact]
		public void StorePurchaseOfAnUnknownProductEndsUnpaid()
		{
			if ( CDMMManager.Instance == null )
			{
				new GameObject( "DMM" ).AddComponent<CDMMManager>();
			}

			CDMMManager.Instance.Purchase( "t_not_a_product" );

			Assert.True( CDMMManager.Instance.IsDone() );
			Assert.False( CDMMManager.Instance.IsPurchaseSuccess() );
			Assert.Equal( PurchaseResultCode.InvalidProdcutId, CDMMManager.Instance.GetResultCode() );
			Assert.Empty( CDMMManager.Instance.GetCompleteData() );
		}
	}
}
