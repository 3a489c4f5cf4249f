using System.Collections.Generic;
using System.Text;
using ElneRex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FutbolFury.Tests
{
	public class CoreRulesTests
	{
		[Fact]
		public void Crc32MatchesTheStandardCheckValue()
		{
			Crc32 crc = new Crc32();
			Assert.Equal(0xCBF43926u, crc.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
			Assert.Equal(0u, crc.ComputeChecksum(new byte[0]));
		}

		[Fact]
		public void ShuffleBagDealsEveryElementOncePerRoundThenFlips()
		{
			cShuffleBag<int> bag = new cShuffleBag<int>();
			for (int i = 0; i < 5; i++)
			{
				bag.Add(i);
			}
			HashSet<int> dealt = new HashSet<int>();
			for (int i = 0; i < 5; i++)
			{
				Assert.False(bag.HasFinished());
				dealt.Add(bag.GetNext());
			}
			Assert.Equal(5, dealt.Count);
			Assert.True(bag.HasFinished());
			bag.Clear();
			Assert.Throws<System.Exception>(() => bag.GetNext());
		}

		[Fact]
		public void AesRoundTripsAndHidesTheText()
		{
			SimplerAES aes = new SimplerAES();
			string secret = aes.Encrypt("currency_keys:3");
			Assert.NotEqual("currency_keys:3", secret);
			Assert.Equal("currency_keys:3", aes.Decrypt(secret));
		}
	}
}
